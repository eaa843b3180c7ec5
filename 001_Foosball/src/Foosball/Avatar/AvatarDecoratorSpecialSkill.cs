/*
 * Base special-skill decorator for an avatar. It caches the animator, the team and both goals,
 * then routes the director's PrepareSpecialSkill, SpecialSkill and FinishSpecialSkill states to
 * virtual hooks that subclasses override. Enter, update and exit calls reach the hook first and
 * the wrapped component afterwards, while exit checks AND the hook with the wrapped result.
 * Entering SpecialSkill starts a camera zoom whose distance depends on the team, leaving it
 * cancels the zoom, and leaving Finish clears the animator's team value.
 */
using UnityEngine;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;

namespace Foosball.Avatar
{
public class AvatarDecoratorSpecialSkill<SubclassType> : AAvatarDecoratorBase<SubclassType>
             where SubclassType : AvatarDecoratorSpecialSkill<SubclassType>
{
    #region CONSTANTS

    /// <summary>
    /// The layer index that the finish checks pass to GetCurrentAnimatorStateInfo.
    /// </summary>
    protected const int c_AnimatorDefaultLayer = 0;
    // Animator tags of the special skill states
    protected const string c_SSStartTag = "StartSpecialSkill";
    protected const string c_SSTag = "SpecialSkill";
    protected const string c_SSEndTag = "EndSpecialSkill";

    #endregion

    #region PROTECTED ATTRIBUTES

    /// <summary>
    /// Cached once in the constructor from Avatar.Animator.
    /// </summary>
    protected Mecanimator m_Animator = null;
    protected ETeam m_Team;
    protected Field.GoalFB m_OpponentGoal;
    protected Field.GoalFB m_OwnGoal;
    /// <summary>
    /// A ground-plane direction from the own goal to the opponent goal, passed through
    /// NormalizedSafe.
    /// </summary>
    protected Vector3 m_GoalForwardDir = Vector3.zero;

    /// <summary>
    /// These are defaults; subclass constructors run after this one and may overwrite them.
    /// </summary>
    protected float m_ZoomInDistance        = 0.5f;
    protected float m_ReducedZoomInDistance = 0.75f;
    protected float m_ZoomOutDistance       = 1.25f;
    protected float m_ZoomTime              = 60.0f;
    protected Vector3 m_ZoomTargetOffset    = Vector3.up * 0.6f;

    // ANIMATOR VARIABLES
    private readonly int c_Animator_TeamVar = -1;

    #endregion

    #region CONSTRUCTOR

    public AvatarDecoratorSpecialSkill( ETeam team
                                      , IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent
                                      )
                               :base(internalComponent)
    {
        m_Animator              = Avatar.Animator;
        c_Animator_TeamVar      = Mecanimator.StringToHash("teamId");
        m_Team                  = team;


        m_OpponentGoal         = Avatar.Team.OpponentGoal;
        m_OwnGoal              = Avatar.Team.OwnGoal;
        // The y values of both goal positions are dropped, so the direction has no vertical part.
        m_GoalForwardDir       = new Vector3(m_OpponentGoal.Position.x, 0, m_OpponentGoal.Position.z) -
                                 new Vector3(m_OwnGoal.Position.x     , 0, m_OwnGoal.Position.z)     ;

        m_GoalForwardDir       = m_GoalForwardDir.NormalizedSafe();
    }

    #endregion

    #region PUBLIC FUNCTIONS ( Control )

    public override IAvatarComponent RemoveDecorator()
    {
        // Restores normal time scale and animation speed and switches the team's skill off before
        // unwrapping, whatever state the skill was in.
        Time.timeScale        = 1.0f;
        m_Animator.AnimSpeed  = 1.0f;
        Avatar.ActivateSkill(m_Team, false);

        return base.RemoveDecorator();
    }

    #endregion

    #region PUBLIC FUNCTIONS ( Controller's FSM Callbacks )

    public override void OnControllerStateEnter(int stateIdentifier)
    {
        // Only the three special-skill states reach hooks; every other state goes straight to the
        // wrapped component.
        switch((AvatarDirector.EStatesId)stateIdentifier)
        {
            case AvatarDirector.EStatesId.PrepareSpecialSkill:
            {
                EnterInPrepareSpecialSkill();
            }
            break;

            case AvatarDirector.EStatesId.SpecialSkill:
            {
                EnterInSpecialSkill();
            }
            break;

            case AvatarDirector.EStatesId.FinishSpecialSkill:
            {
                EnterInFinishSpecialSkill();
            }
            break;
        }

        base.OnControllerStateEnter(stateIdentifier);
    }

    public override void OnControllerStateExit(int stateIdentifier)
    {
        switch((AvatarDirector.EStatesId)stateIdentifier)
        {
            case AvatarDirector.EStatesId.PrepareSpecialSkill:
            {
                ExitFromPrepareSpecialSkill();
            }
            break;

            case AvatarDirector.EStatesId.SpecialSkill:
            {
                ExitFromSpecialSkill();
            }
            break;

            case AvatarDirector.EStatesId.FinishSpecialSkill:
            {
                ExitFromFinishSpecialSkill();
            }
            break;
        }

        base.OnControllerStateExit(stateIdentifier);
    }

    public override bool ControllerShouldExitState(int stateIdentifier)
    {
        // Starts true, so states without a hook are decided by the wrapped component alone.
        bool should = true;
        switch((AvatarDirector.EStatesId)stateIdentifier)
        {
            case AvatarDirector.EStatesId.PrepareSpecialSkill:
            {
                should &= ShouldExitPrepareSpecialSkill();
            }
            break;

            case AvatarDirector.EStatesId.SpecialSkill:
            {
                should &= ShouldExitSpecialSkill();
            }
            break;

            case AvatarDirector.EStatesId.FinishSpecialSkill:
            {
                should &= ShouldExitFinishSpecialSkill();
            }
            break;
        }

        // Both this decorator and the wrapped component must agree before a state is left.
        should &= base.ControllerShouldExitState(stateIdentifier);

        return should;
    }

    public override void OnControllerStateUpdate(int stateIdentifier)
    {
        switch((AvatarDirector.EStatesId)stateIdentifier)
        {
            case AvatarDirector.EStatesId.PrepareSpecialSkill:
            {
                UpdatePrepareSpecialSkill();
            }
            break;

            case AvatarDirector.EStatesId.SpecialSkill:
            {
                UpdateSpecialSkill();
            }
            break;

            case AvatarDirector.EStatesId.FinishSpecialSkill:
            {
                UpdateFinishSpecialSkill();
            }
            break;
        }

        base.OnControllerStateUpdate(stateIdentifier);
    }

    /// <summary>
    /// Reports this decorator's team as the owner of the available skill.
    /// </summary>
    public override ETeam SpecialSkillAvailable()
    {
        return m_Team;
    }

    #endregion

    #region PROTECTED FUNCTIONS ( FSM Callbacks )

    protected virtual void EnterInPrepareSpecialSkill()
    {

    }

    protected virtual void UpdatePrepareSpecialSkill()
    {

    }

    protected virtual void ExitFromPrepareSpecialSkill()
    {

    }

    protected virtual bool ShouldExitPrepareSpecialSkill()
    {
        return true;
    }

    protected virtual void EnterInSpecialSkill()
    {
        // Granates, IntentionalFoolers and Unibrownies use m_ZoomOutDistance (1.25 by default),
        // PinkGang uses m_ReducedZoomInDistance, and any other team uses m_ZoomInDistance. For
        // example, a shot subclass that sets 0.6 zooms in to 0.6.
        float zoomInDist = m_ZoomInDistance;
        switch (m_Team)
        {
            case ETeam.Granates:
                zoomInDist = m_ZoomOutDistance;
                break;
            case ETeam.IntentionalFoolers:
                zoomInDist = m_ZoomOutDistance;
                break;
            case ETeam.PinkGang:
                zoomInDist = m_ReducedZoomInDistance;
                break;
            case ETeam.Unibrownies:
                zoomInDist = m_ZoomOutDistance;
                break;
        }

        Avatar.SendZoomAtEvent(EZoomAction.SpecialSkill, m_ZoomTime, zoomInDist, m_ZoomTargetOffset);
    }

    protected virtual void UpdateSpecialSkill()
    {

    }

    protected virtual void ExitFromSpecialSkill()
    {
        // Cancels the zoom that EnterInSpecialSkill started.
        Avatar.SendZoomCancelEvent(EZoomAction.SpecialSkill);
    }

    protected virtual bool ShouldExitSpecialSkill()
    {
        return true;
    }

    protected virtual void EnterInFinishSpecialSkill()
    {

    }

    protected virtual void UpdateFinishSpecialSkill()
    {

    }

    protected virtual void ExitFromFinishSpecialSkill()
    {
        // Clears the team value that SetAnimatorTeam set, on the way out of the whole sequence.
        ResetAnimatorTeam();
    }

    protected virtual bool ShouldExitFinishSpecialSkill()
    {
        return true;
    }

    #endregion

    #region PROTECTED FUNCTIONS ( Animator )

    protected void SetAnimatorTeam()
    {
        // Writes the team's enum value into the animator integer.
        this.m_Animator.SetInteger(c_Animator_TeamVar, (int)m_Team);
    }

    protected void ResetAnimatorTeam()
    {
        this.m_Animator.SetInteger(c_Animator_TeamVar, (int)ETeam.None);
    }

    #endregion
}
}
