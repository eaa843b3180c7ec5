/*
 * Adds a shot-style special skill on top of AvatarDecoratorSpecialSkill. It claims the Shoot
 * action and lets it start only while the avatar has the ball, isn't turning back and the skill is
 * enabled. Prepare turns the avatar toward a point beyond the opponent goal, SpecialSkill waits
 * for the animator's "shooted" float, and Finish waits until the tagged animation is 70% through
 * and then re-enables the skill. SpecialSkillShootDone rewrites the shot toward the wider gap
 * beside the goalkeeper, or along the facing turned by the angle that PrepareSpecialSkillShoot
 * stored.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using JalbeVio.DecoratableBehaviour;
using JalbeVio;

namespace Foosball.Avatar
{
/// <summary>
/// The self-referencing constraint lets each team subclass pass its own type up the generic base
/// chain.
/// </summary>
public class AvatarDecoratorShootSS<SubclassType> : AvatarDecoratorSpecialSkill<SubclassType>
               where SubclassType : AvatarDecoratorShootSS<SubclassType>
{
    #region PROTECTED ATTRIBUTES

    /// <summary>
    /// Recomputed on every prepare update once the avatar faces the target, and read by
    /// ShouldExitPrepareSpecialSkill to let the prepare state end.
    /// </summary>
    protected bool m_ReadyToSpecialSkill  = false;
    /// <summary>
    /// Starts true and changes only through the SetSpecialSkillActive override; team subclasses
    /// read it to decide whether to switch the skill's visuals on and off.
    /// </summary>
    protected bool m_IsSpecialSkillActive = true;
    /// <summary>
    /// An angle in degrees, as Quaternion.AngleAxis takes it, used to turn the forward shot when
    /// the avatar isn't ahead of the goal.
    /// </summary>
    protected float m_SS_ShootTargetDelta = 0f;

    protected Vector3 m_TargetedPosition  = Vector3.zero;

    /// <summary>
    /// Both hashes are filled in the constructor; -1 is only their value before that.
    /// </summary>
    protected readonly int c_Animator_ShootedVar    = -1;
    protected readonly int c_Animator_SlowMotionVar = -1;

    #endregion

    #region CONSTRUCTOR

    public AvatarDecoratorShootSS( ETeam team
                                 , IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent
                                 )
                          :base(team, internalComponent)
    {
        c_Animator_ShootedVar    = JalbeVio.Anim.Mecanimator.StringToHash("shooted");
        c_Animator_SlowMotionVar = JalbeVio.Anim.Mecanimator.StringToHash("slowMotion");

        // These lines run after the base constructor, so they replace its defaults of 0.6 units up
        // and a zoom-in distance of 0.5.
        m_ZoomTargetOffset = Vector3.up * 2.0f;
        m_ZoomInDistance   = 0.6f;

        // Halfway between the zoom-in distance and 1: (0.6 + 1) / 2 = 0.8.
        m_ReducedZoomInDistance = (m_ZoomInDistance + 1.0f) / 2.0f;
    }

    #endregion

    #region PUBLIC FUNCTIONS ( Control )

    public override bool HasSpecialSkill(EAction skill)
    {
        if(skill == EAction.Shoot)
        {
            return true;
        }
        else
        {
            return base.HasSpecialSkill(skill);
        }
    }

    public override void SetSpecialSkillActive(bool active)
    {
        base.SetSpecialSkillActive(active);
        m_IsSpecialSkillActive = active;
    }

    public override bool IsReadyToPrepareSpecialSkill(EAction skill)
    {
        bool condition = true;

        if(skill == EAction.Shoot)
        {
            // All three checks must hold, because the flag starts true and is only ANDed; any
            // single false check blocks the shot.
            condition &= this.HasTheBall();
            condition &= !this.IsTurningBack();
            condition &= this.m_IsSpecialSkillActive;
        }
        else
        {
            condition = base.IsReadyToPrepareSpecialSkill(skill);
        }

        return condition;
    }

    public override void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
    {
        m_SS_ShootTargetDelta = angleBetweenDirAndGoalCenter;
        // Calls the base version directly, so only the base's flag is cleared and
        // m_IsSpecialSkillActive keeps its value until the override runs again.
        base.SetSpecialSkillActive(false);
        base.PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
    }

    #endregion

    #region PROTECTED FUNCTIONS ( FSM Callbacks )

    protected override void EnterInPrepareSpecialSkill()
    {
        base.EnterInPrepareSpecialSkill();
        // Reset on entry so that an alignment from an earlier stay can't let this state exit at
        // once.
        m_ReadyToSpecialSkill = false;
    }

    protected override void UpdatePrepareSpecialSkill()
    {
        base.UpdatePrepareSpecialSkill();

        // Aims two units beyond the opponent goal along the own-to-opponent direction, flattened
        // so that only the avatar's yaw is turned.
        Vector3 targetDir = m_OpponentGoal.Position + (m_GoalForwardDir * 2.0f) - this.Avatar.Position;
        targetDir.y = 0.0f;
        targetDir = targetDir.NormalizedSafe();

        Orient(targetDir, 0.5f);
        // A dot product of unit vectors of at least 0.99 means the facing is within about 8
        // degrees of the target.
        m_ReadyToSpecialSkill = (Vector3.Dot(this.Avatar.Forward, targetDir) >= 0.99f);
    }

    protected override bool ShouldExitPrepareSpecialSkill()
    {
        bool should = base.ShouldExitPrepareSpecialSkill();
        // Prepare ends only when the base allows it and the avatar is aligned.
        should &= this.m_ReadyToSpecialSkill;
        return should;
    }

    public override void SpecialSkill(Vector3 direction)
    {
        base.SpecialSkill(direction);
    }

    public override void SpecialSkillShootDone( ref Vector3      shootDirection    ,
                                                ref float       gaugePercent      ,
                                                ref float       time              ,
                                                ref EShootType  shootType         )
    {
        base.SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);
        // The shot type is always forced to SpecialSkill, whatever the base set.
        shootType = EShootType.SpecialSkill;

        if(this.Avatar.Vehicle.isAhead(m_OpponentGoal.Position, 0.3f))
        {
            // The lift grows with the gauge and stays 0.15 below the top post, and negatives clamp
            // to 0. For TopPost.y 1.0 and a gauge of 0.5 it is (1.0 - 0.15) * 0.5 = 0.425.
            Vector3 elevationAdjust = Vector3.up * Mathf.Max(0.0f, (m_OpponentGoal.TopPost.y - 0.15f) * Mathf.Clamp01(gaugePercent));

            // Flattened vectors from the ball to each post and to the opposing goalkeeper.
            Vector3 leftPostToBall  = (m_OpponentGoal.LeftPost  - this.Avatar.DataTable.Ball.Position).NoY();
            Vector3 rightPostToBall = (m_OpponentGoal.RightPost - this.Avatar.DataTable.Ball.Position).NoY();
            Vector3 gkPosToBall     = (this.Avatar.Team.OpponentTeam.AiBrain.GoalKeeper.Position - this.Avatar.DataTable.Ball.Position).NoY();

            float angleOfBall2GkMayorGoalPost = Vector3.Angle(leftPostToBall, gkPosToBall);
            float angleOfBall2GkMinorGoalPost = Vector3.Angle(rightPostToBall, gkPosToBall);
            // Seen from the ball, the post at the wider angle from the keeper marks the bigger
            // gap. The shot goes halfway between that post and the keeper and is scaled to the
            // distance to that post.
            if (angleOfBall2GkMayorGoalPost > angleOfBall2GkMinorGoalPost)
            {
                shootDirection = Vector3.Slerp(leftPostToBall.NormalizedSafe(), gkPosToBall.NormalizedSafe(), 0.5f); // 50% en el medio para little skill
                shootDirection = shootDirection * (leftPostToBall.magnitude);
            }
            else
            {
                shootDirection = Vector3.Slerp(rightPostToBall.NormalizedSafe(), gkPosToBall.NormalizedSafe(), 0.5f); // 50% en el medio para little skill
                shootDirection = shootDirection * (rightPostToBall.magnitude);
            }

            // Adds the gauge-based lift to the flat shot, offset by the ball's own height.
            shootDirection = shootDirection + (elevationAdjust - this.Avatar.DataTable.Ball.Position.Y());
        }
        else
        {
            // Otherwise the shot runs along the facing, turned by the stored angle, with its
            // vertical part aimed at half the top post's height relative to the ball.
            shootDirection = this.Avatar.Forward;
            shootDirection = Quaternion.AngleAxis(m_SS_ShootTargetDelta, Vector3.up) * shootDirection;
            shootDirection.y = m_OpponentGoal.TopPost.y * 0.5f - this.Avatar.DataTable.Ball.Position.y;
        }

        // The special shot always reports full power.
        gaugePercent = 1.0f;
    }

    protected override void EnterInSpecialSkill()
    {
        base.EnterInSpecialSkill();

        /* Note:
         *      We need to set the animator before the SS FX activation.
         */
        SetAnimatorTeam();
        SetAnimatorState(EAnimatorState.SpecialSkill);
    }

    protected override void UpdateSpecialSkill()
    {
        base.UpdateSpecialSkill();
    }

    protected override bool ShouldExitSpecialSkill()
    {
        bool should = base.ShouldExitSpecialSkill();
        // The state is left only once the animator float "shooted" reaches 0.05.
        should &= IsAnimatorShooted();
        return should;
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
        // Uses the override so m_IsSpecialSkillActive turns back on together with the base flag,
        // which allows the next shot.
        SetSpecialSkillActive(true);
    }

    protected override bool ShouldExitFinishSpecialSkill()
    {
        bool should = base.ShouldExitFinishSpecialSkill();
        var  info   = this.m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
        // The current state on the default layer must carry the "SpecialSkill" tag and be at least
        // 70% through its normalized time; any other state keeps Finish running.
        should &= (info.IsTag("SpecialSkill") && (info.normalizedTime >= 0.7f));

        return should;
    }

    #endregion

    #region PROTECTED FUNCTIONS ( Animator Checks )

    protected bool IsAnimatorShooted()
    {
        // The 0.05 threshold treats small float values as unset.
        return (m_Animator.GetFloat(c_Animator_ShootedVar) >= 0.05f);
    }

    protected bool IsAnimatorSlowMotion()
    {
        // Same threshold for the slow-motion float; the Tanneds skill also uses its value as the
        // game's time scale.
        return (m_Animator.GetFloat(c_Animator_SlowMotionVar) >= 0.05f);
    }

    #endregion
}
}
