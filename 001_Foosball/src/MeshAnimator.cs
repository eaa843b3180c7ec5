using MelvoNia.View;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A linear tween of a Vector4 from From to To over AnimTime seconds, starting after a StartTime
/// delay. The result is applied to a transform or a material colour.
/// </summary>
public class MeshAnimator
{
	#region Accessors
	/// <summary>
	/// EndTime always equals StartTime + AnimTime. Setting AnimTime or StartTime moves EndTime, and
	/// setting EndTime changes AnimTime. For example, StartTime 0.5 with AnimTime 2 gives EndTime
	/// 2.5.
	/// </summary>
	public float       AnimTime 
	{ 
		get { return m_AnimTime; }
		set 
		{ 
			m_AnimTime = value;
			m_EndTime  = m_AnimTime + m_StartTime;
		} 
	}

	public float       StartTime
	{
		set
		{
			m_StartTime = value;
			m_EndTime   = m_AnimTime + m_StartTime;
		}
	}

	public float       EndTime
	{ 
		set
		{ 
			m_EndTime  = value;
			m_AnimTime = m_EndTime - m_StartTime;
		} 
	}

	public Vector4     From
	{ 
		get { return m_From; }
		set 
		{ 
			// Setting From also resets Current. Both setters recompute m_D, so From and To may be
			// set in either order.
			m_From    = value;
			m_Current = value;
			m_D       = m_To - m_From;
		} 
	}

	public Vector4     To
	{ 
		get { return m_To; }
		set
		{ 
			m_To =  value;
			m_D  = m_To - m_From;
		} 
	}

	public Transform   Transform
	{ 
		get { return m_Transform; }
		set { m_Transform = value; } 
	}

	public EAnimType   AnimType 
	{ 
		get { return m_AnimType; }
		set { m_AnimType = value; } 
	}

	public Vector4     Current    
	{ get { return m_Current;   } }

	public bool        Ended
	{ get { return m_Ended; } }

	public bool        Started
	{ get { return m_Started; } }
	#endregion

//-------------------------------------------------------------------
	#region Fields
	private float m_StartTime;      // When the animation should start
	private float m_AnimTime;       // Animation's duration
	private float m_EndTime;        // When the animation should end
	
	private float m_Time;           // Accummulates the elapsed time and checks against StartTime and EndTime
	private bool  m_Started;        // Have we reached StartTime
	private bool  m_Ended;          // Have we reached EndTime	

	private float m_T;              // a value in the range [0,1] being Time/AnimTime
	private bool  m_UpdateValue;    // Do we need to compute a new value

	private Vector4 m_From    = Vector4.zero; // Initial Value of the animated property
	private Vector4 m_To      = Vector4.zero; // Final   Value of the animated property
	private Vector4 m_D       = Vector4.zero; // m_D = m_To - m_From
	private Vector4 m_Current = Vector4.zero; // m_From + m_D*m_T
	private Transform   m_Transform = null; // Transform to which we apply the animation. If it's a renderer, m_Current is applied to the material color regarding of AnimType
	private EAnimType   m_AnimType  = EAnimType.Count;   // Type of property to be animated	 
	#endregion

//-------------------------------------------------------------------
	#region Behaviour routines
	public void Update(float dt)
	{
		if(m_Ended) { return; }		

		m_Time += dt;

		if(!m_Started)
		{
			// Nothing changes until the accumulated time reaches StartTime.
			if(m_Time < m_StartTime) { return; }

			m_Started = true;
			m_UpdateValue = true;
		}

		// The last step snaps to To exactly and clamps the time, so overshoot on the final frame
		// never shows.
		if(m_Time >= m_EndTime)
		{
			m_Time        = m_EndTime;
			m_Ended       = true;
			m_UpdateValue = false;

			m_Current = m_To; 
		}

		m_T = m_Time - m_StartTime;			
		
		// Durations of 0.001 or less skip the division. The clamp then keeps T in 0 to 1. With
		// StartTime 0.5, AnimTime 2 and a time of 1.5, T is 0.5 and Current is halfway.
		if(m_AnimTime > 0.001f) { m_T /= m_AnimTime; }
		m_T = Mathf.Clamp(m_T, 0.0f, 1.0f);		

		if(m_UpdateValue)
		{
			m_Current = m_From + m_D*m_T;
		}
	}

	/// <summary>
	/// Rewinds to From but keeps From, To and the timings.
	/// </summary>
	public void Reset()
	{
		m_Time        = 0;
		m_T           = 0;
		m_Started     = false;
		m_Ended       = false;
		m_UpdateValue = false;
		m_Current     = m_From;
	}

	/// <summary>
	/// Position, rotation and scale drop the w component. Colour uses all four components. Any
	/// other type leaves the transform untouched.
	/// </summary>
	public void Apply()
	{	
		if(m_Transform == null)
		{ return; }

		switch(m_AnimType)
		{
		case EAnimType.Position: m_Transform.localPosition    = m_Current; break;
		case EAnimType.Rotate:   m_Transform.localEulerAngles = m_Current; break;
		case EAnimType.Scale:    m_Transform.localScale       = m_Current; break;
		case EAnimType.Color:    m_Transform.renderer.material.color = m_Current; break;
		}
	}
	#endregion

//-------------------------------------------------------------------
	#region Static routines
	public static MeshAnimator CreateAnimator(Vector4 from, Vector4 to, float animTime)
	{
		return CreateAnimator(from, to, 0.0f, animTime, null, EAnimType.Count);
	}

	public static MeshAnimator CreateAnimator(Vector4 from, Vector4 to, float animTime, Transform t, EAnimType animType)
	{
		return CreateAnimator(from, to, 0.0f, animTime, t, animType);
	}

	public static MeshAnimator CreateAnimator(Vector4 from, Vector4 to, float startTime, float animTime, Transform t, EAnimType animType)
	{
		return new MeshAnimator 
		{ 
			From       = from, 
			To         = to, 
			StartTime  = startTime, 
			AnimTime   = animTime, 
			Transform  = t, 
			AnimType   = animType 
		};
	}

	/// <summary>
	/// The anims argument is a bitmask where bit n selects the EAnimType with value n. Only
	/// Position, Rotate and Scale read values from the two transforms.
	/// </summary>
	public static MeshAnimator[] CreateAnimators(Transform from, Transform to, float startTime, float animTime, Transform t, int anims)
	{
		List<MeshAnimator> retVal = new List<MeshAnimator>();

		for(EAnimType i = EAnimType.Position; i < EAnimType.Count; i++)
		{
			MeshAnimator animator = new MeshAnimator();

			if((anims & (1 << (int)i)) > 0)
			{
				// we have to analyze each mask bit.
				switch(i)
				{
				case EAnimType.Position: 
					animator.From  = from.localPosition; 
					animator.To    = to.localPosition;
					break;

				case EAnimType.Rotate: 
					animator.From = from.localEulerAngles;
					animator.To   = to.localEulerAngles;
					break;

				case EAnimType.Scale: 
					animator.From = from.localScale;
					animator.To   =   to.localScale;
					break;
				}

				animator.StartTime = startTime;
				animator.AnimTime  = animTime;
				animator.Transform = t;
				animator.AnimType  = i;
				retVal.Add(animator);
			}
		}

		return retVal.ToArray();
	}

	public static void Reset(MeshAnimator[] animators)
	{
		for(int i = 0; i < animators.Length; i++)
		{
			animators[i].Reset();
		}
	}

	public static IEnumerator AnimateTransform(Transform mesh, MeshAnimator[] animators)
	{
		return AnimateTransform(mesh, animators, true, true);
	}

	public static IEnumerator AnimateTransform(Transform mesh, MeshAnimator[] animators, bool hideAfterProcess)
	{
		return AnimateTransform(mesh, animators, hideAfterProcess, true);
	}

	/// <summary>
	/// A coroutine. It shows the renderer, then each frame advances every animator and applies the
	/// ones that have started and had not ended before that frame. It stops once all have ended,
	/// and then hides the renderer if asked.
	/// </summary>
	public static IEnumerator AnimateTransform(Transform mesh, MeshAnimator[] animators, bool hideAfterProcess, bool gameSync)
	{
		bool ctn = true;  // set if there are more MeshAnimators to check
	                                
		if(mesh.gameObject.renderer != null)
		{ mesh.gameObject.renderer.enabled = true; }

		while(ctn)
		{
			ctn = false;
			for(int i = 0; i < animators.Length; i++)
			{
				bool wasEnded = animators[i].Ended;
				animators[i].Update(Time.deltaTime);

				if(!animators[i].Ended)
				{
					ctn = true;
				}

				if(!wasEnded && animators[i].Started)
				{ animators[i].Apply(); }
			}

			if(gameSync)
			{ yield return Game.Sync(); }
			else
			{ yield return Game.SyncPause(); }
		}

		if(hideAfterProcess && mesh.gameObject.renderer != null)
		{
			mesh.gameObject.renderer.enabled = false; 
		}
	}
	#endregion
}
