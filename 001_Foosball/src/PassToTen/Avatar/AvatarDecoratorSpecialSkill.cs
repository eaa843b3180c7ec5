/*
 * Routes the avatar controller's callbacks for the three special-skill states
 * (PrepareSpecialSkill, SpecialSkill and FinishSpecialSkill) to enter, update, exit and
 * should-exit hooks that subclasses override. It also handles the shared parts: the camera zoom
 * during the skill state and the team parameter on the animator. Identifiers of other states go
 * straight to the base decorator. The team given at construction selects the zoom distance and is
 * written to the animator's "teamId" parameter by SetAnimatorTeam. FinishSpecialSkill's exit hook
 * resets that parameter to 0.
 */
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;
using MelvoNia.Constants.Event;

namespace PassToTen.Avatar
{
  /// <summary>
  /// Subclasses pass themselves as SubclassType so the base decorator is typed by the concrete
  /// class.
  /// </summary>
  public class AvatarDecoratorSpecialSkill<SubclassType> : AAvatarDecoratorBase<SubclassType>
    where SubclassType : AvatarDecoratorSpecialSkill<SubclassType>
  {
    #region Constructors ------------------------------------
    public AvatarDecoratorSpecialSkill (
      MelvoNia.Constants.Game.ETeam team,
      IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
      : base(internalComponent)
    {
      // The avatar's animator is cached here. Subclass constructors run afterwards and can rely on
      // it.
      m_Animator = Avatar.Animator;
      c_Animator_TeamVar = Mecanimator.StringToHash ("teamId");

      m_Team = team;
    }

    #endregion


    #region Virtual Functions. Overriding Avatar behaviour ----
    public override void OnControllerStateEnter (int stateIdentifier)
    {
      // The team hook runs before the base decorator's handling of the same state.
      switch ((AvatarDirector.EStatesId)stateIdentifier)
      {
        case AvatarDirector.EStatesId.PrepareSpecialSkill: EnterInPrepareSpecialSkill (); break;
        case AvatarDirector.EStatesId.SpecialSkill: EnterInSpecialSkill (); break;
        case AvatarDirector.EStatesId.FinishSpecialSkill: EnterInFinishSpecialSkill (); break;
      }

      base.OnControllerStateEnter (stateIdentifier);
    }

    public override void OnControllerStateExit (int stateIdentifier)
    {
      switch ((AvatarDirector.EStatesId)stateIdentifier)
      {
        case AvatarDirector.EStatesId.PrepareSpecialSkill: ExitFromPrepareSpecialSkill (); break;
        case AvatarDirector.EStatesId.SpecialSkill: ExitFromSpecialSkill (); break;
        case AvatarDirector.EStatesId.FinishSpecialSkill: ExitFromFinishSpecialSkill (); break;
      }

      base.OnControllerStateExit (stateIdentifier);
    }

    /// <summary>
    /// Uses a non-short-circuit &amp;=, so both the team check and the base check always run. For
    /// any other state, only the base decides.
    /// </summary>
    public override bool ControllerShouldExitState (int stateIdentifier)
    {
      bool bExitSpecialSkill = true;

      switch ((AvatarDirector.EStatesId)stateIdentifier)
      {
        case AvatarDirector.EStatesId.PrepareSpecialSkill: bExitSpecialSkill &= ShouldExitPrepareSpecialSkill (); break;
        case AvatarDirector.EStatesId.SpecialSkill: bExitSpecialSkill &= ShouldExitSpecialSkill (); break;
        case AvatarDirector.EStatesId.FinishSpecialSkill: bExitSpecialSkill &= ShouldExitFinishSpecialSkill (); break;
      }

      bExitSpecialSkill &= base.ControllerShouldExitState (stateIdentifier);

      return bExitSpecialSkill;
    }

    public override void OnControllerStateUpdate (int stateIdentifier)
    {
      switch ((AvatarDirector.EStatesId)stateIdentifier)
      {
        case AvatarDirector.EStatesId.PrepareSpecialSkill: UpdatePrepareSpecialSkill (); break;
        case AvatarDirector.EStatesId.SpecialSkill: UpdateSpecialSkill (); break;
        case AvatarDirector.EStatesId.FinishSpecialSkill: UpdateFinishSpecialSkill (); break;
      }

      base.OnControllerStateUpdate (stateIdentifier);
    }

    #endregion

    #region Drawing Information -------------------------
    /// <summary>
    /// Reports the team this decorator was built for.
    /// </summary>
    public override MelvoNia.Constants.Game.ETeam SpecialSkillAvailable ()
    {
      return m_Team;
    }

    #endregion

    #region Player states. Actions ----------------------

    #region PrepareSpecialSkill
    protected virtual void EnterInPrepareSpecialSkill ()
    {
    }
    protected virtual void UpdatePrepareSpecialSkill ()
    {
    }
    protected virtual void ExitFromPrepareSpecialSkill ()
    {
    }
    protected virtual bool ShouldExitPrepareSpecialSkill ()
    {
      return true;
    }
    #endregion

    #region SpecialSkill
    protected virtual void EnterInSpecialSkill ()
    {
      // Stripped, RollingPlayers and any team not listed use m_ZoomInDistance. Granates,
      // IntentionalFoolers and Unibrownies use m_ZoomOutDistance (1.25). PinkGang uses
      // m_ReducedZoomInDistance. Example: a Stripped shooter zooms to 0.6, the value set by the
      // shoot base.
      float zoomInDist = m_ZoomInDistance;
      switch (m_Team)
      {
        case ETeam.Stripped:
          break;
        case ETeam.Granates:
          zoomInDist = m_ZoomOutDistance;
          break;
        case ETeam.IntentionalFoolers:
          zoomInDist = m_ZoomOutDistance;
          break;
        case ETeam.Unibrownies:
          zoomInDist = m_ZoomOutDistance;
          break;
        case ETeam.RollingPlayers:
          break;
        case ETeam.PinkGang:
          zoomInDist = m_ReducedZoomInDistance;
          break;
      }

      // The zoom set here stays until ExitFromSpecialSkill cancels it, so overrides should call
      // this base hook.
      Avatar.SendZoomAtEvent (EZoomAction.SpecialSkill, m_ZoomTime, zoomInDist, m_ZoomTargetOffset);
    }
    protected virtual void UpdateSpecialSkill ()
    {
    }
    protected virtual void ExitFromSpecialSkill ()
    {
      // Cancels only the special-skill zoom started on entry.
      Avatar.SendZoomCancelEvent (EZoomAction.SpecialSkill);
    }
    protected virtual bool ShouldExitSpecialSkill ()
    {
      return true;
    }
    #endregion

    #region FinishSpecialSkill
    protected virtual void EnterInFinishSpecialSkill ()
    {
    }
    protected virtual void UpdateFinishSpecialSkill ()
    {
    }
    protected virtual void ExitFromFinishSpecialSkill ()
    {
      // Clears "teamId" to 0 after SetAnimatorTeam wrote the team during the skill.
      ResetAnimatorTeam ();
    }
    protected virtual bool ShouldExitFinishSpecialSkill ()
    {
      return true;
    }
    #endregion

    #endregion
    #region Non-Virtual. Users behaviour building functionalities -

    protected void SetAnimatorTeam ()
    {
      // The enum value is written as an integer. ResetAnimatorTeam uses 0 for no team.
      m_Animator.SetInteger (c_Animator_TeamVar, (int)m_Team);
    }
    protected void ResetAnimatorTeam ()
    {
      m_Animator.SetInteger (c_Animator_TeamVar, 0);
    }

    #endregion
    #region Non-Virtual Attributes. Only visible for children -------------------------

    protected const int c_AnimatorDefaultLayer = 0;

    protected Mecanimator m_Animator;

    // The index of team for pasing to Animator parameter
    protected MelvoNia.Constants.Game.ETeam m_Team;

    /// <summary>
    /// These are only starting values. The pass and shoot constructors overwrite the zoom-in and
    /// reduced distances, and RollingPlayers moves the target offset.
    /// </summary>
    protected float m_ZoomInDistance = 0.5f;
    protected float m_ReducedZoomInDistance = 0.75f;
    protected float m_ZoomOutDistance = 1.25f;
    protected float m_ZoomTime = 60.0f;

    protected Vector3 m_ZoomTargetOffset = Vector3.up * 0.6f;

    private readonly int c_Animator_TeamVar = -1;

    #endregion
  }
}
