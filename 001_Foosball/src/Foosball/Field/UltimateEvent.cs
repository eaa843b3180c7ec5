using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using Foosball.Avatar;

namespace Foosball.Field
{
	public class UltimateEvent : FieldEventBase
	{
		enum EState
		{
			None = 0,
			ShakingHose,
			Appear,
			Fall,
			Stay,
			Disappearing,
			Count
		}
		
		float m_MinPopTime = 30;
		float m_MaxPopTime = 50;
		
		float m_MinFallDuration = 10;
		float m_MaxFallDuration = 20;
		
		float m_FallDuration = 0;
		
		float m_TimeToFall = .3f;
		float m_TimeToDisappear = .5f;
		float m_ShakeDuration = 1;
		
		float m_WaterDistoVal = 128;
		
		float m_Timer = 0;
		
		GameObject m_WaterFallRootObj = null;
		GameObject m_WaterFall = null;
		GameObject m_WaterFallDisto = null;
		GameObject m_WaterFallDisto2 = null;
		GameObject m_WaterFallSplash = null;
		float m_WaterSplashEmissionRate = 0;
		
		Material m_WaterDistoMat = null;
		Material m_WaterFallMat = null;
		
		EState m_WaterFallState = EState.None;

		GameObject m_Hose = null;

		bool m_WasSquirting = false;
		
		public UltimateEvent()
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
				m_MinPopTime = cf.GetPropertyAsFloat("MinTimeIntervalULT");
				m_MaxPopTime = cf.GetPropertyAsFloat("MaxTimeIntervalULT");
				
				m_MinFallDuration = cf.GetPropertyAsFloat("MinFallDuration");
				m_MaxFallDuration = cf.GetPropertyAsFloat("MaxFallDuration");
			}
			
			m_WaterFallRootObj = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/Ultimate_WaterFall");
            m_WaterFallRootObj.name = "WaterFall";
			if(m_WaterFallRootObj.IsValid("Prefabs/Gameplay/Field/Foosball/FieldEvent/Ultimate_WaterFall"))
			{
				m_WaterFallRootObj.transform.parent = m_Field.transform;

				m_WaterFallRootObj.SetActive(false);
				
				Transform t = m_WaterFallRootObj.transform.FindChild("WaterFall");
				if(t.IsValid("Ultimate_WaterFall/WaterFall"))
				{
					m_WaterFall = t.gameObject;
					m_WaterFallMat = m_WaterFall.renderer.material;
				}
				
				t = m_WaterFallRootObj.transform.FindChild("WaterFallSplash");
				if(t.IsValid("Ultimate_WaterFall/WaterFallSplash"))
				{
					m_WaterFallSplash = t.gameObject;
					m_WaterSplashEmissionRate = m_WaterFallSplash.particleSystem.emissionRate;
				}
				
				t = m_WaterFallRootObj.transform.FindChild("WaterFallDisto");
				if(t.IsValid("Ultimate_WaterFall/WaterFallDisto"))
				{
					m_WaterFallDisto = t.gameObject;
					m_WaterDistoMat = m_WaterFallDisto.renderer.material;
                    m_WaterDistoMat.name = "WaterFallDistoMat";
					m_WaterDistoVal = m_WaterDistoMat.GetFloat("_BumpAmt");
				}
				
				t = m_WaterFallRootObj.transform.FindChild("WaterFallDisto2");
				if(t.IsValid("Ultimate_WaterFall/WaterFallDisto2")) 
				{
					m_WaterFallDisto2 = t.gameObject;
					m_WaterFallDisto2.renderer.material = m_WaterDistoMat;
				}
			}

			m_Hose = Finder.FindGameObject(m_Field.transform, "HosepipeCut", false);

			NotifierManager.Instance.RegisterDelegate(AvatarHitByWaterfall, EEvent.WaterFallAvatarCollision);
		}
		
		public override void StartEvent()
		{
			if(m_WaterFallState != EState.None)
			{
				return;
			}
			
			m_WaterFallState = EState.Appear;
		}

		public override void StartEvent(int team)
		{
			this.StartEvent();
		}
		
		public override void UpdateEvent()
		{
			switch(m_WaterFallState)
			{
				case EState.ShakingHose:
				{
					ShakingHose();
				}
				break;
				case EState.Appear:
				{
					Appear();
				}
				break;
				case EState.Fall:
				{
					Fall();
				}
				break;
				case EState.Stay:
				{
					Stay();
				}
				break;
				case EState.Disappearing:
				{
					Disappearing();
				}
				break;
			}
		}
		
		public override float GetTimeToWait()
		{
			return UnityEngine.Random.Range(m_MinPopTime, m_MaxPopTime);
		}
		
		public override void KillEvent()
		{
			base.KillEvent();
			
			m_Timer = 0;
			m_WaterFallState = EState.Disappearing;
		}

		public override void Pause()
		{
			base.Pause();

		    #if !UNITY_EDITOR
			if(m_Hose && m_Hose.animation)
			{
				foreach(AnimationState state in m_Hose.animation)
				{
					state.speed = 0;
				}
			}
			#endif

			if(m_WaterFallSplash.particleSystem.isPlaying)
			{
				m_WasSquirting = true;
				m_WaterFallSplash.particleSystem.Pause();
			}
		}

		public override void Resume()
		{
			base.Resume();

			#if !UNITY_EDITOR
			if(m_Hose && m_Hose.animation)
		    {
			    foreach(AnimationState state in m_Hose.animation)
			    {
				    state.speed = 1;
			    }
			}
			#endif

			if(m_WasSquirting)
			{
				m_WaterFallSplash.particleSystem.Play();
			}
		}
		
		void ShakingHose()
		{
			m_Timer += Time.deltaTime;
			
			float lerpVal = m_Timer * (1/m_ShakeDuration);
			
			m_WaterFallSplash.particleSystem.emissionRate = Mathf.Lerp(0, 200, lerpVal);
			
			if(m_Timer >= m_ShakeDuration)
			{
				m_Timer = 0;
				m_WaterFallState = EState.Fall;
			}
		}
		
		void Appear()
		{
			m_WaterFallRootObj.SetActive(true);
			
			m_WaterFallSplash.particleSystem.emissionRate = 0;
			m_WaterFallSplash.SetActive(true);
			
			Vector3 localPos = m_WaterFall.transform.localPosition;
			localPos.y = 13f;
			m_WaterFall.transform.localPosition = localPos;
			
			localPos = m_WaterFallDisto.transform.localPosition;
			localPos.y = 13f;
			m_WaterFallDisto.transform.localPosition = localPos;
			
			localPos = m_WaterFallDisto2.transform.localPosition;
			localPos.y = 13f;
			m_WaterFallDisto2.transform.localPosition = localPos;
			
			m_WaterFallState = EState.ShakingHose;
		}
		
		void Fall()
		{
			m_Timer += Time.deltaTime;
			
			float lerpVal = m_Timer * (1/m_TimeToFall);
			
			
			float yVal = Mathf.Lerp(13f, 0, lerpVal);
			
			Vector3 localPos = m_WaterFall.transform.localPosition;
			localPos.y = yVal;
			m_WaterFall.transform.localPosition = localPos;
			
			localPos = m_WaterFallDisto.transform.localPosition;
			localPos.y = yVal;
			m_WaterFallDisto.transform.localPosition = localPos;
			
			localPos = m_WaterFallDisto2.transform.localPosition;
			localPos.y = yVal;
			m_WaterFallDisto2.transform.localPosition = localPos;
			
			if(m_Timer >= m_TimeToFall)
			{
				m_Timer = 0;
				m_WaterFallState = EState.Stay;
				
				m_WaterFallSplash.SetActive(true);
				m_WaterFallSplash.particleSystem.emissionRate = m_WaterSplashEmissionRate;
				
				m_FallDuration = UnityEngine.Random.Range(m_MinFallDuration, m_MaxFallDuration);
			}
		}
		
		void Stay()
		{
			m_Timer += Time.deltaTime;
			
			if(m_Timer >= m_FallDuration)
			{
				m_Timer = 0;
				m_WaterFallState = EState.Disappearing;
				
				m_WaterFallSplash.particleSystem.emissionRate = 0;
			}
		}
		
		void Disappearing()
		{	
			m_Timer += Time.deltaTime;
			
			float lerpVal = m_Timer * (1/m_TimeToDisappear);
			
			float alpha = Mathf.Lerp(1, 0, lerpVal);
			
			m_WaterFallMat.SetColor("_Color", new Color(1, 1, 1, alpha));
			m_WaterDistoMat.SetFloat("_BumpAmt", alpha);
			
			if(m_Timer >= m_TimeToDisappear)
			{
				m_Timer = 0;
				m_WaterFallState = EState.None;
				m_WaterFallRootObj.SetActive(false);

				m_WaterFallMat.SetColor("_Color", new Color(1, 1, 1, 1));
				m_WaterDistoMat.SetFloat("_BumpAmt", m_WaterDistoVal);
			}
		}
		
		void AvatarHitByWaterfall(params object[] args)
		{
			if (args == null || args.Length != 2 || args[0].GetType() != typeof(Avatar.Avatar))
			{
				return;
			}
			
			if(m_WaterFallState != EState.Fall && m_WaterFallState != EState.Stay)
			{
				return;
			}

			if(m_WaterFallState == EState.Stay && m_FallDuration - m_Timer > .5f)
			{
				NotifierManager.Instance.SendEvent(EEvent.BallAvatarCollision, (Foosball.Avatar.Avatar)args[0], (Vector3)args[1]);
			}
		}
	}
}
