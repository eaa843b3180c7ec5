/*
 * Shows an ice plane by animating the renderer material's _Cutoff value. LaunchIcing starts a
 * coroutine that lowers the cutoff until the plane is almost fully shown, holds it for m_StayTime,
 * then raises the cutoff again and deactivates the object. While the effect runs, Update pins the
 * object to a world pose captured at launch, so it stops following its parent. Otherwise Update
 * keeps it at the local pose saved in Start. The object registers with PauseManager on the Game
 * layer, and the coroutine waits frame by frame while Pause has set m_IsPaused.
 */
namespace Foosball.Avatar.Tools
{
	using System.Collections;

	using UnityEngine;
	using System.Collections.Generic;

	using JalbeVio;
	using JalbeVio.Pause;
	using JalbeVio.Steering;
	using XInputDotNetPure;

	using Foosball.Ball;

	using Foosball.Observation;

	using MelvoNia.Constants;

	public class EasternIcecubesIce : IxteFen, IPausable
	{
		#region Attributes
		
		private Material	m_IcePlane = null;
		/// <summary>
		/// Starts at 1, matching Initialize. It is not reset after an effect, so a second launch
		/// starts from the last value, just above 0.95.
		/// </summary>
		private float		m_CurrentCutoff = 1f; 
		[SerializeField]
		private float		m_GrowSpeed = 1f;
		[SerializeField]
		private float		m_StayTime = 3f;
		[SerializeField]
		private float		m_ReduceSpeed = 1f;

		private bool 		m_PositionLock = false;
		private Vector3		m_LockedPosition = Vector3.zero;
		private Quaternion	m_LockedRotation = Quaternion.identity;

		private Vector3		m_OriginalPosition = Vector3.zero;
		private Quaternion	m_OriginalRotation = Quaternion.identity;
		#endregion
		
		#region UnityCallbacks
		
		protected override void Start()
		{
			base.Start();
			Register(PauseManager.ELayer.Game);
			Initialize();

			m_OriginalPosition = transform.localPosition;
			m_OriginalRotation = transform.localRotation;
		}

		protected override void Update ()
		{
			base.Update();

			if(m_PositionLock)
			{
				transform.position = m_LockedPosition;
				transform.rotation = m_LockedRotation;
			}
			else
			{
				if(transform.localPosition != m_OriginalPosition)
				{
					transform.localPosition = m_OriginalPosition;
					transform.localRotation = m_OriginalRotation;
				}
			}
		}

		#endregion

		#region public methods

		public void LaunchIcing()
		{
			StartCoroutine(IceplanGrowing());
		}

		#endregion

		#region protected methods

		private void			Initialize()
		{
			m_IcePlane = renderer.material;

			if(m_IcePlane.IsValid("EasternIcecubesIce.IcePlane"))
			{
				m_IcePlane.SetFloat("_Cutoff", 1f);
				m_IcePlane.renderQueue = 3005;
			}
		}

		private IEnumerator		IceplanGrowing()
		{
			if(m_IcePlane == null)
			{
				Initialize();
			}

			if(m_IcePlane != null)
			{
				m_PositionLock = true;
				// Taken once at launch, one unit ahead along the parent's forward axis. For
				// example, a parent facing +Z with the object at (0,1,0) locks it at (0,1,1).
				m_LockedPosition = transform.position + 1f * transform.parent.forward;
				m_LockedRotation = transform.rotation;

				while(m_CurrentCutoff > 0.2f)
				{
					while(m_IsPaused)
					{
						yield return new WaitForEndOfFrame();
					}
					m_CurrentCutoff -= m_GrowSpeed * Time.deltaTime;
					m_IcePlane.SetFloat("_Cutoff", m_CurrentCutoff);
					yield return new WaitForEndOfFrame();
				}
				// Snaps the cutoff to a fixed 0.15 for the hold phase, whatever value the last
				// decrement reached.
				m_CurrentCutoff = 0.15f;
				m_IcePlane.SetFloat("_Cutoff", m_CurrentCutoff);
				while(m_IsPaused)
				{
					yield return new WaitForEndOfFrame();
				}
				yield return new WaitForSeconds(m_StayTime);
				while(m_CurrentCutoff < 0.95f)
				{
					while(m_IsPaused)
					{
						yield return new WaitForEndOfFrame();
					}
					m_CurrentCutoff += m_ReduceSpeed * Time.deltaTime;
					m_IcePlane.SetFloat("_Cutoff", m_CurrentCutoff);
					yield return new WaitForEndOfFrame();
				}
				
				m_PositionLock = false;
				// Restores the local pose before deactivating, so the next activation begins at
				// the original spot.
				transform.localPosition = m_OriginalPosition;
				transform.localRotation = m_OriginalRotation;
				gameObject.SetActive(false);
			}
			yield return null;
		}

		#endregion

		#region Pausable

		private PauseManager	m_PauseManager = null;
		private bool			m_IsPaused = false;
		
		public virtual object[] Pause (object layer)
		{
			m_IsPaused = true;
			return null;
		}
		
		public virtual void Resume (object[] param, object layer)
		{
			m_IsPaused = false;
		}

		public virtual void Register (object layer)
		{
			Singleton<PauseManager>.GetInstance(ref m_PauseManager);
			m_PauseManager.RegisterObject(this, layer);
		}
		
		public virtual void Unregister ()
		{
			m_PauseManager.UnregisterObject(this);
		}
		
		#endregion
	}
}
