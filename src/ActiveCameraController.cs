using UnityEngine;

/// <summary>
/// Keeps exactly one of two cameras enabled; each C press flips both, so they stay opposite as long
/// as Start set them opposite.
/// </summary>
public class ActiveCameraController : MonoBehaviour {

    public Camera cam1;
    public Camera cam2;
    // Use this for initialization
    void Start () {
        cam1.enabled = true;
        cam2.enabled = false;
    }
	
	// Update is called once per frame
	void Update () {
	    if(Input.GetKeyDown(KeyCode.C))
        {
            cam1.enabled = !cam1.enabled;
            cam2.enabled = !cam2.enabled;
        }
	}
}
