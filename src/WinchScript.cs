using UnityEngine;

public class WinchScript : MonoBehaviour {
    public int winchForce;					// force at which we will reel in grapple
    public int liftSpeed;					// speed at which we will reel in grapple
    public float lowerSpeed;                // speed at which we will slowly lower target
    public Transform targetTransform;       // the target towards which we will fire grapple
    public Rigidbody targetRigidBody;       //the object that we are going to fire grapple hook towards
    private LineRenderer lineRenderer;      // the reference to grapple line renderer
    private bool reeling;					// whether player is currently reeling grapple
    private bool connected;					// whether grappleline has collided with a grappleable object ; should stop grapple here if false

	void Start(){
        lineRenderer = gameObject.GetComponent<LineRenderer> (); // get reference to line renderer
        connected = true;
        reeling = false;
    }
    void FixedUpdate() {
        if (connected) {
            lineRenderer.SetPosition (0, transform.position); // update line from player position
            lineRenderer.SetPosition (1, targetTransform.position); // to where we are going?

            Vector3 targetVector;
            targetVector = (targetTransform.position - transform.position).normalized;

            // Reeling starts on Fire1 and stops when released, which also disconnects the line for
            // good.
            if (Input.GetButton ("Fire1") && connected) {
                reeling = true;
            }
            

            if (reeling) {
                // The force is applied towards this object, pulling the target in at twice
                // winchForce.
                targetRigidBody.AddForceAtPosition (targetVector * -winchForce * 2, targetTransform.position, ForceMode.Force);
                Debug.DrawLine(targetTransform.position, (targetTransform.position + (targetVector.normalized * 10)), Color.blue);
                // check if they have let go of reel input
                if (!Input.GetButton ("Fire1")) {
                    reeling = false;
                    connected = false;
                }
            }
        } else {
            // Once disconnected, the line never reconnects, because only Start sets connected.
            lineRenderer.enabled = false;
        }
    }
}
