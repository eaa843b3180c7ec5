/*
 * Gives the EasternIceCubes team its dribble. The constructor switches on the team's start and
 * impact effect objects, sets a closer zoom and adds two CurveEventDetector components that tie
 * those effects to the avatar's right hand. During the dribble, invincibility, the dribble event
 * and the exit point each use their own window on the normalized time of the Dribble-tagged
 * animator state on layer 0. m_IsDribbleEventTriggered is cleared on entering and leaving, so the
 * animation check passes at most once per dribble.
 */
using UnityEngine;

using static MelvoNia.Constants.Game;

using Foosball.Observation;

namespace Foosball.Avatar
{
	public class AvatarDecoratorEasternIceCubesDribble : AvatarDecoratorDribble<AvatarDecoratorEasternIceCubesDribble>
	{
		private bool m_IsDribbleEventTriggered;

		/// <summary>
		/// Initializes a new instance of the <see cref="Foosball.Avatar.AvatarDecoratorEasternIceCubesDribble"/> class.
		/// </summary>
		/// <param name="internalComponent">Internal component.</param>
		public AvatarDecoratorEasternIceCubesDribble(JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, 
		                                             IAvatarPrivate, 
		                                             IAvatarComponent> internalComponent) : base(ETeam.EasternIceCubes, internalComponent)
		{
			this.Avatar.ActivateDribbleObject( EDribbleObject.FoosballEasternIceCubesDRFXImpact, true );
			this.Avatar.ActivateDribbleObject( EDribbleObject.FoosballEasternIceCubesDRFXStart, true );

			// Assigned before any dribble starts, so the base EnterInDribble zooms this team to
			// 0.6 instead of the default 0.85.
			m_ZoomDistance = 0.6f;

			//Initializing the curve to play the Start particles effects.
			CurveEventDetector dribbleCurveEvent = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			// Both detectors watch the same GFX_Dribble curve and differ only in m_CurveValue (0.1
			// here, 0.2 below) and in their effect object, which keeps the start effect and the
			// impact effect apart.
			dribbleCurveEvent.m_CurveName = "GFX_Dribble";
			dribbleCurveEvent.m_CurveValue = 0.1f;
			dribbleCurveEvent.m_AffectedNode = JalbeVio.Finder.FindTransform(this.Avatar.Transform, "BipedMan R Hand", false);
			dribbleCurveEvent.m_ParticlesAnimators = new ParticlesAnimator[1];
			dribbleCurveEvent.m_ParticlesAnimators[0] = new ParticlesAnimator();
			dribbleCurveEvent.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			dribbleCurveEvent.m_ParticlesAnimators[0].m_ResetPosition = true;
			dribbleCurveEvent.m_ParticlesAnimators[0].m_StopAtLeave = true;
			GameObject dribbleStart = this.Avatar.GetDribbleObject(EDribbleObject.FoosballEasternIceCubesDRFXStart);
			// The effect object is assigned only if it passes IsValid; otherwise
			// m_ObjectWithParticles is left as the new ParticlesAnimator set it.
			if( dribbleStart.IsValid("AvatarDecoratorEasternIceCubes.DRFXStart") )
			{	dribbleCurveEvent.m_ParticlesAnimators[0].m_ObjectWithParticles = dribbleStart;	}
			dribbleCurveEvent.m_SoundEffects = new SoundEffect[0];

			CurveEventDetector dribbleImpactCurveEvent = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			dribbleImpactCurveEvent.m_CurveName = "GFX_Dribble";
			dribbleImpactCurveEvent.m_CurveValue = 0.2f;
			dribbleImpactCurveEvent.m_AffectedNode = JalbeVio.Finder.FindTransform(this.Avatar.Transform, "BipedMan R Hand", false);
			dribbleImpactCurveEvent.m_ParticlesAnimators = new ParticlesAnimator[1];
			dribbleImpactCurveEvent.m_ParticlesAnimators[0] = new ParticlesAnimator();
			dribbleImpactCurveEvent.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			dribbleImpactCurveEvent.m_ParticlesAnimators[0].m_ResetPosition = true;
			dribbleImpactCurveEvent.m_ParticlesAnimators[0].m_StopAtLeave = true;
			GameObject dribbleImpact = this.Avatar.GetDribbleObject( EDribbleObject.FoosballEasternIceCubesDRFXImpact);
			if( dribbleImpact.IsValid("AvatarDecoratorEasternIceCubes.DRFXImpact") )
			{	dribbleImpactCurveEvent.m_ParticlesAnimators[0].m_ObjectWithParticles = dribbleImpact;	}
			dribbleImpactCurveEvent.m_SoundEffects = new SoundEffect[0];
		}
		
		/// <summary>
		/// Implementation of the methods that by default is from IAvatarPrivate.
		/// </summary>
		/// <param name="observableObject">Observable object.</param>
		public override bool IsDribbleEvent( AvatarFinishedActionObservable observableObject )
		{
			// The base answer is kept only while the avatar is not dribbling; while dribbling it
			// is replaced by the animation check below.
			bool isDribbleEvent = base.IsDribbleEvent(observableObject);
			if (IsDribbling()) 
			{
				AnimatorStateInfo animState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				// True once normalized time reaches 0.257 in the Dribble state, and only if not
				// yet fired. At 0.30 the first call returns true and sets the flag, so a later
				// call at 0.35 returns false until the flag is cleared.
				isDribbleEvent = animState.IsTag("Dribble") &&
					animState.normalizedTime >= 0.257f && 
						!m_IsDribbleEventTriggered;
				if( isDribbleEvent )
				{	m_IsDribbleEventTriggered = true;	}
			}
			return isDribbleEvent;
		}

		public override bool IsDribbleInvincible()
		{
			if( IsDribbling() )
			{
				AnimatorStateInfo animState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				// Untackleable only between 16% and 62% of the Dribble animation; outside that
				// window, or when not dribbling, the avatar can be tackled.
				return animState.IsTag("Dribble") && 
					animState.normalizedTime >= 0.16f &&
						animState.normalizedTime <= 0.620f;
			}
			return false;
		}

		protected override void EnterInDribble ()
		{
			base.EnterInDribble ();

			// Cleared after the base entry so each new dribble can raise its event again.
			m_IsDribbleEventTriggered = false;
		}

		protected override void ExitFromDribble ()
		{
			base.ExitFromDribble ();

			m_IsDribbleEventTriggered = false;
		}

		protected override bool ShouldExitDribble()
		{
			bool shouldExit = base.ShouldExitDribble();
			AnimatorStateInfo animState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			// The dribble may end only once the Dribble-tagged state reaches 0.7 normalized time;
			// at 0.65 the state is held.
			shouldExit = shouldExit && animState.IsTag("Dribble") &&
				animState.normalizedTime >= 0.7f;
			
			return shouldExit;
		}
		
		/// <summary>
		/// The nested Builder class.
		/// <para>Please do not instantiate AvatarDecoratorEasternIceCubesDribble directly, use AvatarDecoratorEasternIceCubesDribble.Builder.CreateInstance() instead.</para>
		/// </summary>
		public new class Builder : AAvatarDecoratorBase<AvatarDecoratorEasternIceCubesDribble>.Builder<Builder>
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="Foosball.Avatar.AvatarDecoratorEasternIceCubesDribble+Builder"/> class.
			/// </summary>
			Builder() : base()
			{
			}
			
			/// <summary>
			/// Creates an instance of <see cref="Foosball.Avatar.AvatarDecoratorEasternIceCubesDribble+Builder"/>.
			/// </summary>
			/// <returns>The instance.</returns>
			public new static JalbeVio.TalreVia CreateInstance()
			{
				// Returns the instance already registered for this Builder type if there is one.
				// If no creator is registered either, it logs a warning and registers this method
				// as the creator. In both remaining cases it returns a fresh Builder.
				if (JalbeVio.SingletonConstructor.ContainsInstance(typeof(Builder))) 
				{
					return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(Builder)); 
				}
				
				if (!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(Builder)))
				{
					JalbeVio.Logger.Log ("Warning", 
					                    "Builder.CreateInstance() was called without being defined in SingletonCreator tables. " + 
						                "This function is not meant to be used directly!");
					
					JalbeVio.SingletonConstructor.PushCreatorTable (typeof(Builder), 
					                                               CreateInstance); 
				}
				
				return new Builder(); 
			}
			
			/// <summary>
			/// Build the specified component.
			/// </summary>
			/// <param name="component">Object to decorate.</param>
			public override AAvatarDecoratorBase<AvatarDecoratorEasternIceCubesDribble> Build(IAvatarComponent component)
			{
				// The as cast gives null when the component does not implement the typed component
				// interface, and that null is what reaches the constructor.
				return new AvatarDecoratorEasternIceCubesDribble(component as 
				                                        JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<
				                                        Avatar, IAvatarPrivate, IAvatarComponent>);
			}
		}
	}
}
