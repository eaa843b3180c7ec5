/*
 * Gives the RollingPlayers team a shoot special skill that slows the whole game while the
 * animator's slow-motion parameter is raised. The constructor activates start and end effect
 * objects and lifts the zoom target to three units above the avatar. It attaches three curve
 * detectors: a start detector on the avatar's own transform with particles and an impact sound, an
 * end detector on the ball node with particles, and a sound-only detector on the ball node.
 * Readiness, aiming and exit checks come from the shoot base. This class adds only per-frame
 * time-scale control and its restore on exit.
 */
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Graphics;
using UnityEngine;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;


namespace PassToTen.Avatar
{

  public class AvatarDecoratorRollingPlayersSS : AvatarDecoratorShootSS<AvatarDecoratorRollingPlayersSS>
  {
    #region Singleton Instantiator ---------------------------
    /// <summary>
    /// Creates decorator instances through the singleton tables, following the same pattern as the
    /// other team builders.
    /// </summary>
    public class Builder : AvatarDecoratorSpecialSkill<AvatarDecoratorRollingPlayersSS>.Builder<AvatarDecoratorRollingPlayersSS.Builder>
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
        if (SingletonConstructor.ContainsInstance (typeof(AvatarDecoratorRollingPlayersSS.Builder)))
        {
          return SingletonConstructor.GetInstanceTable (typeof(AvatarDecoratorRollingPlayersSS.Builder));
        }
        else if (!SingletonConstructor.ContainsConstructor (typeof(AvatarDecoratorRollingPlayersSS.Builder)))
        {
          Logger.Log ("Warning",
            "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
          SingletonConstructor.PushCreatorTable (typeof(AvatarDecoratorRollingPlayersSS.Builder), CreateInstance);
        }


        return new AvatarDecoratorRollingPlayersSS.Builder ();
      }

      public override AAvatarDecoratorBase<AvatarDecoratorRollingPlayersSS> Build (IAvatarComponent component)
      {
        // A component without the typed interface becomes null through the `as` cast.
        return new AvatarDecoratorRollingPlayersSS (component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
      }
    }
    #endregion


    #region Constructors ------------------------------------
    /// <summary>
    /// For this team, the base zoom keeps m_ZoomInDistance, which the shoot base sets to 0.6.
    /// </summary>
    public AvatarDecoratorRollingPlayersSS (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(MelvoNia.Constants.Game.ETeam.RollingPlayers, internalComponent)
		{
      // Activate UD_special_skill object
      Avatar.ActivateSkillObject (ESpecialSkillObject.FoosballRollingPlayersSSFXStart, true);
      Avatar.ActivateSkillObject (ESpecialSkillObject.FoosballRollingPlayersSSFXEnd, true);
      // Avatar angle up
      this.m_ZoomTargetOffset = Vector3.up * 3.0f;


      // The start detector watches "GFX_specialSkill2" at 0.5 and is anchored on the avatar's
      // transform rather than on a bone.
      CurveEventDetector CurveDetSSFXStart = Avatar.GameObject.AddComponent<CurveEventDetector>();
      CurveDetSSFXStart.m_CurveName = "GFX_specialSkill2";
      CurveDetSSFXStart.m_CurveValue = 0.5f;
      CurveDetSSFXStart.m_AffectedNode = this.Avatar.transform;
      CurveDetSSFXStart.m_ParticlesAnimators = new ParticlesAnimator[1];
      CurveDetSSFXStart.m_ParticlesAnimators[0] = new ParticlesAnimator();
      CurveDetSSFXStart.m_ParticlesAnimators[0].m_InstantiateParticles = false;
      CurveDetSSFXStart.m_ParticlesAnimators[0].m_StopAtLeave = true;

      GameObject objectToActivateStart = Avatar.GetSpecialSkillObject (ESpecialSkillObject.FoosballRollingPlayersSSFXStart);

      // The start particle object is attached only if the validity check passes.
      if (objectToActivateStart.IsValid ("AvatarDecoratorRollingPlayers.SSFXStart"))
      {
        CurveDetSSFXStart.m_ParticlesAnimators[0].m_ObjectWithParticles = objectToActivateStart;
      }

      // Sound detector
      CurveDetSSFXStart.m_SoundEffects = new SoundEffect[1];
      CurveDetSSFXStart.m_SoundEffects[0] = new SoundEffect();
      CurveDetSSFXStart.m_SoundEffects[0].m_RandomSound = true;
      CurveDetSSFXStart.m_SoundEffects[0].m_SoundId = "ImpactBall";
      CurveDetSSFXStart.SoundsInterface = Avatar;


      // The end detector watches "GFX_specialSkill" at 0.4 on the ball node.
      CurveEventDetector CurveDetSSFXEnd = Avatar.GameObject.AddComponent<CurveEventDetector>();
      CurveDetSSFXEnd.m_CurveName = "GFX_specialSkill";
      CurveDetSSFXEnd.m_CurveValue = 0.4f;
      CurveDetSSFXEnd.m_AffectedNode = Finder.FindTransform (Avatar.Transform, "Ball_Node_Translate", false);
      CurveDetSSFXEnd.m_ParticlesAnimators = new ParticlesAnimator[1];
      CurveDetSSFXEnd.m_ParticlesAnimators[0] = new ParticlesAnimator();
      CurveDetSSFXEnd.m_ParticlesAnimators[0].m_InstantiateParticles = false;
      CurveDetSSFXEnd.m_ParticlesAnimators[0].m_StopAtLeave = true;

      GameObject objectToActivateEnd = Avatar.GetSpecialSkillObject (ESpecialSkillObject.FoosballRollingPlayersSSFXEnd);

      // As with the start object, an invalid end object leaves the particles entry without an
      // object.
      if (objectToActivateEnd.IsValid ("AvatarDecoratorRollingPlayers.SSFXEnd"))
      {
        CurveDetSSFXEnd.m_ParticlesAnimators[0].m_ObjectWithParticles = objectToActivateEnd;
      }

      // Sound detector
      CurveDetSSFXEnd.m_SoundEffects = new SoundEffect[1];
      CurveDetSSFXEnd.m_SoundEffects[0] = new SoundEffect();
      CurveDetSSFXEnd.SoundsInterface = Avatar;


      // The empty particles array makes this detector sound-only. It fires on the special-skill
      // sound curve at 0.2.
      CurveEventDetector CurveDetSSFXSound = Avatar.GameObject.AddComponent<CurveEventDetector>();
      CurveDetSSFXSound.m_CurveName = MelvoNia.Constants.Graphics.ECurveName.SFX_SpecialSkill.ToString();
      CurveDetSSFXSound.m_CurveValue = 0.2f;
      CurveDetSSFXSound.m_AffectedNode = Finder.FindTransform (Avatar.Transform, "Ball_Node_Translate", false);
      CurveDetSSFXSound.m_ParticlesAnimators = new ParticlesAnimator[0];
      CurveDetSSFXSound.m_SoundEffects = new SoundEffect[1];
      CurveDetSSFXSound.m_SoundEffects[0] = new SoundEffect();
      CurveDetSSFXSound.m_SoundEffects[0].m_RandomSound = true;
      CurveDetSSFXSound.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
      CurveDetSSFXSound.SoundsInterface = Avatar;
    }
    #endregion


    #region Virtual Functions. Overriding Avatar behaviour ----

    /// <summary>
    /// The scale is recomputed on every update from the current flag, so slow motion starts and
    /// stops frame by frame with the animation.
    /// </summary>
    protected override void UpdateSpecialSkill ()
    {
      base.UpdateSpecialSkill ();

      // True when the animator's slowMotion float is 0.05 or more.
      bool bIsSlowMotion = IsAnimatorSlowMotion ();

      // Time.timeScale is global, so the whole game runs at a tenth of normal speed while the flag
      // holds. At 60 fps, Time.deltaTime drops from about 0.0167 to 0.00167. It returns to 1 on
      // the first frame the flag is below 0.05, or when the skill state exits.
      Time.timeScale = bIsSlowMotion ? c_ShootSlowMotionTime : 1f;
    }

    protected override void ExitFromSpecialSkill ()
    {
      base.ExitFromSpecialSkill ();

      // No later update of the skill resets it, so a state that exits in slow motion would leave
      // the whole game slowed.
      Time.timeScale = 1f;
    }

    #endregion
    #region Private Constants --------------------------------
    private const float c_ShootSlowMotionTime = 0.1f;
    #endregion
  }
}
