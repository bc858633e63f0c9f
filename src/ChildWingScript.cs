using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;

/// <summary>
/// One aerodynamic surface: each physics step it works out its own angle of attack and sideslip,
/// looks up coefficients and pushes the shared parent rigidbody at its own position.
/// </summary>
public class ChildWingScript : MonoBehaviour {

	//Wing surface area in square metres
	public float wingSurface;

    //experimentation values
    public float dragMulti;

    //whether child is leftwing, rightWing, elevator, rudder or fuselage
    public bool leftWing, rightWing, elevator, rudder, fuselage;
    public bool leftSideRoot, rightSideRoot;

    //Fucking excell datasheets
    public string LiftCoefficientFileName;
    public string DragCoefficientFileName;

    private Vector3 currentAirflow;
    private float forwardSpeed;

	//will hold local angle of attack
	private float angleOfAttack, lift, liftCoef, dragCoef, density, angleOfAttackDeg, sideSlipDeg;
	private float currentOffset;
	private Vector3 previousPos;
    private Vector3 airflow;

    //drag force, temporarily stored
    private float drag;

    //rigidbody on top fuselage
    public Rigidbody parentRB;
    public GameObject MovingBit;
    private Vector3 movingBitStartPos;
    private Quaternion movingBitStartRot;

    //for a flap (if existent)
    private Vector3 movingBitGotoPos;
    private Quaternion movingBitGotoRotUp;
    private Quaternion movingBitGotoRotDown;

    //velocity of this wing, in local axis
    private Vector3 localVelocity;

    //log of values for future analysis
    public string LogFileName;
    private bool printing = false;
    public float printPeriod = .5f;
    private float printCooldown = 0;
    private float altitude, nextActionTime = 0.0f;

    //arrays to hold coefficient values
    float[,] LiftCoefficientArray;
    float[,] DragCoefficientArray;

    //lift and drag values, temporarily stored
    List<string> coefficientList;

    [Header("DEBUG TOOLS")]
    public float maxSpeed;
    public bool debug;
    public float elevatorPower, rudderPower, aileronPower, subtleModePower;

    void Start () 
	{

        //is this a child with a moving bit?
        if (MovingBit != null)
        {
            movingBitStartPos = MovingBit.transform.localPosition;
            movingBitStartRot = MovingBit.transform.localRotation;
        }

        //is this a child with a flap?
        if (leftWing)
        {
            // Flap offset applied on top of the rest pose in CheckControls, so the pose must be
            // reset every step before it is added again.
            movingBitGotoPos = new Vector3( 0.00691f, 0.00383f, -(0.001885f));
            movingBitGotoRotUp = movingBitStartRot;
            // This overwrites the line above; the flap rotation is absolute, not relative to the
            // start rotation.
            movingBitGotoRotUp = Quaternion.Euler(-73.2f, 93.017f, -93.688f);

            movingBitGotoRotDown = movingBitStartRot;
            movingBitGotoRotDown = Quaternion.Euler(-106.8f, 95.09f, -94.09f);
        }

        previousPos = transform.position;
        density = 1.225f;

        // A missing or malformed table turns the surface off, as its lookups would throw.
        enabled = Load(true, LiftCoefficientFileName) && Load(false, DragCoefficientFileName);
        // Needs a FuselageScript on the direct parent; FixedUpdate fetches it again every step.
        currentAirflow = transform.parent.GetComponent<FuselageScript>().airflow;
	}


    /// <summary>
    /// Loads Drag and lift coefficient data from a txt file.
    /// Finds location through function argument.
    /// </summary>
    /// <param name="lift">true to load lift coefficients, false to load drag coefficients</param>
    /// <param name="fileName">Name of txt file we are loading</param>
    /// <returns></returns>
    private bool Load(bool lift, string fileName)
    {
        // Each line must read "angle,coefficient"; blank lines are skipped, but any line that does
        // not parse aborts the whole load and returns false.
        coefficientList = new List<string>();
        try
        {
            string line;
            // The path is relative to the working directory, so this only resolves when run from
            // the project folder.
            StreamReader theReader = new StreamReader("Assets/Resources/" + fileName + ".txt", Encoding.Default);
            using (theReader)
            {
                do
                {
                    line = theReader.ReadLine();
                    if (line != null && line.Length > 0)
                    {
                        coefficientList.Add(line);
                    }
                } while (line != null);
            }

            if (lift)
            {
                LiftCoefficientArray = new float[coefficientList.Count, 2];
                for (int i = 0; i < coefficientList.Count; i++)
                {
                    string[] coefficientPairs = coefficientList[i].Split(',');

                    float aoa = float.Parse(coefficientPairs[0], CultureInfo.InvariantCulture);
                    float liftI = float.Parse(coefficientPairs[1], CultureInfo.InvariantCulture);

                    LiftCoefficientArray[i, 0] = aoa;
                    LiftCoefficientArray[i, 1] = liftI;

                }
            } else {

                DragCoefficientArray = new float[coefficientList.Count, 2];
                for (int i = 0; i < coefficientList.Count; i++)
                {
                    string[] coefficientPairs = coefficientList[i].Split(',');
                    float aoa = float.Parse(coefficientPairs[0], CultureInfo.InvariantCulture);
                    float dragI = float.Parse(coefficientPairs[1], CultureInfo.InvariantCulture);

                    DragCoefficientArray[i, 0] = aoa;
                    DragCoefficientArray[i, 1] = dragI;

                }
            }

            theReader.Close();
            coefficientList.Clear();
            return true;
        }
        catch
        {
            Debug.Log("Problem loading " + fileName);
            return false;
        }
    }


    /// <summary>
    /// Given an angle of attack, finds out which two coefficient data values it lies between.
    /// Uses Lerp function to return the coefficient at the interpolated index.
    /// </summary>
    /// <param name="x">Angle of attack in degrees</param>
    /// <returns></returns>
    private float GetLiftCoefficient(float x)
    {

        // Rows are assumed spaced every 5 degrees and centred on zero: 37 rows gives middle 18,
        // row 18 at 0 degrees, rows 0 and 36 at -90 and +90.
        int length = LiftCoefficientArray.Length / 2;
        int middle = length / 2;

        // The small offset keeps exact multiples of 5 in the row below: x = 10 with middle 18
        // gives upper 19 and lower 20, while x = 12 gives rows 20 and 21.
        int upperIndex = (int)Mathf.Clamp(Mathf.Floor(x / 5f - 0.00001f) + middle, 0, length - 1);
        int lowerIndex = (int)Mathf.Clamp(Mathf.Ceil(x / 5f) + middle, 0, length -1);

        //minimum angle possible
        if (lowerIndex == 0)
        {
            // Angles at or below the first row return its value without interpolating.
            return LiftCoefficientArray[0, 1];

            //max index possible
        } else if (upperIndex == middle * 2)
        {
            // Only matches the last row when the row count is odd; with an even count middle * 2
            // is one short of the end.
            return LiftCoefficientArray[length-1, 1];
        }

        // Interpolates by the angles actually stored in the rows, clamped to 0..1, so the 5 degree
        // spacing only has to hold for choosing rows.
        return Mathf.Lerp(LiftCoefficientArray[upperIndex, 1],
                          LiftCoefficientArray[lowerIndex, 1], 
                          Mathf.Clamp((x - LiftCoefficientArray[upperIndex, 0]) / 
                          (LiftCoefficientArray[lowerIndex, 0] - LiftCoefficientArray[upperIndex, 0]), 0f, 1f));
    }

    /// <summary>
    /// Given an angle of attack, finds out which two coefficient data values it lies between.
    /// Uses Lerp function to return the coefficient at the interpolated index.
    /// </summary>
    /// <param name="x">Angle of attack in degrees</param>
    /// <returns></returns>
    private float GetDragCoefficient(float x)
    {
        int length = DragCoefficientArray.Length / 2;
        int middle = length / 2;

        // Same row choice as the lift table; see GetLiftCoefficient.
        int upperIndex = (int)Mathf.Clamp(Mathf.Floor(x / 5f - 0.00001f) + middle, 0, length - 1);
        int lowerIndex = (int)Mathf.Clamp(Mathf.Ceil(x / 5f) + middle, 0, length -1);
        
        //minimum angle possible
        if (lowerIndex == 0)
        {
            return DragCoefficientArray[0,1];
            
            //max index possible
        } else if (upperIndex == middle * 2)
        {
            return DragCoefficientArray[length - 1, 1];
        }

        return Mathf.Lerp(DragCoefficientArray[upperIndex, 1], 
                          DragCoefficientArray[lowerIndex, 1], 
                          Mathf.Clamp((x - DragCoefficientArray[upperIndex, 0]) / 
                          (DragCoefficientArray[lowerIndex, 0] - DragCoefficientArray[upperIndex, 0]), 0, 1));
    }


    /// <summary>
	/// Updates Velocity vectors and Angle of Attack.
	/// Then calls appropriate functions to apply forces.
	/// </summary>
	private void FixedUpdate()
    {

        //fetches relevant data
        altitude = transform.position.y;
        currentAirflow = transform.parent.GetComponent<FuselageScript>().airflow;

        //is this a child with a moving bit?
        if (MovingBit != null)
        {
            // Restores the rest pose before CheckControls, otherwise the flap offset would build
            // up one step at a time.
            MovingBit.transform.localPosition = movingBitStartPos;
            MovingBit.transform.localRotation = movingBitStartRot;
        }

        //calculates angle of attack
        Vector3 globalVelocity = ((transform.position - previousPos) / Time.deltaTime);
        // Adding airflow to the surface's own velocity means wind is treated as moving with the
        // aircraft's motion.
        globalVelocity += currentAirflow;
        localVelocity = transform.InverseTransformDirection(globalVelocity);
        previousPos = transform.position;
        // Both angles use forward (z) speed as the reference; flying backwards gives angles near
        // plus or minus 180 degrees.
        angleOfAttack = -Mathf.Atan2(localVelocity.y, localVelocity.z);
        float angleOfSideSlip = -Mathf.Atan2(localVelocity.x, localVelocity.z);

        //these are useful debug tools, so putting them here ignoring gamestyle
        angleOfAttackDeg = angleOfAttack * Mathf.Rad2Deg;
        sideSlipDeg = angleOfSideSlip * Mathf.Rad2Deg;
        forwardSpeed = localVelocity.z;

        // Must run after the angles are worked out and before the coefficient lookups, because it
        // adds stick input straight into angleOfAttackDeg.
        CheckControls();

        //control surface flutter
        float offsetChange = Random.Range(-0.1f, 0.1f);
        // A random walk held inside plus or minus 0.8 degrees, then damped as speed rises: at 50
        // m/s it is halved, and at 100 m/s or more it is zeroed or flipped.
        currentOffset += offsetChange;

        if (currentOffset > 0.8f) currentOffset = 0.8f;

        if (currentOffset < -0.8f) currentOffset = -0.8f;

        float offsetMultiplier = forwardSpeed / 100f;

        offsetMultiplier = Mathf.Abs(offsetMultiplier);
        offsetMultiplier = 1f - offsetMultiplier;

        currentOffset *= offsetMultiplier;

        // Below 18 m/s both boosts apply, multiplying the flutter by 4.5.
        if (forwardSpeed < 22f) currentOffset *= 1.5f;

        if (forwardSpeed < 18f) currentOffset *= 3f;

        float absAoa = Mathf.Abs(angleOfAttackDeg);
        float absFlutter = Mathf.Abs(currentOffset) / 2;
        float absSideSlip = Mathf.Abs(sideSlipDeg);

        //sets coefficients in advance because child wings have subtly different properties

        if (absSideSlip > absAoa) {

            dragCoef = GetDragCoefficient(absSideSlip + absFlutter);

        } else {

            dragCoef = GetDragCoefficient((absAoa * 0.98f) + (absSideSlip / 10) + absFlutter);
        }

        //triggers functions to apply forces
        ComputeDrag(localVelocity);

        liftCoef = GetLiftCoefficient(angleOfAttackDeg + currentOffset);

        // Lift uses forward speed only, while drag uses the full local speed.
        ComputeLift(forwardSpeed);

        if (debug)
        {
            Debug.Log(gameObject + "AOT = " + angleOfAttackDeg);
        }

        if (Time.time > nextActionTime && printing == true )
        {
            nextActionTime = Time.time + printPeriod;
            PrintData();
        }
    }

	/// <summary>
	/// Applies control inputs in this order:
	/// pitch, roll, yaw
	/// </summary>

    private void CheckControls()
    {
        // Control authority fades linearly with speed: full at 0, half at 60 m/s, none at 120 m/s
        // or above.
        float reducePowerAtNormal;

        if (forwardSpeed <= 120f)
        {
            reducePowerAtNormal = (forwardSpeed / 120f) - 1f;
        }
        else
        {
            reducePowerAtNormal = 0f;
        }

        float multi = 3f;

        reducePowerAtNormal = Mathf.Abs(reducePowerAtNormal);

        if (elevator)
        {
            if (Input.GetAxis("Vertical") < -0.01f)
            {
                if (Input.GetAxis("Space") > 0.01f)
                {
                    // Holding Space divides the deflection by subtleModePower; a value of 0 there
                    // gives infinity.
                    angleOfAttackDeg -= elevatorPower / subtleModePower * multi * reducePowerAtNormal;
                }
                else
                {
                    angleOfAttackDeg -= elevatorPower * multi * reducePowerAtNormal;
                }
            }

            if (Input.GetAxis("Vertical") > 0.01f)
            {
                if (Input.GetAxis("Space") > 0.01f)
                {
                    angleOfAttackDeg += elevatorPower / subtleModePower * multi * reducePowerAtNormal;
                }
                else
                {
                    angleOfAttackDeg += elevatorPower * multi * reducePowerAtNormal;
                }
            }
        }

        if (leftWing)
        {
            if (Input.GetAxis("Horizontal") < -0.01f)
            {
                // The two wings deflect in opposite directions for the same stick input, which
                // rolls the aircraft.
                angleOfAttackDeg -= aileronPower * multi * reducePowerAtNormal;
                if (MovingBit != null)
                {
                    // Only the left wing moves a visible flap; the right wing changes its angle
                    // alone.
                    MovingBit.transform.localPosition += movingBitGotoPos;
                    MovingBit.transform.localRotation = movingBitGotoRotUp;
                }
            }

            if (Input.GetAxis("Horizontal") > 0.01f)
            {
                angleOfAttackDeg += aileronPower * multi * reducePowerAtNormal;
                if (MovingBit != null)
                {
                    MovingBit.transform.localPosition -= movingBitGotoPos;
                    MovingBit.transform.localRotation = movingBitGotoRotDown;
                }
            }
        }

        if (rightWing)
        {
            if (Input.GetAxis("Horizontal") < -0.01f)
            {
                angleOfAttackDeg += aileronPower * multi * reducePowerAtNormal;
            }

            if (Input.GetAxis("Horizontal") > 0.01f)
            {
                angleOfAttackDeg -= aileronPower * multi * reducePowerAtNormal;
            }
        }

        if (rudder)
        {
            if (Input.GetAxis("Rudder") < -0.01f)
            {
                angleOfAttackDeg -= rudderPower * multi * reducePowerAtNormal;
            }

            if (Input.GetAxis("Rudder") > 0.01f)
            {
                angleOfAttackDeg += rudderPower * multi * reducePowerAtNormal;
            }
        }

        // Every surface reads the key on its own, and GetKeyDown in FixedUpdate can be missed or
        // seen twice depending on frame timing.
        if (Input.GetKeyDown("p"))
        {
            if (!printing)
            {
                printing = true;
            }
            else
            {
                printing = false;
            }
        }

    }

	/// <summary>
	/// Pushes the parent rigidbody at this gameObject's position with the lift force,
	/// from the lift coefficient, air density, forward speed squared and wing area.
	/// </summary>
	private void ComputeLift(float speed)
	{
		//multiplies lift coef by speed squared and wing density, then by area
		float airSpeedSquared = speed * speed;
		lift = liftCoef * (density * airSpeedSquared / 2) * wingSurface;

        // Only positive lift is capped; negative lift has no limit.
        if (lift > 7500)
        {
            lift = 7500;
        }

        if (leftSideRoot || rightSideRoot)
        {
            if (leftSideRoot)
            {

                // A root surface loses lift with sideslip toward its own side: the multiplier is 1
                // - |slip| / 25, clamped to 0..1, so -12.5 degrees gives 0.5.
                if (sideSlipDeg < 0)
                {
                    float fuselageMultiLeft = sideSlipDeg / 25f;

                    fuselageMultiLeft = 1f + fuselageMultiLeft;

                    //limits multiplier down to a min of 0
                    if (fuselageMultiLeft < 0) fuselageMultiLeft = 0;

                    //limits multiplier up to a max of 1
                    if (fuselageMultiLeft > 1) fuselageMultiLeft = 1;

                    lift *= fuselageMultiLeft;
                }
            } else {

                    if (sideSlipDeg > 0)
                    {
                        float fuselageMultiRight = sideSlipDeg / 25f;

                        fuselageMultiRight = 1f - fuselageMultiRight;

                        //limits multiplier down to a min of 0
                        if (fuselageMultiRight < 0) fuselageMultiRight = 0;

                        //limits multiplier up to a max of 1
                        if (fuselageMultiRight > 1) fuselageMultiRight = 1;

                        lift *= fuselageMultiRight;
                    }
            }
        }

        //creates a vector representing lift
        Vector3 liftVector = transform.TransformDirection(new Vector3(0, 1, 0) * lift);

        //rotates by angle of Attack
        Vector3 liftVectorAoaConsider = Quaternion.AngleAxis(angleOfAttackDeg, transform.right) * liftVector;



        //applies force
        parentRB.AddForceAtPosition(liftVectorAoaConsider, transform.position, ForceMode.Force);

        if (debug)
        {
            Debug.Log(gameObject + "velocity = " + forwardSpeed);
            Debug.Log(gameObject + "lift = " + lift);
            Debug.Log(gameObject + "Coef = " + liftCoef);
            Debug.DrawLine(transform.position, transform.position + (liftVectorAoaConsider.normalized * 5f), Color.blue);
        }
	}

	/// <summary>
	/// Pushes the parent rigidbody at this gameObject's position opposite to its velocity,
	/// from the drag coefficient, air density, airspeed squared and wing area.
	/// </summary>
	private void ComputeDrag(Vector3 localVelocity)
	{

        //multiplies drag coef by speed squared and wing density, then by area
        float airSpeed = localVelocity.magnitude;


        drag = dragCoef * (density * (airSpeed * airSpeed) / 2) * wingSurface;

        //drag is always applied as a positive magnitude
        drag = Mathf.Abs(drag);

        //converts the local velocity into world space
        Vector3 dragVector = transform.TransformDirection(localVelocity);

        // At zero velocity normalized is zero, so no drag is applied.
        dragVector = -dragVector.normalized;
        dragVector *= drag;


        if (debug)
        {
            Debug.Log(gameObject + "dragcoef = " + dragCoef);
            Debug.Log(gameObject + "drag = " + drag);
            Debug.DrawLine(transform.position, transform.position + (dragVector * 5f), Color.red);
        }

        //Apply drag force
        parentRB.AddForceAtPosition(dragVector, transform.position, ForceMode.Force);


	}

    void PrintData()
    {

        // A null name still passes this check and logs to TestLogs/.txt; the folder must exist or
        // the writer throws.
        if (LogFileName != string.Empty)
        {
            string location = "TestLogs/" + LogFileName + ".txt";
            // Opened in append mode, so logs from earlier runs are kept.
            StreamWriter writer = new StreamWriter(location, true);

            writer.WriteLine("-------------------------------");
            writer.WriteLine(name);
            writer.WriteLine(Time.time.ToString());
            writer.WriteLine("Altitude:         " + altitude);
            writer.WriteLine("Angle of Attack:  " + angleOfAttackDeg);
            writer.WriteLine("SideSlip:         " + sideSlipDeg);
            writer.WriteLine("Forward Speed:    " + forwardSpeed);
            writer.WriteLine("Velocity:         " + localVelocity.magnitude);
            writer.WriteLine("Lift Coefficient: " + liftCoef);
            writer.WriteLine("Lift Force:       " + lift);
            writer.WriteLine("Drag Coefficient: " + dragCoef);
            writer.WriteLine("Drag Force:       " + drag);

            if (Input.GetAxis("Vertical") < -0.01f)
            {
                // Negative Vertical is logged as pitching up, matching the elevator's negative
                // deflection.
                writer.WriteLine("Pitching Up");
            }

            if (Input.GetAxis("Vertical") > 0.01f)
            {
                writer.WriteLine("Pitching Down");
            }

            if (Input.GetAxis("Horizontal") < -0.01f)
            {
                writer.WriteLine("Rolling Left");
            }

            if (Input.GetAxis("Horizontal") > 0.01f)
            {
                writer.WriteLine("Rolling Right");
            }

            if (Input.GetAxis("Rudder") < -0.01f)
            {
                writer.WriteLine("Yawing Left");
            }

            if (Input.GetAxis("Rudder") > 0.01f)
            {
                writer.WriteLine("Yawing Right");
            }

            writer.Close();
        }


        
    }
}
