/*
 * Spawns leaf objects at random intervals at the start of a B-spline and moves each one along it
 * every frame until it passes the curve's end, where it is destroyed. Start resolves the spline
 * from m_SplineToCompute, registers on the Physic pause layer and draws the first wait. Update
 * counts that wait down and calls CreateLeaf when it expires. CreateLeaf adds a leaf with random
 * scale and speed and draws the next wait. Update then advances every leaf and rebuilds the list.
 * While paused, Update does nothing, so the timer and all leaves freeze.
 */
using UnityEngine;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Spline;
using JalbeVio.Pause;

/// <summary>
/// Script Describing the behaviour of falling leaves.
/// </summary>
public class GutterLeaves : IxteFen, IPausable
{
    #region Fields
    /// <summary>
    /// Private and not serialized by Unity, so it starts null and is filled in Start or
    /// OnDrawGizmos; while it is null, Update creates and moves no leaves.
    /// </summary>
    BSpline			m_SplineToFollow			= null;
    public GameObject	m_SplineToCompute			= null;
    public Transform    m_ParentOfLeaves            = null;
    /// <summary>
    /// Leaves currently on the spline, each with a fixed speed and its distance along the curve;
    /// the list is replaced on every unpaused Update.
    /// </summary>
    List<SLeaf>         m_Leaves					= null;
    public Transform	m_LeafModel					= null;
    /// <summary>
    /// Seconds left until the next leaf appears; Update counts it down and RandomizeNextLeaf resets
    /// it.
    /// </summary>
    private float		m_LeafNextStartTime			= 0.0f;
    public  bool        m_DisplayOnOffMode			= false;
    /// <summary>
    /// Remembers the last display state acted on, so OnDrawGizmos only reacts when
    /// m_DisplayOnOffMode changes.
    /// </summary>
    private bool        m_IsDisplaying				= false;
    private bool		m_IsPaused					= false;
    #endregion

    #region Initialize
    //Initialize the leaf with the spline "SplineToFollow".
    //Calls the function to give the first leaf.
    protected override void Start()
    {
        base.Start();

        m_Leaves = new List<SLeaf>();

        if (m_SplineToFollow == null && m_SplineToCompute == null)
        {
            Logger.Log("Field", "No spline to follow: can't find a starting point, will use (0, 0, 0)");
        }
        else
        {
            if (m_SplineToFollow == null)
            {
                BSpline spline = m_SplineToCompute.GetComponent<BSpline>();
                // A BSpline is built only when the object has none; otherwise the existing
                // component is reused.
                if (spline == null)
                {
                    m_SplineToFollow = BSpline.CreateBSpline(m_SplineToCompute, m_SplineToCompute.transform, 10, true, true, false, true);
                }
                else
                {
                    m_SplineToFollow = spline;
                }
            }
        }


        // Pause and Resume from PauseManager on this layer toggle m_IsPaused, which gates all of
        // Update.
        Register(PauseManager.ELayer.Physic);

        // The first leaf appears only after this wait, not on the first frame.
        RandomizeNextLeaf();
    }

    #endregion

    #region Loop
    //Updates the position of each leaf currently falling.
    //Add a leaf if enough time has passed.
    protected override void Update()
    {
        base.Update();

        if (m_IsPaused == false)
        {
            if (m_SplineToFollow == null)
            {
                // This log repeats on every unpaused frame while no spline is resolved.
                Logger.Log("Field", "No spline to follow: no leaf created.");
                return;
            }

            // Example: with a wait of 12.5 s and 0.02 s frames, the leaf is created on about the
            // 625th frame.
            m_LeafNextStartTime -= Time.deltaTime;

            if (m_LeafNextStartTime <= 0.0f)
            {
                // Runs before the movement loop, so a new leaf at distance 0 is already moved in
                // the frame it appears; CreateLeaf resets the timer, so at most one leaf is added
                // per frame.
                CreateLeaf();
            }

            float distanceTraveled;
            List<SLeaf> newLeaf = new List<SLeaf>();
            List<GameObject> leavesToDelete = new List<GameObject>();

            if (m_Leaves != null)
            {
                foreach (SLeaf leaf in m_Leaves)
                {
                    // Passes the leaf's stored distance and this frame's step, speed times
                    // deltaTime, and takes the returned value as the new distance; speed 0.5 at
                    // 0.02 s frames gives a step of 0.01.
                    distanceTraveled = m_SplineToFollow.MoveAlongSpline(leaf.m_LeafObject.transform, m_InitialRotation, leaf.m_DistanceTraveled, leaf.m_LeafSpeed * Time.deltaTime, m_SmoothSpeed);

                    leaf.SetDistanceTraveled(distanceTraveled);

                    // A leaf exactly at the curve length is kept; only a leaf beyond it is
                    // removed.
                    if (distanceTraveled <= m_SplineToFollow.GetCurveLength())
                    {
                        // Leaf does not reach end of the spline => we keep it
                        newLeaf.Add(new SLeaf(leaf.m_LeafObject, leaf.m_LeafSpeed, distanceTraveled));
                    }
                    else
                    {
                        leavesToDelete.Add(leaf.m_LeafObject);
                    }

                }
            }

            m_Leaves.Clear();
            m_Leaves = newLeaf;

            if (leavesToDelete.Count != 0)
            {
                for (int i = 0; i < leavesToDelete.Count; ++i) {
                    GameObject toDestroy = leavesToDelete[i];

                    // Objects are destroyed only after every leaf has been advanced and the list
                    // has been replaced.
                    Destroy(toDestroy);
                }
            }
        }
    }
    #endregion

        #region Editor
    void OnDrawGizmos()
    {
        // Acts only when the switch changes. Turning it on resolves the spline as Start does and
        // enables its display. Turning it off drops the reference and destroys a BSpline on this
        // GameObject.
        if (m_DisplayOnOffMode == true && m_IsDisplaying == false)
        {
            m_IsDisplaying = true;

            BSpline spline = m_SplineToCompute.GetComponent<BSpline>();
            if (spline == null)
            {
                m_SplineToFollow = BSpline.CreateBSpline(m_SplineToCompute, m_SplineToCompute.transform, 10, true, true, false, true);
            }
            else
            {
                m_SplineToFollow = spline;
            }

            m_SplineToFollow.m_DisplayOnOffMode = true;
        }
        else if (m_DisplayOnOffMode == false && m_IsDisplaying == true)
        {
            m_IsDisplaying = false;
            m_SplineToFollow = null;

            DestroyImmediate(GetComponent<BSpline>());
        }

    }
    #endregion

    #region Pause
    /// <inherited from IPausable />
    public virtual object[] Pause(object layer)
    {
        // Only sets the flag; Update then skips the timer, spawning and movement.
        m_IsPaused = true;

        return null;
    }

    /// <inherited from IPausable />
    public virtual void Resume(object[] param, object layer)
    {
        m_IsPaused = false;
    }

    /// <inherited from IPausable />
    public virtual void Register(object layer)
    {
        IPausable pausable = this;
        Singleton<PauseManager>.Instance.RegisterObject(pausable, layer);
    }

    /// <inherited from IPausable />
    public virtual void Unregister()
    {
        IPausable pausable = this;
        Singleton<PauseManager>.Instance.UnregisterObject(pausable);
    }
    #endregion

    #region UtilsLeaves
    //Calculates the starting time for the next leaf.
    //Between "MinTimeBetweenLeaves" and "MaxTimeBetweenLeaves"
    private void RandomizeNextLeaf()
    {
        // With the defaults, the wait falls between 10 and 20 seconds.
        m_LeafNextStartTime = Random.Range(m_MinTimeBetweenLeaves, m_MaxTimeBetweenLeaves);
    }

    //Create a leaf at the beginning of "SplineToFollow".
    //and add it to the list of current "Leaves".
    private void CreateLeaf()
    {
        // Read at creation, so each leaf starts at the spline's current starting point.
        m_InitialPosition = m_SplineToFollow.GetStartingPoint();

        SLeaf leaf;
        GameObject newLeaf;

        Vector3 sc;
        float speed;

        if (m_LeafModel == null)
        {
            newLeaf = GameObject.CreatePrimitive(PrimitiveType.Cube);
        }
        else
        {
            Object.Instantiate(m_LeafModel);
            // The new copy is looked up by Unity's "(Clone)" name suffix.
            newLeaf = GameObject.Find(m_LeafModel.name + "(Clone)");
        }
        // Renaming here means a later Find does not match an earlier copy.
        newLeaf.name = "Leaf";

        if (m_ParentOfLeaves == null)
        {
            // Without an explicit parent, leaves become siblings of this object.
            newLeaf.transform.parent = this.transform.parent;
        }
        else
        {
            newLeaf.transform.parent = m_ParentOfLeaves;
        }

        newLeaf.transform.position = m_InitialPosition;
        // The same Euler angles are passed to MoveAlongSpline each frame.
        newLeaf.transform.Rotate(m_InitialRotation);

        sc = new Vector3();
        // Each axis is drawn separately, so a leaf's scale is not uniform; the defaults give 0.5
        // to 1 per axis.
        sc.x = Random.Range(m_MinScale.x, m_MaxScale.x);
        sc.y = Random.Range(m_MinScale.y, m_MaxScale.y);
        sc.z = Random.Range(m_MinScale.z, m_MaxScale.z);
        newLeaf.transform.localScale = sc;

        // The speed is fixed for the leaf's whole life.
        speed = Random.Range(m_MinLeafSpeed, m_MaxLeafSpeed);
        leaf = new SLeaf(newLeaf, speed, 0.0f);

        m_Leaves.Add(leaf);
        RandomizeNextLeaf();
    }
    #endregion

    #region Struct SLeaf
    /// <summary>
    /// Value type holding a leaf's object, speed and distance along the spline; Update creates a
    /// fresh copy each frame with the new distance.
    /// </summary>
    private struct SLeaf
    {
        public GameObject	m_LeafObject;
        public float		m_LeafSpeed;
        public float		m_DistanceTraveled;

        public SLeaf(GameObject leaf, float speed, float distanceTraveled)
        {
            m_LeafObject = leaf;
            m_LeafSpeed = speed;
            m_DistanceTraveled = distanceTraveled;
        }

        public void SetDistanceTraveled( float distance )
        {
            m_DistanceTraveled = distance;
        }

    }
    #endregion

    #region Fields public
    /// <summary>
    /// Tunables read by RandomizeNextLeaf and CreateLeaf, each pair used as a min and max range.
    /// </summary>
    public float m_MinTimeBetweenLeaves = 10.0f;
    public float m_MaxTimeBetweenLeaves = 20.0f;
    public float m_MinLeafSpeed = 0.2f;
    public float m_MaxLeafSpeed = 0.8f;
    private Vector3 m_InitialPosition = Vector3.zero;
    public Vector3 m_MinScale = new Vector3(0.5f, 0.5f, 0.5f);
    public Vector3 m_MaxScale = Vector3.one;
    public Vector3 m_InitialRotation = Vector3.zero;
    private float m_SmoothSpeed = 0.8f;
    #endregion
}
