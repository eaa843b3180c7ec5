/*
 * Field event that fires one of the balls found under the field's Balls object. It aims either at
 * a random point within the field limits or, for a given team, at a random avatar at 1.25 times
 * the speed. Initialize reads the speed and the wait range from the FieldEvents config, collects
 * the balls and adds VelocityDependentCollisionScript to each. GetTimeToWait returns a random
 * delay between events.
 */
using UnityEngine;
using System.Collections.Generic;
using JalbeVio;
using static MelvoNia.Constants.Game;
using Foosball.Field.FieldEvent;

namespace Foosball.Field
{
	public class Unibrownies_testEvent: FieldEventBase
	{
		private GameObject m_BillardBall;
		private List<GameObject> m_ExistingBalls = new List<GameObject>();
		
		private float m_MinPopTime = 30.0f;
		private float m_MaxPopTime = 50.0f;
		
		private float m_Velocity = 8.0f;

		public Unibrownies_testEvent()
		{
		}

		public override void Initialize(DataTable dataTable, Field field)
		{
			base.Initialize(dataTable, field);
			// Without the config file the defaults stay: speed 8 and a wait of 30 to 50 seconds.
			ConfigFile eventConfig = m_ConfigManager.GetConfigFile(EConfigFile.FieldEvents) as ConfigFile;
			if(eventConfig != null)
			{
				m_Velocity = eventConfig.GetPropertyAsFloat("BallVelocityMagnitude");
				m_MinPopTime = eventConfig.GetPropertyAsFloat("MinTimeIntervalUNI");
				m_MaxPopTime = eventConfig.GetPropertyAsFloat("MaxTimeIntervalUNI");
			}
			FindBalls();
		}

		public override void StartEvent()
		{
			// Integer Random.Range excludes its upper bound, so any index from 0 to Count-1 can be
			// chosen.
			m_BillardBall = m_ExistingBalls[Random.Range(0, m_ExistingBalls.Count)];
			float randomPosX = Random.Range(m_FieldLimitX.x, m_FieldLimitX.y);
			float randomPosZ = Random.Range(m_FieldLimitZ.x, m_FieldLimitZ.y);
			Vector3 randomPos = new Vector3(randomPosX, 0.01f, randomPosZ);
			Vector3 dir = randomPos - m_BillardBall.transform.position; 
			dir = dir.NormalizedSafe();
			m_BillardBall.rigidbody.velocity = dir * m_Velocity;
		}
		
		public override void StartEvent(int team)
		{
			m_BillardBall = m_ExistingBalls[Random.Range(0, m_ExistingBalls.Count)];
			Foosball.Avatar.IAvatar[] avatars = m_DataTable.Teams[team].Avatars;
			int avatar = Random.Range(0, avatars.Length);
			Vector3 avatarPos = avatars[avatar].Position;
			Vector3 dir = avatarPos - m_BillardBall.transform.position; 
			dir = dir.NormalizedSafe();
			// Example: with speed 8 the ball leaves at 10 units per second toward the avatar's
			// position at this moment.
			m_BillardBall.rigidbody.velocity = dir * (m_Velocity * 1.25f);
		}
		
		public override float GetTimeToWait()
		{
			return Random.Range(m_MinPopTime, m_MaxPopTime);
		}
		
		private void FindBalls()
		{
			Transform balls = Finder.FindTransformC(m_Field.transform, "Balls");
			if(balls.IsValid())
			{
				for(int i = 0; i < balls.childCount; i++)
				{
					m_ExistingBalls.Add(balls.GetChild(i).gameObject);
					// Each collected ball gets the collision component, so its hits on avatars,
					// goals and other colliders are handled while it moves.
					m_ExistingBalls[i].AddComponent<VelocityDependentCollisionScript>();
				}
			}
		}

	}
}
