using UnityEngine;

/// <summary>
/// Holds no behaviour; gear toggling is handled in the wing script.
/// </summary>
public class GearController : MonoBehaviour
{
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
