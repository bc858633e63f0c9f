using UnityEngine;
using UnityEngine.UI;

public class UIDebug : MonoBehaviour {

	public Slider timeSlider;				// the slider which controls the time scale of the simulation
	public float initialTimeScale = 1f;

	// Use this for initialization
	void Start () {
		timeSlider.onValueChanged.AddListener (delegate(float T) {
			Time.timeScale = T;
			// The physics step scales with time scale, keeping about 50 physics steps per scaled
			// second.
			Time.fixedDeltaTime = T * 0.02f;		// this ensures that the physics engine is stable as possible					
		});
		// Setting the value after adding the listener makes the initial time scale take effect
		// through it.
		timeSlider.value = initialTimeScale;		// set slider to the initial time scale
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
