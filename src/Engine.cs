using UnityEngine;

public class Engine : MonoBehaviour {

	public float EngineType;
	public float EnginePower;
	public float EngineTorque;
	public Rigidbody parentRB;

	// Use this for initialization
	void Start () {

	}

	// Update is called once per physics cycle
	void FixedUpdate () {
		// apply force localy to thrust at our thrust rotation angle ; even helicopters fly forward in their own reference
		Vector3 forceForward = transform.TransformDirection( 0f, 0f, 1f ) * EnginePower;
		// Acceleration mode ignores mass, so EnginePower is an acceleration rather than a force.
		parentRB.AddForceAtPosition( forceForward, transform.position, ForceMode.Acceleration);
		Debug.DrawLine(transform.position, (transform.position + (forceForward.normalized * 5)), Color.blue);

		Vector3 forceTilt = transform.forward * EngineTorque;
		// Torque is applied about the engine's forward axis, giving a roll from prop torque.
		parentRB.AddTorque(forceTilt, ForceMode.Acceleration);
	}

}
