/*
 * Places the serve target, on positive x for a left-side avatar and negative x otherwise. Enter
 * sets a clamp box just inside the field bounds, starts a human server at a default point and
 * spawns an arrow. The first decisive stick input may snap the target to an upper or lower zone
 * centre; after the 0.1 s glide the stick steers it freely. Update keeps the arrow aimed, runs the
 * glide and eases the bounce marker toward the ball's bounce target, and every StreamAxis call
 * broadcasts the current target.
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
	/// 目標システム・サーブ状態
	/// </summary>
	public class ServiceState : BaseState
	{
		private const float c_MoveSpeed = 9.0f;
		private const float c_MoveTime = 0.1f;
	
		private AssetManager m_AssetManager = Singleton<AssetManager>.GetInstance( );
		private Vector2 m_LimitX = new Vector2( );
		private Vector2 m_LimitZ = new Vector2( );
		private Vector3 m_Position = new Vector3( );
		private float m_Timer;
		private GameObject m_TargetArrow;
		/// <summary>
		/// Set once the first choice is made and never cleared in this class; until then StreamAxis
		/// only picks a zone and the target cannot be steered.
		/// </summary>
		private bool m_FirstAxisSet = false;
		/// <summary>
		/// Reuses the 0.1 value as a uniform marker scale; the glide itself lasts 0.1 s through
		/// m_MoveTimer * 10 in Update.
		/// </summary>
		private Vector3 m_FromScale = new Vector3(c_MoveTime,c_MoveTime,c_MoveTime);

		private Vector3 m_LastPosition = new Vector3( );
		private Vector3 m_LastBouncePos = new Vector3( );
		private float m_MoveTimer;
		private Transform m_Root;

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="ts">目標システム</param>
		/// <param name="dt">データテーブル</param>
		public ServiceState( TargetSystem ts, DataTable dt ) : base( ts, dt )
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
			m_TargetSystem.Scale = m_FromScale;
			m_TargetSystem.BounceScale = m_FromScale;
			var field = m_DataTable.Field;
			// Limits sit at 96% of the field in z and 97% in x, leaving a 1.5-unit gap on either
			// side of x = 0.
			m_LimitZ = new Vector2( field.BottomLeftBound.y * 0.96f, field.TopRightBound.y * 0.96f );
			var z = ( field.BottomLeftBound.y * 0.96f + field.TopRightBound.y * 0.96f ) / 2;
			float x;
			if ( m_TargetSystem.AvatarController.IsLeftSide == true ) {
				m_LimitX = new Vector2( 1.5f, field.TopRightBound.x * 0.97f );
				// Default x is midway between half the far bound and 97% of it, e.g. TopRight.x =
				// 10 gives limits [1.5, 9.7] and x = (5 + 9.7) / 2 = 7.35; z is the middle of the
				// z limits.
				x = ( ( field.TopRightBound.x / 2f ) + field.TopRightBound.x * 0.97f ) / 2;
			} else {
				m_LimitX = new Vector2( field.BottomLeftBound.x * 0.97f, -1.5f );
				x = ( field.BottomLeftBound.x * 0.97f + ( field.BottomLeftBound.x / 2f ) ) / 2;
			}
			// Only a human server is moved to the default point; an AI-driven one keeps its
			// current x and z.
			if (m_TargetSystem.AIEnabled == false ) {
				m_Position = new Vector3( x, 0.01f, z );
			} else {
				m_Position = new Vector3( m_TargetSystem.Position.x, 0.01f, m_TargetSystem.Position.z );
			}
			

			m_TargetArrow = m_AssetManager.InstantiatePrefab( "Prefabs/Gameplay/Target/TargettingArrow" );
			if ( m_TargetArrow != null )
			{
				var color = m_TargetSystem.Color;
				var pArrowModels = m_TargetArrow.GetComponentsInChildren<Renderer>();
				if ( pArrowModels != null ) {
					for ( int i = 0; i < pArrowModels.Length; i++ ) {
						var alpha = pArrowModels[i].material.GetColor( "_Color" ).a;
						color.a = alpha;//バグ回避
						pArrowModels[i].material.SetColor( "_Color", color );
					}
				}

				var position = m_TargetSystem.AvatarController.Position;
				position.y = m_TargetSystem.Position.y;
				m_TargetArrow.transform.position = position;
				m_TargetArrow.name = "TargettingArrow_Avatar_" + m_TargetSystem.AvatarController.AvatarID + "_Service";
				var diff = m_Position - m_TargetSystem.AvatarController.Position;
				m_TargetArrow.transform.LookAt( m_TargetSystem.Position );
				// Only z is stretched here; Update sets x to the same length on its first frame.
				m_TargetArrow.transform.localScale = new Vector3(1, 1, diff.magnitude * m_TargetSystem.ScaleFactor);
			}
		

			m_TargetSystem.Position = m_Position;
			m_TargetSystem.BounceTargetPos = m_DataTable.Ball.BounceTarget;

			// Starting the glide and the bounce ease from the current points keeps the first
			// frames from jumping.
			m_LastPosition = m_Position;
			m_LastBouncePos = m_TargetSystem.BounceTargetPos;
			m_Root = Finder.FindRoot("Game");
			m_TargetArrow.transform.parent = m_Root;
		}

		/// <summary>
		/// 更新
		/// </summary>
		public override void Update( )
		{
			base.Update( );
			var position = m_TargetSystem.AvatarController.Position;
			position.y = m_TargetSystem.Position.y;
			m_TargetArrow.transform.position = position;
			var diff = m_TargetSystem.Position - m_TargetSystem.AvatarController.Position;
			m_TargetArrow.transform.LookAt( m_TargetSystem.Position );
			m_TargetArrow.transform.localScale = new Vector3(diff.magnitude * m_TargetSystem.ScaleFactor, 1, diff.magnitude * m_TargetSystem.ScaleFactor);

			// Time spent in this state's updates; StreamAxis stops waiting for a zone choice once
			// it reaches 0.2 s.
			m_Timer += Time.deltaTime;

			if ( m_FirstAxisSet == true &&
				m_MoveTimer <= 1f )
			{
				// m_MoveTimer reaches 1 after 0.1 s; each frame recomputes from the two end
				// points, so the 0.01 lift is added once rather than piling up.
				m_MoveTimer += Time.deltaTime * 10;
				m_TargetSystem.Position = Vector3.Lerp( m_LastPosition, m_Position, m_MoveTimer );
				m_TargetSystem.Position += new Vector3(0f,0.01f,0f);
			}

			// The bounce marker only moves while more than 0.2 from the ball's bounce target; each
			// step covers Time.deltaTime × 20 of the gap from last frame's spot, about a third at
			// 60 fps.
			if ( ( m_TargetSystem.BounceTargetPos - m_DataTable.Ball.BounceTarget ).magnitude > 0.2f )
			{
				m_TargetSystem.BounceTargetPos = Vector3.Lerp( m_LastBouncePos, m_DataTable.Ball.BounceTarget, Time.deltaTime * 2 * 10 );
			}
			m_TargetSystem.BounceTargetPos += new Vector3(0f,0.01f,0f);
			
			// Saved so the next step of the ease starts from this frame's result.
			m_LastBouncePos = m_TargetSystem.BounceTargetPos;
		}

		/// <summary>
		/// 終了
		/// </summary>
		public override void Exit( )
		{
			GameObject.Destroy( m_TargetArrow );
			base.Exit( );
		}

		/// <summary>
		/// スティック入力
		/// </summary>
		/// <param name="axis">軸</param>
		public override void StreamAxis( Vector3 axis )
		{
			base.StreamAxis( axis );
			if ( m_FirstAxisSet == false )
			{
				// subType 1 leaves m_Position at its current point; a stick past 0.5 in z picks 2,
				// past -0.5 picks 0.
				int subType = 1;
				if ( axis.z > 0.5 )
				{
					m_FirstAxisSet = true;
					subType = 2;
				}
				else if ( axis.z < -0.5 )
				{
					m_FirstAxisSet = true;
					subType = 0;
				}
				else if ( axis.x > 0.3f  || axis.x < -0.3f || 
					m_Timer >= 0.2f )
				{
					m_FirstAxisSet = true;
				}

				if ( subType != 1 )
				{
					// Uses ShootState's Z + 3 × sub + 9 × X layout with Z = 1 and X = 1, so sub 0
					// reads index 10 and sub 2 index 16.
					m_Position = m_TargetSystem.ShootZoneCenters[1 + 3 * subType + 9];
				}
			}
			else
			{
				// Free steering waits until the glide to the chosen zone has finished; it moves at
				// 9 units per second, clamped to the limits set in Enter.
				if ( m_MoveTimer >= 1f )
				{
					m_TargetSystem.Position += axis * c_MoveSpeed * Time.deltaTime;
					m_Position.x = Mathf.Clamp( m_TargetSystem.Position.x, 
											   m_LimitX.x, m_LimitX.y );
					m_Position.z = Mathf.Clamp( m_TargetSystem.Position.z,
											   m_LimitZ.x, m_LimitZ.y );
					m_Position.y = 0.01f;
					m_TargetSystem.Position = m_Position;
				}
			}
			// Sent on every stick input, before and after the choice locks, with the target, the
			// team identifier and the server's position.
			Singleton<NotifierManager>.Instance
				.SendEvent( MelvoNia.Constants.Event.EEvent.ShootZoneDetermined,
					new object[] {
						m_Position,
						m_TargetSystem.AvatarController.Team.TeamIdentifier,
						m_TargetSystem.AvatarController.Position
					} );
		}
	}	// class ServiceState
}	// namespace Jokgu.TargetSystem
