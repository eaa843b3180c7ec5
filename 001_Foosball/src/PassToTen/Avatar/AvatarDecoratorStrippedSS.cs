/*
 * Gives the Stripped team a shoot special skill. The constructor activates the team's end effect
 * object and attaches two curve detectors on the ball node. One plays particles and an impact
 * sound on "GFX_specialSkill"; the other plays an activation sound, with random choice off, on the
 * special-skill sound curve. While the local armed flag is set, the avatar's team skill is
 * switched on when the skill state starts and off when it ends. Everything else comes from the
 * shoot base.
 */
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Graphics;
using UnityEngine;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;


namespace PassToTen.Avatar
{
  public class AvatarDecoratorStrippedSS : AvatarDecoratorShootSS<AvatarDecoratorStrippedSS>
  {
    #region Singleton Instantiator ---------------------------
    public class Builder : AvatarDecoratorSpecialSkill<AvatarDecoratorStrippedSS>.Builder<AvatarDecoratorStrippedSS.Builder>
    {
      private Builder ()
      {
      }

      /// <summary>
      /// Returns the stored instance if present. Otherwise it registers itself as the creator when
      /// none exists, with a warning, and returns a new builder.
      /// </summary>
      public static TalreVia CreateInstance ()
      {
        if (SingletonConstructor.ContainsInstance (typeof(AvatarDecoratorStrippedSS.Builder)))
        {
          return SingletonConstructor.GetInstanceTable (typeof(AvatarDecoratorStrippedSS.Builder));
        }
        else if (!SingletonConstructor.ContainsConstructor (typeof(AvatarDecoratorStrippedSS.Builder)))
        {
          Logger.Log ("Warning",
            "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
          SingletonConstructor.PushCreatorTable (typeof(AvatarDecoratorStrippedSS.Builder), CreateInstance);
        }


        return new AvatarDecoratorStrippedSS.Builder ();
      }

      public override AAvatarDecoratorBase<AvatarDecoratorStrippedSS> Build (IAvatarComponent component)
      {
        // A component without the typed interface is passed on as null by the `as` cast.
        return new AvatarDecoratorStrippedSS (component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
      }
    }
    #endregion

    #region Constructors ------------------------------------
    /// <summary>
    /// Stripped keeps m_ZoomInDistance in the base zoom, which the shoot base sets to 0.6.
    /// </summary>
    public AvatarDecoratorStrippedSS (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(MelvoNia.Constants.Game.ETeam.Stripped, internalComponent)
		{
      // Activate UD_special_skill object
      Avatar.ActivateSkillObject (ESpecialSkillObject.FoosballStrippedSSFXEnd, true);

      // Fires on "GFX_specialSkill" at 0.6 at the ball node, with both particles and an impact
      // sound.
      CurveEventDetector CurvePartDetSSFXEnd = Avatar.GameObject.AddComponent<CurveEventDetector>();
      CurvePartDetSSFXEnd.m_CurveName = "GFX_specialSkill";
      CurvePartDetSSFXEnd.m_CurveValue = 0.6f;
      CurvePartDetSSFXEnd.m_AffectedNode = Finder.FindTransform (Avatar.Transform, "Ball_Node_Translate", false);
      CurvePartDetSSFXEnd.m_ParticlesAnimators = new ParticlesAnimator[1];
      CurvePartDetSSFXEnd.m_ParticlesAnimators[0] = new ParticlesAnimator();
      CurvePartDetSSFXEnd.m_ParticlesAnimators[0].m_InstantiateParticles = false;
      CurvePartDetSSFXEnd.m_ParticlesAnimators[0].m_StopAtLeave = true;

      GameObject SsObject = Avatar.GetSpecialSkillObject (ESpecialSkillObject.FoosballStrippedSSFXEnd);

      // The particle object is attached only when the validity check passes.
      if (SsObject.IsValid ("AvatarDecoratorStripped.SSFXEnd"))
      {
        CurvePartDetSSFXEnd.m_ParticlesAnimators[0].m_ObjectWithParticles = SsObject;
      }

      // Sound
      CurvePartDetSSFXEnd.m_SoundEffects = new SoundEffect[1];
      CurvePartDetSSFXEnd.m_SoundEffects[0] = new SoundEffect();
      CurvePartDetSSFXEnd.m_SoundEffects[0].m_RandomSound = true;
      CurvePartDetSSFXEnd.m_SoundEffects[0].m_SoundId = "ImpactBall";
      CurvePartDetSSFXEnd.SoundsInterface = Avatar;


      // The empty particles array makes this detector sound-only. It fires at 0.1 on the
      // special-skill sound curve.
      CurveEventDetector CurvePartDetSSFXSound = Avatar.GameObject.AddComponent<CurveEventDetector>();
      CurvePartDetSSFXSound.m_CurveName = MelvoNia.Constants.Graphics.ECurveName.SFX_SpecialSkill.ToString();
      CurvePartDetSSFXSound.m_CurveValue = 0.1f;
      CurvePartDetSSFXSound.m_AffectedNode = Finder.FindTransform (Avatar.Transform, "Ball_Node_Translate", false);
      CurvePartDetSSFXSound.m_ParticlesAnimators = new ParticlesAnimator[0];
      CurvePartDetSSFXSound.m_SoundEffects = new SoundEffect[1];
      CurvePartDetSSFXSound.m_SoundEffects[0] = new SoundEffect();
      CurvePartDetSSFXSound.m_SoundEffects[0].m_RandomSound = false;
      CurvePartDetSSFXSound.m_SoundEffects[0].m_SoundId = "SpecialSkill_Activation";
      CurvePartDetSSFXSound.SoundsInterface = Avatar;
    }
    #endregion


    protected override void EnterInSpecialSkill ()
    {
      // The base runs first, so the zoom and the animator state are set before the skill is
      // activated.
      base.EnterInSpecialSkill ();

      if (m_IsSpecialSkillActive)
      {
        this.Avatar.ActivateSkill (m_Team, true);
      }
    }

    protected override void ExitFromSpecialSkill ()
    {
      // The skill is switched off after the base cancels the zoom. This pairs with the activation
      // on entry as long as the armed flag is unchanged between them.
      base.ExitFromSpecialSkill ();

      if (m_IsSpecialSkillActive)
      {
        this.Avatar.ActivateSkill (m_Team, false);
      }
    }
  }
}
