/*
 * Orbits the camera around a target after each frame's movement: the mouse sets its yaw and pitch,
 * it sits a fixed distance away, is pulled back along the target rigidbody's velocity, then aims
 * at the target.
 */
using UnityEngine;

public class CameraControllerChase : MonoBehaviour {

    private const float Y_ANGLE_MIN = -70.0f;
    private const float Y_ANGLE_MAX = 70.0f;
    public Transform LookAt;
    public Transform camTransform;
    public Rigidbody LookAtRB;

    private float currentX = 0.0f;
    private float currentY = 0.0f;
    private float distance = 10.0f;

    void Start()
    {
        // Any camTransform set in the inspector is replaced by this object's own transform.
        camTransform = transform;
    }

    void LateUpdate()
    {
        // Mouse deltas accumulate; the orbit's pitch is held within Y_ANGLE_MIN and Y_ANGLE_MAX.
        currentX += Input.GetAxis("Mouse X");
        currentY = Mathf.Clamp(currentY - Input.GetAxis("Mouse Y"), Y_ANGLE_MIN, Y_ANGLE_MAX);

        Vector3 dir = new Vector3(0, 0, -distance);
        Quaternion rotation = Quaternion.Euler(currentY, currentX, 0);
        camTransform.position = LookAt.position + rotation * dir;
        // Trails the camera behind fast motion: at 50 units per second it moves 4 units further
        // back.
        camTransform.position = camTransform.position - 0.08f * LookAtRB.velocity;
        camTransform.LookAt(LookAt.position);
    }
    
}
