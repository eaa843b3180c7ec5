/*
 * Gives the PinkGang team a timed dribble as its special skill. The constructor switches on the
 * team's effect object and attaches three curve-driven detectors: one for particles, one for an
 * effect sound and one for a voice. On entering the skill state while armed, the dribble timer is
 * reset, three animator arm and chest layers are set to full weight, and the team's animator state
 * is selected. Each update adds the frame time, and the state may exit once 1.3 seconds have built
 * up. Exiting drops the layers back to zero and resets the team's skill component when the team's
 * skill is no longer enabled.
 */
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Graphics;
using UnityEngine;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;


namespace PassToTen.Avatar
{
  public class AvatarDecoratorPinkGangSS : AvatarDecoratorDribbleSS<AvatarDecoratorPinkGangSS>
  {
    #region Singleton Instantiator ---------------------------
    /// <summary>
    /// Creates decorator instances through the singleton tables.
    /// </summary>
    public class Builder : AvatarDecoratorSpecialSkill<AvatarDecoratorPinkGangSS>.Builder<AvatarDecoratorPinkGangSS.Builder>
    {
      private Builder ()
      {
      }

      /// <summary>
      /// Returns the stored instance if one exists. If no creator is registered, it logs a warning
      /// and registers itself as the creator. In that case, and when a creator exists but no
      /// instance does yet, it returns a new builder.
      /// </summary>
      public static TalreVia CreateInstance ()
      {
        if (SingletonConstructor.ContainsInstance (typeof(AvatarDecoratorPinkGangSS.Builder)))
        {
          return SingletonConstructor.GetInstanceTable (typeof(AvatarDecoratorPinkGangSS.Builder));
        }
        else if (!SingletonConstructor.ContainsConstructor (typeof(AvatarDecoratorPinkGangSS.Builder)))
        {
          Logger.Log ("Warning",
            "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
          SingletonConstructor.PushCreatorTable (typeof(AvatarDecoratorPinkGangSS.Builder), CreateInstance);
        }


        return new AvatarDecoratorPinkGangSS.Builder ();
      }

      public override AAvatarDecoratorBase<AvatarDecoratorPinkGangSS> Build (IAvatarComponent component)
      {
        // The `as` cast yields null when the component lacks the typed interface, and that null is
        // passed on to the constructor.
        return new AvatarDecoratorPinkGangSS (component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
      }
    }
    #endregion


    #region Constructors ------------------------------------
    /// <summary>
    /// The team is fixed to PinkGang, so the base zoom uses m_ReducedZoomInDistance for this
    /// decorator.
    /// </summary>
    public AvatarDecoratorPinkGangSS (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(MelvoNia.Constants.Game.ETeam.PinkGang, internalComponent)
		{
      // Activate UD_special_skill object
      Avatar.ActivateSkillObject (ESpecialSkillObject.FoosballPinkGangSSFX, true);

      // This particles detector watches "GFX_specialSkill" at 2.1 on the right-hand node.
      CurveEventDetector CurvePartDetSSFX = Avatar.GameObject.AddComponent<CurveEventDetector>();
      CurvePartDetSSFX.m_CurveName = "GFX_specialSkill";
      CurvePartDetSSFX.m_CurveValue = 2.1f;
      CurvePartDetSSFX.m_AffectedNode = Finder.FindTransform (Avatar.Transform, "BipedMan R Hand", false);
      CurvePartDetSSFX.m_ParticlesAnimators = new ParticlesAnimator[1];
      CurvePartDetSSFX.m_ParticlesAnimators[0] = new ParticlesAnimator();
      CurvePartDetSSFX.m_ParticlesAnimators[0].m_InstantiateParticles = false;
      CurvePartDetSSFX.m_ParticlesAnimators[0].m_StopAtLeave = true;
      CurvePartDetSSFX.m_ParticlesAnimators[0].m_ResetPosition = true;

      GameObject SsObject = Avatar.GetSpecialSkillObject (ESpecialSkillObject.FoosballPinkGangSSFX);

      // The particle object is attached only when the validity check passes. Otherwise the
      // animator entry is left without an object.
      if (SsObject.IsValid ("AvatarDecoratorPinkGang.SSFX"))
      {
        CurvePartDetSSFX.m_ParticlesAnimators[0].m_ObjectWithParticles = SsObject;
      }


      // Sound Special Skill Effect
      CurveEventDetector CurvePartDetSSFXSound = Avatar.GameObject.AddComponent<CurveEventDetector>();
      // Both sound detectors watch the same curve on the right hand: the effect at 0.2 and the
      // voice at 0.3.
      CurvePartDetSSFXSound.m_CurveName = MelvoNia.Constants.Graphics.ECurveName.SFX_SpecialSkill.ToString();
      CurvePartDetSSFXSound.m_CurveValue = 0.2f;
      CurvePartDetSSFXSound.m_AffectedNode = Finder.FindTransform (Avatar.Transform, "BipedMan R Hand", false);
      CurvePartDetSSFXSound.m_SoundEffects = new SoundEffect[1];
      CurvePartDetSSFXSound.m_SoundEffects[0] = new SoundEffect();
      CurvePartDetSSFXSound.m_SoundEffects[0].m_RandomSound = true;
      CurvePartDetSSFXSound.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
      // The avatar serves as the sound interface for the detector.
      CurvePartDetSSFXSound.SoundsInterface = Avatar;


      // Sound voice
      CurveEventDetector CurvePartVoiceSFX = Avatar.GameObject.AddComponent<CurveEventDetector>();
      CurvePartVoiceSFX.m_CurveName = MelvoNia.Constants.Graphics.ECurveName.SFX_SpecialSkill.ToString();
      CurvePartVoiceSFX.m_CurveValue = 0.3f;
      CurvePartVoiceSFX.m_AffectedNode = Finder.FindTransform (Avatar.Transform, "BipedMan R Hand", false);
      CurvePartVoiceSFX.m_SoundEffects = new SoundEffect[1];
      CurvePartVoiceSFX.m_SoundEffects[0] = new SoundEffect();
      CurvePartVoiceSFX.m_SoundEffects[0].m_RandomSound = true;
      CurvePartVoiceSFX.m_SoundEffects[0].m_SoundId = "SpecialSkill_Voice";
      CurvePartVoiceSFX.SoundsInterface = Avatar;
    }
    #endregion


    #region Virtual Functions. Overriding Avatar behaviour ----

    /// <summary>
    /// Every finished-action observation is treated as a dribble event.
    /// </summary>
    public override bool IsDribbleEvent (Observation.AvatarFinishedActionObservable observableObject)
    {
      return true;
    }

    #region Player states. Actions ----------------------

    protected override void EnterInPrepareSpecialSkill ()
    {
      base.EnterInPrepareSpecialSkill ();

      if (m_IsSpecialSkillActive)
      {

        // This lets the prepare state end as soon as the base check agrees.
        m_ReadyToSpecialSkill = true;
      }
    }

    public override void SpecialSkill (Vector3 direction)
    {
      base.SpecialSkill (direction);

      // A near-zero direction (sqrMagnitude ≤ 1e-5, a length of about 0.0032 or less) falls back
      // to the avatar's forward, so Orient always gets a usable heading.
      if (direction.sqrMagnitude <= 1e-05)
      {
        direction = Avatar.Forward;
      }

      // The turn step scales with frame time. At deltaTime 0.02 with both easiness factors at 1,
      // it is 9.424778 × 0.02 ≈ 0.188 per call.
      Orient (direction, (c_RotationSpeedWithBall * Time.deltaTime) * Avatar.Stats.MoveEasiness * Avatar.MoveEasinessCoef);
    }

    public override void SpecialSkillDribbleDone ()
    {
      base.SpecialSkillDribbleDone ();
    }


    protected override void EnterInSpecialSkill ()
    {
      base.EnterInSpecialSkill ();

      if (m_IsSpecialSkillActive)
      {
        // Resetting here makes each armed dribble run its full duration from the moment the state
        // is entered.
        m_DribbleTime = 0.0f;
        // Layers 1 to 3 are held at full weight only for the length of the skill state.
        // ExitFromSpecialSkill sets them back to zero.
        m_Animator.animator.SetLayerWeight (c_Animator_LArmLayer, 1.0f);
        m_Animator.animator.SetLayerWeight (c_Animator_RArmLayer, 1.0f);
        m_Animator.animator.SetLayerWeight (c_Animator_ChestLayer, 1.0f);

        SetAnimatorTeam ();
        SetAnimatorState (EAnimatorState.SpecialSkill);
      }
    }
    protected override void UpdateSpecialSkill ()
    {
      base.UpdateSpecialSkill ();

      if (m_IsSpecialSkillActive)
      {
        // Time.deltaTime is scaled by Time.timeScale, so the timer counts game time rather than
        // real time.
        m_DribbleTime += Time.deltaTime;
      }
    }
    protected override void ExitFromSpecialSkill ()
    {
      base.ExitFromSpecialSkill ();

      if (m_IsSpecialSkillActive)
      {
        // The layers are reset only while armed. The team check below runs either way.
        m_Animator.animator.SetLayerWeight (c_Animator_LArmLayer, 0.0f);
        m_Animator.animator.SetLayerWeight (c_Animator_RArmLayer, 0.0f);
        m_Animator.animator.SetLayerWeight (c_Animator_ChestLayer, 0.0f);
      }

      // Clears the team's skill component once the team reports its special skill as no longer
      // enabled.
      if (!Avatar.Team.IsSpecialSkillEnabled ())
      {
        this.Avatar.Team.ResetSpecialSkillComponent ();
      }

    }
    protected override bool ShouldExitSpecialSkill ()
    {
      bool bExitSpecialSkill = base.ShouldExitSpecialSkill ();

      if (m_IsSpecialSkillActive)
      {
        // While armed, the state holds until 1.3 seconds have built up: about 78 updates at a
        // steady 60 fps.
        bExitSpecialSkill &= (m_DribbleTime >= c_DribbleDuration);
      }

      return bExitSpecialSkill;
    }

    #endregion

    #region Drawing Information -------------------------
    public override bool IsInSpecialSkill ()
    {
      // Reports the dribbling flag rather than the controller state, so drawing follows the
      // dribble itself.
      return m_IsDribbling;
    }

    #endregion
    #endregion




    #region Non-Virtual Attributes. Only visible for children -------------------------
    /// <summary>
    /// Game time spent in the current armed skill state. It is reset on each entry.
    /// </summary>
    private float m_DribbleTime = 0.0f;

    /// <summary>
    /// Animator layer indices that are raised during the dribble. Layer 0 is the default layer used
    /// elsewhere.
    /// </summary>
    protected const int c_Animator_LArmLayer = 1;
    protected const int c_Animator_RArmLayer = 2;
    protected const int c_Animator_ChestLayer = 3;

    // Dribble duration in seconds
    private const float c_DribbleDuration       = 1.3f;
    private const float c_RotationSpeedWithBall = 9.424778f;

    #endregion
  }
}
