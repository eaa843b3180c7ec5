/*
 * Serves as the base for shoot special skills. It marks Shoot as a special skill, stores the aim
 * angle when the shot is prepared, drives the animator through the skill, and holds each state
 * until the animation reaches set points. A shot can only be prepared with the ball, no turn-back
 * in progress, and the local armed flag set. Preparing clears only the base class's active flag,
 * so m_IsSpecialSkillActive stays true until the finish state exits and re-arms both. The skill
 * state ends when the "shooted" parameter is raised, and the finish state when the
 * SpecialSkill-tagged animation is 70% through.
 */
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;


namespace PassToTen.Avatar
{
  /// <summary>
  /// The constraint ties SubclassType to the concrete shoot decorator deriving from this class.
  /// </summary>
  public class AvatarDecoratorShootSS<SubclassType> : AvatarDecoratorSpecialSkill<SubclassType>
    where SubclassType : AvatarDecoratorShootSS<SubclassType>
  {

    #region Constructors ------------------------------------
    public AvatarDecoratorShootSS (
      MelvoNia.Constants.Game.ETeam team,
      IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
      : base(team, internalComponent)
    {
      // Parameter hashes are computed once so the per-frame checks look them up by integer.
      c_Animator_ShootedVar = Mecanimator.StringToHash ("shooted");
      c_Animator_SlowMotionVar = Mecanimator.StringToHash ("slowMotion");

      // These replace the base class's initial zoom values. The reduced distance becomes (0.6 +
      // 1.0) / 2.0 = 0.8.
      m_ZoomTargetOffset = Vector3.up * 2.0f;
      m_ZoomInDistance = 0.6f;
      m_ReducedZoomInDistance = (m_ZoomInDistance + 1.0f) / 2.0f;
    }
    #endregion


    #region Virtual Functions. Overriding Avatar behaviour ----


    public override bool HasSpecialSkill (MelvoNia.Constants.Game.EAction skill)
    {
      if (skill == EAction.Shoot)
      {
        return true;
      }

      return base.HasSpecialSkill (skill);
    }
    public override void SetSpecialSkillActive (bool active)
    {
      base.SetSpecialSkillActive (active);

      m_IsSpecialSkillActive = active;
    }

    #region Player states. Actions ----------------------


    public override bool IsReadyToPrepareSpecialSkill (MelvoNia.Constants.Game.EAction skill)
    {
      bool bReadyToPrepare = true;

      if (skill == MelvoNia.Constants.Game.EAction.Shoot)
      {
        bReadyToPrepare &= HasTheBall ();
        bReadyToPrepare &= !IsTurningBack ();
        // Unlike the pass variant, a shot also needs the local armed flag.
        bReadyToPrepare &= m_IsSpecialSkillActive;
      }
      else
      {
        bReadyToPrepare = base.IsReadyToPrepareSpecialSkill (skill);
      }

      return bReadyToPrepare;
    }

    public override void PrepareSpecialSkillShoot (float angleBetweenDirAndGoalCenter, float gaugePercent)
    {
      // The angle is stored for subclasses before the base takes over.
      m_SS_ShootTargetDelta = angleBetweenDirAndGoalCenter;

      // Calling the base method skips this class's override, so only the base flag is cleared.
      // Unlike the pass variant, this happens without checking the armed flag.
      base.SetSpecialSkillActive (false);

      base.PrepareSpecialSkillShoot (angleBetweenDirAndGoalCenter, gaugePercent);
    }

    protected override void EnterInPrepareSpecialSkill ()
    {
      base.EnterInPrepareSpecialSkill ();

      // The flag is cleared on every entry, so the prepare state holds until the flag is set true
      // again.
      m_ReadyToSpecialSkill = false;
    }
    protected override bool ShouldExitPrepareSpecialSkill ()
    {
      bool bExitSpecialSkill = base.ShouldExitPrepareSpecialSkill ();

      bExitSpecialSkill &= m_ReadyToSpecialSkill;

      return bExitSpecialSkill;
    }


    public override void SpecialSkill (Vector3 direction)
    {
      base.SpecialSkill (direction);
    }

    protected override void EnterInSpecialSkill ()
    {
      base.EnterInSpecialSkill ();

      // Unlike the pass variant, the team and animator state are set whether or not the skill is
      // armed.
      SetAnimatorTeam ();
      SetAnimatorState (EAnimatorState.SpecialSkill);
    }
    protected override void UpdateSpecialSkill ()
    {
      base.UpdateSpecialSkill ();
    }
    protected override bool ShouldExitSpecialSkill ()
    {
      bool bExitSpecialSkill = base.ShouldExitSpecialSkill ();

      // The skill state waits for the animator's "shooted" parameter as well as the base check.
      bExitSpecialSkill &= IsAnimatorShooted ();

      return bExitSpecialSkill;
    }


    protected override void EnterInFinishSpecialSkill ()
    {
      base.EnterInFinishSpecialSkill ();
    }
    protected override void UpdateFinishSpecialSkill ()
    {
      base.UpdateFinishSpecialSkill ();
    }
    protected override void ExitFromFinishSpecialSkill ()
    {
      base.ExitFromFinishSpecialSkill ();
      // Runs after the base has cleared the animator's team value, re-arming both flags for the
      // next shot.
      SetSpecialSkillActive (true);
    }
    protected override bool ShouldExitFinishSpecialSkill ()
    {
      bool bExitSpecialSkill = base.ShouldExitFinishSpecialSkill ();

      // The state must be tagged "SpecialSkill" and at least 70% through its normalized time. For
      // a 2-second clip that is 1.4 seconds. While any other state is current, the finish state
      // holds.
      AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo (c_AnimatorDefaultLayer);
      bExitSpecialSkill &= (stateInfo.IsTag ("SpecialSkill") && (stateInfo.normalizedTime >= 0.7f));

      return bExitSpecialSkill;
    }

    #endregion
    #endregion
    #region Non-Virtual. Users behaviour building functionalities -
    protected bool IsAnimatorShooted ()
    {
      // A "shooted" float of 0.05 or more counts as shot.
      bool bShooted = m_Animator.GetFloat (c_Animator_ShootedVar) >= 0.05f;

      return bShooted;
    }
    protected bool IsAnimatorSlowMotion ()
    {
      // Read each frame by the RollingPlayers decorator to switch Time.timeScale.
      bool bSlowMotion = m_Animator.GetFloat (c_Animator_SlowMotionVar) >= 0.05f;

      return bSlowMotion;
    }
    #endregion

    protected bool m_ReadyToSpecialSkill = false;

    /// <summary>
    /// The angle between the shot direction and the goal centre, saved by PrepareSpecialSkillShoot.
    /// </summary>
    protected float m_SS_ShootTargetDelta = 0.0f;

    protected bool m_IsSpecialSkillActive = true;
    protected Vector3 m_TargetedPosition = Vector3.zero;

    protected readonly int c_Animator_ShootedVar = -1;
    protected readonly int c_Animator_SlowMotionVar = -1;
  }
}
