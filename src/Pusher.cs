using UnityEngine;

public class Pusher : MonoBehaviour {

	public float power;
	// Use this for initialization
	void Start () {

	}

	// Update is called once per physics cycle
	void FixedUpdate () {
			
		}
	void OnTriggerStay(Collider other) {
		// Only an object named exactly "Plane" is pushed, every physics step while inside the
		// trigger.
		if (other.gameObject.name == "Plane") {
			Vector3 pushUp = new Vector3(0.0f, power, 0.0f );
			other.attachedRigidbody.AddForce (pushUp, ForceMode.Force);
		}
		}

}
