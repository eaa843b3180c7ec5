/*
 * IntentionalFoolers dribble, built on the shared dribble decorator. The constructor switches on
 * the impact effect object and attaches one curve detector on the ball node. While dribbling, the
 * animator speed follows the slow-motion parameter on every update. Layer-0 animator timing sets
 * the invincibility window and the exit point. A singleton-style Builder creates the decorator.
 */
using UnityEngine;
using JalbeVio.Anim;
using Metegol.Observation;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;

namespace Metegol.Avatar
{
  public class AvatarDecoratorIntentionalFoolersDribble : AvatarDecoratorDribble<AvatarDecoratorIntentionalFoolersDribble>
  {
    #region Construction
    public AvatarDecoratorIntentionalFoolersDribble( IxteFenTypedComponentInterface< Avatar, IAvatarPrivate, IAvatarComponent > internalComponent)
      : base( ETeam.IntentionalFoolers, internalComponent )
    {
      // Only the impact effect is switched on for this team; no start effect is set up.
      Avatar.ActivateDribbleObject( EDribbleObject.FoosballIntentionalFoolersDRFXImpact, true );
      {
        CurveEventDetector eventDetector = Avatar.GameObject.AddComponent<CurveEventDetector>();
        eventDetector.m_CurveName = "GFX_Dribble";
        eventDetector.m_CurveValue = 0.5f;
        // This detector follows "Ball_Node_Translate" at curve value 0.5, whereas the other teams
        // in these files use the right hand.
        eventDetector.m_AffectedNode = Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate");
        eventDetector.m_ParticlesAnimators = new ParticlesAnimator[ 1 ];
        eventDetector.m_ParticlesAnimators[0] = new ParticlesAnimator();
        eventDetector.m_ParticlesAnimators[0].m_InstantiateParticles = false;
        eventDetector.m_ParticlesAnimators[0].m_ResetPosition        = true;
        eventDetector.m_ParticlesAnimators[0].m_StopAtLeave          = true;
        GameObject impactDribbleObject = Avatar.GetDribbleObject( EDribbleObject.FoosballIntentionalFoolersDRFXImpact );
        if ( impactDribbleObject.IsValid("AvatarDecoratorIntentionalFooloers.DRFXImpact") )
        {
          eventDetector.m_ParticlesAnimators[0].m_ObjectWithParticles = impactDribbleObject;
        }
        eventDetector.m_SoundEffects = new SoundEffect[0];
      }
    }
    #endregion
    #region Public Methods

    public override bool IsDribbleInvincible()
    {
      if ( IsDribbling() )
      {
        AnimatorStateInfo currentStateInfo = m_Animator.GetCurrentAnimatorStateInfo( c_AnimatorDefaultLayer );

        // The avatar is invincible from normalizedTime 0.4 to 0.9 inclusive. For example, 0.3
        // returns false and 0.6 returns true.
        return currentStateInfo.IsTag( "Dribble" ) && currentStateInfo.normalizedTime >= 0.4f && currentStateInfo.normalizedTime <= 0.9f;
      }

      return false;
    }

    public override bool IsDribbleEvent( AvatarFinishedActionObservable observableObject )
    {
      // The result is always the base answer; the IsDribbling branch does not change it.
      bool isDribbleEvent = base.IsDribbleEvent( observableObject );

      if ( IsDribbling() )
      {

      }

      return isDribbleEvent;
    }
    #endregion
    #region Protected Methods

    protected override bool ShouldExitDribble()
    {
      bool shouldExit = base.ShouldExitDribble();

      AnimatorStateInfo dribbleState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
      // The exit needs a Dribble-tagged state at 0.7 or later. Earlier, or under another tag, the
      // avatar stays in Dribble.
      shouldExit &= dribbleState.IsTag( "Dribble" ) && dribbleState.normalizedTime >= 0.7f;

      return shouldExit;
    }

    protected override void UpdateDribble()
    {
      base.UpdateDribble();

      // Each update during a dribble sets the speed. A slow-motion value of 0.05 or more gives
      // 0.6; below that, for example 0.02, gives 1.0.
      m_Animator.AnimSpeed = IsAnimatorSlowMotion() ? 0.6f : 1.0f;
    }

    #endregion

    public new class Builder : AAvatarDecoratorBase<AvatarDecoratorIntentionalFoolersDribble>.Builder<AvatarDecoratorIntentionalFoolersDribble.Builder>
    {
      #region Construction

      private Builder() 
      {
      }

      /// <summary>
      /// A table instance is returned when one exists. Otherwise a missing creator is registered
      /// with a warning, and a new Builder is constructed.
      /// </summary>
      public static new TalreVia CreateInstance()
      {
        if ( SingletonConstructor.ContainsInstance( typeof(AvatarDecoratorIntentionalFoolersDribble.Builder) ) )
        {
          return SingletonConstructor.GetInstanceTable( typeof(AvatarDecoratorIntentionalFoolersDribble.Builder) );
        }

        if ( !SingletonConstructor.ContainsConstructor( typeof(AvatarDecoratorIntentionalFoolersDribble.Builder) ) )
        {
          Logger.Log( "Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!" );
          SingletonConstructor.PushCreatorTable( typeof(AvatarDecoratorIntentionalFoolersDribble.Builder), CreateInstance );
        }

        return new AvatarDecoratorIntentionalFoolersDribble.Builder();
      }
      #endregion
      #region AAvatarDecoratorBase Overrides

      public override AAvatarDecoratorBase< AvatarDecoratorIntentionalFoolersDribble > Build( IAvatarComponent component )
      {
        // The as cast passes null to the constructor when the component lacks the typed interface.
        return new AvatarDecoratorIntentionalFoolersDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
      }

      #endregion
    };
  } // AvatarDecoratorIntentionalFoolersDribble
}
