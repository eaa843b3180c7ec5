/*
 * Runs the same stand-still pass flow as MakeCorner, using MakeTouchWaitDuration as the wait and
 * registering receivers with TouchPhase. Passes carry the isCenter flag returned by
 * WhoToGiveTheBall. The pass fires when Brain.CanPassTo the target rather than when it is
 * demarked. Targets are validated against the taker's own x with a 3-unit margin instead of x = 0,
 * and FindTarget has no final pick from an opponent's list. OnActionFinished leaves on Pass or
 * DropBall.
 */
using System.Linq;
    
using UnityEngine;

using JalbeVio;
using Foosball.Avatar;

using Foosball.Observation;
using Sports.Observation;
using MelvoNia.Constants.Event;

namespace Foosball.Ai.Avatar
{
    internal class MakeTouch :
        TimedAvatarState
    {
        private bool        m_Passed;
        private float       m_MinTimer  = 1.0f;
        private float       m_WaitDuration  = 1.5f;
        private AiAvatar    m_Target;
        /// <summary>
        /// The center flag that goes with the current target and is forwarded to every Passing
        /// call.
        /// </summary>
        private bool        m_IsCenter;
        private float       m_WaitTimer;

        //—————————————————————————————————————————————————————————————————————————
        public MakeTouch()
        {
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Enter()
        {
            base.Enter();
            Brain.JustTurnYourself();

            m_WaitDuration  = Brain.GetConstant("MakeTouchWaitDuration");
            m_WaitTimer     = m_WaitDuration;
            m_MinTimer      = 1.0f;

            // Movement is locked and the taker only turns through LookDir until Exit restores it.
            AvatarVehicle.CanMove      = false;
            AvatarVehicle.LookEnabled = true;
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Exit()
        {
            base.Exit();
            AvatarVehicle.CanMove = true;
            AvatarVehicle.LookEnabled = false;
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Update()
        {
            base.Update();

            m_MinTimer -= Time.deltaTime;

            if(!m_Passed)
            {
                if(m_Target != null && m_WaitTimer > 0.0f)
                {
                    m_WaitTimer -= Time.deltaTime;
                }
                else if(m_Target != null && Brain.CanPassTo(m_Target) && m_MinTimer < 0.0f)
                {
                    Singleton<NotifierManager>.Instance.ForceSendEvent(EEvent.BallInPlay, new object[0]);

                    Brain.Passing(m_Target, m_IsCenter);
                    m_Passed = true;
                }
                else if(FindTarget(Brain, out m_Target, out m_IsCenter))
                {
                    // The receiver is registered with TouchPhase on every new pick.
                    Foosball.Ai.Team.TouchPhase.SetReciever(m_Target);
                    m_WaitTimer = m_WaitDuration;
                }

                // LookAt
                if(m_Target != null)
                {
                    AvatarVehicle.LookDir = (m_Target.Position - Position).NormalizedSafe();
                }
            }
        }

        //—————————————————————————————————————————————————————————————————————————
        public override Color GetStateColor()
        {
            if(m_Target == null)
            {
                return base.GetStateColor();
            }
            
            // Red at the start of the wait and blue when it runs out; this divides by the cached
            // m_WaitDuration.
            return Color.Lerp(Color.blue, Color.red, m_WaitTimer / m_WaitDuration);
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void FallBack()
        {
            if(m_Target != null)
            {
                Brain.Passing(m_Target, m_IsCenter);
                m_Passed    = true;
            }
            else if(FindTarget(Brain, out m_Target, out m_IsCenter))
            {
                Brain.Passing(m_Target, m_IsCenter);
                m_Passed = true;
            }
            else
            {
                // The backup receiver is always passed to without the center flag.
                m_IsCenter = false;
                FindBackupTarget(Brain, out m_Target);
                if(m_Target != null)
                {
                    Brain.Passing(m_Target, m_IsCenter);
                    m_Passed = true;
                }
            }
        }

        //—————————————————————————————————————————————————————————————————————————
        public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            // Pass or DropBall ends the state.
            if(evt.m_Action == AvatarActionEvent.EValue.Pass ||
               evt.m_Action == AvatarActionEvent.EValue.DropBall)
            {
                Brain.DefaultState();
            }
        }

        //—————————————————————————————————————————————————————————————————————————
        public static bool FindTarget(AiAvatar ballHolder, out AiAvatar target, out bool isCenter)
        {
            if(ballHolder == null)
            {
                target = null;
                isCenter = false;
                return false;
            }
            
            // try everyone
            target = ballHolder.WhoToGiveTheBall(AiAvatar.EPassType.Decisive, out isCenter);
            if(IsTargetInvalid(ballHolder, target))
            {
                target = ballHolder.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out isCenter);
            }

            if(IsTargetInvalid(ballHolder, target))
            {
                target = ballHolder.WhoToGiveTheBall(AiAvatar.EPassType.Retreat, out isCenter);
            }

            if(IsTargetInvalid(ballHolder, target))
            {
                target = ballHolder.WhoToGiveTheBall(AiAvatar.EPassType.ByDefault, out isCenter);
            }
            
            return !IsTargetInvalid(ballHolder, target);
        }

        //—————————————————————————————————————————————————————————————————————————
        private static bool IsTargetInvalid(AiAvatar ballHolder, AiAvatar target)
        {
            if(target == null)
            {
                return true;
            }

            if(target.IsGoal)
            {
                return true;
            }

            // A left-side team's target more than 3 units below the taker in x is rejected, and a
            // right-side one more than 3 units above. Example: with the taker at x 10, a left-side
            // target at 6.5 is rejected and one at 7.5 is accepted.
            if(target.Team.IsLeftSide)
            {
                if(target.Position.x < ballHolder.Position.x - 3.0f)
                {
                    return true;
                }
            }
            else
            {
                if(target.Position.x > ballHolder.Position.x + 3.0f)
                {
                    return true;
                }
            }
        
            return false;
        }

        //—————————————————————————————————————————————————————————————————————————
        public static void FindBackupTarget(AiAvatar ballHolder, out AiAvatar target)
        {
            if(ballHolder == null)
            {
                target = null;
                return;
            }

            // Takes the first non-IsGoal entry of ClosestFriends, with no position check.
            target = ballHolder.ClosestFriends.First(T => !T.Value.IsGoal).Value;
        }
    }
}
