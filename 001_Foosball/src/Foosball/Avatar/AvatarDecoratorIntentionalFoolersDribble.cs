/*
 * Gives the IntentionalFoolers team its dribble. The constructor switches on the team's impact
 * effect and adds one CurveEventDetector that ties it to the Ball_Node_Translate node. During the
 * dribble, tackle immunity and the exit point are read from the normalized time of the
 * Dribble-tagged animator state on layer 0. Each update sets the animation speed from the
 * animator's slow-motion parameter.
 */
using UnityEngine;

using static MelvoNia.Constants.Game;

using Foosball.Observation;

namespace Foosball.Avatar
{
	/// <summary>
	/// Avatar decorator IntentionalFoolers dribble.
	/// </summary>
	public class AvatarDecoratorIntentionalFoolersDribble : AvatarDecoratorDribble<AvatarDecoratorIntentionalFoolersDribble>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Foosball.Avatar.AvatarDecoratorIntentionalFoolersDribble"/> class.
		/// </summary>
		/// <param name="internalComponent">Internal component.</param>
		public AvatarDecoratorIntentionalFoolersDribble(JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, 
		                                             IAvatarPrivate, 
		                                             IAvatarComponent> internalComponent) : base(ETeam.IntentionalFoolers, internalComponent)
		{
			this.Avatar.ActivateDribbleObject( EDribbleObject.FoosballIntentionalFoolersDRFXImpact, true );

			//Initializing the curve to play the Impact particles effects.
			CurveEventDetector dribbleCurveEvent = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			dribbleCurveEvent.m_CurveName = "GFX_Dribble";
			// A single detector on the GFX_Dribble curve at value 0.5, placed on the ball node
			// rather than the right hand used by the EasternIceCubes and PinkGang decorators.
			dribbleCurveEvent.m_CurveValue = 0.5f;
			dribbleCurveEvent.m_AffectedNode = JalbeVio.Finder.FindTransform(this.Avatar.Transform, "Ball_Node_Translate", false);
			dribbleCurveEvent.m_ParticlesAnimators = new ParticlesAnimator[1];
			dribbleCurveEvent.m_ParticlesAnimators[0] = new ParticlesAnimator();
			dribbleCurveEvent.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			dribbleCurveEvent.m_ParticlesAnimators[0].m_ResetPosition = true;
			dribbleCurveEvent.m_ParticlesAnimators[0].m_StopAtLeave = true;
			GameObject dribbleImpact = this.Avatar.GetDribbleObject(EDribbleObject.FoosballIntentionalFoolersDRFXImpact);
			// If the impact object fails IsValid, the detector's particle object is left
			// unassigned.
			if( dribbleImpact.IsValid("AvatarDecoratorIntentionalFooloers.DRFXImpact") )
			{	dribbleCurveEvent.m_ParticlesAnimators[0].m_ObjectWithParticles = dribbleImpact;	}
			dribbleCurveEvent.m_SoundEffects = new SoundEffect[0];
		}

		/// <summary>
		/// Tell is this avatar can get tackled while he tries to dribble.
		/// </summary>
		public override bool IsDribbleInvincible()
		{
			if (IsDribbling()) 
			{
				AnimatorStateInfo animState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				// Untackleable only from 40% to 90% of the Dribble animation, a later and longer
				// window than the 16% to 62% used by EasternIceCubes.
				return animState.IsTag("Dribble") && 
					animState.normalizedTime >= 0.4f && 
						animState.normalizedTime <= 0.9f;
			}
			return false;
		}
		
		public override bool IsDribbleEvent( AvatarFinishedActionObservable observableObject )
		{
			return base.IsDribbleEvent(observableObject);
		}

		protected override bool ShouldExitDribble()
		{
			bool shouldExit = base.ShouldExitDribble();
			AnimatorStateInfo animState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			// With the base default of true, the exit depends only on the Dribble state reaching
			// 0.7 normalized time.
			shouldExit = shouldExit && animState.IsTag("Dribble") &&
				animState.normalizedTime >= 0.7f;
			
			return shouldExit;
		}

		protected override void UpdateDribble ()
		{
			base.UpdateDribble ();

			// Runs on every dribble update. While the animator's slowMotion float is at least 0.05
			// the animation plays at 0.6 speed, otherwise at 1. The base RemoveDecorator sets the
			// speed back to 1 when the decorator is removed.
			m_Animator.AnimSpeed = (IsAnimatorSlowMotion())?0.6f:1f;
		}

		/// <summary>
		/// The nested Builder class.
		/// <para>Please do not instantiate AvatarDecoratorIntentionalFoolersDribble directly, use AvatarDecoratorIntentionalFoolersDribble.Builder.CreateInstance() instead.</para>
		/// </summary>
		public new class Builder : AAvatarDecoratorBase<AvatarDecoratorIntentionalFoolersDribble>.Builder<Builder>
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="Foosball.Avatar.AvatarDecoratorIntentionalFoolersDribble.Builder"/> class.
			/// </summary>
			Builder() : base()
			{
			}
			
			/// <summary>
			/// Creates an instance of <see cref="Foosball.Avatar.AvatarDecoratorIntentionalFoolersDribble.Builder"/>.
			/// </summary>
			/// <returns>The instance.</returns>
			public new static JalbeVio.TalreVia CreateInstance()
			{
				// A registered instance is returned first. Otherwise, if no creator is listed,
				// this method logs a warning and registers itself as the creator, and a new
				// Builder is returned.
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
			public override AAvatarDecoratorBase<AvatarDecoratorIntentionalFoolersDribble> Build(IAvatarComponent component)
			{
				// The as cast passes null to the constructor when the component is not of the
				// typed interface.
				return new AvatarDecoratorIntentionalFoolersDribble(component as 
				                                        JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<
				                                        Avatar, IAvatarPrivate, IAvatarComponent>);
			}
		}
	}
}
