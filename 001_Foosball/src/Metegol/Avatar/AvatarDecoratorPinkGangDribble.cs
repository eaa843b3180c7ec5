/*
 * PinkGang dribble, built on the shared dribble decorator. The constructor switches on the heart
 * and kiss effects, gives them and the plan renderer render queue 3006, and attaches two curve
 * detectors to the right hand. The plan object is hidden between dribbles. EnterInDribble shows it
 * fully transparent, UpdateDribble raises its alpha to a cap over the first moments, and
 * ExitFromDribble makes it transparent and hides it again. The exit waits for the halfway point of
 * the Dribble-tagged animation.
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
  /// <summary>
  /// Pink Gang dribble: heart and kiss effects, and a translucent plane that fades in during the
  /// move. It is invincible throughout the dribble and reports a dribble event on every check.
  /// </summary>
  public class AvatarDecoratorPinkGangDribble : AvatarDecoratorDribble<AvatarDecoratorPinkGangDribble>
  {
    #region Protected Members

    /// <summary>
    /// This is the plan effect object; it is shown only between dribble entry and exit.
    /// </summary>
    GameObject m_DribblePlan;
    Renderer   m_DribblePlanRenderer;
    /// <summary>
    /// This is the seconds since the current dribble started, used to drive the plan's fade. It
    /// resets on entry and exit.
    /// </summary>
    float      m_DribblePlanScaler;
    /// <summary>
    /// The fade stops updating once m_DribblePlanScaler exceeds this value.
    /// </summary>
    float      m_DribblePlanScaleDuration = 0.3f;

    #endregion

    #region Construction

    public AvatarDecoratorPinkGangDribble( IxteFenTypedComponentInterface< Avatar, IAvatarPrivate, IAvatarComponent > internalComponent)
      : base( ETeam.PinkGang, internalComponent )
    {
      Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXHeart, true );
      Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXKiss, true );
      m_DribblePlan = Avatar.GetDribbleObject( EDribbleObject.FoosballPinkGangDRFXPlan );
      // Unity's GetComponentInChildren skips inactive objects by default, so the plan is switched
      // on around the renderer lookup.
      Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXPlan, true );
      if ( m_DribblePlan.IsValid("PinkGang Dribble Plan") )
      {
        m_DribblePlanRenderer = m_DribblePlan.GetComponentInChildren<Renderer>();
        if ( m_DribblePlanRenderer.IsValid("PinkGang Dribble Plan Renderer") )
        {
          // Reading .material gives this renderer its own material instance. Queue 3006 is also
          // used for the heart and kiss renderers, so the three sort together.
          m_DribblePlanRenderer.material.renderQueue = 3006;
        }
      }
      // The plan stays hidden until a dribble begins.
      Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXPlan, false );

      {
        // The two detectors differ in curve value (0.3 for the heart, 0.4 for the kiss) and in the
        // object they drive.
        CurveEventDetector eventDetector = Avatar.GameObject.AddComponent<CurveEventDetector>();
        eventDetector.m_CurveName = "GFX_Dribble";
        eventDetector.m_CurveValue = 0.3f;
        eventDetector.m_AffectedNode = Finder.FindTransform(Avatar.Transform, "BipedMan R Hand");
        eventDetector.m_ParticlesAnimators = new ParticlesAnimator[ 1 ];
        eventDetector.m_ParticlesAnimators[0] = new ParticlesAnimator();
        eventDetector.m_ParticlesAnimators[0].m_InstantiateParticles = false;
        eventDetector.m_ParticlesAnimators[0].m_StopAtLeave          = true;
        eventDetector.m_ParticlesAnimators[0].m_ResetPosition        = true;
        GameObject shootStartDribble = Avatar.GetDribbleObject( EDribbleObject.FoosballPinkGangDRFXHeart );
        if ( shootStartDribble.IsValid("AvatarDecoratorPinkGang.DRFXHeart") )
        {
          // Every child renderer of the heart object gets queue 3006. If the object fails IsValid,
          // none are changed and m_ObjectWithParticles stays unset.
          Renderer[] renderers = shootStartDribble.GetComponentsInChildren<Renderer>();
          foreach ( Renderer renderer in renderers )
          {
            renderer.material.renderQueue = 3006;
          }
          eventDetector.m_ParticlesAnimators[0].m_ObjectWithParticles = shootStartDribble;
        }
        eventDetector.m_SoundEffects = new SoundEffect[0];
      }
      {
        CurveEventDetector eventDetector = Avatar.GameObject.AddComponent<CurveEventDetector>();
        eventDetector.m_CurveName = "GFX_Dribble";
        eventDetector.m_CurveValue = 0.4f;
        eventDetector.m_AffectedNode = Finder.FindTransform(Avatar.Transform, "BipedMan R Hand");
        eventDetector.m_ParticlesAnimators = new ParticlesAnimator[ 1 ];
        eventDetector.m_ParticlesAnimators[0] = new ParticlesAnimator();
        eventDetector.m_ParticlesAnimators[0].m_InstantiateParticles = false;
        eventDetector.m_ParticlesAnimators[0].m_StopAtLeave          = true;
        eventDetector.m_ParticlesAnimators[0].m_ResetPosition        = true;
        GameObject impactDribbleObject = Avatar.GetDribbleObject( EDribbleObject.FoosballPinkGangDRFXKiss );
        if ( impactDribbleObject.IsValid("AvatarDecoratorPinkGang.DRFXKiss") )
        {
          Renderer[] renderers = impactDribbleObject.GetComponentsInChildren<Renderer>();
          foreach ( Renderer renderer in renderers )
          {
            renderer.material.renderQueue = 3006;
          }
          eventDetector.m_ParticlesAnimators[0].m_ObjectWithParticles = impactDribbleObject;
        }
        eventDetector.m_SoundEffects = new SoundEffect[0];
      }
    }

    #endregion

    #region Protected Methods

    protected override void EnterInDribble()
    {
      base.EnterInDribble();

      // The plan is shown, then set to fully transparent so the fade starts from zero.
      Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXPlan, true );
      if ( m_DribblePlan )
      {
        m_DribblePlanRenderer.material.color = new Color( 1.0f, 1.0f, 1.0f, 0.0f );
        m_DribblePlanScaler = 0.0f;
      }
    }

    protected override void UpdateDribble()
    {
      base.UpdateDribble();

      // Once the scaler passes 0.3, no more material writes happen for the rest of the dribble.
      if ( m_DribblePlan && m_DribblePlanScaler <= m_DribblePlanScaleDuration )
      {
        m_DribblePlanScaler += Time.deltaTime;

        // Alpha is elapsed time divided by 0.3, capped at 0.234375. For example, 0.05 s gives
        // 0.167, and 0.1 s gives 0.333, which is capped to 0.234375.
        float newAlpha = Mathf.Clamp( m_DribblePlanScaler * (1.0f / m_DribblePlanScaleDuration), 0.0f, 0.234375f );
        m_DribblePlanRenderer.material.color = new Color( 1.0f, 1.0f, 1.0f, newAlpha );
      }
    }

    protected override void ExitFromDribble()
    {
      base.ExitFromDribble();

      // The plan is made transparent before it is hidden, so it does not show a leftover alpha.
      if ( m_DribblePlan )
      {
        m_DribblePlanRenderer.material.color = new Color( 1.0f, 1.0f, 1.0f, 0.0f );
        m_DribblePlanScaler = 0.0f;
      }

      Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXPlan, false );
    }

    /// <summary>
    /// True only while dribbling, as for the other teams.
    /// </summary>
    public override bool IsDribbleInvincible()
    {
      return IsDribbling();
    }

    protected override bool ShouldExitDribble()
    {
      bool shouldExit = base.ShouldExitDribble();

      AnimatorStateInfo currentStateInfo = m_Animator.GetCurrentAnimatorStateInfo( c_AnimatorDefaultLayer );
      // The exit is allowed at normalizedTime 0.5 or more of a Dribble-tagged state. At 0.4, or
      // under another tag, the avatar stays in Dribble.
      shouldExit &= currentStateInfo.IsTag( "Dribble" ) && currentStateInfo.normalizedTime >= 0.5f;

      return shouldExit;
    }
    
    public override bool IsDribbleEvent( AvatarFinishedActionObservable observableObject )
    {
      // The base IsDribbleEvent is not consulted, so neither the observable nor IsDribbling
      // affects the result.
      return true;
    }

    #endregion

    public new class Builder : AAvatarDecoratorBase< AvatarDecoratorPinkGangDribble >.Builder<AvatarDecoratorPinkGangDribble.Builder>
    {
      #region Construction

      private Builder() 
      {
      }

      /// <summary>
      /// An instance already in the SingletonConstructor table is returned. Otherwise a missing
      /// creator is registered with a warning, and a new Builder is made.
      /// </summary>
      public static new TalreVia CreateInstance()
      {
        if ( SingletonConstructor.ContainsInstance( typeof(AvatarDecoratorPinkGangDribble.Builder) ) )
        {
          return SingletonConstructor.GetInstanceTable( typeof(AvatarDecoratorPinkGangDribble.Builder) );
        }

        if ( !SingletonConstructor.ContainsConstructor( typeof(AvatarDecoratorPinkGangDribble.Builder) ) )
        {
          Logger.Log( "Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!" );
          SingletonConstructor.PushCreatorTable( typeof(AvatarDecoratorPinkGangDribble.Builder), CreateInstance );
        }

        return new AvatarDecoratorPinkGangDribble.Builder();
      }
      #endregion

      public override AAvatarDecoratorBase< AvatarDecoratorPinkGangDribble > Build( IAvatarComponent component )
      {
        // The as cast gives null when the component lacks the typed interface.
        return new AvatarDecoratorPinkGangDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
      }
    };
  }
}
