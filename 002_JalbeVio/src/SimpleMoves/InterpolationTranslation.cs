/*
 * Moves this object back and forth between TranslationA and TranslationB in whichever of Update,
 * FixedUpdate or LateUpdate matches OperationTime, once UpdateControl.CanUpdate allows it. A timer
 * rises while m_IsON is set and falls otherwise, and its ratio to InterpolationTime is the Lerp
 * factor.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
	[AddComponentMenu("FenmetraTools/SimpleMoves/InterpolationTranslation")]
	public sealed class InterpolationTranslation : SimpleMove {

		public Vector3		TranslationA = Vector3.zero;
		public Vector3		TranslationB = Vector3.zero;

		public float		InterpolationTime;
		public bool			PingPong = true;
		public bool			Smooth;
		public bool			Repeat = true;
		public bool			RandomizeStart;

		public Space		SpaceOfOperation = Space.Self;
		
		private float		m_Timer;
		private bool		m_IsON;	// True if interpolation is from A to B, false if B to A.
		protected override void Start()
		{
			base.Start();
			
			
			if(SpaceOfOperation == Space.Self)
				transform.localPosition = TranslationA;
			else
				transform.position = TranslationA;
			
			m_IsON = true;
			
			// A random timer starts the object partway along its first leg from A to B.
			if(RandomizeStart)
				m_Timer = Random.Range(0f, InterpolationTime);
			else
				m_Timer = 0f;
		}
		
		protected override void FixedUpdate () 
		{
			base.FixedUpdate();
			if(OperationTime == EUpdateMode.FixedUpdate)
			{
				if(!UpdateControl.CanUpdate())
					return ;
				
				Interpolate();
			}
		}

		protected override void Update () {
			base.Update();
			if(OperationTime == EUpdateMode.Update)
			{
				if(!UpdateControl.CanUpdate())
					return ;
				
				Interpolate();
			}
		}

		protected override void LateUpdate () 
		{
			base.LateUpdate();
			if(OperationTime == EUpdateMode.LateUpdate)
			{
				if(!UpdateControl.CanUpdate())
					return ;
				
				Interpolate();
			}
		}

		private void Interpolate()
		{
			float interpolation;
			
			if(m_IsON)
			{
				m_Timer += Time.deltaTime;
				// Without Repeat, one forward leg ends the move: the object snaps back to A and
				// the component disables itself.
				if(!Repeat && m_Timer > InterpolationTime)
				{
					m_Timer = 0f;
					if(SpaceOfOperation == Space.Self)
						transform.localPosition = TranslationA;
					else
						transform.position = TranslationA;
					
					enabled = false;
					return ;
				}

				if(PingPong)
				{
					// Overshoot is reflected: with InterpolationTime 2 and timer 2.3, the timer
					// becomes 1.7 and counts down. With Smooth the timer never turns, and the sine
					// below does the swinging.
					if(!Smooth && m_Timer > InterpolationTime)
					{
						m_IsON = false;
						m_Timer = InterpolationTime*2 - m_Timer;
					}
				}
				else
				{
					// Without PingPong the timer wraps, so the object jumps from B back to A.
					if(m_Timer > InterpolationTime)
					{
						m_IsON = true;
						m_Timer -= InterpolationTime;
					}
				}
				
				
				
			}
			else
			{
				m_Timer -= Time.deltaTime;
				if(m_Timer < 0f && PingPong)
				{
					m_IsON = true;
					if(!Smooth)
						m_Timer = - m_Timer;
				}
			}

			interpolation = m_Timer / InterpolationTime;
			
			// Timer ratios 0, 1, 2 and 3 map to 0.5, 1, 0.5 and 0, so a rising timer swings
			// between A and B with a period of four InterpolationTimes, starting halfway.
			if(Smooth)
				interpolation = (Mathf.Sin((0.5f * Mathf.PI * interpolation)) + 1f) / 2f;
			
			if(SpaceOfOperation == Space.Self)
			{
				transform.localPosition = Vector3.Lerp(TranslationA, TranslationB, interpolation);
			}
			else
			{
				
				transform.position = Vector3.Lerp(TranslationA, TranslationB, interpolation);		
			}
		}

	}
}
