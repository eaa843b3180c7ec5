/*
 * Extends the special-skill decorator so that Tackle counts as a special skill, allowed only when
 * not holding the ball and not turning back. A local active flag mirrors the base one. Preparing
 * the action clears only the base flag, so this class's own prepare and skill-phase checks still
 * run until ExitFromFinishSpecialSkill restores both flags. Preparation can only end once
 * m_ReadyToSpecialSkill is true; this class resets it but never sets it, so subclasses must.
 */
using UnityEngine;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;

using static MelvoNia.Constants.Game;
using PassToTen.Observation;

namespace PassToTen.Avatar
{
  /// <summary>
  /// Class to define an avatar decorator for the special skill action of any team.
  /// </summary>
  public class AvatarDecoratorActionSS<SubclassType> : AvatarDecoratorSpecialSkill<SubclassType> where SubclassType : AvatarDecoratorActionSS<SubclassType> {
    protected bool m_ReadyToSpecialSkill = false;

    protected bool m_IsSpecialSkillActive = true;

    #region Constructor
    public AvatarDecoratorActionSS(ETeam team, IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) :
        base(team, internalComponent)
    {
    }
    #endregion // Constructor

    #region Public_Methods
    /// <summary>
    /// Tackle is reported as available whatever the base says; other actions defer to the base.
    /// </summary>
    public override bool HasSpecialSkill(EAction skill)
    {
      if (skill == (EAction.Tackle))
      {
        return true;
      }

      return base.HasSpecialSkill(skill);
    }

    public override void SetSpecialSkillActive(bool active)
    {
      base.SetSpecialSkillActive(active);

      m_IsSpecialSkillActive = active;
    }

    /// <summary>
    /// Example: a tackle asked for while holding the ball gives true &amp; false = false, so it
    /// cannot be prepared.
    /// </summary>
    public override bool IsReadyToPrepareSpecialSkill(EAction skill)
    {
      bool isReady = true;

      if (skill == (EAction.Tackle))
      {
        // A tackle needs no ball held and no turn-back in progress. Other skills use the base rules.
        isReady &= !HasTheBall();
        isReady &= !IsTurningBack();
      }
      else
      {
        isReady = base.IsReadyToPrepareSpecialSkill(skill);
      }

      return isReady;
    }

    public override void PrepareSpecialSkillAction()
    {
      // Only the base flag is cleared; m_IsSpecialSkillActive stays true, so the overrides below
      // keep applying for this use.
      if (m_IsSpecialSkillActive)
      {
        base.SetSpecialSkillActive(false);
      }

      base.PrepareSpecialSkillAction();
    }
    #endregion // Public_Methods

    #region Private_methods
    protected override void EnterInPrepareSpecialSkill()
    {
      base.EnterInPrepareSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        m_ReadyToSpecialSkill = false;
      }
    }
    protected override bool ShouldExitPrepareSpecialSkill()
    {
      bool canExit = base.ShouldExitPrepareSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        canExit &= m_ReadyToSpecialSkill;
      }

      return canExit;
    }

    public override void SpecialSkillActionDone()
    {
      base.SpecialSkillActionDone();
    }

    protected override void EnterInSpecialSkill()
    {
      base.EnterInSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        this.SetAnimatorTeam();
        this.SetAnimatorState(EAnimatorState.SpecialSkill);
      }
    }
   
    #region Finish
    protected override void ExitFromSpecialSkill()
    {
      base.ExitFromSpecialSkill();
    }

    protected override void EnterInFinishSpecialSkill()
    {
      base.EnterInFinishSpecialSkill();
    }
    protected override void UpdateFinishSpecialSkill()
    {
      base.UpdateFinishSpecialSkill();
    }
    protected override void ExitFromFinishSpecialSkill()
    {
      base.ExitFromFinishSpecialSkill();

      // Calls the override, so both the base and local flags are true again for the next use.
      SetSpecialSkillActive(true);
    }
    #endregion // Finish
    #endregion // Private_methods
  }
}
