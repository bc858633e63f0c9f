/*
 * About every hundredth of a second, spawns a copy of entity here with a random rotation and
 * pushes it along that same vector with a relative impulse.
 */
using UnityEngine;

public class Spawner : MonoBehaviour {

	public GameObject entity;
	double elapsed = 0.0;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// The timer resets after each spawn, so there is at most one spawn per frame.
		if ((elapsed += Time.deltaTime) >= 0.01f) {
			Vector3 random = new Vector3 (UnityEngine.Random.Range (-50, 50), UnityEngine.Random.Range (-50, 50), UnityEngine.Random.Range (-50, 50));
			GameObject spawn = GameObject.Instantiate (entity, this.transform.position, Quaternion.Euler (random));
			Rigidbody rigid = spawn.GetComponent<Rigidbody> ();
			if (rigid) {
				rigid.AddRelativeForce (random * 100, ForceMode.Impulse);
			}
			elapsed = 0;

		}
	}
}
