using UnityEngine;

// SCS = Skybox Cloud Shader
public class SCS : MonoBehaviour {
	public Transform Player;		// Ref to player - this forces the sphere of doom to mimic the player's movement to give the illusion of distance 
	public float CloudsSpeed;		// Quick speed adjustment in inspector when populating clouds.

	void Update () 
	{
        // check player exists
        if (!Player) return;

		// The sky sphere follows the player so the clouds never appear to get nearer.
		gameObject.transform.position = Player.transform.position; 			// Just gonna keep it up-to-date
		transform.Rotate (0, Time.deltaTime * CloudsSpeed, 0);				// Might as well rotate it while we're at it
	}
}
