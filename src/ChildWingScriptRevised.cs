/*
 * Computes aerodynamic lift and drag for one surface of an aircraft each physics step and applies
 * them to the parent Rigidbody at this object's position. FixedUpdate derives air-relative
 * velocity from the change in position plus the parent FuselageScript's airflow, and turns it into
 * angle of attack and sideslip. CheckControls then biases the angle from player input, and
 * ComputeDrag and ComputeLift use the result. Both force methods look up Coefficient tables that
 * Start loads from text files of angle,value rows. An optional MovingBit is reset each step and
 * then posed by CheckControls, and the p key toggles periodic logging through PrintData.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Globalization;




public class ChildWingScriptRevised : MonoBehaviour
{
	
	/// <summary>
	/// Air velocity taken from the parent's FuselageScript; it is reread every step, so changes
	/// made by that script's triggers apply on the next physics step.
	/// </summary>
	private Vector3 currentAirflow;
	private float forwardSpeed;
	private float lift;
	private float liftCoef;
	private float dragCoef;
	private float density;
	/// <summary>
	/// Recomputed from velocity every step, so control deflections added in CheckControls do not
	/// carry over between steps.
	/// </summary>
	private float angleOfAttackDeg;
	private float sideSlipDeg;

	public float wingSurface;
	public bool landingGear;
	public bool leftWing;
	public bool rightWing;
	public bool elevator;
	public bool rudder;
	public bool fuselage;
	public bool leftSideRoot;
	public bool rightSideRoot;

	public string LiftCoefficientFileName;
	public string DragCoefficientFileName;
	public Rigidbody parentRB;

	public bool debug;

	public float elevatorPower;
	public float rudderPower;
	public float aileronPower;
	public float subtleModePower;

	public GameObject MovingBit;
	/// <summary>
	/// Seconds of game time between two log entries while printing is on.
	/// </summary>
	public float printPeriod = 0.5f;
	public string LogFileName;

	private float nextActionTime = 0.0f;

	private Coefficient LiftCoefficient;
	private Coefficient DragCoefficient;

	private float angleOfAttack;
	/// <summary>
	/// Slowly drifting angle offset in degrees, kept between steps as a random walk and added to
	/// the angle used in both coefficient lookups.
	/// </summary>
	private float currentOffset;
	/// <summary>
	/// Position from the previous physics step; velocity is the difference to the current position,
	/// so it is seeded in Start to avoid a jump on the first step.
	/// </summary>
	private Vector3 previousPos;

	private Vector3 movingBitStartPos;
	private Quaternion movingBitStartRot;
	private Vector3 movingBitGotoPos;
	private Quaternion movingBitGotoRotUp;
	private Quaternion movingBitGotoRotDown;

	private Vector3 localVelocity;

	private bool printing = false;

	private float altitude;
	private float drag;

	/// <summary>
	/// Only the g key on a landing gear part toggles this; while true, no lift or drag is applied
	/// and the gear part sits at its start position.
	/// </summary>
	private bool deactivate = false;

    private const float seaDensity = 1.225f;



	void Start () {

		if(MovingBit != null) {
			movingBitStartPos = MovingBit.transform.localPosition;
			movingBitStartRot = MovingBit.transform.localRotation;
		}
		if(leftWing || rightWing){
			movingBitGotoPos = new Vector3(0.00691f, 0.00383f, -0.001885f);
			movingBitGotoRotUp = movingBitStartRot;
			movingBitGotoRotUp = Quaternion.Euler(-73.2f, 93.017f, -93.688f);
			movingBitGotoRotDown = movingBitStartRot;
			movingBitGotoRotDown = Quaternion.Euler(-106.8f, 95.09f, -94.09f);
		}
		if(landingGear){
			movingBitGotoPos = new Vector3(0f, 0.15f, 0f);
			// The saved start pose is taken before this shift, so FixedUpdate's reset restores the
			// unshifted pose and then re-applies the shift while the gear is active.
			MovingBit.transform.localPosition -= movingBitGotoPos;
		}

		previousPos = transform.position;

		LiftCoefficient = new Coefficient(LiftCoefficientFileName);
		DragCoefficient = new Coefficient(DragCoefficientFileName);

		// Requires the parent to carry a FuselageScript.
		currentAirflow = transform.parent.GetComponent<FuselageScript>().airflow;

	}

		void FixedUpdate () {

			altitude = transform.position.y;

			// The reset must come first because CheckControls moves the part with += and -=;
			// without it, the offset would pile up every step.
			if(MovingBit != null) {
				MovingBit.transform.localPosition = movingBitStartPos;
				MovingBit.transform.localRotation = movingBitStartRot;
			}
			{

				// Density falls linearly to zero at 7000 units of height and is clamped to [0,
				// 1.225]. For example, altitude 3500 gives a factor of 0.5 and a density of
				// 0.6125. A negative altitude would exceed sea level and is clamped back.
				float factor = altitude / 7000.0f;
				factor = 1.0f - factor;
				density = seaDensity * factor;
				if(density < 0.0f) {
					density = 0;
				}
				if(density > seaDensity) {
				density = seaDensity;
				}

			//airflow depends on location in terms of horizontal or vertical and 
			//whether it is in the zone of effect (influence)
			currentAirflow = transform.parent.GetComponent<FuselageScript>().airflow;

			// A finite difference of this child's position, so it also includes the motion this
			// surface gets from the body's rotation; inside FixedUpdate, Time.deltaTime is the
			// fixed step.
			Vector3 VelocityWS = (transform.position - previousPos) / Time.deltaTime;
			//Apply the airflow effects to inertial velocity
			VelocityWS = VelocityWS + currentAirflow;

			//convert velocity to local
			localVelocity = transform.InverseTransformDirection(VelocityWS);
				previousPos = transform.position;


			// For example, local velocity (0, -1, 10) gives atan2(-1, 10) = -5.7 degrees, which is
			// negated to an angle of attack of +5.7; sideslip uses the x component the same way.
			angleOfAttack = -Mathf.Atan2(localVelocity.y, localVelocity.z);
			float sideSlipRad = -Mathf.Atan2(localVelocity.x, localVelocity.z);
			angleOfAttackDeg = angleOfAttack * Mathf.Rad2Deg;
			sideSlipDeg = sideSlipRad * Mathf.Rad2Deg;

				forwardSpeed = localVelocity.z;
			// Must run after the angles are derived and before the force methods, because it adds
			// control deflection directly to angleOfAttackDeg, which both lookups read.
			CheckControls();

			//Apply some randomness to the AoA.
			//This mostly is for giving more life to the plane.
			float randOffset = UnityEngine.Random.Range(-0.1f, 0.1f);
			// Each step adds up to ±0.1, and the running total is clamped to ±1 before scaling.
			currentOffset += randOffset;
			if (currentOffset > 1.0f)
			{
				currentOffset = 1.0f;
			}
			if (currentOffset < -1.0f)
			{
				currentOffset = -1.0f;
			}

			// For example, a local speed of 50 gives a multiplier of 0.5, and 100 gives 0; because
			// the stored value is scaled, the drift decays step by step at higher speed.
			float offsetMultiplier = localVelocity.magnitude / 100.0f;//less effect at high speed
			offsetMultiplier = Mathf.Abs(offsetMultiplier);
			offsetMultiplier = 1.0f - offsetMultiplier;
			currentOffset *= offsetMultiplier;

			//this is to emulate the effect of propellor speed to give control to the flaps.
			if(forwardSpeed < 22){
				currentOffset *= 1.5f;
			}
			// Both thresholds can apply, so below 18 the offset is scaled by 4.5 in total; the
			// stored value can leave ±1 until the next step clamps it.
			if(forwardSpeed < 18){
				currentOffset *= 3.0f;
			}

			if(!deactivate) {

				// Each method only adds its own force and sets its own fields, so the order of
				// these two calls does not change the result.
				ComputeDrag(localVelocity);
				ComputeLift(forwardSpeed);


			}

			if(debug){
				Debug.Log(gameObject+"AOT = "+angleOfAttackDeg);

			}

			// Runs only after p has enabled printing, and then at most once per printPeriod.
			if (Time.time > nextActionTime && printing)
			{
				nextActionTime = Time.time + printPeriod;
				PrintData();
			}

			// The gear part is drawn lowered by movingBitGotoPos while forces are active, and at
			// its saved start position while deactivated.
			if(landingGear){	
				if(!deactivate){	
					MovingBit.transform.localPosition = movingBitStartPos - movingBitGotoPos;
				}
				else{
					MovingBit.transform.localPosition = movingBitStartPos;
				}
			}

		}
	}

	/// <summary>
	/// The control scale is |speed/100 - 1|, e.g. speed 50 gives 0.5 and speed 0 gives 1; it is
	/// zero at 100 and above.
	/// </summary>
	void CheckControls () {

		float controlIO = (forwardSpeed/100.0f)-1.0f;
		if(forwardSpeed > 100.0f) {
			controlIO = 0.0f;
		}
		// Normal-mode inputs are tripled; with Space held, ailerons and rudder use subtleModePower
		// instead, while the elevator multiplies by both.
		float control = 3.0f;
		controlIO = Mathf.Abs(controlIO);

		if(elevator){
			if(Input.GetAxis("Vertical") < -0.01f){
				if(Input.GetAxis("Space") > 0.01f){
					angleOfAttackDeg -= elevatorPower * subtleModePower * control* controlIO;
				}
				else{
					angleOfAttackDeg -= elevatorPower * control* controlIO;
				}
			}
			if(Input.GetAxis("Vertical") > 0.01f){
				if(Input.GetAxis("Space") > 0.01f){
					angleOfAttackDeg += elevatorPower * subtleModePower * control* controlIO;
				}
				else{
					// In normal mode, positive Vertical input is scaled by 0.7, so it deflects
					// less than the same negative input.
					angleOfAttackDeg += elevatorPower * control* controlIO*0.7f;
				}
			}
		}

		if(leftWing){
			if(Input.GetAxis("Horizontal") < -0.01f){
				if(Input.GetAxis("Space") > 0.01f){
					angleOfAttackDeg -= aileronPower * subtleModePower * controlIO;
					if(MovingBit != null){
						MovingBit.transform.localPosition += movingBitGotoPos;
						MovingBit.transform.localRotation = movingBitGotoRotUp;
					}
				}
				else{
					angleOfAttackDeg -= aileronPower * control* controlIO;
					if(MovingBit != null){
						MovingBit.transform.localPosition += movingBitGotoPos;
						MovingBit.transform.localRotation = movingBitGotoRotUp;
					}
				}
			}	

			if(Input.GetAxis("Horizontal") > 0.01f){
				if(Input.GetAxis("Space") > 0.01f){
					angleOfAttackDeg += aileronPower * subtleModePower * controlIO;
					if(MovingBit != null){
						MovingBit.transform.localPosition -= movingBitGotoPos;
						MovingBit.transform.localRotation = movingBitGotoRotDown;
					}
				}
				else{
					angleOfAttackDeg += aileronPower * control* controlIO;
					if(MovingBit != null){
						MovingBit.transform.localPosition -= movingBitGotoPos;
						MovingBit.transform.localRotation = movingBitGotoRotDown;
					}
				}
			}
		}

		// The right wing takes the opposite angle change to the left wing for the same Horizontal
		// input.
		if(rightWing){
			if(Input.GetAxis("Horizontal") < -0.01f){
				if(Input.GetAxis("Space") > 0.01f){
					angleOfAttackDeg += aileronPower * subtleModePower * controlIO;
					if(MovingBit != null){
						MovingBit.transform.localPosition += movingBitGotoPos;
						MovingBit.transform.localRotation = movingBitGotoRotUp; 
					}
				}
				else{
					angleOfAttackDeg += aileronPower * control* controlIO;
					if(MovingBit != null){
						MovingBit.transform.localPosition += movingBitGotoPos;
						MovingBit.transform.localRotation = movingBitGotoRotUp;
					}
				}
			}
			if(Input.GetAxis("Horizontal") > 0.01f){
				if(Input.GetAxis("Space") > 0.01f){
					angleOfAttackDeg -= aileronPower * subtleModePower * controlIO;
					if(MovingBit != null){
						MovingBit.transform.localPosition -= movingBitGotoPos;
						MovingBit.transform.localRotation = movingBitGotoRotDown;
					}
				}
				else{
					angleOfAttackDeg -= aileronPower * control* controlIO;
					if(MovingBit != null){
						MovingBit.transform.localPosition -= movingBitGotoPos;
						MovingBit.transform.localRotation = movingBitGotoRotDown;
					}
				}
			}
		}

		if(rudder){
			if(Input.GetAxis("Rudder") < -0.01f){
				if(Input.GetAxis("Space") > 0.01f){
					angleOfAttackDeg -= rudderPower * subtleModePower * controlIO;
				}
				else{
					angleOfAttackDeg -= rudderPower * control* controlIO;
				}
			}
			if(Input.GetAxis("Rudder") > 0.01f){
				if(Input.GetAxis("Space") > 0.01f){
					angleOfAttackDeg += rudderPower * subtleModePower * controlIO;
				}
				else{
					angleOfAttackDeg += rudderPower * control* controlIO;
				}
			}
		}

		// Both keys are polled here from FixedUpdate; p toggles printing separately on every part
		// running this script, so each part logs its own block.
		if (landingGear && Input.GetKeyDown("g")) {
			if(!deactivate) {
				deactivate = true;
			}
			else {
				deactivate = false;
			}
		}

		if (Input.GetKeyDown("p")) {
			if(!printing) {
				printing = true;
			}
			else {
				printing = false;
			}
		}

	}

	/// <summary>
	/// Lift uses only the forward (local z) speed, while drag uses the full velocity magnitude.
	/// </summary>
	void ComputeLift (float speed) {

		// compute lift coef curve
		liftCoef = LiftCoefficient.GetCoefficient(angleOfAttackDeg + currentOffset);

		// compute lift
		float airSpeedSquared = speed * speed;
		// For example, coefficient 0.5, density 1.225, speed 40 and surface 5 give 0.5 × 980 × 5 =
		// 2450, which is inside the ±4000 clamp.
		lift = liftCoef * (density * airSpeedSquared / 2.0f) * wingSurface;

		if(lift>4000) {
			lift = 4000;
		}
		if(lift<-4000) {
			lift = -4000;
		}

		//induced drag and lift
		if(leftSideRoot || rightSideRoot) {
			// If both root flags are set, only the left rule applies.
			if(leftSideRoot) {
				if(sideSlipDeg < 0) {
					// Lift is reduced linearly by sideslip, e.g. -22.5 degrees gives a factor of
					// 0.5.
					float sideFactor = sideSlipDeg/45.0f;
					sideFactor = 1.0f + sideFactor;
					if(sideFactor<0)
						sideFactor = 0;
					if(sideFactor> 1)
						sideFactor = 1;
					lift *= sideFactor;
				}
			}
			else {

				// Right-root lift falls off faster: sideslip 12.5 gives 0.5, 25 or more gives 0,
				// and negative sideslip leaves it unchanged.
				if(sideSlipDeg > 0){
					float sideFactorR = sideSlipDeg/25.0f;
					sideFactorR = 1.0f - sideFactorR;
					if(sideFactorR<0)
					sideFactorR = 0;
					if(sideFactorR> 1)
					sideFactorR = 1;
					lift *= sideFactorR;

				}
			}
		}

		// compute force vector
		Vector3 liftVector = transform.TransformDirection(new Vector3(0F, 1F, 0F) * lift);

		// rotate vector by "angle of attack"
		Vector3 norm = Quaternion.AngleAxis(angleOfAttackDeg, transform.right) * liftVector;

		// update parent with lift vector
		parentRB.AddForceAtPosition(norm, transform.position, ForceMode.Force);

		// draw debug lines about lift
		if (debug) {
			Debug.Log(gameObject+"velocity = "+forwardSpeed);
			Debug.Log(gameObject+"lift = "+lift);
			Debug.Log(gameObject+"Coef = "+liftCoef);
			Debug.DrawLine(transform.position, (transform.position + (norm.normalized * 5)), Color.blue);

		}

	}

	void ComputeDrag (Vector3 localVelocity) {

		// compute drag coefficient curve
		float absAOA = Mathf.Abs(angleOfAttackDeg);
		// Half of the drift magnitude is added to the lookup angle, so drift of either sign raises
		// drag.
		float looseness = Mathf.Abs(currentOffset) / 2f;
		float absSideSlip = Mathf.Abs(sideSlipDeg);

		// The larger angle picks the input. For example, AoA 10 and sideslip 5 give 9.8 + 0.5 +
		// looseness, while AoA 3 and sideslip 8 give 8 + looseness.
		if (absSideSlip > absAOA) {
			dragCoef = DragCoefficient.GetCoefficient(absSideSlip + looseness);
		} else {
			dragCoef = DragCoefficient.GetCoefficient((absAOA * 0.98f) + (absSideSlip/10f) + looseness);
		}

		drag = dragCoef * (density * localVelocity.magnitude * localVelocity.magnitude / 2.0f) * wingSurface;

		// Keeps drag non-negative, so the force opposes motion even where the table holds negative
		// values.
		drag = Mathf.Abs (drag);

		// compute force vector
		Vector3 dragVector = transform.TransformDirection(localVelocity);
		// Points against the world-space air-relative velocity; a zero velocity normalizes to
		// zero, so then no drag force results.
		dragVector = -dragVector.normalized;
		dragVector *= drag;

		// draw debug lines about drag
		if (debug) {
			Debug.Log(gameObject+"dragcoef = "+dragCoef);
			Debug.Log(gameObject+"drag = "+drag);
			Debug.DrawLine(transform.position, (transform.position + (dragVector * 5)), Color.red);
		}

		// update parent with drag vector
		parentRB.AddForceAtPosition(dragVector, transform.position, ForceMode.Force);
	}

	/// <summary>
	/// Appends one block to TestLogs/&lt;LogFileName&gt;.txt, opening and closing the file on each
	/// call. The folder is relative to the working directory and must already exist. The input
	/// lines show input at the moment of logging.
	/// </summary>
	void PrintData () {
		if (LogFileName != string.Empty) {
			string path = "TestLogs/"+LogFileName+".txt";
			StreamWriter writer = new StreamWriter(path, true);
			writer.WriteLine("-------------------------------");
			writer.WriteLine(this.name);
			writer.WriteLine(Time.time);

			writer.WriteLine("Altitude:         " + this.altitude);
			writer.WriteLine("Angle of Attack:  " + this.angleOfAttackDeg);
			writer.WriteLine("SideSlip:         " + this.sideSlipDeg);
			writer.WriteLine("Forward Speed:    " + this.forwardSpeed);
			writer.WriteLine("Velocity:         " + this.localVelocity.magnitude);

			writer.WriteLine("Lift Coefficient: " + this.liftCoef);
			writer.WriteLine("Lift Force:       " + this.lift);
			writer.WriteLine("Drag Coefficient: " + this.dragCoef);
			writer.WriteLine("Drag Force:       " + this.drag);

			if (Input.GetAxis("Vertical") < -0.01f) {
				writer.WriteLine("Pitching Up");
			}
			else if (Input.GetAxis("Vertical") > 0.01f) {
				writer.WriteLine("Pitching Down");
			}

			if (Input.GetAxis("Horizontal") < -0.01f) {
				writer.WriteLine("Rolling Left");
			}
			else if (Input.GetAxis("Horizontal") > 0.01f) {
				writer.WriteLine("Rolling Right");
			}

			if (Input.GetAxis("Rudder") < -0.01f) {
				writer.WriteLine("Yawing Left");
			}
			else if (Input.GetAxis("Rudder") > 0.01f) {
				writer.WriteLine("Yawing Right");
			}

			writer.Close();
		}
	}

	/// <summary>
	/// Lookup table of angle/value rows with linear interpolation between rows.
	/// </summary>
	public class Coefficient {

		private float[,] CoefArray;
		private List<string> coefficientList;

		public Coefficient(string fileName) {
			coefficientList = new List<string>();

			string line;
			try {
				StreamReader theReader = new StreamReader("Assets/Resources/"+fileName+".txt", System.Text.Encoding.Default);
				using (theReader) {
					do {
						line = theReader.ReadLine();
						// Blank lines are skipped; every kept line must be "angle,value", or the
						// parse below throws.
						if (line != null && line.Length > 0) {
							coefficientList.Add(line);
						}
					} while(line != null);

					// Rows are assumed ascending in 5-degree steps centred on zero, as
					// GetCoefficient maps an angle to a row by x/5 plus half the row count.
					CoefArray = new float[coefficientList.Count,2];
					for (int i=0; i < coefficientList.Count; i++) {
						String[] temp = coefficientList[i].Split(',');
						// The file's decimal separator is a point, whatever the current culture.
						float angle = float.Parse(temp[0], CultureInfo.InvariantCulture);
						float coef = float.Parse(temp[1], CultureInfo.InvariantCulture);
						CoefArray[i,0] = angle;
						CoefArray[i,1] = coef;
					}

					// Done reading, close the reader
					theReader.Close();
					coefficientList.Clear();
				}

			}
			catch {
				// Any exception is only logged. CoefArray then stays null if the file could not be
				// opened, or holds zeros in rows that were not parsed.
				Debug.Log("Problem loading Coefficient");
			}
		}

		/// <summary>
		/// With 11 rows from -25 to 25 (offset 5), x = 7 gives floor row 6 (angle 5), ceiling row 7
		/// (angle 10) and weight 0.4. The small epsilon puts an exact multiple such as 5 in the
		/// segment below (rows 5 and 6, weight 1), so floor and ceiling differ. For x = -30, the
		/// ceiling clamps to 0 and the first value is returned. For x = 40, the floor clamps to the
		/// last row, and its value is returned.
		/// </summary>
		public float GetCoefficient(float x) {

			// With two columns, this is the row count.
			int length = CoefArray.Length / 2;

			// offset is used to assign a familiar input to the correctly indexed coefficient
			// as from -25 --> 0 indicies are actually 0 --> 25
			int offset = length / 2;

			// find the floor, clamped to look like the indices it points to
			int iFloor = (int) Mathf.Clamp(Mathf.Floor((x / 5f) - 0.00001f) + offset, 0, length-1);

			// find the ceiling, clamped to look like the indices it points to
			int iCeil = (int) Mathf.Clamp(Mathf.Ceil(x / 5) + offset, 0, length-1);

			// if the lower floor is less than 0 then set is as the 1st value
			if (iCeil == 0) return CoefArray[0,1];

			// if the upper ceiling is greater than max the set is as max value
			if (iFloor == offset*2) return CoefArray[length-1,1];

			// Use linear interpolation to find an accurate estimate of where a coefficient value might lay
			// between the floor and ceiling of two coefficients at 5 degree intervals
			return Mathf.Lerp(CoefArray[iFloor,1], CoefArray[iCeil,1],	Mathf.Clamp((x-CoefArray[iFloor,0]) / (CoefArray[iCeil,0]-CoefArray[iFloor,0])	,0.0f,1.0f));
		}
	}
}
