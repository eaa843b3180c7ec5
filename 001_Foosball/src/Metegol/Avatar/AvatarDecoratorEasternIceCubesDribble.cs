/*
 * EasternIceCubes dribble, built on the shared dribble decorator. The constructor switches on the
 * start and impact effect objects, lowers the zoom distance and attaches two curve detectors to
 * the right hand. While dribbling, timing rules read the layer-0 animator state: an invincibility
 * window, an exit threshold, and a dribble event that fires once per dribble. A flag holds that
 * one-shot state; it is cleared on dribble entry and exit.
 */
using UnityEngine;
using JalbeVio.Anim;
using JalbeVio.Sound;
using Metegol.Observation;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;

namespace Metegol.Avatar
{
  public class AvatarDecoratorEasternIceCubesDribble : AvatarDecoratorDribble<AvatarDecoratorEasternIceCubesDribble>
  {
    #region Private member

    /// <summary>
    /// This flag is set the first time IsDribbleEvent reports true during a dribble, so later
    /// checks in the same dribble return false.
    /// </summary>
    bool m_IsDribbleEventTriggered;

    #endregion
    #region Construction
    public AvatarDecoratorEasternIceCubesDribble( IxteFenTypedComponentInterface< Avatar, IAvatarPrivate, IAvatarComponent > internalComponent)
      : base( ETeam.EasternIceCubes, internalComponent)
    {
      Avatar.ActivateDribbleObject( EDribbleObject.FoosballEasternIceCubesDRFXImpact, true );
      Avatar.ActivateDribbleObject( EDribbleObject.FoosballEasternIceCubesDRFXStart,  true );
      // This replaces the 0.85 default after the base constructor has run. It takes effect because
      // EnterInDribble reads the field each time a dribble starts.
      m_ZoomDistance = 0.6f;
      // DRFXStart
      {
        // Each constructor call adds its own detector to the avatar GameObject. The two detectors
        // differ only in curve value (0.1 here, 0.2 below) and in the effect object they drive.
        CurveEventDetector eventDetector = Avatar.GameObject.AddComponent<CurveEventDetector>();
        eventDetector.m_CurveName = "GFX_Dribble";
        eventDetector.m_CurveValue = 0.1f;
        eventDetector.m_AffectedNode = Finder.FindTransform(Avatar.Transform, "BipedMan R Hand");
        eventDetector.m_ParticlesAnimators = new ParticlesAnimator[ 1 ];
        eventDetector.m_ParticlesAnimators[0] = new ParticlesAnimator();
        eventDetector.m_ParticlesAnimators[0].m_InstantiateParticles = false;
        eventDetector.m_ParticlesAnimators[0].m_ResetPosition        = true;
        eventDetector.m_ParticlesAnimators[0].m_StopAtLeave          = true;
        GameObject shotStartDribble = Avatar.GetDribbleObject( EDribbleObject.FoosballEasternIceCubesDRFXStart );
        // If the effect object fails IsValid, the detector is still added but
        // m_ObjectWithParticles stays unset.
        if ( shotStartDribble.IsValid("AvatarDecoratorEasternIceCubes.DRFXStart") )
        {
          eventDetector.m_ParticlesAnimators[0].m_ObjectWithParticles = shotStartDribble;
        }
        // The empty array gives the detector no sounds while keeping the field non-null.
        eventDetector.m_SoundEffects = new SoundEffect[0];
      }
      // DRFXImpact
      {
        CurveEventDetector eventDetector = Avatar.GameObject.AddComponent<CurveEventDetector>();
        eventDetector.m_CurveName = "GFX_Dribble";
        eventDetector.m_CurveValue = 0.2f;
        eventDetector.m_AffectedNode = Finder.FindTransform(Avatar.Transform, "BipedMan R Hand");
        eventDetector.m_ParticlesAnimators = new ParticlesAnimator[ 1 ];
        eventDetector.m_ParticlesAnimators[0] = new ParticlesAnimator();
        eventDetector.m_ParticlesAnimators[0].m_InstantiateParticles = false;
        eventDetector.m_ParticlesAnimators[0].m_ResetPosition        = true;
        eventDetector.m_ParticlesAnimators[0].m_StopAtLeave          = true;
        GameObject impactDribbleObject = Avatar.GetDribbleObject( EDribbleObject.FoosballEasternIceCubesDRFXImpact );
        if ( impactDribbleObject.IsValid("AvatarDecoratorEasternIceCubes.DRFXImpact") )
        {
          eventDetector.m_ParticlesAnimators[0].m_ObjectWithParticles = impactDribbleObject;
        }
        eventDetector.m_SoundEffects = new SoundEffect[0];
      }
    }
    #endregion
    #region Public Methods
    public override bool IsDribbleEvent( AvatarFinishedActionObservable observableObject )
    {
      bool isDribbleEvent = base.IsDribbleEvent( observableObject );

      // Outside a dribble the base answer is returned unchanged. Inside a dribble this check
      // replaces it completely.
      if ( IsDribbling() )
      {
        AnimatorStateInfo currentStateInfo = m_Animator.GetCurrentAnimatorStateInfo( c_AnimatorDefaultLayer );
        // For example, a first check at normalizedTime 0.3 returns true and sets the flag. A
        // second check at 0.35 then returns false. A check at 0.2 returns false and leaves the
        // flag clear.
        isDribbleEvent = currentStateInfo.IsTag( "Dribble" ) && currentStateInfo.normalizedTime >= 0.257f && !m_IsDribbleEventTriggered;
        if ( isDribbleEvent )
        {
          m_IsDribbleEventTriggered = true;
        }
      }

      return isDribbleEvent;
    }

    public override bool IsDribbleInvincible()
    {
      if ( IsDribbling() )
      {
        AnimatorStateInfo currentStateInfo = m_Animator.GetCurrentAnimatorStateInfo( c_AnimatorDefaultLayer );

        // The avatar is invincible only for normalizedTime 0.16 to 0.62 inclusive of a state
        // tagged Dribble. At 0.1 or 0.7 this returns false.
        return currentStateInfo.IsTag( "Dribble" ) && currentStateInfo.normalizedTime >= 0.16f && currentStateInfo.normalizedTime <= 0.62f;
      }

      return false;
    }
    #endregion

    #region Protected Methods

    protected override void EnterInDribble()
    {
      base.EnterInDribble();

      // The flag is reset on both entry and exit so the next dribble can fire its event once
      // again.
      m_IsDribbleEventTriggered = false;
    }

    protected override void ExitFromDribble()
    {
      base.ExitFromDribble();

      m_IsDribbleEventTriggered = false;
    }

    protected override bool ShouldExitDribble()
    {
      bool shouldExit = base.ShouldExitDribble();

      AnimatorStateInfo dribbleState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
      // The avatar stays in the state until the current animator state is tagged Dribble and has
      // reached 0.7. Any state without that tag also blocks the exit.
      shouldExit &= dribbleState.IsTag( "Dribble" ) && dribbleState.normalizedTime >= 0.7f;

      return shouldExit;
    }

    #endregion

    public new class Builder : AAvatarDecoratorBase<AvatarDecoratorEasternIceCubesDribble>.Builder<AvatarDecoratorEasternIceCubesDribble.Builder>
    {
      #region Construction

      private Builder() 
      {
      }

      /// <summary>
      /// An instance already held in the SingletonConstructor table is returned first. If no
      /// creator is registered, the call logs a warning, registers this method and builds a new
      /// Builder.
      /// </summary>
      public static new TalreVia CreateInstance()
      {
        if ( SingletonConstructor.ContainsInstance( typeof(AvatarDecoratorEasternIceCubesDribble.Builder) ) )
        {
          return SingletonConstructor.GetInstanceTable( typeof(AvatarDecoratorEasternIceCubesDribble.Builder) );
        }

        if ( !SingletonConstructor.ContainsConstructor( typeof(AvatarDecoratorEasternIceCubesDribble.Builder) ) )
        {
          Logger.Log( "Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!" );
          SingletonConstructor.PushCreatorTable( typeof(AvatarDecoratorEasternIceCubesDribble.Builder), CreateInstance );
        }

        return new AvatarDecoratorEasternIceCubesDribble.Builder();
      }
      #endregion
      #region AAvatarDecoratorBase Overrides

      public override AAvatarDecoratorBase< AvatarDecoratorEasternIceCubesDribble > Build( IAvatarComponent component )
      {
        // The as cast turns a component that lacks the typed interface into null, which is then
        // passed to the constructor.
        return new AvatarDecoratorEasternIceCubesDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
      }

      #endregion
    };
  }
}
