/*
 * Predicts a ballistic path under UnityEngine.Physics.gravity and stores the sampled positions in
 * m_TrajectoryPos. Awake sizes that buffer from the chosen end condition, and OnDrawGizmos draws
 * it as a polyline. Each PredictPhysic overload steps constant-acceleration kinematics until a
 * frame count, a time or a ConditionCheck delegate stops it, then fills the rest of the buffer
 * with the last position. When Predict is on, FixedUpdate reruns the prediction every physics step
 * from the transform and WantedVelocity. PredictVelocityNeeded and PredictVelocityAndSlopeNeeded
 * search for a launch speed that lands near TargetPosition and write it back into WantedVelocity.
 */
using UnityEngine;
using JalbeVio;
namespace JalbeVio.Physics
{
[AddComponentMenu("FenmetraTools/Physics/PhysicPredictionComponent")]
public class PhysicPredictionComponent : IxteFen
{

    /// <summary>
    /// Chooses both the buffer size in Awake and the stop test FixedUpdate uses. FixedUpdate has no
    /// case for Custom, so in that mode only the public methods fill the buffer.
    /// </summary>
    public enum EDefaultEndCondition
    {
        Custom,
        DefinedFrame,
        DefinedTime,
        FromTimeToTime,
        YUnderZero,
        YUnderOriginY,
        XAfterTargetPosX,
        ZAfterTargetPosZ
    }
	#region Public Variables
	/// <summary>
	/// Most settings expose setters only; TrajectoryPos and ComputedVelocity are the values that
	/// can be read back.
	/// </summary>
	public Color 					Color					{set{m_Color = value;}}
	public int						TryCount				{set{m_Tries = value;}}
	public float					Tolerance				{set{m_Tolerance = value;}}
	public Vector3[]				TrajectoryPos			{get{return m_TrajectoryPos;}}
	public Vector3					ComputedVelocity		{get{return m_ComputedVelocity;}}
	public Vector3					WantedVelocity			{set{m_WantedVelocity = value;}}
	public Vector3					TargetPosition			{set{m_TargetPos = value;}}
	public int						MaxFrameCount			{set{m_MaxFrameCount = value;}}
	public bool						Predict					{set{m_Predict = value;}}
	public bool						DrawGizmo				{set{m_DrawGizmo = value;}}
	public int						DefinedFrame			{set{m_DefinedFrame = value;}}
	public float					DefinedTime				{set{m_DefinedTime = value;}}
	public float					StartDefinedTime		{set{m_StartDefinedTime = value;}}
	public EDefaultEndCondition		DefaultEndCondition		{set{m_DefaultCondition = value;}}
    public ConditionCheck           ConditionToCheck        {set{m_ConditionCheck = value;}}
	#endregion

	#region Private/Protected Variables
	/// <summary>
	/// Hard cap on search iterations, applied even when TryCount is set higher.
	/// </summary>
	private const	int						c_MaxTries					= 200;
	/// <summary>
	/// Set at the start of each condition-driven prediction; YUnderOriginY, XAfterTargetPosX and
	/// ZAfterTargetPosZ compare against it.
	/// </summary>
	private			Vector3					m_InitialPosition		    = Vector3.zero;
	private			Vector3[]				m_TrajectoryPos;
	private			Vector3					m_ComputedVelocity		    = Vector3.zero;
	private			Vector3					m_TargetPos				    = Vector3.zero;
    private			ConditionCheck		    m_ConditionCheck;

    #region Serialized for unity convenience
	[SerializeField]	private			int						m_Tries			   			= 25;
	/// <summary>
	/// The velocity search stops once the predicted end point is within this distance of the
	/// target.
	/// </summary>
	[SerializeField]	private			float					m_Tolerance		    		= 0.075f;
	[SerializeField]	private			int						m_MaxFrameCount			= 300;
	[SerializeField]	private			int						m_DefinedFrame			= 200;
	[SerializeField]	private			float					m_DefinedTime				= 10f;
	[SerializeField]	private			float					m_StartDefinedTime			= 20f;
	[SerializeField]	private			Vector3				    m_WantedVelocity			= Vector3.zero;
	[SerializeField]	private			bool					m_Predict					= false;
	[SerializeField]	private			bool					m_DrawGizmo					= false;
    [SerializeField]	private		    EDefaultEndCondition	m_DefaultCondition		= EDefaultEndCondition.DefinedFrame;
	[SerializeField]	private		    Color					m_Color						= Color.red;
	#endregion
	#endregion

	#region Public Functions
	/// <summary>
	/// Uses &lt;=, so a start at or below y = 0 ends the prediction before the first step and
	/// leaves the whole buffer at the start position.
	/// </summary>
	public bool YUnderZero(Vector3 position, Vector3 velocity, float timeElapsed)
	{
		if(position.y <= 0)
			return true;
		
		return false;
	}
	/// <summary>
	/// Strict &lt; lets the path start at origin height and stop only once it drops below that
	/// height.
	/// </summary>
	public bool YUnderOriginY(Vector3 position, Vector3 velocity, float timeElapsed)
	{
		if(position.y < m_InitialPosition.y)
			return true;
		
		return false;
	}
	public bool DefinedFrameExceeded(Vector3 position, Vector3 velocity, float timeElapsed)
	{
		// Callers pass steps × Time.fixedDeltaTime, so rounding recovers the step count; for
		// example, 0.6 s at 0.02 s per step gives 30.
		int roundedFrameCount = Mathf.RoundToInt(timeElapsed/Time.fixedDeltaTime);
		
		if(roundedFrameCount >= m_DefinedFrame)
			return true;
		
		return false;
	}
	public bool DefinedTimedElapsed(Vector3 position, Vector3 velocity, float timeElapsed)
	{
		if(timeElapsed >= m_DefinedTime)
			return true;
		
		return false;
	}
	public bool XAfterTargetPosX(Vector3 position, Vector3 velocity, float timeElapsed)
	{
		float val;
		float compareTo;
		
		// The direction of travel decides the test. Starting left of the target (x 0 toward 5), it
		// stops when x reaches at least 5; starting right of it, it stops when x drops to 5 or
		// below.
		if(m_InitialPosition.x < m_TargetPos.x)
		{
			val = position.x;
			compareTo = m_TargetPos.x;
		}
		else
		{
			val = m_TargetPos.x;
			compareTo = position.x;
		}
		
		if(val >= compareTo)
			return true;
		
		return false;
	}
	public bool ZAfterTargetPosZ(Vector3 position, Vector3 velocity, float timeElapsed)
	{
		float val;
		float compareTo;
		
		// Same rule as XAfterTargetPosX, applied on the z axis.
		if(m_InitialPosition.z < m_TargetPos.z)
		{
			val = position.z;
			compareTo = m_TargetPos.z;
		}
		else
		{
			val = m_TargetPos.z;
			compareTo = position.z;
		}
		
		if(val >= compareTo)
			return true;
		
		return false;
	}
	#endregion

	#region Protected Functions
	/// <summary>
	/// Allocates the buffer once per component. Changing the end condition or its limits afterward
	/// does not resize it, and every prediction is clipped to this length.
	/// </summary>
	protected override void Awake ()
	{
		switch(m_DefaultCondition)
		{
			case EDefaultEndCondition.DefinedFrame:
                // One slot per step, so the default of 200 holds 200 positions.
                m_TrajectoryPos = new Vector3[m_DefinedFrame];
				break;
				
			case EDefaultEndCondition.DefinedTime:
				// For example, 10 s at a 0.02 s fixed step rounds to 500 steps, and one extra slot
				// is kept.
				int roundedFC = Mathf.RoundToInt(m_DefinedTime/Time.fixedDeltaTime);
                m_TrajectoryPos = new Vector3[roundedFC+1];
				break;
				
			case EDefaultEndCondition.FromTimeToTime:
				// Counts the steps between the start and end times; start 2 s and end 10 s at 0.02
				// s gives 500 − 100 = 400, plus one slot.
				int roundedFC2 = Mathf.RoundToInt(m_DefinedTime/Time.fixedDeltaTime);
				roundedFC2 -= Mathf.RoundToInt(m_StartDefinedTime/Time.fixedDeltaTime);
                m_TrajectoryPos = new Vector3[roundedFC2+1];
				break;
				
			case EDefaultEndCondition.Custom:
			case EDefaultEndCondition.YUnderZero:
			case EDefaultEndCondition.YUnderOriginY:
			case EDefaultEndCondition.XAfterTargetPosX:
			case EDefaultEndCondition.ZAfterTargetPosZ:
                // Open-ended conditions take the MaxFrameCount cap as their length.
                m_TrajectoryPos = new Vector3[m_MaxFrameCount];
				break;
				
			default:
				break;
		}
	}
	protected override void FixedUpdate()
	{
        // Runs a fresh prediction every physics step, so the drawn path follows the object as it
        // moves or as WantedVelocity changes.
        if(m_Predict)
		{
            switch(m_DefaultCondition)
            {
                case EDefaultEndCondition.DefinedFrame:
                    PredictPhysic(transform.position, m_WantedVelocity, new ConditionCheck(DefinedFrameExceeded));
                    break;

                case EDefaultEndCondition.DefinedTime:
                    PredictPhysic(transform.position, m_WantedVelocity, new ConditionCheck(DefinedTimedElapsed));
                    break;

                case EDefaultEndCondition.FromTimeToTime:
				    // Delayed variant: the first StartDefinedTime seconds are simulated but not
				    // stored.
				    PredictPhysic(transform.position, m_WantedVelocity, m_StartDefinedTime, new ConditionCheck(DefinedTimedElapsed));
                    break;

                case EDefaultEndCondition.XAfterTargetPosX:
				    PredictPhysic(transform.position, m_WantedVelocity, new ConditionCheck(XAfterTargetPosX));
                    break;

                case EDefaultEndCondition.YUnderOriginY:
				    PredictPhysic(transform.position, m_WantedVelocity, new ConditionCheck(YUnderOriginY));
                    break;

                case EDefaultEndCondition.YUnderZero:
				    PredictPhysic(transform.position, m_WantedVelocity, new ConditionCheck(YUnderZero));
                    break;

                case EDefaultEndCondition.ZAfterTargetPosZ:
				    PredictPhysic(transform.position, m_WantedVelocity, new ConditionCheck(ZAfterTargetPosZ));
                    break;

                default:
                    break;
            }
		}
	}
    void OnDrawGizmos()
    {
        if(m_DrawGizmo && m_TrajectoryPos != null)
        {
            Gizmos.color = m_Color;
            // Draws Length − 1 segments between consecutive samples; trailing samples padded with
            // the final position collapse to zero-length lines.
            for(int i = 0; i < m_TrajectoryPos.Length-1; ++i)
            {
                Gizmos.DrawLine(m_TrajectoryPos[i], m_TrajectoryPos[i+1]);
            }
            Gizmos.color = Color.white;
        }
    }
	#endregion

    #region Private Functions
    /// <summary>
    /// Bounded by MaxFrameCount, clipped to the buffer length. It also overwrites the drawn path
    /// with each search try.
    /// </summary>
    private Vector3 PredictPhysicForVelocityPrediction(Vector3 position, Vector3 velocity, ConditionCheck ConditionCheck)
    {
        Vector3 accel = UnityEngine.Physics.gravity;
        Vector3 newVelo;
        Vector3 veloTimesDeltaT;
		Vector3 productVec;
		// Each step advances by Time.deltaTime while elapsed time is counted in
		// Time.fixedDeltaTime; when called from FixedUpdate, Unity returns the fixed step for
		// both.
		float dt				= Time.deltaTime;
		float dtSq				= dt*dt;
		int frameCount			= 0;
		// Clipped to the buffer so a MaxFrameCount larger than the array cannot index past its
		// end.
		int max					= Mathf.Min(m_MaxFrameCount, m_TrajectoryPos.Length);
		m_InitialPosition		= position;

		// The condition is tested before every step, including on the start position, and receives
		// elapsed time as steps × fixedDeltaTime.
		while(ConditionCheck(position, velocity, frameCount*Time.fixedDeltaTime) == false && frameCount < max)
		{
			// Physics Kinematics Formulae for prediction
            newVelo 			= accel;
            // Constant-acceleration step: p += v·dt + ½·g·dt², then v += g·dt. With g.y = −9.81,
            // dt = 0.02 and v.y = 10, y rises by 0.198038 and v.y drops to 9.8038.
            veloTimesDeltaT 	= velocity * dt;
            productVec = newVelo * dtSq;
            productVec *= 0.5f;
            veloTimesDeltaT += productVec;
			position += veloTimesDeltaT;
			velocity += newVelo * dt;
            m_TrajectoryPos[frameCount] = position;
			frameCount++;
		}
		// Pads the remaining slots with the end point so the drawn path carries no samples from an
		// earlier run.
		while(frameCount < max)
        {
            m_TrajectoryPos[frameCount] = position;
            frameCount++;
        }

        // The velocity search measures this returned end point against the target.
        return position;
    }
    /// <summary>
    /// An int argument binds to this overload; pass a float such as 2f to reach the seconds
    /// overload instead. This overload does not update m_InitialPosition.
    /// </summary>
    public void PredictPhysic(Vector3 position, Vector3 velocity, int frameCount)
    {
        Vector3 accel = UnityEngine.Physics.gravity;
        Vector3 newVelo;
        Vector3 veloTimesDeltaT;
		Vector3 productVec;
        float dt		        = Time.deltaTime;
        float dtSq		        = dt*dt;
        int i;
        int max = m_TrajectoryPos.Length;
		
        // Stops after frameCount steps or at the buffer end, whichever comes first.
        for(i = 0; i < frameCount && i < max; ++i)
		{
			// Physics Kinematics Formulae for prediction
            newVelo 			= accel;
            veloTimesDeltaT 	= velocity * dt;
            productVec = newVelo * dtSq;
            productVec *= 0.5f;
            veloTimesDeltaT += productVec;
			position += veloTimesDeltaT;
			velocity += newVelo * dt;
            m_TrajectoryPos[i] = position;
		}
		while(i < max)
        {
            m_TrajectoryPos[i] = position;
            ++i;
        }
    }
    public void PredictPhysic(Vector3 position, Vector3 velocity, ConditionCheck conditionCheck)
    {
        Vector3 accel = UnityEngine.Physics.gravity;
        Vector3 newVelo;
        Vector3 veloTimesDeltaT;
		Vector3 productVec;
        float dt		        = Time.deltaTime;
        float dtSq		        = dt*dt;
        int i = 0;
        int max = m_TrajectoryPos.Length;
		
        m_InitialPosition = position;
        // The step index doubles as the buffer index, so the loop ends at the buffer end even if
        // the condition never becomes true.
        while(conditionCheck(position, velocity, (i)*Time.fixedDeltaTime) == false && i < max)
		{
			// Physics Kinematics Formulae for prediction
            newVelo 			= accel;
            veloTimesDeltaT 	= velocity * dt;
            productVec = newVelo * dtSq;
            productVec *= 0.5f;
            veloTimesDeltaT += productVec;
			position += veloTimesDeltaT;
			velocity += newVelo * dt;
            m_TrajectoryPos[i] = position;
            ++i;
		}
		while(i < max)
        {
            m_TrajectoryPos[i] = position;
            ++i;
        }
    }
    public void PredictPhysic(Vector3 position, Vector3 velocity, float delay, ConditionCheck conditionCheck)
    {
        // For example, a 20 s delay at 0.02 s steps simulates 1000 steps that are not recorded
        // before recording starts.
        int numOfFrames = Mathf.RoundToInt(delay/ Time.fixedDeltaTime);
        m_InitialPosition = position;
        Vector3 accel = UnityEngine.Physics.gravity;
        Vector3 newVelo;
        Vector3 veloTimesDeltaT;
		Vector3 productVec;
        float dt		        = Time.deltaTime;
        float dtSq		        = dt*dt;
        int i = 0;
        int max = m_TrajectoryPos.Length;
		
		for(i = 0; i < numOfFrames; ++i)
		{
			// Physics Kinematics Formulae for prediction
            newVelo 			= accel;
            veloTimesDeltaT 	= velocity * dt;
            productVec = newVelo * dtSq;
            productVec *= 0.5f;
            veloTimesDeltaT += productVec;
			position += veloTimesDeltaT;
			velocity += newVelo * dt;
		}
		
        // The index restarts at 0, so the condition's elapsed time counts only from the end of the
        // delay.
        for(i = 0; conditionCheck(position, velocity, (i)*Time.fixedDeltaTime) == false && i < max; ++i)
		{
			// Physics Kinematics Formulae for prediction
            newVelo 			= accel;
            veloTimesDeltaT 	= velocity * dt;
            productVec = newVelo * dtSq;
            productVec *= 0.5f;
            veloTimesDeltaT += productVec;
			position += veloTimesDeltaT;
			velocity += newVelo * dt;
            m_TrajectoryPos[i] = position;
		}
		while(i < max)
        {
            m_TrajectoryPos[i] = position;
            ++i;
        }
    }
    public void PredictPhysic(Vector3 position, Vector3 velocity, float timeInSeconds)
    {
        // Seconds are converted to whole fixed steps; 1.5 s at 0.02 s becomes 75 steps, further
        // clipped to the buffer length.
        int numOfFrames = Mathf.RoundToInt(timeInSeconds/ Time.fixedDeltaTime);
        Vector3 accel = UnityEngine.Physics.gravity;
        Vector3 newVelo;
        Vector3 veloTimesDeltaT;
		Vector3 productVec;
        float dt		        = Time.deltaTime;
        float dtSq		        = dt*dt;
        int i;
        int max = m_TrajectoryPos.Length;
		
        for(i = 0; i < numOfFrames && i < max; ++i)
		{
			// Physics Kinematics Formulae for prediction
            newVelo 			= accel;
            veloTimesDeltaT 	= velocity * dt;
            productVec = newVelo * dtSq;
            productVec *= 0.5f;
            veloTimesDeltaT += productVec;
			position += veloTimesDeltaT;
			velocity += newVelo * dt;
            m_TrajectoryPos[i] = position;
		}

        while(i < max)
        {
            m_TrajectoryPos[i] = position;
            ++i;
        }
    }
    /// <summary>
    /// Searches for a speed along the given direction that makes the condition-bounded path end
    /// near m_TargetPos. ConditionToCheck and TargetPosition must be set first, because every try
    /// runs PredictPhysicForVelocityPrediction with m_ConditionCheck. The direction is used as
    /// given, so its length scales every tried speed.
    /// </summary>
    public void PredictVelocityNeeded(Vector3 originPos, Vector3 direction)
    {
        Vector3		testVelocity		= Vector3.zero;
        Vector3		newPos				= Vector3.zero;
		Vector3		targetToPoint 		= m_TargetPos - newPos;
        float		min					= 0;
        float		max					= 0;
        float		bestRand			= 0;
        float		lowDiff				= (m_TargetPos - originPos).magnitude;
        int 		tryTimes 			= 0;	
        float		rand				= 0;
        float 		currentDiff			= (m_TargetPos - newPos).magnitude;

		// The initial bracket spans half to three times the straight-line distance; a target 10
		// away gives [5, 30], and the first guess is random inside it.
		min = lowDiff/2.0f;
		max = lowDiff*3.0f;
		rand = Random.Range(min, max);
        bestRand = rand;

        testVelocity = direction * rand;
        newPos = PredictPhysicForVelocityPrediction(originPos, testVelocity, m_ConditionCheck);
        targetToPoint = m_TargetPos - newPos;
        currentDiff = targetToPoint.magnitude;
		Vector3 targetPosToOrgPos = (m_TargetPos - originPos);
		Vector3 newPosToOrgPos = (newPos - originPos);
        // Positive when the path ends farther from the origin than the target is, which the loop
        // treats as an overshoot.
        float sign = newPosToOrgPos.magnitude - targetPosToOrgPos.magnitude;

        while(tryTimes < m_Tries && tryTimes < c_MaxTries && targetToPoint.magnitude > m_Tolerance)
        {
            // Bisection: an overshoot lowers the upper bound to the current guess, and otherwise
            // the lower bound rises to it. From [5, 30] with a guess of 20 that overshoots, the
            // next guess is 12.5.
            if(sign > 0)
			{
	           	max = rand;
                rand = min + (max-min)/2;
			}
			else
			{
	           	min = rand;
                rand = min + (max-min)/2;
			}
            testVelocity = direction * rand;
            newPos = PredictPhysicForVelocityPrediction(originPos, testVelocity, m_ConditionCheck);
            targetToPoint = m_TargetPos - newPos;
            // currentDiff holds the previous try's miss, so bestRand is replaced whenever a try
            // improves on the one just before it.
            if(targetToPoint.magnitude < currentDiff)
            { 
                bestRand = rand; 
            }
            targetPosToOrgPos = (m_TargetPos - originPos);
            newPosToOrgPos = (newPos - originPos);
            sign = newPosToOrgPos.magnitude - targetPosToOrgPos.magnitude;
            currentDiff = targetToPoint.magnitude;
            tryTimes++;
        }

        // Writing the result into WantedVelocity makes later predictions in FixedUpdate use it.
        m_ComputedVelocity = direction * bestRand;
		m_WantedVelocity = m_ComputedVelocity;
    }
    /// <summary>
    /// Works like PredictVelocityNeeded, but the direction starts as the unit vector from origin to
    /// target and its vertical part is nudged between tries.
    /// </summary>
    public void PredictVelocityAndSlopeNeeded(Vector3 originPos)
    {
        Vector3		testVelocity		= Vector3.zero;
        Vector3		newPos				= Vector3.zero;
        Vector3		newDir				= m_TargetPos - originPos;
        float		min					= 0;
        float		max					= 0;
        float		bestRand			= 0;
        float		lowDiff				= (m_TargetPos - originPos).magnitude;
        int 		tryTimes 			= 0;	
        float		rand				= 0;
        Vector3		targetToPoint 		= m_TargetPos - newPos;
        float 		currentDiff			= (m_TargetPos - newPos).magnitude;
        Vector3 	origDir				= newDir.normalized;

        newDir = origDir;

        min = lowDiff/2.0f;
        max = lowDiff*3.0f;
        rand = Random.Range(min, max);
        bestRand = rand;

        testVelocity = newDir * rand;
        newPos = PredictPhysicForVelocityPrediction(originPos, testVelocity, m_ConditionCheck);
        targetToPoint = m_TargetPos - newPos;
        currentDiff = targetToPoint.magnitude;
        Vector3 targetPosToOrgPos = (m_TargetPos - originPos);
        Vector3 newPosToOrgPos = (newPos - originPos);
        float sign = newPosToOrgPos.magnitude - targetPosToOrgPos.magnitude;

        while(tryTimes < m_Tries && tryTimes < c_MaxTries && targetToPoint.magnitude > m_Tolerance)
        {
			// When the last try missed vertically by more than 0.3, a tenth of that miss is added
			// to the direction's y; ending 2 below the target raises y by 0.2. The direction is
			// not renormalised, so this also changes the effective speed.
			if(targetToPoint.y > 0.3f || targetToPoint.y < -0.3f)
				newDir.y += targetToPoint.y * 0.1f;
			
            if(sign > 0)
			{
	           	max = rand;
                rand = min + (max-min)/2;
			}
			else
			{
	           	min = rand;
                rand = min + (max-min)/2;
			}

            testVelocity = newDir * rand;
            newPos = PredictPhysicForVelocityPrediction(originPos, testVelocity, m_ConditionCheck);
            targetToPoint = m_TargetPos - newPos;
            if(targetToPoint.magnitude < currentDiff)
            { 
                bestRand = rand; 
            }
            targetPosToOrgPos = (m_TargetPos - originPos);
            newPosToOrgPos = (newPos - originPos);
            sign = newPosToOrgPos.magnitude - targetPosToOrgPos.magnitude;
            currentDiff = targetToPoint.magnitude;
            tryTimes++;
        }

        // The result pairs bestRand with the direction as last adjusted.
        m_ComputedVelocity = newDir * bestRand;
        m_WantedVelocity = m_ComputedVelocity;
    }
    #endregion

        /// <summary>
        /// Stop test for a prediction: returning true ends stepping. timeElapsed is the number of
        /// steps taken × Time.fixedDeltaTime.
        /// </summary>
        public delegate bool ConditionCheck (Vector3 position, Vector3 velocity, float timeElapsed);

}
}
