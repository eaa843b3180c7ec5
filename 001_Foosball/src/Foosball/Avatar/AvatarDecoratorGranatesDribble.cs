using UnityEngine;

using static MelvoNia.Constants.Game;

using Foosball.Observation;

namespace Foosball.Avatar
{
	/// <summary>
	/// Avatar decorator granates dribble.
	/// </summary>
	public class AvatarDecoratorGranatesDribble : AvatarDecoratorDribble<AvatarDecoratorGranatesDribble>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Foosball.Avatar.AvatarDecoratorGranatesDribble"/> class.
		/// </summary>
		/// <param name="internalComponent">Internal component.</param>
		public AvatarDecoratorGranatesDribble(JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, 
		                                             IAvatarPrivate, 
		                                             IAvatarComponent> internalComponent) : base(ETeam.Granates, 
		                                                                                         internalComponent)
		{
		}

		/// <summary>
		/// Tell is this avatar can get tackled while he tries to dribble.
		/// </summary>
		public override bool IsDribbleInvincible()
		{
			// The tackle-proof window runs from 35% to 80% of a "Dribble"-tagged state, ends
			// included. It applies only while dribbling.
			if (IsDribbling()) 
			{
				AnimatorStateInfo animState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				return animState.IsTag("Dribble") && 
					animState.normalizedTime >= 0.35f && 
						animState.normalizedTime <= 0.8f;
			}
			return false;
		}

		protected override bool ShouldExitDribble()
		{
			bool shouldExit = base.ShouldExitDribble();
			AnimatorStateInfo animState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			// Leaving is allowed from 50%, which is before the tackle-proof window ends at 80%, so
			// an exit can cut that window short. Granates keeps the default 0.85 zoom.
			shouldExit = shouldExit && animState.IsTag("Dribble") &&
				animState.normalizedTime >= 0.5f;
			
			return shouldExit;
		}
		
		/// <summary>
		/// The nested Builder class.
		/// <para>Please do not instantiate AvatarDecoratorGranatesDribble directly, use AvatarDecoratorGranatesDribble.Builder.CreateInstance() instead.</para>
		/// </summary>
		public new class Builder : AAvatarDecoratorBase<AvatarDecoratorGranatesDribble>.Builder<Builder>
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="Foosball.Avatar.AvatarDecoratorGranatesDribble+Builder"/> class.
			/// </summary>
			Builder() : base()
			{
			}
			
			/// <summary>
			/// Creates an instance of <see cref="Foosball.Avatar.AvatarDecoratorGranatesDribble+Builder"/>.
			/// </summary>
			/// <returns>The instance.</returns>
			public new static JalbeVio.TalreVia CreateInstance()
			{
				// Same pattern as the other builders: a registered instance first, otherwise
				// self-registration with a warning and a new Builder.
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
			public override AAvatarDecoratorBase<AvatarDecoratorGranatesDribble> Build(IAvatarComponent component)
			{
				return new AvatarDecoratorGranatesDribble(component as 
				                                        JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<
				                                        Avatar, IAvatarPrivate, IAvatarComponent>);
			}
		}
	}
}
