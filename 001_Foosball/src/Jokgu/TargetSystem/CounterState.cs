/*
 * Keeps a counter target on one side of x = 0. Enter sets a clamp box that reaches ten percent
 * past the field bounds and drops the marker just above the ground. Each StreamAxis call then
 * moves the marker with the stick and clamps it back into that box.
 */
using UnityEngine;

using XInputDotNetPure;
using MelvoNia;
using MelvoNia.Constants;
using Jokgu.Avatar;
using Jokgu.Ball;
using Jokgu.Field;

namespace Jokgu.TargetSystem
{
	/// <summary>
	/// 目標システム・カウンター状態
	/// </summary>
	public class CounterState : BaseState
	{
		/// <summary>
		/// Marker speed in units per second at full stick; at 60 fps one frame moves it about 0.25
		/// units.
		/// </summary>
		private const float c_MoveSpeed = 15.0f;

		private Vector2 m_LimitX = new Vector2( );
		private Vector2 m_LimitZ = new Vector2( );
		private Vector3 m_Position = new Vector3( );

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="ts">目標システム</param>
		/// <param name="dt">データテーブル</param>
		public CounterState( TargetSystem ts, DataTable dt ) : base( ts, dt )
		{
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Enter( ) 
		{
			base.Enter( );
			m_TargetSystem.renderer.enabled = true;
			var field = m_DataTable.Field;
			// A left-side avatar aims at x from 0.5 outward and a right-side one at x up to -0.5,
			// so the marker never enters the 1-unit strip around x = 0.
			if ( m_TargetSystem.AvatarController.IsLeftSide == true ) {
				m_LimitX = new Vector2( 0.5f, field.TopRightBound.x * 1.1f );
			} else {
				m_LimitX = new Vector2( field.BottomLeftBound.x * 1.1f, -0.5f );
			}
			m_LimitZ = new Vector2( field.BottomLeftBound.y * 1.1f, field.TopRightBound.y * 1.1f );
			m_Position.y = 0.01f;
			m_TargetSystem.Position = m_Position;
		}

		/// <summary>
		/// 更新
		/// </summary>
		public override void Update( ) 
		{
			base.Update( );
		}

		/// <summary>
		/// 終了
		/// </summary>
		public override void Exit( )
		{
			base.Exit( );
		}

		/// <summary>
		/// スティック入力
		/// </summary>
		/// <param name="axis">軸</param>
		public override void StreamAxis( Vector3 axis )
		{
			base.StreamAxis( axis );
			m_TargetSystem.Position += axis * c_MoveSpeed * Time.deltaTime;
			// The move is applied first and then clamped; y keeps the 0.01 from Enter because only
			// x and z of m_Position are rewritten.
			m_Position.x = Mathf.Clamp( m_TargetSystem.Position.x, m_LimitX.x, m_LimitX.y );
			m_Position.z = Mathf.Clamp( m_TargetSystem.Position.z, m_LimitZ.x, m_LimitZ.y );
			m_TargetSystem.Position = m_Position;
		}
	}	// class CounterState
}	// namespace Jokgu.TargetSystem
