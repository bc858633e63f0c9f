using UnityEngine;

/// <summary>
/// Holds an airflow vector that nothing shown here reads or changes.
/// </summary>
public class AirflowAffector : MonoBehaviour {

    public Vector3 airflow;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
