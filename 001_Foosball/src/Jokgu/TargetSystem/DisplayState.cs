/*
 * Shows where a struck ball is headed for a few seconds, then hands over to NoAction. Enter spawns
 * an arrow from the avatar to the marker and shows the main and bounce markers. Each Update glides
 * the marker to any new ball target, fades the arrow and main marker over one second and the
 * bounce marker over three, and spins both markers. Exit destroys the arrow and hides the markers.
 */
using UnityEngine;

using XInputDotNetPure;
using MelvoNia;
using MelvoNia.Constants;
using Jokgu.Avatar;
using Jokgu.Ball;
using Jokgu.Field;
using JalbeVio;
using JalbeVio.Asset;

namespace Jokgu.TargetSystem
{
	/// <summary>
	/// 目標システム・表示状態
	/// </summary>
	public class DisplayState : BaseState
	{
		/// <summary>
		/// Duration of the glide to a new ball target; Update divides its timer by this, so t
		/// reaches 1 after 0.1 s.
		/// </summary>
		private const float c_MoveTime = 0.1f;

		private float	   m_Timer;
		private	float      m_InitialTargetAlpha = 1.0f;
		/// <summary>
		/// Alpha read from the arrow's last child renderer in Enter; it is the start value for both
		/// the arrow fade and the bounce-marker fade.
		/// </summary>
		private float	   m_InitialArrowAlpha;
		/// <summary>
		/// Seconds until the arrow is destroyed and the main marker reaches zero alpha;
		/// m_FadeTime2ndTarget is when the bounce marker reaches zero and the state switches to
		/// NoAction.
		/// </summary>
		private float      m_FadeTime = 1.0f;
		private float      m_FadeTime2ndTarget = 3.0f;
		private AssetManager m_AssetManager                                      = Singleton<AssetManager>.GetInstance( );
		private GameObject m_TargetArrow;

		private Vector3 m_LastPosition = new Vector3( );
		private Vector3 m_Position = new Vector3( );
		private float m_MoveTimer;
		private Transform m_Root;

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="ts">目標システム</param>
		/// <param name="dt">データテーブル</param>
		public DisplayState( TargetSystem ts, DataTable dt ) : base( ts, dt )
		{
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Enter( )
		{
			base.Enter( );
			m_TargetSystem.renderer.enabled = true;
			m_TargetSystem.BounceRenderer.enabled = true;

			m_TargetArrow = m_AssetManager.InstantiatePrefab( "Prefabs/Gameplay/Target/TargettingArrow" );
			if ( m_TargetArrow != null )
			{
				var color = m_TargetSystem.Color;
				var pArrowModels = m_TargetArrow.GetComponentsInChildren<Renderer>();
				if ( pArrowModels != null ) 
				{
					for ( int i = 0; i < pArrowModels.Length; i++ ) {
						// Each renderer keeps its own material alpha while taking the marker's
						// RGB, so the field ends up with the last renderer's alpha.
						m_InitialArrowAlpha = pArrowModels[i].material.GetColor( "_Color" ).a;
						color.a = m_InitialArrowAlpha;
						pArrowModels[i].material.SetColor( "_Color", color );
					}
				}
				var position = m_TargetSystem.AvatarController.Position;
				position.y = m_TargetSystem.Position.y;
				m_TargetArrow.transform.position = position;
				m_TargetArrow.name = "TargettingArrow_Avatar_" + m_TargetSystem.AvatarController.AvatarID + "_Display";
				var diff = m_TargetSystem.Position - m_TargetSystem.AvatarController.Position;
				m_TargetArrow.transform.LookAt( m_TargetSystem.Position );
				// The arrow stretches in x and z by distance × ScaleFactor, e.g. 4 units away with
				// ScaleFactor 0.5 gives scale (2, 1, 2).
				m_TargetArrow.transform.localScale = new Vector3(diff.magnitude * m_TargetSystem.ScaleFactor, 1, diff.magnitude * m_TargetSystem.ScaleFactor);
				m_Root = Finder.FindRoot("Game");
				m_TargetArrow.transform.parent = m_Root;
			}

			m_LastPosition = m_TargetSystem.Position;
			m_Position = m_TargetSystem.Position;
			m_TargetSystem.BounceTargetPos = m_DataTable.Ball.BounceTarget;

			// After a pass, a marker at x > 0 for a left-side avatar, or x < 0 for a right-side
			// one, is hidden; x = 0 stays visible.
			if ( m_TargetSystem.LastState == TargetSystem.EState.Pass )
			{
				if ( m_TargetSystem.AvatarController.IsLeftSide == true )	
				{
					if ( m_TargetSystem.Position.x > 0 )
						m_TargetSystem.renderer.enabled = false;
					if ( m_TargetSystem.BounceTargetPos.x > 0 )
						m_TargetSystem.BounceRenderer.enabled = false;
				}
				else
				{
					if ( m_TargetSystem.Position.x < 0 )
						m_TargetSystem.renderer.enabled = false;
					if ( m_TargetSystem.BounceTargetPos.x < 0 )
						m_TargetSystem.BounceRenderer.enabled = false;
				}
			}
		}

		/// <summary>
		/// 更新
		/// </summary>
		public override void Update( )
		{
			base.Update( );
			m_Timer += Time.deltaTime;
			// Past one second the arrow is destroyed; past three seconds the state hands over to
			// NoAction and skips the rest of this frame.
			if ( m_Timer > m_FadeTime )
			{
				if( m_TargetArrow != null )
				{
					GameObject.Destroy( m_TargetArrow );
				}
			}
			if ( m_Timer > m_FadeTime2ndTarget )
			{
				m_TargetSystem.SetState(TargetSystem.EState.NoAction);
				return;
			}

			// A zero ball target counts as none; a new non-zero target restarts the glide from
			// wherever the marker is now.
			if ( m_DataTable.Ball.Target != Vector3.zero && 
				m_DataTable.Ball.Target != m_Position )
			{
				m_LastPosition = m_TargetSystem.Position;
				m_Position = m_DataTable.Ball.Target;
				m_MoveTimer = 0;
			}

			if ( m_MoveTimer <= c_MoveTime )
			{
				m_MoveTimer += Time.deltaTime;
				// t = m_MoveTimer / 0.1; the guard lets the last step pass 0.1, and Vector3.Lerp
				// clamps that to the end point.
				m_TargetSystem.Position = Vector3.Lerp( m_LastPosition, m_Position, m_MoveTimer / c_MoveTime );
			}

			var color = m_TargetSystem.Color;
			// Shared fade factor: at m_Timer = 0.5 the arrow and main marker are at half their
			// start alpha, and once t passes 1 Mathf.Lerp holds them at zero.
			float t = m_Timer * (1.0f/m_FadeTime);
			color.a = Mathf.Lerp( m_InitialArrowAlpha, 0.0f, t );

			if ( m_TargetArrow != null )
			{
				var pArrowModels = m_TargetArrow.GetComponentsInChildren<Renderer>();
				if ( pArrowModels != null )
				{
					for ( int i = 0; i < pArrowModels.Length; i++ ) {
						pArrowModels[i].material.SetColor( "_Color", color );
					}
				}

			}

			color.a = Mathf.Lerp( m_InitialTargetAlpha, 0.0f, t );
			m_TargetSystem.TargetMat.color = color;

			// The bounce marker fades over three seconds, e.g. at 1.5 s t = 0.5.
			t = m_Timer * (1.0f/m_FadeTime2ndTarget);
			color.a = Mathf.Lerp( m_InitialArrowAlpha, 0.0f, t );
			m_TargetSystem.BounceMat.color = color;
			// Rotation is RotationAngle degrees per frame, not scaled by Time.deltaTime.
			m_TargetSystem.transform.Rotate( Vector3.up,m_TargetSystem.RotationAngle );
			m_TargetSystem.BounceTarget.transform.Rotate( Vector3.up,m_TargetSystem.RotationAngle );
		}

		/// <summary>
		/// 終了
		/// </summary>
		public override void Exit( )
		{
			if ( m_TargetArrow != null )
			{
				GameObject.Destroy( m_TargetArrow );
			}
			m_TargetSystem.renderer.enabled = false;
			m_TargetSystem.BounceRenderer.enabled = false;
			// Passes the unfaded Color back through SetTargetColor after the fades above changed
			// the material colours.
			m_TargetSystem.SetTargetColor( m_TargetSystem.Color );
			base.Exit( );
		}

		/// <summary>
		/// スティック入力の検知
		/// </summary>
		/// <param name="axis">軸</param>
		public override void StreamAxis( Vector3 axis )
		{
			base.StreamAxis( axis );
		}
	}	// class DisplayState
}	// namespace Jokgu.TargetSystem
