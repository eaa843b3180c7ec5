/*
 * Gives the PinkGang team its dribble. The constructor prepares heart and kiss effects on two
 * CurveEventDetector components at the right hand, plus a plan object, all drawn at render queue
 * 3006. Entering the dribble shows the plan at zero alpha, each update fades it in, and exiting
 * clears it and hides it again; removing the decorator also hides it. PinkGang is untackleable for
 * the whole dribble, always reports a dribble event, and leaves once the Dribble state reaches
 * half its length.
 */
using UnityEngine;

using static MelvoNia.Constants.Game;

using Foosball.Observation;

namespace Foosball.Avatar
{
	/// <summary>
	/// Avatar decorator Pink gang dribble.
	/// </summary>
	public class AvatarDecoratorPinkGangDribble : AvatarDecoratorDribble<AvatarDecoratorPinkGangDribble>
	{
		/// <summary>
		/// The dribble plan.
		/// </summary>
		GameObject m_DribblePlan;
		Renderer m_DribblePlanRenderer;
		/// <summary>
		/// Seconds of fading accumulated in the current dribble; reset to 0 on entry and on exit.
		/// </summary>
		float m_DribblePlanScaler = 0f;
		float m_DribblePlanScaleDuration = 0.3f; //The time needed to get the maximum scale

		/// <summary>
		/// Initializes a new instance of the <see cref="Foosball.Avatar.AvatarDecoratorPinkGangDribble"/> class.
		/// </summary>
		/// <param name="internalComponent">Internal component.</param>
		public AvatarDecoratorPinkGangDribble(JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, 
		                                             IAvatarPrivate, 
		                                             IAvatarComponent> internalComponent) : base(ETeam.PinkGang, internalComponent)
		{
			this.Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXHeart, true );
			this.Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXKiss, true );

			m_DribblePlan = this.Avatar.GetDribbleObject(EDribbleObject.FoosballPinkGangDRFXPlan);
			// ActivateDribbleObject is called with true only around the renderer lookup and with
			// false right after. GetComponentInChildren without includeInactive skips inactive
			// GameObjects.
			this.Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXPlan, true );
			if (m_DribblePlan.IsValid("PinkGang Dribble Plan")) 
			{
				m_DribblePlanRenderer = m_DribblePlan.GetComponentInChildren<Renderer>();
				if (m_DribblePlanRenderer.IsValid("PinkGang Dribble Plan Renderer")) 
				{
					// Reading .material gives this renderer its own material instance, so the 3006
					// queue set here and the later colour changes affect only this plan.
					m_DribblePlanRenderer.material.renderQueue = 3006;
				}
			}
			this.Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXPlan, false );

			//Initializing the curve to play the Heart particles effects.
			CurveEventDetector dribbleCurveEvent = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			dribbleCurveEvent.m_CurveName = "GFX_Dribble";
			dribbleCurveEvent.m_CurveValue = 0.3f;
			dribbleCurveEvent.m_AffectedNode = JalbeVio.Finder.FindTransform(this.Avatar.Transform, "BipedMan R Hand", false);
			dribbleCurveEvent.m_ParticlesAnimators = new ParticlesAnimator[1];
			dribbleCurveEvent.m_ParticlesAnimators[0] = new ParticlesAnimator();
			dribbleCurveEvent.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			dribbleCurveEvent.m_ParticlesAnimators[0].m_StopAtLeave = true;
			dribbleCurveEvent.m_ParticlesAnimators[0].m_ResetPosition = true;
			GameObject dribbleStart = this.Avatar.GetDribbleObject(EDribbleObject.FoosballPinkGangDRFXHeart );
			if( dribbleStart.IsValid("AvatarDecoratorPinkGang.DRFXHeart") ) 
			{	
				// Every renderer under the heart object gets 3006, the same queue as the plan.
				Renderer[] renderers = dribbleStart.GetComponentsInChildren<Renderer>();
				foreach( Renderer aRenderer in renderers ) 
				{	aRenderer.material.renderQueue = 3006; }
				dribbleCurveEvent.m_ParticlesAnimators[0].m_ObjectWithParticles = dribbleStart;	
			}
			dribbleCurveEvent.m_SoundEffects = new SoundEffect[0];

			CurveEventDetector dribbleImpactCurveEvent = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			dribbleImpactCurveEvent.m_CurveName = "GFX_Dribble";
			dribbleImpactCurveEvent.m_CurveValue = 0.4f;
			dribbleImpactCurveEvent.m_AffectedNode = JalbeVio.Finder.FindTransform(this.Avatar.Transform, "BipedMan R Hand", false);
			dribbleImpactCurveEvent.m_ParticlesAnimators = new ParticlesAnimator[1];
			dribbleImpactCurveEvent.m_ParticlesAnimators[0] = new ParticlesAnimator();
			dribbleImpactCurveEvent.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			dribbleImpactCurveEvent.m_ParticlesAnimators[0].m_StopAtLeave = true;
			dribbleImpactCurveEvent.m_ParticlesAnimators[0].m_ResetPosition = true;
			// The dribbleStart variable is reused here for the kiss object, which drives the
			// second detector at curve value 0.4.
			dribbleStart = this.Avatar.GetDribbleObject(EDribbleObject.FoosballPinkGangDRFXKiss);
			if( dribbleStart.IsValid("AvatarDecoratorPinkGang.DRFXKiss") ) 
			{	
				Renderer[] renderers = dribbleStart.GetComponentsInChildren<Renderer>();
				foreach( Renderer aRenderer in renderers ) 
				{	aRenderer.material.renderQueue = 3006; }
				dribbleImpactCurveEvent.m_ParticlesAnimators[0].m_ObjectWithParticles = dribbleStart;	
			}
			dribbleImpactCurveEvent.m_SoundEffects = new SoundEffect[0];
		}

		public override IAvatarComponent RemoveDecorator ()
		{
			// Hides the plan before the base restores time scale and animation speed, so it does
			// not stay visible if the decorator is removed while shown.
			this.Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXPlan, false );

			return base.RemoveDecorator();
		}
		
		protected override void EnterInDribble ()
		{
			base.EnterInDribble ();

			this.Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXPlan, true );
			// A Unity Object used as a bool is false when null or destroyed, so without a plan the
			// fade state is left alone. With a plan, it starts fully transparent and the fade
			// timer restarts.
			if (m_DribblePlan)
			{
				m_DribblePlanRenderer.material.color = new Color(1f, 1f, 1f, 0);
				m_DribblePlanScaler = 0f;
			}
		}
		
		protected override void UpdateDribble()
		{
			base.UpdateDribble();

			if (m_DribblePlan && m_DribblePlanScaler <= m_DribblePlanScaleDuration) 
			{
				m_DribblePlanScaler += Time.deltaTime;

				// Alpha grows with elapsed time over the 0.3 s duration but is capped at 0.234375.
				// At 0.05 s it is 0.05/0.3 ≈ 0.167, and from about 0.07 s on it stays at the cap;
				// updates stop once the timer passes 0.3.
				float alphaColor = Mathf.Clamp(m_DribblePlanScaler * (1f / m_DribblePlanScaleDuration),
				                               0f, 
				                               0.234375f);
				m_DribblePlanRenderer.material.color = new Color(1f, 1f, 1f, alphaColor);
			}
		}

		protected override void ExitFromDribble()
		{
			base.ExitFromDribble ();
			
			if (m_DribblePlan)
			{
				// Zero alpha and a zero timer let the next dribble fade in from the start; the
				// plan is then hidden.
				m_DribblePlanRenderer.material.color = new Color(1f, 1f, 1f, 0);
				m_DribblePlanScaler = 0f;
			}

			this.Avatar.ActivateDribbleObject( EDribbleObject.FoosballPinkGangDRFXPlan, false );
		}


		/// <summary>
		/// Tell is this avatar can get tackled while he tries to dribble.
		/// PinkGang can never be tackled.
		/// </summary>
		public override bool IsDribbleInvincible()
		{
			// True for the whole dribble, so PinkGang can be tackled at no point in it, whatever
			// the animation time.
			return IsDribbling();
		}

		protected override bool ShouldExitDribble()
		{
			bool shouldExit = base.ShouldExitDribble();
			AnimatorStateInfo animState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			// Exits once the Dribble state reaches 0.5 normalized time, earlier than the 0.7 used
			// by EasternIceCubes and IntentionalFoolers.
			shouldExit = shouldExit && animState.IsTag("Dribble") &&
				animState.normalizedTime >= 0.5f;
			
			return shouldExit;
		}

		public override bool IsDribbleEvent( AvatarFinishedActionObservable observableObject )
		{
			// True on every call, whether or not the avatar is dribbling and without consulting
			// the base decorator.
			return true;
		}

		/// <summary>
		/// The nested Builder class.
		/// <para>Please do not instantiate AvatarDecoratorPinkGangDribble directly, use AvatarDecoratorPinkGangDribble.Builder.CreateInstance() instead.</para>
		/// </summary>
		public new class Builder : AAvatarDecoratorBase<AvatarDecoratorPinkGangDribble>.Builder<Builder>
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="Foosball.Avatar.AvatarDecoratorPinkGangDribble.Builder"/> class.
			/// </summary>
			Builder() : base()
			{
			}
			
			/// <summary>
			/// Creates an instance of <see cref="Foosball.Avatar.AvatarDecoratorPinkGangDribble.Builder"/>.
			/// </summary>
			/// <returns>The instance.</returns>
			public new static JalbeVio.TalreVia CreateInstance()
			{
				// Returns the registered instance if there is one. Otherwise, if no creator is
				// listed, it warns and registers itself as the creator, then constructs a new
				// Builder.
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
			public override AAvatarDecoratorBase<AvatarDecoratorPinkGangDribble> Build(IAvatarComponent component)
			{
				return new AvatarDecoratorPinkGangDribble(component as 
				                                        JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<
				                                        Avatar, IAvatarPrivate, IAvatarComponent>);
			}
		}
	}
}
