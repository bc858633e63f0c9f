using UnityEngine;

public class FuselageScript : MonoBehaviour
{
	public Vector3 ambientAirflow;	//the airflow outside of influence

	private Rigidbody myRB;

	public Vector3 airflow;	//the airflow inside the influence
	public Vector3 centreOfMassOffset;
	private bool stopForce;

	public Vector3 initialVelocity = new Vector3 (0, 0, 100);

	// telemetry data
	private int speed;
	private int altitude;
	private float angleOfAttack;
	private float sideSlip;

	void Start () {
		myRB = GetComponent<Rigidbody>();
		// The launch velocity is in local axes and is set before the centre of mass is changed.
		myRB.AddRelativeForce(initialVelocity, ForceMode.VelocityChange);
		myRB.centerOfMass = centreOfMassOffset;
		airflow = ambientAirflow;
	}

	void Awake(){
		WheelCollider[] WheelColliders = GetComponentsInChildren<WheelCollider>();
		foreach(WheelCollider wheel in WheelColliders){
			// A tiny motor torque keeps the wheel colliders from locking, so the plane can roll on
			// the ground.
			wheel.motorTorque = 0.000001f;
		}
	}

	void OnTriggerEnter(Collider other) {
		if (other.tag == "Airflow") {
			// The affector must have an AirflowAffector component, or this throws.
			airflow = other.GetComponent<AirflowAffector>().airflow;
		}
	}

	void OnTriggerExit(Collider other) {
		// Any exiting trigger resets the airflow, even one that isn't an airflow zone.
		airflow = ambientAirflow;
	}

	void FixedUpdate()
	{
		// get speed in local space, because we don't care how fast we are in one direction 
		// (in world space) ; i.e flying up or down a slope
		// but how fast we are in our local 'forward' direction, we can then determine lift
		// and drag based on this,
		Vector3 localVelocity = transform.InverseTransformDirection(myRB.velocity);

		// "vertical"=Down/Up
		// positive z is nose to tail of plane
		// positive x is left to right of plane
		// positive y is down to up of plane

		// we only need to do this for z or speed axis ; i.e nose to tail
		// as we only care about how fast we are going relative to forward speed,
		// we don't need it for down/up and x axis, because we wont be using it.
		speed = (int) localVelocity.z;
		altitude = (int) myRB.position.y;

		// just be careful here to use the right axis' for the right forces
		// Mathf.Atan2(opposite, adjacent)
		angleOfAttack = -Mathf.Atan2(localVelocity.y, localVelocity.z);
		// This copy is only for display; each wing section computes its own angle.
		angleOfAttack *= Mathf.Rad2Deg;

		sideSlip = -Mathf.Atan2(localVelocity.x, localVelocity.z);
		sideSlip *= Mathf.Rad2Deg;
	}

	void OnGUI()
	{
		GUI.Box(new Rect(10f, 10f, 180f, 180f), "Measurements");
		GUI.Label(new Rect(20f, 40f, 80f, 20f), speed.ToString());

		GUI.Label(new Rect(20f, 60f, 80f, 20f), altitude.ToString());

		GUI.Label(new Rect(20f, 80f, 80f, 20f), angleOfAttack.ToString());

		GUI.Label(new Rect(20f, 100f, 80f, 20f), sideSlip.ToString());
	}
}
