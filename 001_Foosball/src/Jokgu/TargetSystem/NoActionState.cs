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
	/// 目標システム・非アクション状態
	/// </summary>
	public class NoActionState : BaseState
	{
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="ts">目標システム</param>
		/// <param name="dt">データテーブル</param>
		public NoActionState( TargetSystem ts, DataTable dt ) : base( ts, dt )
		{
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Enter( )
		{
			// Only the ground marker is hidden here. The bounce marker keeps whatever the previous
			// state's Exit left it as.
			base.Enter( );
			m_TargetSystem.renderer.enabled = false;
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
		}
	}	// class NoActionState
}	// namespace Jokgu.TargetSystem
