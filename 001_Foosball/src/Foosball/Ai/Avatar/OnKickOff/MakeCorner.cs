/*
 * Makes an AI avatar stand still and take a corner. It picks a receiver, faces it for
 * MakeCornerWaitDuration seconds, then force-sends BallInPlay and passes once the receiver is
 * demarked and more than one second has passed since Enter. FallBack passes immediately without
 * waiting, and OnActionFinished returns to DefaultState after a Center or DropBall action.
 * Receivers come from the static FindTarget and FindBackupTarget, which reject IsGoal avatars and
 * those on the wrong side of x = 0.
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
    internal class MakeCorner :
        TimedAvatarState
    {
        /// <summary>
        /// Set once the pass is made; after that Update only runs the base timer.
        /// </summary>
        private bool        m_Passed;
        /// <summary>
        /// Counts down every frame from 1 second; no pass is made before it drops below zero.
        /// </summary>
        private float       m_MinTimer  = 1.0f;
        private float       m_WaitDuration  = 1.5f;
        private AiAvatar    m_Target;
        /// <summary>
        /// Counts down while a target is held, and restarts at m_WaitDuration whenever FindTarget
        /// succeeds.
        /// </summary>
        private float       m_WaitTimer;

        //—————————————————————————————————————————————————————————————————————————
        public MakeCorner()
        {
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Enter()
        {
            base.Enter();
            m_WaitTimer     = 0.0f;
            Brain.JustTurnYourself();

            m_WaitDuration  = Brain.GetConstant("MakeCornerWaitDuration");
            m_WaitTimer     = m_WaitDuration;
            m_MinTimer      = 1.0f;

            // Movement is locked and the taker only turns through LookDir until Exit restores
            // movement.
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
                // When the wait is over but the receiver is not demarked or the minimum time
                // remains, control reaches FindTarget again. A success restarts the full wait, so
                // the taker keeps re-picking until a receiver is demarked.
                if(m_Target != null && m_WaitTimer > 0.0f)
                {
                    m_WaitTimer -= Time.deltaTime;
                }
                else if(m_Target != null && m_MinTimer < 0.0f && m_Target.IsDemarked())
                {
                    Singleton<NotifierManager>.Instance.ForceSendEvent(EEvent.BallInPlay, new object[0]);
                    Brain.Passing(m_Target, false);
                    m_Passed = true;
                }
                else if(FindTarget(Brain, out m_Target))
                {
                    // The chosen receiver is registered with CornerPhase on every new pick.
                    Foosball.Ai.Team.CornerPhase.SetReciever(m_Target);
                    m_WaitTimer = m_WaitDuration;
                }

                // LookAt
                if(m_Target != null)
                {
                    // Keeps the taker turned toward the current receiver every frame until the
                    // pass.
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
            
            // t is the remaining share of the wait, so the color starts red and fades to blue.
            // Example: 0.75 s left of 1.5 s gives the midpoint.
            return Color.Lerp(Color.blue, Color.red, m_WaitTimer / Brain.GetConstant("MakeCornerWaitDuration"));
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void FallBack()
        {
            // Tries the current target, then FindTarget, then the backup teammate, passing at once
            // to the first one available.
            if(m_Target != null)
            {
                Brain.Passing(m_Target, false);
                m_Passed    = true;
            }
            else if(FindTarget(Brain, out m_Target))
            {
                Brain.Passing(m_Target, false);
                m_Passed = true;
            }
            else
            {
                FindBackupTarget(Brain, out m_Target);
                if(m_Target != null)
                {
                    Brain.Passing(m_Target, false);
                    m_Passed = true;
                }
            }
        }

        //—————————————————————————————————————————————————————————————————————————
        public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            // Only Center and DropBall actions end the state.
            if(evt.m_Action == AvatarActionEvent.EValue.Center ||
               evt.m_Action == AvatarActionEvent.EValue.DropBall)
            {
                Brain.DefaultState();
            }
        }

        //—————————————————————————————————————————————————————————————————————————
        public static bool FindTarget(AiAvatar ballHolder, out AiAvatar target)
        {
            if(ballHolder == null)
            {
                target = null;
                return false;
            }

            // try everyone
            target = ballHolder.WhoToGiveTheBall(AiAvatar.EPassType.Decisive);
            if(IsTargetInvalid(ballHolder, target))
            {
                target = ballHolder.WhoToGiveTheBall(AiAvatar.EPassType.Tactical);
            }

            if(IsTargetInvalid(ballHolder, target))
            {
                target = ballHolder.WhoToGiveTheBall(AiAvatar.EPassType.Retreat);
            }

            if(IsTargetInvalid(ballHolder, target))
            {
                target = ballHolder.WhoToGiveTheBall(AiAvatar.EPassType.ByDefault);
            }


            // give up
            if(IsTargetInvalid(ballHolder, target))
            {
                // The last resort ignores pass quality. It takes the first entry of the opposing
                // goalkeeper's ClosestEnnemies that is neither IsGoal nor the ball holder.
                target = ballHolder.OpponentTeam.AiBrain.GoalKeeper.ClosestEnnemies.First(T => !T.Value.IsGoal && T.Value != ballHolder).Value;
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

            // A left-side team's target must have x of 0 or more, and a right-side team's x of 0
            // or less. Example: a left-side target at x = -1 is invalid.
            if(target.Team.IsLeftSide)
            {
                if(target.Position.x < 0.0f)
                {
                    return true;
                }
            }
            else
            {
                if(target.Position.x > 0.0f)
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

            // Takes the first non-IsGoal entry of ClosestFriends, with no side check.
            target = ballHolder.ClosestFriends.First(T => !T.Value.IsGoal).Value;
        }
    }
}
