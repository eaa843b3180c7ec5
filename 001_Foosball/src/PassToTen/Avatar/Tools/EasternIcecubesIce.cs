/*
 * Plays a pausable ice effect on a renderer. LaunchIcing starts a coroutine that lowers the
 * material's _Cutoff below 0.2, holds it at 0.15 for m_StayTime seconds, raises it back past 0.95
 * and then deactivates the object. While the effect runs, Update pins the object to a world
 * position one unit ahead along the parent's forward axis; otherwise it snaps any local drift back
 * to the pose captured in Start. Pause and Resume only flip a flag that the coroutine polls
 * between steps.
 */
using JalbeVio;
using JalbeVio.Pause;

using UnityEngine;
using System.Collections;

namespace PassToTen.Avatar.Tools 
{
	public class EasternIcecubesIce : IxteFen, IPausable
	{

		private Material m_IcePlane;
		[SerializeField] private float m_GrowSpeed = 1.0f;
		[SerializeField] private float m_StayTime = 3.0f;
		[SerializeField] private float m_ReduceSpeed = 1.0f;
		/// <summary>
		/// Starts at 1 and is not reset between launches. A second LaunchIcing therefore begins
		/// from wherever the last run stopped, at or just above 0.95 after a full run.
		/// </summary>
		private float m_CurrentCutoff = 1.0f;
		bool m_PositionLock = false;

		Vector3 m_LockedPosition = Vector3.zero;
		Quaternion m_LockedRotation = Quaternion.identity;

		private Vector3 m_OriginalPosition = Vector3.zero;
		private Quaternion m_OriginalRotation = Quaternion.identity;

		private PauseManager m_PauseManager;
		private bool m_IsPaused;

		protected override void Start()
		{
			base.Start();
			Register((PauseManager.ELayer)3);
			Initialize();

			m_OriginalPosition = this.transform.localPosition;
			m_OriginalRotation = this.transform.localRotation;
		}

		protected override void Update()
		{
			base.Update();

			if (m_PositionLock)
			{
				transform.position = m_LockedPosition;
				transform.rotation = m_LockedRotation;
			}
			else if (transform.localPosition != m_OriginalPosition)
			{
				transform.localPosition = m_OriginalPosition;
				transform.localRotation = m_OriginalRotation;
			}


		}

		public void LaunchIcing()
		{
			StartCoroutine(IceplanGrowing());
		}

		private void Initialize()
		{
			m_IcePlane = renderer.material;

			if (m_IcePlane.IsValid("EasternIcecubesIce.IcePlane") == true)
			{
				m_IcePlane.SetFloat("_Cutoff", 1.0f);
				m_IcePlane.renderQueue = 3005;
			}
		}

		private IEnumerator IceplanGrowing()
		{
			if (m_IcePlane == null)
			{
				Initialize();
			}

			if (m_IcePlane != null)
			{
				m_PositionLock = true;
				// Captured once at launch, so the ice stays one unit ahead of where it started
				// even if the parent keeps moving.
				m_LockedPosition = transform.position + 1.0f * transform.parent.forward;
				m_LockedRotation = transform.rotation;

				while (m_CurrentCutoff > 0.2f)
				{
					while (m_IsPaused == true)
					{
						yield return new WaitForEndOfFrame();
					}
					// With m_GrowSpeed at 1, going from 1 to below 0.2 takes about 0.8 seconds of
					// unpaused frames.
					m_CurrentCutoff -= m_GrowSpeed * Time.deltaTime;
					m_IcePlane.SetFloat("_Cutoff", m_CurrentCutoff);
					yield return new WaitForEndOfFrame();
				}

				m_CurrentCutoff = 0.15f;
				m_IcePlane.SetFloat("_Cutoff", m_CurrentCutoff);

				while (m_IsPaused == true)
				{
					yield return new WaitForEndOfFrame();
				}
				yield return new WaitForSeconds(m_StayTime);

				while (m_CurrentCutoff < 0.95f)
				{
					while (m_IsPaused == true)
					{
						yield return new WaitForEndOfFrame();
					}
					m_CurrentCutoff += m_ReduceSpeed * Time.deltaTime;
					m_IcePlane.SetFloat("_Cutoff", m_CurrentCutoff);
					yield return new WaitForEndOfFrame();
				}

				
				m_PositionLock = false;
				transform.localPosition = m_OriginalPosition;
				transform.localRotation = m_OriginalRotation;
				gameObject.SetActive(false);
			}
			
			yield return null;
		}
		
		/// *******************************************
		/// IPausable override
		/// *******************************************

		public virtual object[] Pause(object layer)
		{
			m_IsPaused = true;			
			return null;
		}
		
		public virtual void Resume(object[] param, object layer)
		{
			m_IsPaused = false;
		}
		
		public virtual void Register(object layer)
		{
			Singleton<PauseManager>.GetInstance(ref m_PauseManager);
			m_PauseManager.RegisterObject(this, layer);
		}
		
		public virtual void Unregister()
		{
			m_PauseManager.UnregisterObject(this);
		}
	}
}
