/*
 * Aims a pass at a teammate. Enter shrinks the markers, hides the bounce marker, limits the aim to
 * the avatar's own half of x = 0, starts on the first teammate and spawns an arrow. Update grows
 * the offset with the gauge, eases the marker to its latest aim point in 0.05 s and re-aims the
 * arrow each frame. StreamAxis picks the teammate whose direction best matches the stick and sets
 * a point beside them.
 */
using System.Collections.Generic;
using System.Linq;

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
	/// 目標システム・パス状態
	/// </summary>
	public class PassState : BaseState
	{
		/// <summary>
		/// Largest offset from the chosen teammate; m_Radius starts at half of it.
		/// </summary>
		private const float c_Radius = 2.0f;
		private const float c_MoveTime = 0.05f;
		private AssetManager m_AssetManager = Singleton<AssetManager>.GetInstance( );
		/// <summary>
		/// Teammates other than this avatar, filled by PassInit; PassInit and StreamAxis index into
		/// it, so it needs at least one entry.
		/// </summary>
		private AvatarController[] m_Others;
		private GameObject m_PassTargetArrow;
		private Vector3 m_Position = new Vector3( );
		private Vector3 m_LastPosition = new Vector3( );
		private Vector2 m_LimitX = new Vector2( );
		private Vector2 m_LimitZ = new Vector2( );
		private float m_Timer;
		private float m_Radius = c_Radius/2.0f;
		private Transform m_Root;

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="ts">目標システム</param>
		/// <param name="dt">データテーブル</param>
		public PassState( TargetSystem ts, DataTable dt ) : base( ts, dt )
		{
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Enter( )
		{
			base.Enter( );
			m_TargetSystem.Scale = new Vector3( 0.1f, 0.1f, 0.1f );
			m_TargetSystem.BounceScale = new Vector3( 0.1f, 0.1f, 0.1f );
			m_TargetSystem.renderer.enabled = true;
			m_TargetSystem.BounceRenderer.enabled = false;
			var field = m_DataTable.Field;

			PassInit(field);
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
			// Gauge counts seconds since Enter while GaugeUsed holds: up to 0.2 s the offset is 1,
			// above 0.2 it is 1.5, above 0.3 it is 2. The new radius only takes effect on the next
			// non-zero stick input.
			if(m_TargetSystem.GaugeUsed)
			{
				m_TargetSystem.Gauge += Time.deltaTime;
				if(m_TargetSystem.Gauge > 0.3f)
				{
					m_Radius = c_Radius;
				}
				else if( m_TargetSystem.Gauge > 0.2f )
				{
					m_Radius = 1.5f;
				}
				else
				{
					m_Radius = c_Radius / 2.0f;
				}
			}
			if ( m_Timer <= 1.0f )
			{
				// m_Timer reaches 1 after 0.05 s, about three frames at 60 fps; Enter does not
				// reset it, StreamAxis does.
				m_Timer += Time.deltaTime * (1.0f / c_MoveTime);
				m_TargetSystem.Position = Vector3.Lerp( m_LastPosition, m_Position, m_Timer );
			}
			m_TargetSystem.transform.Rotate( Vector3.up, m_TargetSystem.RotationAngle );
			var position = m_TargetSystem.AvatarController.Position;
			position.y = m_TargetSystem.Position.y;
			// The arrow is re-placed at the avatar and stretched to the marker every frame, since
			// either may have moved.
			m_PassTargetArrow.transform.position = position;
			var diff = m_TargetSystem.Position - m_TargetSystem.AvatarController.Position;
			m_PassTargetArrow.transform.LookAt( m_TargetSystem.Position );
			m_PassTargetArrow.transform.localScale = new Vector3(diff.magnitude * m_TargetSystem.ScaleFactor, 1, diff.magnitude * m_TargetSystem.ScaleFactor);

			// Markers at x > 0 for a left-side avatar, or x < 0 for a right-side one, are switched
			// off; only Enter switches the main marker back on.
			if ( m_TargetSystem.AvatarController.IsLeftSide == true)	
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

		/// <summary>
		/// 終了
		/// </summary>
		public override void Exit( )
		{
			GameObject.Destroy( m_PassTargetArrow );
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
			// A centred stick keeps the current aim instead of reselecting.
			if ( axis == Vector3.zero )
			{
				return;
			}
			var dotList = new Vector3[m_Others.Length];
			var dotEvaluationList = new float[m_Others.Length];
			float temporaryEvaluation = 0;
			float evaluation = float.PositiveInfinity;
			int index = 0;
			for ( int i= 0; i < m_Others.Length; ++i)
			{
				dotList[i] = (m_Others[i].Position - m_TargetSystem.AvatarController.Position).NormalizedSafe();
				dotEvaluationList[i] = Vector3.Dot(axis,dotList[i]);
				// Score |1 - dot|: with a full-length stick, 0 means the teammate lies exactly
				// along the stick. E.g. stick (1,0,0), teammate A in direction (1,0,0) scores 0
				// and B in direction (0,0,1) scores 1, so A wins. With a partial stick the
				// teammate whose dot is nearest 1 wins; ties keep the earlier teammate.
				temporaryEvaluation = Mathf.Abs(1 - dotEvaluationList[i]);
				if(temporaryEvaluation < evaluation)
				{
					evaluation = temporaryEvaluation;
					index = i;
				}
			}


			var vec = new Vector3( );
			// The offset points +x for a left-side teammate and -x otherwise, then is scaled by
			// m_Radius.
			if ( m_Others[index].IsLeftSide == true)	
			{
				vec = new Vector3( 1.0f,0.0f,0.0f );
			}
			else
			{
				vec = new Vector3( -1.0f,0.0f,0.0f );
			}
			vec = vec * m_Radius;
			var shootDir = ( m_TargetSystem.AvatarController.Position - m_Others[index].Position ).NormalizedSafe( );

			// Teammate position plus side offset plus one unit back toward the passer, e.g.
			// teammate (-3,0,1), left side, radius 1.5, passer (-5,0,1) gives (-2.5, 0.01, 1)
			// before clamping.
			m_Position = m_Others[index].Position + vec + shootDir;
			m_Position.y = 0.01f;
			// The clamp keeps the aim inside the limits PassInit set for this avatar's side and
			// within z ±5.9.
			m_Position.x = Mathf.Clamp( m_Position.x, m_LimitX.x, m_LimitX.y );
			m_Position.z = Mathf.Clamp( m_Position.z, m_LimitZ.x, m_LimitZ.y );
			// Restarting the timer from the marker's current spot makes Update glide to the new
			// point.
			m_LastPosition = m_TargetSystem.Position;
			m_Timer = 0.0f;
		}

		private AvatarController[] GetTheOtherAvatars( )
		{
			var myTeam = m_TargetSystem.AvatarController.Team.Avatars;
			var others = new List<AvatarController>( );

			for ( int i = 0; i < myTeam.Length; i++ )
			{
				// Compared by reference; team order is kept, so m_Others[0] is the first listed
				// teammate who is not this avatar.
				if ( myTeam[i] != m_TargetSystem.AvatarController )
				{
					others.Add( myTeam[i] );
				}
			}

			return others.ToArray( );
		}

		private void PassInit(IField field)
		{
			// A left-side avatar aims between the left bound and x = -0.25, a right-side one
			// between 0.25 and the right bound; z is fixed at ±5.9 whatever the field size.
			if ( m_TargetSystem.AvatarController.IsLeftSide == true )
			{
				m_LimitX = new Vector2( field.BottomLeftBound.x, -0.25f );
			}
			else
			{
				m_LimitX = new Vector2( 0.25f, field.TopRightBound.x );
			}
			m_LimitZ = new Vector2( -5.9f, 5.9f );

			m_Others = GetTheOtherAvatars( );
			
			m_Position = m_Others[0].Position;
			m_Position.y = 0.01f;
			// The start and end of the glide are equal, so until a stick input the marker stays at
			// the first teammate.
			m_LastPosition = m_Position;

			m_PassTargetArrow = m_AssetManager.InstantiatePrefab( "Prefabs/Gameplay/Target/TargettingArrow" );
			if ( m_PassTargetArrow != null )
			{
				var color = m_TargetSystem.Color;
				var pArrowModels = m_PassTargetArrow.GetComponentsInChildren<Renderer>();
				if ( pArrowModels != null ) 
				{
					for ( int i = 0; i < pArrowModels.Length; i++ ) {
						var alpha = pArrowModels[i].material.GetColor( "_Color" ).a;
						color.a = alpha;//バグ回避
						pArrowModels[i].material.SetColor( "_Color", color );
					}
				}
				var position = m_TargetSystem.AvatarController.Position;
				position.y = m_TargetSystem.Position.y;
				m_PassTargetArrow.transform.position = position;
				m_PassTargetArrow.name = "TargettingArrow_Avatar_" + m_TargetSystem.AvatarController.AvatarID + "_Pass";
				var diff = m_Position - m_TargetSystem.AvatarController.Position;
				// The arrow faces the marker's position from before Enter moves it; Update re-aims
				// it on the first frame.
				m_PassTargetArrow.transform.LookAt( m_TargetSystem.Position );
				m_PassTargetArrow.transform.localScale = new Vector3(diff.magnitude * m_TargetSystem.ScaleFactor, 1, diff.magnitude * m_TargetSystem.ScaleFactor);
			}
			m_Root = Finder.FindRoot("Game");
			m_PassTargetArrow.transform.parent = m_Root;
		}
	}	// class PassState
}	// namespace Jokgu.TargetSystem
