/*
 * Granates' dribble special skill drives preparation and finish from animator progress and times
 * the skill phase itself. Preparation becomes ready at 60% of the StartSpecialSkill clip. The
 * skill phase runs the animator at 1.5 speed, passes the input direction to Orient with a
 * per-frame step, shows ball and trail effects, and may end only after half a second of
 * accumulated frame time. The finish phase waits for 70% of the EndSpecialSkill clip, and normal
 * animator speed is restored when it ends. The nested builder gets its instance through the
 * JalbeVio singleton tables and then constructs decorators.
 */
using UnityEngine;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;

using static MelvoNia.Constants.Game;
using PassToTen.Avatar.Tools;
using PassToTen.Observation;
using PassToTen.Avatar.Tools;

namespace PassToTen.Avatar
{
  /// <summary>
  /// Class to define an avatar decorator for the special skill dribble of Granates.
  /// </summary>
  public class AvatarDecoratorGranatesSS : AvatarDecoratorDribbleSS<AvatarDecoratorGranatesSS> {
    #region Builders
    /// <summary>
    /// Class to build an avatar decorator for dribble special skill of AvatarDecoratorGranatesSS. The constructor of Avatar is protected so it is necessary to use a builder. 
    /// Inherited from XKSingleton.
    /// </summary>
    public class Builder : AAvatarDecoratorBase<AvatarDecoratorGranatesSS>.Builder<AvatarDecoratorGranatesSS.Builder>
    {
      #region Factory_Singleton
      /// <summary>
      /// Method 'CreateInstance'. This method is used by the singleton creation process and by derived classes if any.
      /// </summary>
      public static new JalbeVio.TalreVia CreateInstance()
      {
        // A builder already held in the singleton table is returned instead of creating another.
        if (JalbeVio.SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorGranatesSS.Builder)))
        {
          return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorGranatesSS.Builder));
        }

        // With no creator registered, a warning is logged and this method registers itself as the
        // creator before a new builder is made.
        if (!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorGranatesSS.Builder)))
        {
          // THIS MUST BE OVERRIDED IN DERIVED CLASSES
          JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
          JalbeVio.SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorGranatesSS.Builder), AvatarDecoratorGranatesSS.Builder.CreateInstance);
        }

        return new AvatarDecoratorGranatesSS.Builder();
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
      /// Build an AvatarDecoratorGranatesSS with the given parameters.
      /// </summary>
			public override AAvatarDecoratorBase<AvatarDecoratorGranatesSS> Build(IAvatarComponent component)
      {
				// The component is cast with as, so a component that does not implement the typed
				// interface is passed on as null.
				return new AvatarDecoratorGranatesSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
      }
      #endregion // Public_Methods
    }
    #endregion // Builders

    #region Private_Members
    // const
    private const float c_RotationSpeedWithBall = 540 * UnityEngine.Mathf.Deg2Rad;
    /// <summary>
    /// Seconds the skill phase lasts, compared against m_DribbleTime; at 60 frames per second that
    /// is about 30 frames.
    /// </summary>
    private const float c_DribbleDuration = 0.5f;
    /// <summary>
    /// Applied on entering the skill phase and kept through the finish phase until
    /// ExitFromFinishSpecialSkill sets the speed back to 1.
    /// </summary>
    private const float c_AnimatorSpeed = 1.5f;

    // non-const
    private float m_DribbleTime = 0;

    /// <summary>
    /// Child effects of the skill object, hidden at construction and shown only during the skill
    /// phase. They stay null if the skill object or the child is missing, hence the null checks.
    /// </summary>
    private UnityEngine.GameObject m_BallFX = null;
    private UnityEngine.GameObject m_Trail = null;
    #endregion // Private_Members

    #region Constructor
    public AvatarDecoratorGranatesSS(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) :
      base(ETeam.Granates, internalComponent)
    {
      Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballGranatesSSFX, true);

      // First detector: particles on the ball node for the GFX_specialSkill curve, with no sounds.
      CurveEventDetector m_CurveEventDetector = Avatar.GameObject.AddComponent<CurveEventDetector>();
      m_CurveEventDetector.m_CurveName = "GFX_specialSkill";
      m_CurveEventDetector.m_CurveValue = 0.3f;
      m_CurveEventDetector.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate", false);

      m_CurveEventDetector.m_ParticlesAnimators = new ParticlesAnimator[1];
      m_CurveEventDetector.m_ParticlesAnimators[0] = new ParticlesAnimator();
      m_CurveEventDetector.m_ParticlesAnimators[0].m_InstantiateParticles = false;
      m_CurveEventDetector.m_ParticlesAnimators[0].m_StopAtLeave = true;

      // If the skill object is not valid, the particle animator keeps no object and both effect
      // fields stay null.
      UnityEngine.GameObject ss = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballGranatesSSFX);
      if (ss.IsValid("AvatarDecoratorGranates.SSFX"))
      {
        m_CurveEventDetector.m_ParticlesAnimators[0].m_ObjectWithParticles = ss;

        m_BallFX = JalbeVio.Finder.FindGameObject(ss, "Ball", false);
        if (m_BallFX != null)
        {
          m_BallFX.SetActive(false);
        }

        m_Trail = JalbeVio.Finder.FindGameObject(ss, "Trail", false);
        if (m_Trail != null)
        {
          m_Trail.SetActive(false);
        }
      }

      m_CurveEventDetector.m_SoundEffects = new SoundEffect[0];

      // Second detector: the random SpecialSkill_Effect sound at the right hand for the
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
    }
    #endregion // Constructor

    #region Public_Methods
    public override bool IsDribbleInvincible()
    {
      return base.IsDribbleInvincible();
    }
    #endregion // Public_Methods

    #region Private_methods
    protected override void UpdatePrepareSpecialSkill()
    {
      base.UpdatePrepareSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
        // Recomputed every frame, so readiness drops back to false if the animator leaves the
        // tagged state. Example: normalizedTime 0.55 gives false, 0.6 gives true.
        m_ReadyToSpecialSkill = animatorState.IsTag("StartSpecialSkill") && animatorState.normalizedTime >= 0.6f;
      }
    }

    protected override void EnterInPrepareSpecialSkill()
    {
      base.EnterInPrepareSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        this.SetAnimatorTeam();
        this.SetAnimatorState(EAnimatorState.SpecialSkill);

        Avatar.PlaySound("SpecialSkill_Effect", true, 1f, Avatar.Transform);
      }
    }

    public override void SpecialSkill(UnityEngine.Vector3 direction)
    {
      if (m_IsSpecialSkillActive)
      {
        // A near-zero input (length at most about 0.0032) has no usable heading, so the current
        // forward is used and is also what reaches the base.
        if (direction.sqrMagnitude <= 1e-05f)
        {
          direction = Avatar.Forward;
        }
        // The step is 540 degrees per second in radians, times frame time, times the two easiness
        // factors. Example: at 60 frames per second with both factors at 1, about 9.42 × 0.0167 ≈
        // 0.157 rad, roughly 9 degrees per frame.
        Orient(direction, c_RotationSpeedWithBall * UnityEngine.Time.deltaTime * Avatar.Stats.MoveEasiness * Avatar.MoveEasinessCoef);
      }
      base.SpecialSkill(direction);
    }
    protected override void EnterInSpecialSkill()
    {
      base.EnterInSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        if (m_BallFX != null)
        {
          m_BallFX.SetActive(true);
        }

        if (m_Trail != null)
        {
          m_Trail.SetActive(true);
        }

        m_Animator.AnimSpeed = c_AnimatorSpeed;
        // Restarts the timer that ShouldExitSpecialSkill compares with c_DribbleDuration.
        m_DribbleTime = 0;
      }
    }
    protected override void ExitFromSpecialSkill()
    {
      base.ExitFromSpecialSkill();

      // Runs whether or not the skill is active, so the effects are hidden whenever the skill
      // phase ends here.
      SetAnimatorState(EAnimatorState.Idle);

      if (m_BallFX != null)
      {
        m_BallFX.SetActive(false);
      }
      if (m_Trail != null)
      {
        m_Trail.SetActive(false);
      }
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
        // Example: at 0.48 s accumulated this stays false; the first frame that brings
        // m_DribbleTime to 0.5 or more allows exit.
        canExit &= m_DribbleTime >= c_DribbleDuration;
      }

      return canExit;
    }
    protected override void ExitFromFinishSpecialSkill()
    {
      base.ExitFromFinishSpecialSkill();

      // Resets the speed even when the skill was inactive and never raised it.
      m_Animator.AnimSpeed = 1;
    }
    protected override bool ShouldExitFinishSpecialSkill()
    {
      bool canExit = base.ShouldExitFinishSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
        canExit &= animatorState.IsTag("EndSpecialSkill") && animatorState.normalizedTime >= 0.7f;
      }

      return canExit;
    }
    #endregion // Private_methods
  }
}
