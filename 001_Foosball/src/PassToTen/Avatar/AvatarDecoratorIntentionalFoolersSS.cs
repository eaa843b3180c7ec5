/*
 * Intentional Foolers' dribble special skill is a short timed dribble during which collisions with
 * other avatars are recorded and reported as a dribble event. Preparation turns on collision
 * notification from the pelvis repulser and becomes ready at 75% of the StartSpecialSkill clip.
 * The skill phase runs at 1.5 animator speed for 0.15 s of frame time. The finish phase waits for
 * 75% of the EndSpecialSkill clip, and notification is turned off when it ends.
 * CollisionWithAvatar stores the other avatar, and IsDribbleEvent hands it on once and then clears
 * it. The nested builder follows the same singleton-table pattern as the Granates builder.
 */
using UnityEngine;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;

using static MelvoNia.Constants.Game;
using PassToTen.Avatar.Tools;
using PassToTen.Observation;
using PassToTen.Avatar.Helpers;

namespace PassToTen.Avatar
{
  /// <summary>
  /// Class to define an avatar decorator for the special skill dribble of Intentional Foolers.
  /// </summary>
  public class AvatarDecoratorIntentionalFoolersSS : AvatarDecoratorDribbleSS<AvatarDecoratorIntentionalFoolersSS> {
    #region Builders
    /// <summary>
    /// Class to build an avatar decorator for dribble special skill of AvatarDecoratorIntentionalFoolersSS. The constructor of Avatar is protected so it is necessary to use a builder. 
    /// Inherited from XKSingleton.
    /// </summary>
    public class Builder : AAvatarDecoratorBase<AvatarDecoratorIntentionalFoolersSS>.Builder<AvatarDecoratorIntentionalFoolersSS.Builder>
    {
      #region Factory_Singleton
      /// <summary>
      /// Method 'CreateInstance'. This method is used by the singleton creation process and by derived classes if any.
      /// </summary>
      public static new JalbeVio.TalreVia CreateInstance()
      {
        // Returns the builder already held in the singleton table, if any.
        if (JalbeVio.SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorIntentionalFoolersSS.Builder)))
        {
          return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorIntentionalFoolersSS.Builder));
        }

        // With no creator registered, logs a warning and registers this method as the creator.
        if (!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorIntentionalFoolersSS.Builder)))
        {
          // THIS MUST BE OVERRIDED IN DERIVED CLASSES
          JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
          JalbeVio.SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorIntentionalFoolersSS.Builder), AvatarDecoratorIntentionalFoolersSS.Builder.CreateInstance);
        }

        return new AvatarDecoratorIntentionalFoolersSS.Builder();
      }
      #endregion // Factory_Singleton

      #region Constructor
      private Builder()
      {
        // nothing to do
      }
      #endregion // Constructor

      #region Public_Methods
      /// <summary>
      /// Build an AvatarDecoratorIntentionalFoolersSS with the given parameters.
      /// </summary>
			public override AAvatarDecoratorBase<AvatarDecoratorIntentionalFoolersSS> Build(IAvatarComponent component)
      {
				// An incompatible component becomes null through the as cast and is passed on as
				// such.
				return new AvatarDecoratorIntentionalFoolersSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
      }
      #endregion // Public_Methods
    }
    #endregion // Builders

    #region Private_Members
    // const
    private const float c_RotationSpeedWithBall = 540 * UnityEngine.Mathf.Deg2Rad;
    /// <summary>
    /// Skill-phase length in seconds; at 60 frames per second that is about 9 frames.
    /// </summary>
    private const float c_DribbleDuration = 0.15f;
    /// <summary>
    /// Set on entering the skill phase and reset to 1 only in ExitFromFinishSpecialSkill, so the
    /// finish clip also plays at this speed.
    /// </summary>
    private const float c_AnimatorSpeed = 1.5f;

    // non-const
    private AvatarRepulser m_Repulser = null;

    private float m_DribbleTime = 0;

    /// <summary>
    /// The last avatar passed to CollisionWithAvatar; null means no collision is waiting to be
    /// reported.
    /// </summary>
    private Avatar m_CollideWith = null;
    #endregion // Private_Members

    #region Constructor
    public AvatarDecoratorIntentionalFoolersSS(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) :
      base(ETeam.IntentionalFoolers, internalComponent)
    {
      Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballIntentionalFoolersSSFX, true);

      // Particle detector on Man_Body for the GFX_specialSkill curve, without sounds.
      CurveEventDetector m_CurveEventDetector = Avatar.GameObject.AddComponent<CurveEventDetector>();
      m_CurveEventDetector.m_CurveName = "GFX_specialSkill";
      m_CurveEventDetector.m_CurveValue = 0.2f;
      m_CurveEventDetector.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "Man_Body", false);

      m_CurveEventDetector.m_ParticlesAnimators = new ParticlesAnimator[1];
      m_CurveEventDetector.m_ParticlesAnimators[0] = new ParticlesAnimator();
      m_CurveEventDetector.m_ParticlesAnimators[0].m_InstantiateParticles = false;
      m_CurveEventDetector.m_ParticlesAnimators[0].m_ResetPosition = false;
      m_CurveEventDetector.m_ParticlesAnimators[0].m_StopAtLeave = true;

      UnityEngine.GameObject ss = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballIntentionalFoolersSSFX);
      if (ss.IsValid("AvatarDecoratorIntentionalFoolers.SSFX"))
      {
        m_CurveEventDetector.m_ParticlesAnimators[0].m_ObjectWithParticles = ss;
      }

      m_CurveEventDetector.m_SoundEffects = new SoundEffect[0];

      // Sound detector: the random SpecialSkill_Effect sound at the right hand for the
      // SFX_SpecialSkill curve.
      CurveEventDetector m_CurveEventDetector1 = Avatar.GameObject.AddComponent<CurveEventDetector>();
      m_CurveEventDetector1.m_CurveName = "SFX_SpecialSkill";
      m_CurveEventDetector1.m_CurveValue = 0.2f;
      m_CurveEventDetector1.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand", false);

      m_CurveEventDetector1.m_SoundEffects = new SoundEffect[1];
      m_CurveEventDetector1.m_SoundEffects[0] = new SoundEffect();
      m_CurveEventDetector1.m_SoundEffects[0].m_RandomSound = true;
      m_CurveEventDetector1.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
      m_CurveEventDetector1.SoundsInterface = Avatar;

      UnityEngine.GameObject avatarBipedPelvis = JalbeVio.Finder.FindGameObject(Avatar.transform, "BipedMan Pelvis", false);
      // If the pelvis object is not valid, m_Repulser stays null and each later use of it is
      // skipped.
      if (avatarBipedPelvis.IsValid("AvatarDecoratorIntentionalFoolers.Repulser"))
      {
        m_Repulser = avatarBipedPelvis.GetComponent<AvatarRepulser>();
      }
    }
    #endregion // Constructor

    #region Public_Methods
    public override bool IsDribbleInvincible()
    {
      // True whenever the local active flag is set, without checking the phase; otherwise the base
      // decides.
      if (m_IsSpecialSkillActive)
      {
        return true;
      }

      return base.IsDribbleInvincible();
    }
    public override bool IsDribbleEvent(PassToTen.Observation.AvatarFinishedActionObservable observableObject)
    {
      bool doEvent = base.IsDribbleEvent(observableObject);

      // A stored collision overrides the base decision and names the other avatar's Director as
      // the event's avatar parameter. Clearing the field afterwards means one collision produces
      // only one event.
      if (m_IsSpecialSkillActive && m_CollideWith != null)
      {
        observableObject.Event.m_AvatarParam = m_CollideWith.Director;
        doEvent = true;

        m_CollideWith = null;
      }

      return doEvent;
    }
    #endregion // Public_Methods

    #region Private_methods
    protected override void UpdatePrepareSpecialSkill()
    {
      base.UpdatePrepareSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
        // Recomputed each frame. Example: normalizedTime 0.7 is not ready, 0.75 is.
        m_ReadyToSpecialSkill = animatorState.IsTag("StartSpecialSkill") && animatorState.normalizedTime >= 0.75f;
      }
    }

    protected override void EnterInPrepareSpecialSkill()
    {
      base.EnterInPrepareSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        this.SetAnimatorTeam();
        this.SetAnimatorState(EAnimatorState.SpecialSkill);

        if (m_Repulser != null)
        {
          // Turned on only for this skill, and turned off again when the finish phase ends.
          m_Repulser.NotifyCollisionToParent = true;
        }

        Avatar.PlaySound("SpecialSkill_Effect", true, 1f, Avatar.Transform);
      }
    }
    protected override void EnterInSpecialSkill()
    {
      base.EnterInSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        m_Animator.AnimSpeed = c_AnimatorSpeed;
        // Restarts the timer compared with c_DribbleDuration.
        m_DribbleTime = 0;
      }
    }
    protected override void ExitFromSpecialSkill()
    {
      base.ExitFromSpecialSkill();

      SetAnimatorState(EAnimatorState.Idle);
    }
    protected override void UpdateSpecialSkill()
    {
      base.UpdateSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        m_DribbleTime += UnityEngine.Time.deltaTime;
      }
    }
    protected override bool ShouldExitSpecialSkill()
    {
      bool canExit = base.ShouldExitSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        // Example: with 0.14 s accumulated, exit is refused; once the sum reaches 0.15 it is
        // allowed.
        canExit &= m_DribbleTime >= c_DribbleDuration;
      }

      if (canExit)
      {
        // Switches to Idle as soon as exit is allowed, from inside this check.
        SetAnimatorState(EAnimatorState.Idle);
      }

      return canExit;
    }
    protected override void ExitFromFinishSpecialSkill()
    {
      base.ExitFromFinishSpecialSkill();

      m_Animator.AnimSpeed = 1;
      // Drops any collision not yet reported so it does not carry into the next use.
      m_CollideWith = null;
      if (m_Repulser != null)
      {
        m_Repulser.NotifyCollisionToParent = false;
      }
    }
    protected override bool ShouldExitFinishSpecialSkill()
    {
      bool canExit = base.ShouldExitFinishSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
        canExit &= animatorState.IsTag("EndSpecialSkill") && animatorState.normalizedTime >= 0.75f;
      }

      return canExit;
    }
    public override void CollisionWithAvatar(Avatar otherAvatar)
    {
      base.CollisionWithAvatar(otherAvatar);

      // Stored whether or not the skill is active; IsDribbleEvent only reports it while the local
      // flag is set.
      m_CollideWith = otherAvatar;
    }
    #endregion // Private_methods
  }
}
