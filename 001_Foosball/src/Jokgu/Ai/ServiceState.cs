/*
 * Drives an AI serve in three timed phases: a one-second pause, a walk to the serving spot, then a
 * short wind-up before release. Enter stops the avatar, picks a random landing target inside the
 * field and a serving spot, and places the target system on the target. On arrival the service
 * starts and the target is broadcast. A simulated gauge then sweeps while the trajectory is
 * estimated. After 0.75 the service ends and the AI switches to defensive replacement.
 */
using System;
using UnityEngine;
using JalbeVio;
using Jokgu.Avatar;
using Jokgu.Ai;
using Jokgu.Field;
using MelvoNia.Constants;

using Random = UnityEngine.Random;

namespace Jokgu.Ai
{
    /// <summary>
    /// State pour faire le service.
    /// </summary>
    public class ServiceState : BaseState
    {
        #region Constants
        private const float c_WaitTime = 1f;
        private const float c_TimeBeforeService = 0.75f;
        #endregion
        
        #region Fields
        private float m_Timer = 0;
        private bool m_WaitingTimeOver = false;
        private bool m_EndService = false;
        private Vector3 m_Target = Vector3.zero;
        private Vector3 m_RunTo = Vector3.zero;
        private float m_SimulatedGauge = 0f;
        private bool m_Increase = true;
        #endregion
        
        #region Construction / Destruction
        public ServiceState(AiAvatar ai, DataTable dt) : base(ai, dt) { }
        #endregion
        
        #region FSMState Implementation
        public override void Enter()
        {
            base.Enter();
            
            m_Avatar.Move(Vector3.zero, false);
            
            IField field = m_DataTable.Field;
            
            Vector2 tmpX;
            // Field bounds are 2D, with their y used as world z; each limit is scaled to 95% so
            // the target stays inside the edges.
            Vector2 serviceZ = new Vector2(field.BottomLeftBound.y * 0.95f, field.TopRightBound.y * 0.95f);
            
            // A left-side avatar draws x between half and 95% of the top-right x bound; the other
            // side draws between 95% and half of the bottom-left x bound.
            if(m_Avatar.IsLeftSide)
            {
                tmpX = new Vector2(field.TopRightBound.x / 2f, field.TopRightBound.x * 0.95f);
            }
            else
            {
                tmpX = new Vector2(field.BottomLeftBound.x * 0.95f, field.BottomLeftBound.x / 2f);
            }
            
            float serviceX = Random.Range(tmpX.x, tmpX.y);
            float serviceZ2 = Random.Range(serviceZ.x, serviceZ.y);
            
            float z = m_Avatar.Position.z;
            // Only the value 3 out of 0–3 passes, so one time in four the serving z is redrawn;
            // otherwise the avatar keeps its z, and x is always kept.
            if(Random.Range(0, 4) > 2)
            {
                z = Random.Range(serviceZ.x, serviceZ.y);
            }
            
            m_RunTo = new Vector3(m_Avatar.Position.x, 0f, z);
            m_Target = new Vector3(serviceX, 0.01f, serviceZ2);
            m_Avatar.TargetSystem.Position = m_Target;
            
            m_SimulatedGauge = Random.Range(0f, 1f);
        }

        public override void Update()
        {
            base.Update();
            
            if(!m_WaitingTimeOver)
            {
                m_Timer += Time.deltaTime;
                if(m_Timer >= c_WaitTime)
                {
                    m_WaitingTimeOver = true;
                }
            }
            else if(m_EndService)
            {
                m_Timer += Time.deltaTime;
                
                if(m_Increase)
                {
                    m_SimulatedGauge += Time.deltaTime;
                    // The gauge bounces between 0 and 1 at one unit per second; from 0.9, a 0.2
                    // step clamps to 1 and turns it downward.
                    if(m_SimulatedGauge > 1f)
                    {
                        m_SimulatedGauge = 1f;
                        m_Increase = false;
                    }
                }
                else
                {
                    m_SimulatedGauge -= Time.deltaTime;
                    if(m_SimulatedGauge < 0f)
                    {
                        m_SimulatedGauge = 0f;
                        m_Increase = true;
                    }
                }
                m_Avatar.EstimateServiceTrajectory(m_SimulatedGauge);
                
                if(m_Timer >= c_TimeBeforeService)
                {
                    // The power passed to EndService is a fresh random value, not the simulated
                    // gauge.
                    m_Avatar.EndService(Random.Range(0f, 1f));
                    m_Ai.SetState(AiAvatar.EState.ReplaceDef);
                }
            }
            else
            {
                Vector3 dist = m_RunTo - m_Avatar.Position;
                // Within 0.1 the service starts, the target is set again and broadcast with the
                // team and server position, and the timer restarts for the wind-up.
                if(dist.magnitude <= 0.1f)
                {
                    m_Avatar.StartService();                    
                    m_Avatar.TargetSystem.Position = m_Target;
                    
                    Singleton<NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.ShootZoneDetermined, new object[]{ m_Target, m_Avatar.Team.TeamIdentifier, m_Avatar.Position });
                    
                    m_EndService = true;
                    m_Timer = 0;
                }
                m_Avatar.Move(dist, false);
            }
        }

        public override void Exit()
        {
            base.Exit();
        }
        #endregion
    }
}
