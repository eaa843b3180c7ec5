using UnityEngine;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;

using static MelvoNia.Constants.Game;
using PassToTen.Avatar.Tools;
using PassToTen.Observation;

namespace PassToTen.Avatar
{
  /// <summary>
  /// Class to define an avatar decorator for the special skill action of Eastern Ice Cubes.
  /// </summary>
  public class AvatarDecoratorEasternIceCubesSS : AvatarDecoratorActionSS<AvatarDecoratorEasternIceCubesSS> {
    #region Builders
    /// <summary>
    /// Class to build an avatar decorator for action special skill of AvatarDecoratorEasternIceCubesSS. The constructor of Avatar is protected so it is necessary to use a builder. 
    /// Inherited from XKSingleton.
    /// </summary>
    public class Builder : AAvatarDecoratorBase<AvatarDecoratorEasternIceCubesSS>.Builder<AvatarDecoratorEasternIceCubesSS.Builder>
    {
      #region Factory_Singleton
        /// <summary>
        /// Method 'CreateInstance'. This method is used by the singleton creation process and by derived classes if any.
        /// </summary>
        public static new JalbeVio.TalreVia CreateInstance()
        {
            if (JalbeVio.SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorEasternIceCubesSS.Builder)))
            {
                return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorEasternIceCubesSS.Builder));
            }

            if (!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorEasternIceCubesSS.Builder)))
            {
                // THIS MUST BE OVERRIDED IN DERIVED CLASSES
                JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                JalbeVio.SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorEasternIceCubesSS.Builder), AvatarDecoratorEasternIceCubesSS.Builder.CreateInstance);
            }

            return new AvatarDecoratorEasternIceCubesSS.Builder();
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
      /// Build an AvatarDecoratorEasternIceCubesSS with the given parameters.
      /// </summary>
      public override AAvatarDecoratorBase<AvatarDecoratorEasternIceCubesSS> Build(IAvatarComponent component)
      {
        return new AvatarDecoratorEasternIceCubesSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
      }
      #endregion // Public_Methods
    }
    #endregion // Builders

    #region Private_Members
    private EasternIcecubesIce m_IcePlane = null;
    #endregion // Private_Members

    #region Constructor
    public AvatarDecoratorEasternIceCubesSS(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent):
      base(ETeam.EasternIceCubes, internalComponent)
    {
      // The ice plane object is activated once for the avatar's lifetime. m_IcePlane stays null
      // when the object is not valid.
      UnityEngine.GameObject iceCubeSkillObject = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballEasternIceCubesSSFXPlaneMan);
      if (iceCubeSkillObject.IsValid("AvatarDecoratorEasternIcecubes.SSFXStart"))
      {
        iceCubeSkillObject.SetActive(true);
        m_IcePlane = iceCubeSkillObject.GetComponent<EasternIcecubesIce>();
      }

      // A local variable despite the m_ prefix. The component is added to the avatar's game
      // object, and no reference is kept here.
      CurveEventDetector m_CurveEventDetector = Avatar.GameObject.AddComponent<CurveEventDetector>();
      m_CurveEventDetector.m_CurveName = "SFX_SpecialSkill";
      m_CurveEventDetector.m_CurveValue = 0.2f;
      m_CurveEventDetector.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand", false);

      m_CurveEventDetector.m_SoundEffects = new SoundEffect[1];
      m_CurveEventDetector.m_SoundEffects[0] = new SoundEffect();
      m_CurveEventDetector.m_SoundEffects[0].m_RandomSound = true;
      m_CurveEventDetector.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
      m_CurveEventDetector.SoundsInterface = Avatar;
    }
    #endregion // Constructor

    #region Public_Methods
    /// <summary>
    /// Always invincible with this decorator, whether or not the skill is running.
    /// </summary>
    public override bool IsDribbleInvincible()
    {
      return true;
    }
    #endregion // Public_Methods

    #region Private_methods
    protected override void EnterInPrepareSpecialSkill()
    {
      base.EnterInPrepareSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        // There is no start animation to wait for, so the ready flag is set at once and
        // preparation can end as soon as the base allows.
        m_ReadyToSpecialSkill = true;
      }

      // The icing (when the ice plane is valid) and the freeze sound run on every entry into
      // preparation, even when the skill is inactive.
      if (m_IcePlane != null)
      {
        m_IcePlane.LaunchIcing();
      }

      // Integer Random.Range excludes the maximum, so the id is "Freeze_1" or "Freeze_2".
      string soundId = "Freeze_" + UnityEngine.Random.Range(1, 3);
      Avatar.PlaySound(soundId, false, 1f, Avatar.Transform);
    }

    public override bool IsReadyToPrepareSpecialSkill(EAction skill)
    {
      bool isReady = true;

      // Unlike the base action, the ball is not checked here. Only the turn-back check applies.
      if (skill == (EAction.Tackle))
      {
        isReady &= !IsTurningBack();
      }
      else
      {
        isReady = base.IsReadyToPrepareSpecialSkill(skill);
      }

      return isReady;
    }
    #region Finish
    protected override void ExitFromSpecialSkill()
    {
      base.ExitFromSpecialSkill();

      // Returns the animator to Idle after the skill state, whether or not the skill was active.
      SetAnimatorState(EAnimatorState.Idle);
    }
    protected override bool ShouldExitSpecialSkill()
    {
      bool canExit = base.ShouldExitSpecialSkill();

      if (m_IsSpecialSkillActive)
      {
        AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
        // The skill state lasts until 75% of the SpecialSkill-tagged animation.
        canExit &= animatorState.IsTag("SpecialSkill") && animatorState.normalizedTime >= 0.75f;
      }

      return canExit;
    }
    #endregion // Finish
    #endregion // Private_methods
  }
}
