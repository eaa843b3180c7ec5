/*
 * Extends the special-skill decorator so that Dribble counts as a special skill, allowed only
 * while holding the ball and not turning back. It keeps its own dribbling flag, which IsDribbling
 * ORs with the base result; the flag is set on entering preparation and cleared after the finish
 * phase. As in the action variant, preparing clears only the base active flag. Preparation waits
 * for m_ReadyToSpecialSkill, which this class resets but leaves to subclasses to set.
 */
using UnityEngine;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;

using static MelvoNia.Constants.Game;
using PassToTen.Avatar.Tools;
using PassToTen.Observation;

namespace PassToTen.Avatar
{
  /// <summary>
  /// Class to define an avatar decorator for the special skill dribble of any team.
  /// </summary>
  public class AvatarDecoratorDribbleSS<SubclassType> : AvatarDecoratorSpecialSkill<SubclassType> where SubclassType : AvatarDecoratorDribbleSS<SubclassType> {
    protected bool m_IsDribbling = false; // This is no more the same definition of dribbling than the base class
    protected bool m_ReadyToSpecialSkill = false;

    protected bool m_IsSpecialSkillActive = true;

        #region Constructor
        public AvatarDecoratorDribbleSS(ETeam team, IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) :
            base(team, internalComponent)
        {
        }
        #endregion // Constructor

    #region Public_Methods
    public override bool IsDribbling()
    {
      // True if either the base dribble or this special-skill dribble is running.
      return base.IsDribbling() || m_IsDribbling;
    }

    public override bool HasSpecialSkill(EAction skill)
    {
      if (skill == (EAction.Dribble))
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

    public override bool IsReadyToPrepareSpecialSkill(EAction skill)
    {
      bool isReady = true;

      // Example: with the ball and not turning back, true & true & true = true; without the ball
      // the result is false.
      if (skill == (EAction.Dribble))
      {
        isReady &= HasTheBall();
        isReady &= !IsTurningBack();
      }
      else
      {
        isReady = base.IsReadyToPrepareSpecialSkill(skill);
      }

      return isReady;
    }

    public override void PrepareSpecialSkillDribble(Vector3 direction)
    {
      // Clearing only the base flag keeps m_IsSpecialSkillActive true, so the local hooks still
      // run for this dribble.
      if (m_IsSpecialSkillActive)
      {
        base.SetSpecialSkillActive(false);
      }

      base.PrepareSpecialSkillDribble(direction);
    }
    #endregion // Public_Methods

    #region Private_methods
    protected override void EnterInPrepareSpecialSkill()
    {
      base.EnterInPrepareSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        m_ReadyToSpecialSkill = false;
        m_IsDribbling = true;

        // Called once per entry into preparation, and only while the local flag is active.
        Avatar.Stats.Dribble();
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

    public override void SpecialSkillDribbleDone()
    {
      base.SpecialSkillDribbleDone();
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

      // Restores both active flags, then clears the dribbling flag, ready for the next use.
      SetSpecialSkillActive(true);
      m_IsDribbling = false;
    }
    #endregion // Finish
    #endregion // Private_methods
  }
}
