/*
 * Scrolls the main texture offset of the renderer's material at UVSpeed units per second. The
 * scroll runs in whichever callback OperationTime selects and only when UpdateControl allows it.
 */
using UnityEngine;
using JalbeVio.Performance;

namespace JalbeVio.SimpleMoves
{
	[AddComponentMenu("FenmetraTools/SimpleMoves/SimpleUVScroll")]
	public sealed class SimpleUVScroll : SimpleMove
	{
		/// <summary>
		/// The Vector3 converts implicitly to a Vector2.
		/// </summary>
		public Vector2 UVSpeed = Vector3.zero;

		protected override void FixedUpdate()
		{
			base.FixedUpdate();
			if (OperationTime == EUpdateMode.FixedUpdate)
			{
				if (UpdateControl.CanUpdate() == false)
				{
					return;
				}
				Scroll();
			}
		}

		protected override void Update()
		{
			base.Update();
			if (OperationTime == EUpdateMode.Update)
			{
				if (UpdateControl.CanUpdate() == false)
				{
					return;
				}
				Scroll();
			}
		}
		
		protected override void LateUpdate()
		{
			base.LateUpdate();
			if (OperationTime == EUpdateMode.LateUpdate)
			{
				if (UpdateControl.CanUpdate() == false)
				{
					return;
				}
				Scroll();
			}
		}

		private void Scroll()
		{
			// In Unity, reading renderer.material creates a per-renderer material instance, so a
			// zero speed skips that read entirely.
			if (UVSpeed != Vector2.zero)
			{
				renderer.material.mainTextureOffset += UVSpeed * Time.deltaTime;
			}
		}
	}
}
