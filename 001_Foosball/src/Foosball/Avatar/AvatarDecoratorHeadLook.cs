using UnityEngine;

namespace Foosball.Avatar
{
	/// <summary>
	/// Avatar decorator head look.
	/// </summary>
	public class AvatarDecoratorHeadLook : AAvatarDecoratorBase<AvatarDecoratorHeadLook>
	{
		//Required data for blinking
		Transform m_BlinkNodeTop = null;
		Transform m_BlinkNodeBottom = null;
		/// <summary>
		/// A blink lasts this many seconds: the first half closes the eyelids and the second half
		/// opens them again.
		/// </summary>
		float m_BlinkTime = 0.15f;
		float m_BlinkTimer = 0.0f;
		/// <summary>
		/// Starting at zero means the first update goes straight into Blink, so a blink plays as
		/// soon as the head starts updating.
		/// </summary>
		float m_NextBlinkTime = 0.0f;
		
		Vector3 m_BlinkOpenTop = Vector3.zero;
		Vector3 m_BlinkOpenBottom = Vector3.zero;
		Vector3 m_BlinkCloseTop = Vector3.zero;
		Vector3 m_BlinkCloseBottom = Vector3.zero;


		/// <summary>
		/// Initializes a new instance of the <see cref="Foosball.Avatar.AvatarDecoratorHeadLook"/> class.
		/// </summary>
		/// <param name="internalComponent">Internal component.</param>
		public AvatarDecoratorHeadLook(JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(internalComponent)
		{
		}
		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			//Getting the required nodes to use the blinking feature
			m_BlinkNodeTop = JalbeVio.Finder.FindTransform(this.Avatar.Transform, "BipedMan Blink Top", false);
			m_BlinkNodeBottom = JalbeVio.Finder.FindTransform(this.Avatar.Transform, "BipedMan Blink Bottom", false);
			
			//Calculating the blinking positions to use later
			if (m_BlinkNodeTop.IsValid("BipedMan Blink Top"))
			{
				// The open pose is the node's local position at Initialize, so the rig must be at
				// rest with the eyes open at that moment. The closed pose is that position plus a
				// fixed offset.
				m_BlinkOpenTop = m_BlinkNodeTop.localPosition;
				
				m_BlinkCloseTop = m_BlinkNodeTop.localPosition;
				m_BlinkCloseTop.x += 0.02f;			//On X we need to increase a little more the movement, to get the blink...
				m_BlinkCloseTop.y += 0.006f;			//On Y we need to increase a little more the movement, to get the blink...
			}
			if (m_BlinkNodeBottom.IsValid("BipedMan Blink Bottom"))
			{
				m_BlinkOpenBottom = m_BlinkNodeBottom.localPosition;
				
				m_BlinkCloseBottom = m_BlinkNodeBottom.localPosition;
				m_BlinkCloseBottom.x -= 0.01f;			//On X we need to increase a little more the movement, to get the blink...
			}
			
		}
		/// <summary>
		/// Called from base.Update()
		/// </summary>
		/// <param name="stateIdentifier">State identifier.</param>
		public override void OnControllerStateUpdate( int stateIdentifier )
		{
			base.OnControllerStateUpdate (stateIdentifier);

			UpdateBlinking();
		}
		public override void OnControllerStateLateUpdate( int stateIdentifier )
		{
			base.OnControllerStateLateUpdate (stateIdentifier);

			switch (AnimatorState)
			{
				case EAnimatorState.Idle:
				case EAnimatorState.Move:
				case EAnimatorState.Pass:
					break;
			}
		}


		/// <summary>
		/// Update the blinking behaviour.
		/// </summary>
		void UpdateBlinking()
		{
			// While waiting, count down. On the frame the wait drops below zero, the timer
			// restarts so the next blink begins from the open pose.
			if (m_NextBlinkTime > 0.0f)
			{
				m_NextBlinkTime -= Time.deltaTime;
				if (m_NextBlinkTime < 0.0f)
				{
					m_BlinkTimer = 0.0f;
				}
			}
			else
			{
				Blink();
			}
		}
		/// <summary>
		/// Blink.
		/// </summary>
		void Blink()
		{
			m_BlinkTimer += Time.deltaTime;
			// Clamping to m_BlinkTime puts PingPong back at 0 (eyes open) while the next random
			// wait begins.
			if (m_BlinkTimer >= m_BlinkTime)
			{
				m_BlinkTimer = m_BlinkTime;
				// The wait before the next blink is picked at random between 0.7 and 4 seconds.
				m_NextBlinkTime = UnityEngine.Random.Range(0.7f, 4.0f);
			}

			// With m_BlinkTime 0.15, PingPong rises to 0.075 and falls back. Dividing by 0.075
			// gives 0 to 1 to 0. For example, at t=0.05 or t=0.10 the eyelids are about 0.67
			// closed.
			float pingPongTimer = Mathf.PingPong(m_BlinkTimer, m_BlinkTime * 0.5f);
			if (m_BlinkTimer > 1e-05f)
			{
				pingPongTimer /= m_BlinkTime * 0.5f;
			}
			
			if (m_BlinkNodeTop != null)
				m_BlinkNodeTop.localPosition = Vector3.Lerp(m_BlinkOpenTop,m_BlinkCloseTop, pingPongTimer); 
			if (m_BlinkNodeBottom != null)
				m_BlinkNodeBottom.localPosition = Vector3.Lerp(m_BlinkOpenBottom, m_BlinkCloseBottom, pingPongTimer); 
		}
		
		
		/// <summary>
		/// The nested Builder class.
		/// <para>Please do not instantiate AvatarDecoratorHeadLook directly, use AvatarDecoratorHeadLook.Builder.CreateInstance() instead.</para>
		/// </summary>
		public new class Builder : AAvatarDecoratorBase<AvatarDecoratorHeadLook>.Builder<Builder>
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="Foosball.Avatar.AvatarDecoratorHeadLook+Builder"/> class.
			/// </summary>
			Builder() : base()
			{
			}
			
			/// <summary>
			/// Creates an instance of <see cref="Foosball.Avatar.AvatarDecoratorHeadLook+Builder"/>.
			/// </summary>
			/// <returns>The instance.</returns>
			public new static JalbeVio.TalreVia CreateInstance()
			{
				// Returns the registered instance if there is one. Otherwise it registers itself
				// as the creator (with a warning) when none is registered, and returns a new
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
			public override AAvatarDecoratorBase<AvatarDecoratorHeadLook> Build(IAvatarComponent component)
			{
				// The "as" cast gives null when the component is not of the typed interface.
				return new AvatarDecoratorHeadLook(component as JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
			}
		}
	}
}
