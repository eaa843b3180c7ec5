/*
 * Goal trigger zone that reports hits by non-trigger colliders on layers 17, 18 or 19 to its
 * field. It builds geometry from post transforms found by name: a centre, a 7-unit zone, box
 * bounds, an inside test and corner lookups. The field sets Field and DataTable and calls
 * Initialize through RegisterGoal.
 */
using UnityEngine;
using JalbeVio;

namespace Metegol.Field
{
  public class GoalME : IxteFen
  {
    private const float c_SqrGoalRadius = 49.0f; // radius of 7 meter
    public const float c_GoalZoneX = 6.5f;
    public const float c_GoalZoneZ = 5.5f;

    private DataTable m_DataTable;
    private Metegol.Field.IField m_Field;
    private Vector3 m_GoalCenter = Vector3.zero;
    private Vector3 m_GoalCircleCenter = Vector3.zero;
    private Transform m_LeftPost;
    private Transform m_RightPost;
    private Transform m_TopPost;
    private Vector3 m_MinBounds = Vector3.zero;
    private Vector3 m_MaxBounds = Vector3.zero;
    private bool m_IsLeftSide;

    public Transform PenaltySpot { get { return this.Field.PenaltySpot; } }

    protected void OnTriggerEnter(Collider collider)
    {
      if (!collider.isTrigger)
      {
        if (collider.gameObject.layer == 17 || collider.gameObject.layer == 18 || collider.gameObject.layer == 19)
        {
          // The field is only notified when a DataTable has been handed over and IsValid passes.
          if (m_DataTable.IsValid("GoalME.DataTable"))
            m_Field.GoalTriggered(this);
        }
      }
    }

    public void Initialize()
    {
      // Posts are searched under the grandparent when one exists, otherwise under the parent.
      Transform goalTransform = transform.parent;
      if (goalTransform != null && goalTransform.parent != null)
        goalTransform = goalTransform.parent;

      m_LeftPost = Finder.FindTransformC(goalTransform, "GoalLeft", false);
      m_LeftPost.IsValid("GoalLeft doesn't exist");
      m_RightPost = Finder.FindTransformC(goalTransform, "GoalRight", false);
      m_RightPost.IsValid("GoalRight doesn't exist");
      m_TopPost = Finder.FindTransformC(goalTransform, "GoalTop", false);
      m_TopPost.IsValid("GoalTop doesn't exist");

      // The centre is the midpoint of the two posts; for example, posts at (30,0,-3) and (30,0,3)
      // give (30,0,0). The circle centre is shifted 1.5 along -x.
      m_GoalCenter = (m_LeftPost.transform.position + m_RightPost.transform.position) / 2.0f;
      m_GoalCircleCenter = m_GoalCenter + (Vector3.left * 1.5f);
      // The box spans x ±5.5 around the centre, z from centre minus 6.5 up to the centre, and y
      // from 0 to the top post height.
      m_MinBounds = new Vector3(Position.x - c_GoalZoneZ, 0.0f, Position.z - c_GoalZoneX);
      m_MaxBounds = new Vector3(Position.x + c_GoalZoneZ, m_TopPost.position.y, Position.z);
    }

    /// <summary>
    /// The check is strict: the point must lie closer than 7 units to the centre.
    /// IsInGoalKeeperZone applies the same test.
    /// </summary>
    public bool IsInCenterReceiveZone(Vector3 position)
    {
      float sqrMagnitude = (position - Position).sqrMagnitude;
      return sqrMagnitude < c_SqrGoalRadius;
    }

    public bool IsInGoalKeeperZone(Vector3 pt)
    {
      float sqrMagnitude = (pt - Position).sqrMagnitude;
      if (sqrMagnitude < c_SqrGoalRadius)
        return true;
      return false;
    }

    /// <summary>
    /// A point is inside when its x lies between the posts, its y is not above the top post, and
    /// its z is at or beyond the top post's z.
    /// </summary>
    public bool IsPointInside(Vector3 pt)
    {
      if (pt.x >= Mathf.Min(LeftPost.x, RightPost.x) && pt.x <= Mathf.Max(LeftPost.x, RightPost.x)
       && pt.y <= TopPost.y && pt.z >= TopPost.z)
      {
        return true;
      }

      return false;
    }

    protected void OnDrawGizmos()
    {
      // Draws only in play mode with the debug flag on; the circle is drawn around the shifted
      // circle centre, not around Position.
      if (!Application.isPlaying)
        return;

      if (DebugComponent_AI.DisplayGoal)
      {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(m_GoalCircleCenter, 7.0f);
        Gizmos.DrawLine(m_LeftPost.position, m_RightPost.position);
        Gizmos.color = Color.white;
      }
    }

    public Vector3 Position { get { return m_GoalCenter; } }
    public DataTable DataTable { set { m_DataTable = value; } }
    public Vector3 LeftPost { get { return m_LeftPost.position; } }
    public Vector3 MinZoneBounds { get { return m_MinBounds; } }
    public Vector3 MaxZoneBounds { get { return m_MaxBounds; } }
    public Vector3 RightPost { get { return m_RightPost.position; } }
    public Vector3 TopPost { get { return m_TopPost.position; } }
    public IField Field { get { return m_Field; } set { m_Field = value; } }
    public bool IsLeftSide { get { return m_IsLeftSide; } }

    public Vector3 GetLeftSideCorner()
    {
      // When IsLeftSide is set, this returns the bottom-left corner with z mirrored; otherwise it
      // returns the top-right corner. GetRightSideCorner mirrors this choice.
      if (m_IsLeftSide)
        return new Vector3(m_Field.BottomLeftCorner.position.x, m_Field.BottomLeftCorner.position.y, -m_Field.BottomLeftCorner.position.z);
      else
        return m_Field.TopRightCorner.position;
    }

    public Vector3 GetRightSideCorner()
    {
      if (m_IsLeftSide)
        return m_Field.BottomLeftCorner.position;
      else
        return new Vector3(m_Field.TopRightCorner.position.x, m_Field.TopRightCorner.position.y, -m_Field.TopRightCorner.position.z);
    }
  }
}
