/*
 * Shows a temporary ice plane. LaunchIcing starts a coroutine that lowers the material's _Cutoff
 * so the plane grows in, holds it, then raises the cutoff until the plane fades out and
 * deactivates its object. While the coroutine runs, the plane is pinned to a fixed world pose, and
 * Update reapplies that pose every frame; otherwise Update snaps it back to the local pose
 * recorded in Start. Pausing on the game pause layer sets a flag that the coroutine's loops poll
 * each frame.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Pause;


namespace Metegol.Avatar.Tools
{
	public class EasternIcecubesIce : IxteFen, IPausable
	{
		private Material m_IcePlane;
		[SerializeField]
		private float m_GrowSpeed = 1;
		[SerializeField]
		private float m_StayTime = 3;
		[SerializeField]
		private float m_ReduceSpeed = 1;
		
		/// <summary>
		/// Starts at 1, the same value Initialize writes to the shader, so the first launch grows
		/// from a fully cut-off plane.
		/// </summary>
		private float m_CurrentCutoff = 1;
		
		private Vector3 m_LockedPosition = Vector3.zero;
		private Quaternion m_LockedRotation = Quaternion.identity;
		private bool m_PositionLock = false;
		
		private Vector3 m_OriginalPosition = Vector3.zero;
		private Quaternion m_OriginalRotation = Quaternion.identity;
		
		private PauseManager m_PauseManager = null;
		private bool m_IsPaused = false;
		
		protected override void Start()
		{
			base.Start();
			// Registers before Initialize, so pause and resume calls can reach this object from
			// its first frame.
			this.Register(PauseManager.ELayer.Game);
			
			this.Initialize();
			
			// The original pose is captured here and is later used by Update to restore the plane
			// whenever it is not locked.
			this.m_OriginalPosition = this.transform.localPosition;
			this.m_OriginalRotation = this.transform.localRotation;
		}
		
		protected override void Update()
		{
			base.Update();

			if (this.m_PositionLock)
			{
				this.transform.position = this.m_LockedPosition;
				this.transform.rotation = this.m_LockedRotation;
			}
			else
			{
				if (this.transform.localPosition != m_OriginalPosition)
				{
					this.transform.localPosition = m_OriginalPosition;
					this.transform.localRotation = m_OriginalRotation;
				}
			}
		}
		
		public void LaunchIcing()
		{
			StartCoroutine(this.IceplanGrowing());
		}
		
		private void Initialize()
		{
			// renderer.material gives this renderer its own material instance, so changing _Cutoff
			// affects only this plane and not other objects sharing the asset.
			this.m_IcePlane = this.renderer.material;	
			if (m_IcePlane.IsValid("EasternIcecubesIce.IcePlane"))
			{
				this.m_IcePlane.SetFloat("_Cutoff", 1.0f);
				this.m_IcePlane.renderQueue = 3005;
			}
		}
		
		private IEnumerator IceplanGrowing()
		{
			// LaunchIcing may run before Start has called Initialize; if the material still can't
			// be obtained, the coroutine ends without locking or animating.
			if (m_IcePlane == null)
			{
				this.Initialize();
			}
			
			if (m_IcePlane != null)
			{
				this.m_PositionLock = true;				
				// This needs a parent transform. The lock target is the current world position
				// plus one unit along the parent's forward axis.
				this.m_LockedPosition = this.transform.position + 1 * this.transform.parent.forward;
				this.m_LockedRotation = this.transform.rotation;
				
				// Example: with m_GrowSpeed 1 and a cutoff of 1, it takes about 0.8 s of unpaused
				// frames to pass 0.2. The value then snaps to 0.15.
				while (this.m_CurrentCutoff > 0.2f)
				{
					while (this.m_IsPaused)
					{
						yield return new WaitForEndOfFrame();
					}
					
					this.m_CurrentCutoff -= this.m_GrowSpeed * Time.deltaTime;
					this.m_IcePlane.SetFloat("_Cutoff", this.m_CurrentCutoff);
					yield return new WaitForEndOfFrame();
				}
				
				this.m_CurrentCutoff = 0.15f;
				this.m_IcePlane.SetFloat("_Cutoff", this.m_CurrentCutoff);
				
				while (this.m_IsPaused)
				{
					yield return new WaitForEndOfFrame();
				}
				
				yield return new WaitForSeconds(this.m_StayTime);
				
				// Starting from 0.15 with m_ReduceSpeed 1, the cutoff reaches 0.95 after about 0.8
				// s of unpaused frames.
				while (this.m_CurrentCutoff < 0.95f)
				{
					while (this.m_IsPaused)
					{
						yield return new WaitForEndOfFrame();
					}
					
					this.m_CurrentCutoff += this.m_ReduceSpeed * Time.deltaTime;
					this.m_IcePlane.SetFloat("_Cutoff", this.m_CurrentCutoff);
					yield return new WaitForEndOfFrame();
				}
				
				this.m_PositionLock = false;
				this.gameObject.SetActive(false);
			}
			yield return null;
		}
		
		/// <summary>
		/// Returns null because Resume needs no saved state; the coroutine notices the flag at its
		/// next loop check.
		/// </summary>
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
			Singleton<PauseManager>.GetInstance(ref this.m_PauseManager);
			this.m_PauseManager.RegisterObject(this, layer);
		}
		
		public virtual void Unregister()
		{
			this.m_PauseManager.UnregisterObject(this);
		}
	}
}
