/*
 * Launches one billiard ball from the field's "Balls" group, either toward a random point on the
 * field or, faster, toward a random avatar of a given team, and puts every ball back on KillEvent.
 * Initialize reads speed and pop interval from config, collects the balls, attaches a collision
 * script to each and adds an ambient sound object under the field. The ball list and the script
 * list share indices, so the script at index i belongs to the ball at i.
 */
using UnityEngine;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Sound;
using JalbeVio.Pause;
using MelvoNia.Constants.Sound;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using Foosball.Avatar;
using Foosball.Field.FieldEvent;

namespace Foosball.Field
{
	public class UnibrowniesEvent : Foosball.Field.FieldEventBase
	{
		GameObject m_BillardBall = null;
		List<GameObject> m_ExistingBalls = new List<GameObject>();
		List<VelocityDependentCollisionScript> m_BallsScript = new List<VelocityDependentCollisionScript>();

		float m_MinPopTime = 30;
		float m_MaxPopTime = 50;
		
		float m_Velocity = 8;
		
		/// <summary>
		/// Shared by both StartEvent overloads, so the collision scripts are enabled only on the
		/// first launch of either kind.
		/// </summary>
		bool m_FirstEvent = true;
		
		public UnibrowniesEvent()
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
				m_Velocity = cf.GetPropertyAsFloat("BallVelocityMagnitude");
				m_MinPopTime = cf.GetPropertyAsFloat("MinTimeIntervalUNI");
				m_MaxPopTime = cf.GetPropertyAsFloat("MaxTimeIntervalUNI");
			}
			
			FindBalls();

			GameObject soundScriptObj = new GameObject("UnibrowniesAmbientSoundsScript");
			soundScriptObj.transform.parent = field.transform;
			soundScriptObj.AddComponent<UnibrowniesAmbientScript>();
		}
		
		public override void StartEvent()
		{

            m_Field.AnimWaterEvent(true);

			// solo la primera vez activo los scripts de los colliders
			if(m_FirstEvent)
			{
				m_FirstEvent = false;
				
				foreach(VelocityDependentCollisionScript script in m_BallsScript)
				{
					script.Enable();
				}
			}
			// end
			
			// elige la bola random
			int ballToLaunch = UnityEngine.Random.Range(0, m_ExistingBalls.Count);
			m_BillardBall = m_ExistingBalls[ballToLaunch];
			// end
			
			// elige la posicion a lanzar random
			float x = UnityEngine.Random.Range(m_FieldLimitX.x, m_FieldLimitX.y);
			float z = UnityEngine.Random.Range(m_FieldLimitZ.x, m_FieldLimitZ.y);
			// The target sits just above the ground, so the launch direction runs from the ball
			// down toward that floor point.
			Vector3 endPos = new Vector3(x, .01f, z);
			
			Vector3 dir = endPos - m_BillardBall.transform.position;
			dir = dir.NormalizedSafe();
			// end
			
			// lanza la bola
			m_BillardBall.rigidbody.velocity = dir * m_Velocity;

            AudioElement audio;

            // The foreground flag picks a dedicated pass sound; otherwise one of two launch sounds
            // is chosen with equal odds, since the integer draw returns 0 or 1.
            if (m_Field.BallUnibrowniesForeground)
            {
                audio = m_SoundManager.Play(EventSoundsKeys.UnibrowniesBFMPass, SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.Game, 0, 0);
            }
            else
            {
                    string sound_to_play = "BallLaunch_1";
                    if (UnityEngine.Random.Range(0, 2) > 0)
                    {
                        sound_to_play = "BallLaunch_2";
                    }
                    AudioElement a = m_SoundManager.Play(sound_to_play, SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.Game);

                // When the TalreVia check on the element passes, its object is placed under the
                // ball at zero offset so the sound travels with it.
                if ((TalreVia)a)
                {
                    a.GameObject.transform.parent = m_BillardBall.transform;
                    a.GameObject.transform.localPosition = Vector3.zero;
                }
            }
			m_BallsScript[ballToLaunch].Launched();
			// end
		}
		
		public override void StartEvent(int team)
		{
			// solo la primera vez activo los scripts de los colliders
			if(m_FirstEvent)
			{
				m_FirstEvent = false;
				
				foreach(VelocityDependentCollisionScript script in m_BallsScript)
				{
					script.Enable();
				}
			}
			// end
			
			// elige la bola random
			int ballToLaunch = UnityEngine.Random.Range(0, m_ExistingBalls.Count);
			m_BillardBall = m_ExistingBalls[ballToLaunch];
			// end
			
			// elige el avatar a lanzar random
			IAvatar[] avatars = m_DataTable.Teams[team].Avatars;
			int randomAvatar = UnityEngine.Random.Range(0, avatars.Length);
			
			Vector3 endPos = avatars[randomAvatar].Position;
			// end
			
			// lanza la bola
			Vector3 dir = endPos - m_BillardBall.transform.position;
			dir = dir.NormalizedSafe();
			
			m_BallsScript[ballToLaunch].Launched();
			m_BillardBall.rigidbody.velocity = dir * (m_Velocity * 1.25f);
			// end
		}
		
		public override float GetTimeToWait()
		{
			return UnityEngine.Random.Range(m_MinPopTime, m_MaxPopTime);
		}
		
		public override void KillEvent()
		{
			base.KillEvent();

            m_Field.AnimWaterEvent(false);
			
			// se reinician las bolas
			foreach(VelocityDependentCollisionScript script in m_BallsScript)
			{
				// Each ball goes back to the position recorded in FindBalls with its velocity
				// cleared.
				if(script)
				{
					script.transform.position = script.InitialPos();
					
					if(script.rigidbody)
					{
						script.rigidbody.velocity = Vector3.zero;
						script.rigidbody.isKinematic = true;
						script.rigidbody.isKinematic = false;
					}
				}
			}
			// end
		}
		
		void FindBalls()
		{
			Transform ballsTransform = Finder.FindTransformC(m_Field.transform, "Balls", false);
			
			if(ballsTransform.IsValid())
			{
				for (int i = 0; i < ballsTransform.childCount; i++) 
				{
					m_ExistingBalls.Add(ballsTransform.GetChild(i).gameObject);
					
					m_BallsScript.Add(m_ExistingBalls[i].AddComponent<VelocityDependentCollisionScript>());
					// Recording the start position here is what lets KillEvent return the ball.
					m_BallsScript[i].Init(m_ExistingBalls[i].transform.position);// it is needed for the initial position
				}
			}
		}
	}
}
