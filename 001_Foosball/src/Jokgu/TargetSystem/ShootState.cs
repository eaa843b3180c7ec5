/*
 * Aims a smash at one of the shoot zone centres, read as Z + 3 × sub-zone + 9 × X, so indices run
 * up to 26. For a human player Update derives X from how long the gauge has run and eases the
 * marker toward the current centre. StreamAxis fixes the sub-zone from the first decisive stick
 * input and keeps Z following the stick. Enter spawns the arrow, Update re-aims it each frame and
 * Exit destroys it and hides both markers.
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
	/// 目標システム・スマッシュ状態
	/// </summary>
	public class ShootState : BaseState
	{
		/// <summary>
		/// Used both as the uniform marker scale in Enter and as the easing time in Update.
		/// </summary>
		private const float c_MoveTime = 0.1f;
		private AssetManager m_AssetManager = Singleton<AssetManager>.GetInstance( );
		private GameObject m_ShootTargetArrow;
		private Vector3 m_Position = new Vector3( );
		private Vector3 m_LastPosition = new Vector3( );
		/// <summary>
		/// X starts at 0, and Z and the sub-zone at the middle value 1; Enter does not reset them,
		/// so a reused instance keeps the last choice.
		/// </summary>
		private int m_TargetZoneX;
		private int m_TargetZoneZ = 1;
		private int m_TargetSubZone = 1;
		private float m_Timer;
		/// <summary>
		/// Once set it is never cleared in this class, so later inputs only change Z.
		/// </summary>
		private bool	   m_FirstAxisSet                                        =
			false;
		private Transform m_Root;
	
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="ts">目標システム</param>
		/// <param name="dt">データテーブル</param>
		public ShootState( TargetSystem ts, DataTable dt ) : base( ts, dt )
		{
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Enter( )
		{
			base.Enter( );
			m_TargetSystem.Scale = new Vector3( c_MoveTime, c_MoveTime, c_MoveTime );
			m_TargetSystem.BounceScale = new Vector3( c_MoveTime, c_MoveTime, c_MoveTime );
			m_TargetSystem.renderer.enabled = true;
			m_TargetSystem.BounceRenderer.enabled = false;
			ShootInit( );
			// Overwrites the point ShootInit computed, which only served to size the arrow.
			m_Position = m_TargetSystem.ShootZoneCenters[m_TargetZoneZ + 3*m_TargetSubZone + m_TargetZoneX *9 ];
			m_TargetSystem.Position = m_Position;
			m_TargetSystem.Gauge = 0.0f;
			m_TargetSystem.GaugeUsed = true;
		}

		/// <summary>
		/// 更新
		/// </summary>
		public override void Update( ) 
		{
			base.Update( );

			// An AI shooter skips the gauge and leaves the marker where it is; only the rotation
			// and the arrow update.
			if(m_TargetSystem.AIEnabled == false)
			{
				if(m_TargetSystem.GaugeUsed)
				{
					m_TargetSystem.Gauge += Time.deltaTime;
				}

				// Gauge is seconds since Enter while GaugeUsed holds: up to 0.15 gives X 0, above
				// 0.15 gives 1, above 0.3 gives 2.
				if(m_TargetSystem.Gauge > 0.3f)
				{
					m_TargetZoneX = 2;
				}
				else if( m_TargetSystem.Gauge > 0.15f )
				{
					m_TargetZoneX = 1;
				}
				else
				{
					m_TargetZoneX = 0;
				}

				// Resetting the start point and timer every frame makes each frame cover
				// Time.deltaTime / 0.1 of the remaining gap, e.g. one sixth at 60 fps, so the
				// marker eases in rather than arriving in a fixed time.
				m_LastPosition = m_TargetSystem.Position;
				m_Timer = 0.0f;
				m_Position = m_TargetSystem.ShootZoneCenters[m_TargetZoneZ + 3*m_TargetSubZone + m_TargetZoneX *9];
				if ( m_Timer <= c_MoveTime )
				{
					m_Timer += Time.deltaTime * (1.0f / c_MoveTime);
					m_TargetSystem.Position = Vector3.Lerp( m_LastPosition, m_Position, m_Timer );
				}
			}

			m_TargetSystem.transform.Rotate( Vector3.up,m_TargetSystem.RotationAngle );
			var position = m_TargetSystem.AvatarController.Position;
			position.y = m_TargetSystem.Position.y;
			m_ShootTargetArrow.transform.position = position;
			var diff = m_TargetSystem.Position - m_TargetSystem.AvatarController.Position;
			m_ShootTargetArrow.transform.LookAt( m_TargetSystem.Position );
			m_ShootTargetArrow.transform.localScale = new Vector3( diff.magnitude * m_TargetSystem.ScaleFactor, 1, diff.magnitude * m_TargetSystem.ScaleFactor );


		}

		/// <summary>
		/// 終了
		/// </summary>
		public override void Exit( )
		{
			GameObject.Destroy( m_ShootTargetArrow );
			m_TargetSystem.renderer.enabled = false;
			m_TargetSystem.BounceRenderer.enabled = false;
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
				// The first stick past ±0.3 in z fixes the sub-zone, 2 for positive and 0 for
				// negative; a centred stick leaves it at 1 and keeps waiting.
				if ( axis.z > 0.3f )
				{
					m_FirstAxisSet = true;
					m_TargetSubZone = 2;
				}
				else if ( axis.z < -0.3f )
				{
					m_FirstAxisSet = true;
					m_TargetSubZone = 0;
				}
				else
				{
					m_TargetSubZone = 1;
				}

				// If the gauge is in its middle band at this input, the current sub-zone is fixed
				// even with a centred stick.
				if ( m_TargetZoneX == 1 )
				{
					m_FirstAxisSet = true;
				}
				// Broadcast on each input until the sub-zone is fixed, with that sub-zone's centre
				// for Z = 1 and X = 1, the team identifier and the shooter's position.
				Singleton<NotifierManager>.Instance.SendEvent( MelvoNia.Constants.Event.EEvent.ShootZoneDetermined, 
						new object[] {
							m_TargetSystem.ShootZoneCenters[1 + 3 * m_TargetSubZone + 9],
							m_TargetSystem.AvatarController.Team.TeamIdentifier,
							m_TargetSystem.AvatarController.Position
						} );
			}
			// Z follows the stick on every input, also after the sub-zone is fixed; Update picks
			// the change up on its next frame.
			if ( axis.z > 0.3f )
			{
				m_TargetZoneZ = 2;
			}
			else if ( axis.z < -0.3f )
			{
				m_TargetZoneZ = 0;
			}
			else
			{
				m_TargetZoneZ = 1;
			}
		}

		private void ShootInit( )
		{	
			if ( m_TargetSystem.AIEnabled == false )
			{
				// Indexes with Z + 3 × X, a different layout from the one Enter and Update use.
				m_Position = m_TargetSystem.ShootZoneCenters[m_TargetZoneZ + m_TargetZoneX*3];
			}

			m_ShootTargetArrow = m_AssetManager.InstantiatePrefab( "Prefabs/Gameplay/Target/TargettingArrow" );
			if ( m_ShootTargetArrow != null )
			{
				var color = m_TargetSystem.Color;
				var pArrowModels = m_ShootTargetArrow.GetComponentsInChildren<Renderer>();
				if ( pArrowModels != null ) {
					for ( int i = 0; i < pArrowModels.Length; i++ ) {
						var alpha = pArrowModels[i].material.GetColor( "_Color" ).a;
						color.a = alpha;//バグ回避
						pArrowModels[i].material.SetColor( "_Color", color );
					}
				}
				var position = m_TargetSystem.AvatarController.Position;
				position.y = m_TargetSystem.Position.y;
				m_ShootTargetArrow.transform.position = position;
				m_ShootTargetArrow.name = "TargettingArrow_Avatar_" + m_TargetSystem.AvatarController.AvatarID + "_Shoot";
				var diff = m_Position - m_TargetSystem.AvatarController.Position;
				// The arrow faces the marker's old position; Update re-aims it on the next frame.
				m_ShootTargetArrow.transform.LookAt( m_TargetSystem.Position );
				m_ShootTargetArrow.transform.localScale = new Vector3(diff.magnitude * m_TargetSystem.ScaleFactor, 1, diff.magnitude * m_TargetSystem.ScaleFactor);  
				m_Root = Finder.FindRoot("Game");
				m_ShootTargetArrow.transform.parent = m_Root;
			}
		}
	}	// class ShootState
}	// namespace Jokgu.TargetSystem
