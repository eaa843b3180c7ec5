/*
 * Dribble behaviour for an avatar, shared by the team-specific dribble decorators. Controller
 * callbacks for the Dribble state are routed to virtual hooks for entry, per-update work, the exit
 * check and exit, and every callback is then passed on to the base decorator chain. Entering a
 * dribble records a stat, writes the team id into the animator, sets the animator state and sends
 * a zoom event. Exiting writes 0 into the team parameter and cancels the zoom. Subclasses override
 * the hooks and read the layer-0 animator state to time their windows.
 */
using UnityEngine;
using JalbeVio.Anim;
using Metegol.Observation;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;

namespace Metegol.Avatar
{
  /// <summary>
  /// The constraint makes SubclassType the concrete team decorator itself, so the base class is
  /// typed to whichever subclass derives from it.
  /// </summary>
  public class AvatarDecoratorDribble<SubclassType> : AAvatarDecoratorBase<SubclassType>
    where SubclassType : AvatarDecoratorDribble<SubclassType>
  {
    #region Constants

    protected const int c_AnimatorDefaultLayer = 0;
    #endregion
    #region Protected Members

    protected Mecanimator m_Animator;
    protected ETeam m_Team;
    /// <summary>
    /// These zoom values are read only when a dribble starts, so a subclass constructor can change
    /// them after this constructor has run.
    /// </summary>
    protected float m_ZoomDistance = 0.85f;
    protected float m_ReducedZoomDistance = 0.95f;
    protected float m_ZoomTime = 60.0f;

    /// <summary>
    /// These fields are readonly but start at -1 and receive their real hash in the constructor,
    /// which C# allows; each instance computes the hashes once.
    /// </summary>
    private readonly int c_Animator_TeamVar = -1;
    protected readonly int c_Animator_SlowMotionVar = -1;

    #endregion

    #region Construction

    public AvatarDecoratorDribble( ETeam team, IxteFenTypedComponentInterface< Avatar, IAvatarPrivate, IAvatarComponent > internalComponent)
      : base( internalComponent )
    {
      m_Animator           = Avatar.Animator;
      c_Animator_TeamVar   = Mecanimator.StringToHash("teamId");
      c_Animator_SlowMotionVar = Mecanimator.StringToHash("slowMotion");
      m_Team               = team;
    }

    #endregion

    #region AvatarDecoratorBase Overrides

    /// <summary>
    /// The team's entry work runs before the base chain handles the same state.
    /// </summary>
    public override void OnControllerStateEnter( int stateIdentifier )
    {
      switch ( (AvatarDirector.EStatesId)stateIdentifier )
      {
        case AvatarDirector.EStatesId.Dribble:
        {
          EnterInDribble();
          break;
        }
      }

      base.OnControllerStateEnter( stateIdentifier );
    }

    public override void OnControllerStateExit( int stateIdentifier )
    {
      switch ( (AvatarDirector.EStatesId)stateIdentifier )
      {
        case AvatarDirector.EStatesId.Dribble:
        {
          ExitFromDribble();
          break;
        }
      }

      base.OnControllerStateExit( stateIdentifier );
    }

    public override bool ControllerShouldExitState( int stateIdentifier )
    {
      // This starts true so that states other than Dribble leave the decision to the base. In
      // Dribble both answers must allow the exit; if ShouldExitDribble returns false, the avatar
      // stays whatever the base says.
      bool shouldExit = true;

      switch ( (AvatarDirector.EStatesId)stateIdentifier )
      {
        case AvatarDirector.EStatesId.Dribble:
        {
          shouldExit &= ShouldExitDribble();
          break;
        }
      }

      shouldExit &= base.ControllerShouldExitState( stateIdentifier );

      return shouldExit;
    }

    public override void OnControllerStateUpdate( int stateIdentifier )
    {
      switch ( (AvatarDirector.EStatesId)stateIdentifier )
      {
        case AvatarDirector.EStatesId.Dribble:
        {
          UpdateDribble();
          break;
        }
      }

      base.OnControllerStateUpdate( stateIdentifier );
    }
    #endregion

    #region Public Methods
    public override void Dribble( Vector3 direction )
    {
    }
    public override ETeam GetDribble()
    {
      return m_Team;
    }
    #endregion
    #region Protected Methods

    /// <summary>
    /// The Unibrownies team zooms with m_ReducedZoomDistance (0.95 by default); every other team
    /// uses m_ZoomDistance (0.85 unless a subclass changes it).
    /// </summary>
    protected virtual void EnterInDribble()
    {
      Avatar.Stats.Dribble();
      SetAnimatorTeam();
      SetAnimatorState( EAnimatorState.Dribble );

      if(m_Team == ETeam.Unibrownies)
      {
        Avatar.SendZoomAtEvent(EZoomAction.Dribble, m_ZoomTime, m_ReducedZoomDistance);
      }
      else
      {
        Avatar.SendZoomAtEvent(EZoomAction.Dribble, m_ZoomTime, m_ZoomDistance);
      }
    }

    protected virtual void ExitFromDribble()
    {
      // The team parameter goes back to 0 and the Dribble zoom is cancelled, undoing what
      // EnterInDribble set.
      ResetAnimatorTeam();
      Avatar.SendZoomCancelEvent(EZoomAction.Dribble);
    }

    protected virtual void UpdateDribble()
    {
    }

    protected virtual bool ShouldExitDribble()
    {
      return true;
    }

    protected void SetAnimatorTeam()
    {
      m_Animator.SetInteger( c_Animator_TeamVar, (int)m_Team );
    }

    protected void ResetAnimatorTeam()
    {
      m_Animator.SetInteger( c_Animator_TeamVar, 0 );
    }

    protected bool IsAnimatorSlowMotion()
    {
      // The slow-motion parameter counts as on from 0.05 upward. For example, 0.05 gives true and
      // 0.049 gives false.
      bool currentSlowMotion = m_Animator.GetFloat(c_Animator_SlowMotionVar) >= 0.05f;
      return currentSlowMotion;
    }

    #endregion

  }
}
