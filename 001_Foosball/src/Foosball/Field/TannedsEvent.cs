/*
 * Runs a tornado field event as a state machine that UpdateEvent drives. StartEvent places the
 * hidden tornado prefab at a random point and it grows. It then wanders in legs of at most 12
 * units for a random duration, and finally shrinks and hides. While it moves, each avatar reported
 * through the TornadoAvatarCollision notification drops the ball, is stunned and vanished, and is
 * spun around the tornado. ManageAvatarEjection runs after every state step and releases each held
 * avatar when its time is up, when the tornado stops moving or when its side holds too many,
 * knocking it away from the tornado.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using Foosball.Avatar;

namespace Foosball.Field
{
	public class TannedsEvent : FieldEventBase
	{
		/// <summary>
		/// StartEvent only begins a new tornado from None.
		/// </summary>
		enum EState
		{
			None = 0,
			Appear,
			Moving,
			Disappearing,
			Count
		}
		
		
		/// <summary>
		/// Bounds in seconds for GetTimeToWait; config values read in Initialize replace these
		/// defaults.
		/// </summary>
		float m_MinPopTime = 30;
		float m_MaxPopTime = 50;
		
		float m_MinTornadoDuration = 10;
		float m_MaxTornadoDuration = 20;
		
		float m_TornadoDuration = 0;
		/// <summary>
		/// Upper limit on how long a captured avatar stays held; ManageAvatarEjection also caps it
		/// by the tornado's remaining time.
		/// </summary>
		float m_MaxAvatarDisabledDuration = 0;
		
		float m_TimeToAppear = 3;
		float m_TimeToDisappear = 1;

		/// <summary>
		/// Once a side holds more than this many captured avatars, the earliest ones in the list
		/// are released until the count is back at the limit.
		/// </summary>
		int m_MaxAvatarTaken = 0;

		float m_MoveTime = 0;
		float m_Dist = 0;
		
		/// <summary>
		/// Direction of the last leg, used to keep the next leg from turning back more than 60
		/// degrees.
		/// </summary>
		Vector3 m_LastDir = Vector3.zero;
		Vector3 m_LastPos = Vector3.zero;
		Vector3 m_NextPos = Vector3.zero;
		
		/// <summary>
		/// Re-drawn after each leg: 5 with curved Slerp motion when the integer draw from 0 to 4 is
		/// above 0, so four times in five, otherwise 7 with straight motion.
		/// </summary>
		float m_TornadoSpeed = 6;
		float m_TornadoMaxScale = .7f;
		
		bool m_Slerp = false;
		
		/// <summary>
		/// m_Timer counts time in the current state; m_SecondTimer counts the current leg while
		/// moving and drives the faster vertical scaling while growing or shrinking.
		/// </summary>
		float m_Timer = 0;
		float m_SecondTimer = 0;
		
		GameObject m_Tornado = null;
		GameObject m_TornadoSand = null;
		EState m_TornadoState = EState.None;

		/// <summary>
		/// Captured avatars paired with seconds since capture; m_ToRemove gathers releases so this
		/// list is not changed while it is being indexed.
		/// </summary>
		List<Pair<IAvatar, float>> m_DisabledAvatars = new List<Pair<IAvatar, float> >();
		List<Pair<IAvatar, float>> m_ToRemove = new List<Pair<IAvatar, float> >();

		int m_AvatarsTakenLeft = 0;
		int m_AvatarsTakenRight = 0;
		
		public TannedsEvent()
			:
			base()
		{
			
		}
	
		public override void Initialize(DataTable dataTable, Field field)
		{
			base.Initialize(dataTable, field);

			ConfigFile cf = m_ConfigManager.GetConfigFile(EConfigFile.FieldEvents) as ConfigFile;
			if (cf != null)
			{
				m_MinPopTime = cf.GetPropertyAsFloat("MinTimeIntervalTAN");
				m_MaxPopTime = cf.GetPropertyAsFloat("MaxTimeIntervalTAN");
				
				m_MinTornadoDuration = cf.GetPropertyAsFloat("MinTornadoDuration");
				m_MaxTornadoDuration = cf.GetPropertyAsFloat("MaxTornadoDuration");
				
				m_MaxAvatarDisabledDuration = cf.GetPropertyAsFloat("AvatarDisabledDurationTAN");

				m_MaxAvatarTaken = cf.GetPropertyAsInt("MaxAvatarDisabled");
			}

			m_Tornado = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/Tanneds_Tornado");
			m_Tornado.name = "El_Tornado";
			if(m_Tornado.IsValid())
			{
				m_Tornado.transform.parent = m_Field.transform;
				m_Tornado.SetActive(false);
				
				// The sand particle system is kept for Pause and Resume.
				Transform t = m_Tornado.transform.FindChild("Sand");
				if(t.IsValid("Tanneds_Tornado/Sand"))
				{
					m_TornadoSand = t.gameObject;
				}
			}

			NotifierManager.Instance.RegisterDelegate(AvatarHitByTornado, EEvent.TornadoAvatarCollision);
		}
		
		public override void StartEvent()
		{
			// A call while a tornado is active is ignored.
			if(m_TornadoState != EState.None)
			{
				return;
			}
			
			m_TornadoState = EState.Appear;
			SpawnTornado();
		}

		public override void StartEvent(int team)
		{
			// The team is ignored; both overloads start the same tornado.
			this.StartEvent();
		}
		
		public override void UpdateEvent()
		{
			switch(m_TornadoState)
			{
				case EState.Appear:
					{
						Appear();
					}
					break;
				case EState.Moving:
					{
						Moving();
					}
					break;
				case EState.Disappearing:
					{
						Disappearing();
					}
					break;
			}

			// Runs in every state, so once the tornado leaves Moving any avatars still held are
			// released.
			ManageAvatarEjection();
		}
		
		public override float GetTimeToWait()
		{
			return UnityEngine.Random.Range(m_MinPopTime, m_MaxPopTime);
		}

		public override void KillEvent()
		{
			base.KillEvent();
			
			// Appear jumps straight to Disappearing; Moving sets its timer to the full duration so
			// the next Moving step switches to Disappearing; Disappearing and None are left to
			// finish.
			switch(m_TornadoState)
			{
				case EState.Appear:
				{
					m_Timer = m_SecondTimer = 0;
					m_TornadoState = EState.Disappearing;
					break;
				}
				case EState.Moving:
				{
					m_Timer = m_TornadoDuration;
					break;
				}
			}
		}

		public override void Pause()
		{
			base.Pause();

			m_TornadoSand.particleSystem.Pause();
		}

		public override void Resume()
		{
			base.Resume();

			m_TornadoSand.particleSystem.Play();
		}
		
		void SpawnTornado()
		{
			// The spawn point stays inside 90% of the X limits and 75% of the Z limits.
			float x = UnityEngine.Random.Range(m_FieldLimitX.x * .9f, m_FieldLimitX.y * .9f);
			float z = UnityEngine.Random.Range(m_FieldLimitZ.x * .75f, m_FieldLimitZ.y * .75f);
			m_Tornado.transform.position = new Vector3(x, 0, z);

			m_Tornado.transform.localScale = Vector3.zero;
			m_Tornado.SetActive(true);
		}
		
		void Appear()
		{
			m_Timer += Time.deltaTime;
			m_SecondTimer += Time.deltaTime;
			
			// Width and depth reach full scale after m_TimeToAppear, height after 70% of it; with
			// the default 3 s, height is full at 2.1 s.
			float lerpVal = m_Timer * (1/m_TimeToAppear);
			float lerpVal2 = m_SecondTimer * (1/(m_TimeToAppear*.7f));
			lerpVal2 = Mathf.Clamp(lerpVal2, 0, 1);

			float xyz = Mathf.Lerp(0, m_TornadoMaxScale, lerpVal);
			float y = Mathf.Lerp(0, m_TornadoMaxScale, lerpVal2);
			 
			m_Tornado.transform.localScale = new Vector3(xyz, y, xyz);
			
			if(m_Timer >= m_TimeToAppear)
			{
				m_Timer = m_SecondTimer = 0;
				m_TornadoState = EState.Moving;
				m_TornadoDuration = UnityEngine.Random.Range(m_MinTornadoDuration, m_MaxTornadoDuration);
				
				// The first leg aims anywhere within the full limits, then is cut to at most 12
				// units along the same direction; a target 20 units away becomes a 12-unit leg.
				float x = UnityEngine.Random.Range(m_FieldLimitX.x, m_FieldLimitX.y);
				float z = UnityEngine.Random.Range(m_FieldLimitZ.x, m_FieldLimitZ.y);
				
				m_LastPos = m_Tornado.transform.position;
				m_NextPos = new Vector3(x, 0, z);
				
				m_Dist = (m_NextPos-m_LastPos).magnitude;
				m_Dist = Mathf.Clamp(m_Dist, 0, 12);
				
				m_LastDir = (m_NextPos-m_LastPos).NormalizedSafe();
				
				m_NextPos = (m_NextPos-m_LastPos).NormalizedSafe() * m_Dist + m_LastPos;
				
				// Move time uses the speed in effect now; the speed drawn below is used for the
				// next leg.
				m_MoveTime = m_Dist / m_TornadoSpeed;

				int randomSlerp = UnityEngine.Random.Range(0, 5);

				if(randomSlerp > 0)
				{
					m_TornadoSpeed = 5;
					m_Slerp = true;
				}
				else
				{
					m_TornadoSpeed = 7;
					m_Slerp = false;
				}
			}
		}
		
		void Moving()
		{
			m_Timer += Time.deltaTime;
			m_SecondTimer += Time.deltaTime;
			
			float lerpVal = m_SecondTimer * (1/m_MoveTime);
			
			if(m_Slerp)
			{
				// Slerp treats both points as vectors from the world origin, so the path bends
				// instead of running straight.
				m_Tornado.transform.position = Vector3.Slerp(m_LastPos, m_NextPos, lerpVal);
			}
			else
			{
				m_Tornado.transform.position = Vector3.Lerp(m_LastPos, m_NextPos, lerpVal);
			}
			
			if(m_SecondTimer >= m_MoveTime)
			{
				float x = UnityEngine.Random.Range(m_FieldLimitX.x*.9f, m_FieldLimitX.y*.9f);
				float z = UnityEngine.Random.Range(m_FieldLimitZ.x*.75f, m_FieldLimitZ.y*.75f);
				
				m_LastPos = m_Tornado.transform.position;
				m_NextPos = new Vector3(x, 0, z);
				
				m_Dist = (m_NextPos-m_LastPos).magnitude;
				m_Dist = Mathf.Clamp(m_Dist, 0, 12);
				
				m_NextPos = (m_NextPos-m_LastPos).NormalizedSafe() * m_Dist + m_LastPos;

				// A negative dot product means the new leg points more than 90 degrees away from
				// the last one.
				float dot = Vector3.Dot((m_NextPos-m_LastPos).NormalizedSafe(), m_LastDir);

				if(dot < 0)
				{
					// The last direction is turned toward the new one by at most 60 degrees, so a
					// full reversal becomes a 60-degree turn; the point is clamped back inside the
					// inset limits and the leg length recomputed.
					m_NextPos = m_LastPos + Vector3.RotateTowards(m_LastDir, (m_NextPos-m_LastPos).NormalizedSafe(), 60 * Mathf.Deg2Rad, 0) * m_Dist;
					x = Mathf.Clamp(m_NextPos.x, m_FieldLimitX.x*.9f, m_FieldLimitX.y*.9f);
					z = Mathf.Clamp(m_NextPos.z, m_FieldLimitZ.x*.75f, m_FieldLimitZ.y*.75f);
					m_NextPos = new Vector3(x, 0, z);
					m_Dist = (m_NextPos-m_LastPos).magnitude;;
				}

				m_LastDir = (m_NextPos-m_LastPos).NormalizedSafe();
				
				m_MoveTime = m_Dist / m_TornadoSpeed;
				
				m_SecondTimer = 0;
				
				int randomSlerp = UnityEngine.Random.Range(0, 5);
				
				if(randomSlerp > 0)
				{
					m_TornadoSpeed = 5;
					m_Slerp = true;
				}
				else
				{
					m_TornadoSpeed = 7;
					m_Slerp = false;
				}
			}
			
			// The overall duration is checked separately from the legs, so the tornado can stop
			// mid-leg.
			if(m_Timer >= m_TornadoDuration)
			{
				m_Timer = m_SecondTimer = 0;
				m_TornadoState = EState.Disappearing;
			}
		}
		
		void Disappearing()
		{
			m_Timer += Time.deltaTime;
			m_SecondTimer += Time.deltaTime;
			
			float lerpVal = m_Timer * (1/m_TimeToDisappear);
			float lerpVal2 = m_SecondTimer * (1/(m_TimeToDisappear*.7f));
			lerpVal2 = Mathf.Clamp(lerpVal2, 0, 1);
			
			// Mirrors Appear: width and depth shrink over m_TimeToDisappear, height over 70% of
			// it.
			float xyz = Mathf.Lerp(m_TornadoMaxScale, 0, lerpVal);
			float y = Mathf.Lerp(m_TornadoMaxScale, 0, lerpVal2);
			
			m_Tornado.transform.localScale = new Vector3(xyz, y, xyz);
			
			if(m_Timer >= m_TimeToDisappear)
			{
				m_Timer = m_SecondTimer = 0;
				m_TornadoState = EState.None;
				m_Tornado.SetActive(false);
			}
		}

		void AvatarFlying(IAvatar avatar, float t)
		{
			// t from 0 to 1 gives an angle from 0 to 2π, one full circle of radius 1 at height 4
			// around the tornado.
			float r = Mathf.Lerp(0, 64, t);
			float x = Mathf.Sin(Mathf.PI / 32 * r);
			float z = Mathf.Cos(Mathf.PI / 32 * r);

			Vector3 pos = m_Tornado.transform.position + new Vector3(x, 4, z);

			// Moving 30% of the remaining way each frame smooths the avatar onto the circle.
			avatar.Transform.position = Vector3.Lerp(avatar.Position, pos, .3f);
			avatar.Transform.Rotate(Vector3.up, .3f);
		}

		void AvatarHitByTornado(params object[] args)
		{
			// Only a single argument whose runtime type is exactly AvatarDirector is accepted.
			if (args == null || args.Length != 1 || args[0].GetType() != typeof(AvatarDirector))
			{
				return;
			}

			if(m_TornadoState != EState.Moving)
			{
				return;
			}

			IAvatar avatar = (IAvatar)args[0];

			if(avatar.Post == EPost.Count)
			{
				return;
			}

			bool alreadyPresent = false;

			// An avatar already held is not captured or counted twice.
			for (int i = 0; i < m_DisabledAvatars.Count && !alreadyPresent; i++) 
			{
				alreadyPresent = m_DisabledAvatars[i].A == avatar;
			}

			if(!alreadyPresent)
			{
				if(avatar.HasTheBall())
				{
					avatar.DropBall(m_DataTable.Ball);
				}
				avatar.Stun();
				avatar.Vanish();
				m_DisabledAvatars.Add(new Pair<IAvatar, float>(avatar, 0));

				if(avatar.IsLeftSide)
				{
					m_AvatarsTakenLeft += 1;
				}
				else
				{
					m_AvatarsTakenRight += 1;
				}
			}
		}

		void ManageAvatarEjection()
		{
			if(m_DisabledAvatars.Count > 0)
			{
				// With a 5 s maximum and 3 s of tornado left, avatars are released after 3 s.
				float disabledTime = Mathf.Min(m_MaxAvatarDisabledDuration, m_TornadoDuration - m_Timer);

				for (int i = 0; i < m_DisabledAvatars.Count; i++) 
				{
					m_DisabledAvatars[i].B += Time.deltaTime;

					if(m_TornadoState == EState.Moving)
					{
						// Taking modulo 0.5 and doubling gives a 0 to 1 phase that repeats every
						// half second, so the avatar circles twice per second.
						AvatarFlying(m_DisabledAvatars[i].A, (m_DisabledAvatars[i].B % .5f) * 2);
					}

					int avatarsTaken = m_AvatarsTakenLeft;
					
					if(!m_DisabledAvatars[i].A.IsLeftSide)
					{
						avatarsTaken = m_AvatarsTakenRight;
					}

					// The side counter drops with each release, so with a limit of 2 and 3 taken
					// the first of that side goes and the next sees 2 and stays.
					if( m_DisabledAvatars[i].B >= disabledTime || 
					    m_TornadoState != EState.Moving || 
					    avatarsTaken > m_MaxAvatarTaken)
					{
						m_ToRemove.Add(m_DisabledAvatars[i]);

						if(m_DisabledAvatars[i].A.IsLeftSide)
						{
							m_AvatarsTakenLeft -= 1;
						}
						else
						{
							m_AvatarsTakenRight -= 1;
						}
					}
				}

				while(m_ToRemove.Count > 0)
				{
					m_ToRemove[0].A.Reset();
					// The avatar is knocked over along the direction from the tornado centre to
					// itself.
					m_ToRemove[0].A.FallOnContact((m_ToRemove[0].A.Position - m_Tornado.transform.position).NormalizedSafe());
					
					m_DisabledAvatars.Remove(m_ToRemove[0]);
					m_ToRemove.RemoveAt(0);
				}
			}
		}

		void ManageBallDroping()
		{
			// For each held avatar carrying the ball, the ball is dropped and lowered halfway
			// toward resting on the floor: radius 0.5 at height 2.5 ends at 1.5.
			foreach (Pair<IAvatar, float> pair in m_DisabledAvatars) 
			{
				if(pair.A.HasTheBall())
				{
					Vector3 ballPos = m_DataTable.Ball.Transform.position;

					pair.A.DropBall(m_DataTable.Ball);        
					
					ballPos.y = m_DataTable.Ball.Radius + (ballPos.y - m_DataTable.Ball.Radius) * .5F;
					m_DataTable.Ball.Transform.position = ballPos;
				}
			}
		}
	}
}
