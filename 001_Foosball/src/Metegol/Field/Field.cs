/*
 * Builds the play area from its child transforms and zone components, and turns trigger hits from
 * its goal and out-of-field zones into game events. Initialize must run first. It reads the corner
 * transforms into x/z bounds, hands the shared DataTable to the goal, out and in zones, registers
 * those zones with this field, and then registers the field with the pause manager. The goal and
 * out zones call back GoalTriggered and OutFieldTriggered. These pick a team id from the ball
 * holder or the last toucher, set WaitForInField, and send events through NotifierManager. The in
 * zone clears that flag again. The class also offers position helpers, and pauses and resumes the
 * child particle systems and animations.
 */
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;

namespace Metegol.Field
{
  public class Field : Sports.Field.AField<Field, IField, IFieldComponent>, IPausable, IField
  {
    private const int c_GoalsCount = 2;

    private DataTable m_DataTable;
    private GoalME m_Goals;
    private OutFieldME[] m_OutFields;
    private Transform m_BottomLeftCorner;
    private Transform m_TopRightCorner;
    private Transform m_6m;
    private ParticleSystem[] m_ParticleSystems;
    private Animation[] m_Animations;
    private PauseManager m_PauseManager;

    /// <summary>
    /// Returns false and stops early if the bounds object, the goal, or every out or in zone is
    /// missing; the field is then not registered for pause. A missing corner transform does not
    /// fail the call, and that bound keeps its previous value.
    /// </summary>
    public bool Initialize(DataTable dataTable, string name, MelvoNia.Constants.Game.ETeam eField, int maxGoalsCount)
    {
      Singleton<PauseManager>.GetInstance(ref m_PauseManager);

      Initialize();

      Transform bounds = Finder.FindTransform(transform, "MEBounds");
      if (!bounds.IsValid("Field.Bounds"))
        return false;

      m_BottomLeftCorner = Finder.FindTransform(bounds, "MEBottomLeft");
      m_TopRightCorner = Finder.FindTransform(bounds, "METopRight");
      m_6m = Finder.FindTransform(transform, "6m");
      if (m_BottomLeftCorner.IsValid("Bounds/BottomLeft"))
      {
        // Bounds are 2D: world x is stored in .x and world z in .y, so every helper below compares
        // position.z against a bound's .y.
        m_BottomLeftBound.x = m_BottomLeftCorner.position.x;
        m_BottomLeftBound.y = m_BottomLeftCorner.position.z;
      }

      if (m_TopRightCorner.IsValid("Bounds/TopRight"))
      {
        m_TopRightBound.x = m_TopRightCorner.position.x;
        m_TopRightBound.y = m_TopRightCorner.position.z;
      }
      // Example: corners at (-10,0,-5) and (10,0,5) give a field size of (20,10).
      m_FieldSize = m_TopRightBound - m_BottomLeftBound;

      gameObject.name = name;
      m_FieldName = eField.ToString();
      m_DataTable = dataTable;

      // Only the first GoalME found is used. RegisterGoal runs its Initialize before the DataTable
      // is handed over on the next line.
      GoalME goal = GetComponentInChildren<GoalME>();
      if (goal == null)
      {
        Logger.Log("Error", "Field has no goal.");
        return false;
      }
      RegisterGoal(goal);
      goal.DataTable = m_DataTable;

      OutFieldME[] outFields = GetComponentsInChildren<OutFieldME>();
      if (outFields.Length == 0)
      {
        Logger.Log("Error", "Field has no out field zone.");
        return false;
      }
      // Each out zone gets the DataTable before RegisterOutField, which calls the zone's
      // Initialize and then stores the zone by its Side.
      for (int i = 0; i < outFields.Length; i++)
      {
        outFields[i].DataTable = m_DataTable;
        RegisterOutField(outFields[i]);
      }

      InFieldME[] lineFields = GetComponentsInChildren<InFieldME>();
      if (lineFields.Length == 0)
      {
        Logger.Log("Error", "Field has no in field zone.");
        return false;
      }
      // In zones only receive the DataTable; they are neither registered nor initialized here.
      for (int i = 0; i < lineFields.Length; i++)
      {
        lineFields[i].DataTable = m_DataTable;
      }

      // Pause and Resume work on these arrays, so they rely on Initialize having reached this
      // point.
      m_ParticleSystems = GetComponentsInChildren<ParticleSystem>();
      m_Animations = GetComponentsInChildren<Animation>();

      // Registering last means a field that failed to set up is never paused.
      Register(PauseManager.ELayer.Game);
      return true;
    }

    public void RegisterGoal(GoalME goal)
    {
      m_Goals = goal;
      m_Goals.Field = this;
      m_Goals.Initialize();
    }

    /// <summary>
    /// Ignored while WaitForInField is set, so repeated goal triggers before the ball re-enters the
    /// in zone do nothing. If the current holder is a goalkeeper, or the last toucher is a
    /// goalkeeper and the last holder is also one, an OutOfField Left6m/MiddleLeft event at Goal6m
    /// with team 0 is sent instead, and the flag is not set. If the toucher is a goalkeeper and
    /// there is no last holder, or if nobody holds or touched the ball, the team stays 0.
    /// </summary>
    public void GoalTriggered(GoalME goal)
    {
      Logger.Log("Ruler", name + " - GoalTriggered - goal: " + goal.name);

      if (m_DataTable.WaitForInField)
        return;

      int teamId = 0;
      if (m_DataTable.BallHolder != null)
      {
        if (m_DataTable.BallHolder.IsGoalKeeper())
        {
          Vector3 outZonePosition = m_DataTable.Field.Goal6m.position;
          object[] param ={ MelvoNia.Constants.Game.EGameEvent.Left6m, MelvoNia.Constants.Game.EOut.MiddleLeft, teamId, outZonePosition };
          Singleton<NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.OutOfField, param);
          return;
        }
        teamId = m_DataTable.BallHolder.Team.TeamIdentifier;
      }
      else if (m_DataTable.LatestBallToucher != null)
      {
        if (m_DataTable.LatestBallToucher.IsGoalKeeper())
        {
          if (m_DataTable.LatestBallHolder != null)
          {
            if (m_DataTable.LatestBallHolder.IsGoalKeeper())
            {
              Vector3 outZonePosition = m_DataTable.Field.Goal6m.position;
              object[] param ={ MelvoNia.Constants.Game.EGameEvent.Left6m, MelvoNia.Constants.Game.EOut.MiddleLeft, teamId, outZonePosition };
              Singleton<NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.OutOfField, param);
              return;
            }
            teamId = m_DataTable.LatestBallHolder.Team.TeamIdentifier;
          }
        }
        else
        {
          teamId = m_DataTable.LatestBallToucher.Team.TeamIdentifier;
        }
      }

      // The flag is set before the Goal event goes out, so handlers of that event already see it
      // set.
      m_DataTable.WaitForInField = true;
      object[] paramGoal ={ teamId };
      Singleton<NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.Goal, paramGoal);
    }

    /// <summary>
    /// The 12-slot array is created lazily. Initialize must run before the Side index is read,
    /// because the zone's Side is computed there. Two zones with the same Side leave only the later
    /// one in the array.
    /// </summary>
    public void RegisterOutField(OutFieldME outField)
    {
      if (m_OutFields == null)
        m_OutFields = new OutFieldME[12];
      outField.Field = this;
      outField.Initialize();
      m_OutFields[(int)outField.Side] = outField;
    }

    /// <summary>
    /// There is no WaitForInField check here, because OutFieldME checks the flag before calling.
    /// The event is always Left6m at Goal6m, carrying the out zone's side. A goalkeeper holder
    /// yields team 0 only if its z is below the goal centre z plus 1. For example, with the goal at
    /// z 40, a keeper at 40.5 gives team 0, and a keeper at 41.5 makes the call return without
    /// sending anything.
    /// </summary>
    public void OutFieldTriggered(OutFieldME outField)
    {
      Logger.Log("Ruler", name + " - OutFieldTriggered - outField: " + outField.name);

      MelvoNia.Constants.Game.EGameEvent gameEvent = MelvoNia.Constants.Game.EGameEvent.Left6m;
      Vector3 outZonePosition = m_DataTable.Field.Goal6m.position;
      int teamId = 0;
      if (m_DataTable.BallHolder != null)
      {
        if (m_DataTable.BallHolder.IsGoalKeeper())
        {
          if (m_DataTable.BallHolder.Position.z < m_DataTable.Goal.Position.z + 1.0f)
          {
            teamId = 0;
          }
          else
          {
            this.LogDebug("OutField BallHolder");
            return;
          }
        }
        else
        {
          teamId = m_DataTable.BallHolder.Team.TeamIdentifier;
        }
      }
      else if (m_DataTable.LatestBallToucher != null)
      {
        if (m_DataTable.LatestBallToucher.IsGoalKeeper())
        {
          teamId = 0;
        }
        else
        {
          teamId = m_DataTable.LatestBallToucher.Team.TeamIdentifier;
        }
      }

      m_DataTable.WaitForInField = true;
      object[] param ={ gameEvent, outField.Side, teamId, outZonePosition };
      Singleton<NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.OutOfField, param);
    }

    /// <summary>
    /// Splits on z around 0 with a band of ±FieldSize.x/8. For example, a size x of 40 gives a band
    /// of 5, so z 6 is Left, z -6 is Right, and z 3 or exactly 5 is Middle.
    /// </summary>
    public MelvoNia.Constants.Game.ESide GetLSideOfPosition(Vector3 position)
    {
      float width = FieldSize.x / 8;
      float nul = 0;
      if (position.z > nul + width)
        return MelvoNia.Constants.Game.ESide.Left;
      else if (position.z < nul - width)
        return MelvoNia.Constants.Game.ESide.Right;
      else
        return MelvoNia.Constants.Game.ESide.Middle;
    }

    /// <summary>
    /// Same split on x with a band of ±FieldSize.y/8; positive x beyond the band is Right.
    /// </summary>
    public MelvoNia.Constants.Game.ESide GetVSideOfPosition(Vector3 position)
    {
      float length = FieldSize.y / 8;
      float nul = 0;
      if (position.x > nul + length)
        return MelvoNia.Constants.Game.ESide.Right;
      else if (position.x < nul - length)
        return MelvoNia.Constants.Game.ESide.Left;
      else
        return MelvoNia.Constants.Game.ESide.Middle;
    }

    /// <summary>
    /// The test is strict, so points lying exactly on a bound count as inside.
    /// </summary>
    public bool IsOutOfField(Vector3 position)
    {
      if (position.x > TopRightBound.x || position.x < BottomLeftBound.x)
        return true;
      if (position.z > TopRightBound.y || position.z < BottomLeftBound.y)
        return true;

      return false;
    }

    /// <summary>
    /// Only x and z are clamped; y passes through unchanged.
    /// </summary>
    public Vector3 ClampPositionInField(Vector3 position)
    {
      Vector3 val = position;
      val.x = Mathf.Clamp(val.x, BottomLeftBound.x, TopRightBound.x);
      val.z = Mathf.Clamp(val.z, BottomLeftBound.y, TopRightBound.y);
      return val;
    }

    /// <summary>
    /// The margin shrinks every side. For example, x bounds -10..10 with margin 2 clamp x to -8..8.
    /// </summary>
    public Vector3 ClampPositionInField(Vector3 position, float margin)
    {
      Vector3 val = position;
      val.x = Mathf.Clamp(val.x, BottomLeftBound.x + margin, TopRightBound.x - margin);
      val.z = Mathf.Clamp(val.z, BottomLeftBound.y + margin, TopRightBound.y - margin);
      return val;
    }

    /// <summary>
    /// sqrRadius is compared with squared distance, so 49 means 7 units. Only avatars whose z has the
    /// same sign as side count, and z = 0 never matches. Matches are appended to inCenterZone,
    /// which is not cleared.
    /// </summary>
    public void GetAvatarsInCenterZone(Transform spot, Avatar.IAvatar[] avatarsList, List<Avatar.IAvatar> inCenterZone, float side)
    {
      Vector3 p = spot.position;
      float sqrRadius = 49.0f;

      for (int i = 0; i < avatarsList.Length; i++)
      {
        Avatar.IAvatar avatar = avatarsList[i];
        // Null entries are logged and skipped rather than stopping the scan.
        if (avatar == null)
        {
          Logger.Log("Error", "Field.GetAvatarsInCenterZone: an avatar is null");
          continue;
        }
        if (avatar.Position.z * side > 0)
        {
          float sqrMagnitude = (avatar.Position - p).sqrMagnitude;

          if (sqrMagnitude <= sqrRadius)
          {
            inCenterZone.Add(avatar);
          }
        }
      }
    }

    /// <summary>
    /// Uses the same 7-unit radius test as GetAvatarsInCenterZone but without the side filter.
    /// Matches are appended, and the list is not cleared.
    /// </summary>
    public void GetAvatarsInCenterZoneForCrossBack(Transform spot, Avatar.IAvatar[] avatarsList, List<Avatar.IAvatar> inCenterZone)
    {
      Vector3 p = spot.position;
      float sqrRadius = 49.0f; // squared

      for (int i = 0; i < avatarsList.Length; i++)
      {
        Avatar.IAvatar avatar = avatarsList[i];
        if (avatar == null)
        {
          Logger.Log("Error", "Field.GetAvatarsInCenterZone: an avatar is null");
          continue;
        }
        float sqrMagnitude = (avatar.Position - p).sqrMagnitude;
        if (sqrMagnitude <= sqrRadius)
        {
          inCenterZone.Add(avatar);
        }
      }
    }

    public DataTable DataTable { set { m_DataTable = value; } }
    public GoalME Goal { get { return m_Goals; } }
    public OutFieldME[] OutFields { get { return m_OutFields; } }
    public Transform BottomLeftCorner { get { return m_BottomLeftCorner; } }
    public Transform TopRightCorner { get { return m_TopRightCorner; } }
    /// <summary>
    /// Goal6m and PenaltySpot return the same "6m" transform.
    /// </summary>
    public Transform Goal6m { get { return m_6m; } }
    public Transform PenaltySpot { get { return m_6m; } }

    #region IPausable implementation

    /// <summary>
    /// Returns one bool per particle system, saying whether it was playing, and Resume reads it by
    /// index. All animation states get speed 0 whatever their prior speed was.
    /// </summary>
    public virtual object[] Pause(object layer)
    {
      object[] values = new object[m_ParticleSystems.Length];

      for (int i = 0; i < m_ParticleSystems.Length; i++)
      {
        values[i] = m_ParticleSystems[i].isPlaying;
        if (m_ParticleSystems[i].isPlaying)
          m_ParticleSystems[i].Pause();
      }

      for (int i = 0; i < m_Animations.Length; i++)
      {
        foreach (AnimationState state in m_Animations[i])
        {
          state.speed = 0;
        }
      }

      return values;
    }

    /// <summary>
    /// Only systems that were playing at Pause restart, so param must match m_ParticleSystems in
    /// length and order. A null param returns before the animation loop, leaving speeds as Pause
    /// set them. Animations resume at speed 1, not at their earlier speed.
    /// </summary>
    public virtual void Resume(object[] param, object layer)
    {
      if (param == null)
        return;

      for (int i = 0; i < param.Length; i++)
      {
        if ((bool)param[i])
          m_ParticleSystems[i].Play();
      }

      for (int i = 0; i < m_Animations.Length; i++)
      {
        foreach (AnimationState state in m_Animations[i])
        {
          state.speed = 1;
        }
      }
    }

    public virtual void Register(object layer)
    {
      // The singleton is fetched again so Register also works when called outside Initialize.
      Singleton<PauseManager>.GetInstance(ref m_PauseManager);
      m_PauseManager.RegisterObject(this, layer);
    }

    public virtual void Unregister()
    {
      // Uses the manager fetched by Register or Initialize.
      m_PauseManager.UnregisterObject(this);
    }

    #endregion
  }
}
