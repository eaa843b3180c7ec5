/*
 * Drives an AI avatar that has the ball, making one decision per Update call in a fixed priority
 * order. It leaves the state once the ball is lost, then reacts to tackles and marking, tries a
 * center or an overflow, and shoots when close to the opponent goal. Otherwise it walks home and
 * wanders between three nearby points while looking for a shot or pass. Each Try/Choose helper
 * returns true once it has handed an action to Brain, and that ends the frame's decision. Chances
 * are Brain.GetConstant values scaled by the avatar's team-play or morale stats and its special
 * skills, then compared with UnityEngine.Random.value. A wander timer and a count of destination
 * changes force a team strategy change and a pass attempt.
 */
using System;
using JalbeVio;

using UnityEngine;

using Foosball.Avatar;
using Foosball.Ai.Team;
using static Foosball.Steering.RadarFB;

using static MelvoNia.Constants.Game;

namespace Foosball.Ai.Avatar
{
    internal class BallHolder :
        AvatarState
    {
        /// <summary>
        /// False until the avatar reaches Brain.HomePosition. While it is false, Update steers
        /// home; once it is true, Update wanders the three destinations. Enter and each strategy
        /// change set it back to false.
        /// </summary>
        private bool                                            m_HomeBaseReached;

        /// <summary>
        /// Index 0 to 2 into m_Destinations for the point currently targeted. ChooseDestination
        /// always moves it to one of the two other indices.
        /// </summary>
        private int                                             m_DestinationChoice;
        /// <summary>
        /// Holds home at index 0 plus two points offset toward the own goal and sideways. It is
        /// filled by ComputeDestinations and stays null until home is first reached, which
        /// OnDrawGizmos checks.
        /// </summary>
        private Vector3[]                                       m_Destinations;
        /// <summary>
        /// The wander point m_Destinations[m_DestinationChoice] plus a random unit offset in the XZ
        /// plane.
        /// </summary>
        private Vector3                                         m_CurrentDestination;
        private float                                           m_SqrFleeDistance;
        /// <summary>
        /// Seconds accumulated only while wandering after home was reached. It is reset on Enter
        /// and on each strategy change, and compared with the StrategyTimeOut constant.
        /// </summary>
        private float                                           m_EndOfActionTime;
        /// <summary>
        /// Counts ChooseDestination calls; only the strategy change in Update resets it.
        /// </summary>
        private int                                             m_DestinationChanges;

        /// <summary>
        /// Seconds the same label has been passed to SetDebugString in a row.
        /// </summary>
        private float bugTime = 0.0f;
        private string debugString = String.Empty;

        //—————————————————————————————————————————————————————————————————————————
        public BallHolder()
        {
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Enter()
        {
            base.Enter();
            // Every entry restarts from walking home, so the wander points are rebuilt from the
            // current home position.
            m_HomeBaseReached = false;
			m_EndOfActionTime = 0.0f;

            // Avoidance steering is enabled against the AllPlayer filter mask while carrying the
            // ball.
            Brain.Avoidance                         = true;
            Brain.AvoidMask                         = EFilterMask.AllPlayer;
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Update()
        {
            // As soon as this avatar no longer holds the ball, control goes back to
            // Brain.DefaultState.
            if(!this.IsBallHolder())
            {
                this.Brain.DefaultState();
                this.SetDebugString("defaultstate");
                return;
            }

            // Tackle handling comes first. ChooseHowToAvoidTackle returns true on every path, so
            // any tackle threat ends the frame here.
            if(this.Brain.IsTackled() || this.Brain.CouldBeTackled())
            {
                if (this.ChooseHowToAvoidTackle())
                {
                    this.SetDebugString("ChooseHowToAvoidTackle");
                    return;
                }
            }

            // WillBeMarked takes precedence over IsMarked: a dodge is tried only for an upcoming
            // marking, and demarking only when already marked. If the chosen reaction declines,
            // control falls through to the options below.
            if(this.Brain.WillBeMarked())
            {
                if(this.TryDodge())
                {
                    this.SetDebugString("TryDodge");
                    return;
                }
            }
            else if(this.Brain.IsMarked())
            {
                if(this.ChoosHowToDemark())
                {
                    this.SetDebugString("ChoosHowToDemark");
                    return;
                }
            }

            // Center and overflow each depend on a random roll and may decline, letting the frame
            // continue.
            if (this.TryCenter())
            {
                this.SetDebugString("TryCenter");
                return;
            }


            if (this.TryOverflow())
            {
                this.SetDebugString("TryOverflow");
                return;
            }

            // 36 is 6 squared, so within 6 units of the opponent goal the avatar shoots before any
            // wandering logic.
            if ((this.Position - OpponentGoal.Position).sqrMagnitude < 36.0f)
            {
                this.Brain.Shooting(true);
                return;
            }

            // First phase, walk home. On arrival ReachHomeBase builds the wander points, and an
            // action with the ball is tried on that same frame.
            if (!this.m_HomeBaseReached)
            {
                if (this.ReachHomeBase())
                {
                    this.ChooseActionWithBall();
                }
            }
            else
            {
                // Second phase. ChooseActionWithBall runs first, and ReachDestination only runs
                // when no action was taken. Arriving at a point picks the next one and triggers a
                // second action attempt.
                if(!this.ChooseActionWithBall() && this.ReachDestination())
                {
                    this.ChooseActionWithBall();
                }
                // The timer advances even on frames where an action was chosen.
                this.m_EndOfActionTime += Time.deltaTime;

                // Stall guard: StrategyTimeOut seconds of wandering or more than 2 destination
                // picks triggers it. The pick made on arriving home counts as 1, so reaching two
                // wander points in a row gives 3.
                if(this.m_EndOfActionTime > this.Brain.GetConstant("StrategyTimeOut") || this.m_DestinationChanges > 2) 
                {
                    this.SetDebugString("ChangeStrategy");
                    this.Brain.AiTeam.ChangeStrategy();
                    // TryPass runs while m_HomeBaseReached is still true, so any receiver it finds
                    // is passed to without the random roll. The flag is cleared only afterwards.
                    this.TryPass();
                    this.m_EndOfActionTime = 0.0f;
                    this.m_DestinationChanges = 0;
                    this.m_HomeBaseReached = false;
                }
            }
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void OnDrawGizmos()
        {
            // Draws home in green, the two offset points in yellow and the current target in red,
            // with an arrow from the avatar. Nothing is drawn until ComputeDestinations has run.
            if(m_Destinations != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawCube(m_Destinations[0], Vector3.one * 0.25f);
                Gizmos.color = Color.yellow;
                Gizmos.DrawCube(m_Destinations[1], Vector3.one * 0.25f);
                Gizmos.DrawCube(m_Destinations[2], Vector3.one * 0.25f);

                Gizmos.color = Color.red;
                Gizmos.DrawCube(m_CurrentDestination, Vector3.one * 0.25f);

                JalbeVio.GizmosTools.DrawArrow(Position, m_CurrentDestination);
            }
        }

        /// <summary>
        /// Tracks how many seconds in a row Update has ended on the same labelled branch,
        /// restarting from 0 whenever the label changes.
        /// </summary>
        private void SetDebugString(String msg)
        {
            if(this.debugString == msg)
            {
                this.bugTime +=  UnityEngine.Time.deltaTime;
            }
            else
            {
                this.bugTime = 0.0f;
            }

            this.debugString = msg;

            if(this.bugTime > 2.0f)
            {
            }
        }

        //—————————————————————————————————————————————————————————————————————————
        private bool ReachHomeBase()
        {
            // GoToPosition returns true on arrival. Only then are the points built and the first
            // one drawn, and starting from index 0 makes that first pick point 1 or 2.
            if(this.GoToPosition(Brain.HomePosition))
            {
                m_HomeBaseReached = true;
                m_DestinationChoice = 0;
                this.ComputeDestinations();
                this.ChooseDestination();
                return true;
            }
            else
            {
                return false;
            }
        }

        //—————————————————————————————————————————————————————————————————————————
        private bool ReachDestination()
        {
            // Arrival picks the next wander point and reports true so Update retries an action
            // with the ball.
            if(GoToPosition(m_CurrentDestination))
            {
                this.ChooseDestination();
                return true;
            }
            else
            {
                return false;
            }
        }

        //—————————————————————————————————————————————————————————————————————————
        private void ComputeDestinations()
        {
            // The three points are 8 units apart: index 0 is home, and the others lie 8 units from
            // home along the direction from the opponent goal toward the own goal.
            float Distance = 8.0f;
            m_Destinations = new Vector3[3];

            m_Destinations[0] = Brain.HomePosition;

            Vector3 DirMidToGoal = (Goal.Position - OpponentGoal.Position).NormalizedSafe() * Distance;

            // Left keeps one point straight back and one shifted to -z, Right mirrors that to +z,
            // and Middle uses both shifted points. Example: home (0,0,0) with the own goal on -x
            // gives Left points (-8,0,0) and (-8,0,-8). A side outside these three leaves points 1
            // and 2 at the origin.
            switch (Brain.AiTeam.CurrentSide)
            {
                case ESide.Left:
                    m_Destinations[1] = Brain.HomePosition + DirMidToGoal;
                    m_Destinations[2] = Brain.HomePosition + DirMidToGoal + new Vector3(0.0f, 0.0f, -Distance);
            break;

                case ESide.Middle:
                    m_Destinations[1] = Brain.HomePosition + DirMidToGoal + new Vector3(0.0f, 0.0f, -Distance);
                    m_Destinations[2] = Brain.HomePosition + DirMidToGoal + new Vector3(0.0f, 0.0f, Distance);
            break; 

                case ESide.Right:    
                    m_Destinations[1] = Brain.HomePosition + DirMidToGoal;
                    m_Destinations[2] = Brain.HomePosition + DirMidToGoal + new Vector3(0.0f, 0.0f, Distance);
            break;
            }
        }

        //—————————————————————————————————————————————————————————————————————————
        private void ChooseDestination()
        {
            // Even odds between the two other indices, so the same point is never chosen twice in
            // a row.
            if (m_DestinationChoice == 0)
            {
                if(UnityEngine.Random.value > 0.5f)
                {
                    m_DestinationChoice = 1;
                }
                else
                {
                    m_DestinationChoice = 2;
                }
            }
            else
            if (m_DestinationChoice == 1)
            {
                if(UnityEngine.Random.value > 0.5f)
                {
                    m_DestinationChoice = 0;
                }
                else
                {
                    m_DestinationChoice = 2;
                }
            }
            else
            {
                if(UnityEngine.Random.value > 0.5f)
                {
                    m_DestinationChoice = 0;
                }
                else
                {
                    m_DestinationChoice = 1;
                }
            }

            // Both components are in 0..1 before normalizing, so the unit offset always points
            // into the +x/+z quadrant. Example: 0.3 and 0.4 give (0.6, 0, 0.8).
            m_CurrentDestination = new Vector3(UnityEngine.Random.value,0.0f,UnityEngine.Random.value);
            m_CurrentDestination = m_CurrentDestination.NormalizedSafe();
            m_CurrentDestination += m_Destinations[m_DestinationChoice];

            // Every pick counts toward the stall limit checked in Update, including the first one
            // made on reaching home.
            m_DestinationChanges++;
        }

        #region Actions
        //—————————————————————————————————————————————————————————————————————————
        protected bool IsBallHolderSinceLongTime()
        {
            // True once the ball has been held longer than BallHolderMaxDuration. In TryPass and
            // TryCenter this skips the random roll.
            return Brain.TimeSinceHasTheBall() > Brain.GetConstant("BallHolderMaxDuration");
        }

        //—————————————————————————————————————————————————————————————————————————
        protected bool CanDribble()
        {
            // Needs the Dribble clock and a point DribbleSafeDistance ahead inside the field. The
            // bounds are Vector2s whose y is compared with world z.
            if(Brain.GetClock(AiAvatar.EClockName.Dribble))
            {
                Vector3 DribblePosition = Position + AvatarControlled.Transform.forward * Brain.GetConstant("DribbleSafeDistance");
                if( DribblePosition.x > Field.TopRightBound.x || DribblePosition.z > Field.TopRightBound.y)
                {
                    return false;
                }
                
                if(DribblePosition.x < Field.BottomLeftBound.x || DribblePosition.z < Field.BottomLeftBound.y)
                {
                    return false;
                }
                
                return true;
            }
            
            return false;
        }

        //—————————————————————————————————————————————————————————————————————————
        private bool TryPass()
        {
            // Prefers a Decisive receiver and falls back to a Tactical one before rolling.
            AiAvatar BestPass = null;
            bool IsCenter;

            BestPass = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Decisive, out IsCenter);
            if (BestPass == null)
            {
                BestPass = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out IsCenter);
            }

            if (BestPass != null)
            {
                // A Selfish avatar loses the TeamplayPassOverShootInfluence fraction and a
                // Selfless one gains it, then the Pass skill multiplies by 1.25. Example: 0.4 with
                // influence 0.5 gives 0.2 Selfish, or 0.6 Selfless and 0.75 with the skill.
                float PassChoice = Brain.GetConstant("PassChoice");
                if (AvatarControlled.Stats.GetTeamPlay() == Foosball.Avatar.AvatarStats.ETeamPlay.Selfish)
                {
                    PassChoice -= (PassChoice * Brain.GetConstant("TeamplayPassOverShootInfluence"));
                }
                else if (AvatarControlled.Stats.GetTeamPlay() == Foosball.Avatar.AvatarStats.ETeamPlay.Selfless)
                {
                    PassChoice += (PassChoice * Brain.GetConstant("TeamplayPassOverShootInfluence"));
                }

                if (Brain.IsMySpecialSkill(EAction.Pass))
                {
                    PassChoice *= 1.25f;
                }

                // A chance above 1 always passes. Holding the ball too long or having reached home
                // also passes without the roll.
                if(UnityEngine.Random.value < PassChoice || this.IsBallHolderSinceLongTime() || m_HomeBaseReached)
                {
                    Brain.Passing(BestPass, IsCenter);
                    return true;
                }
            }

            return false;
        }

        //—————————————————————————————————————————————————————————————————————————
        private bool TryCenter()
        {
            // Uses the same weighting as TryPass but starts from CenterChoice, requires
            // Brain.CouldCenter, and always passes with the center flag set.
            if (Brain.CouldCenter())
            {
                AiAvatar BestCenter = null;

                BestCenter = Brain.WhoToCenter(AiAvatar.EPassType.Decisive);
                if (BestCenter == null)
                {
                    BestCenter = Brain.WhoToCenter(AiAvatar.EPassType.Tactical);
                }

                if (BestCenter != null)
                {
                    float PassChoice = Brain.GetConstant("CenterChoice");
                    if (AvatarControlled.Stats.GetTeamPlay() == Foosball.Avatar.AvatarStats.ETeamPlay.Selfish)
                    {
                        PassChoice -= (PassChoice * Brain.GetConstant("TeamplayPassOverShootInfluence"));
                    }
                    else if (AvatarControlled.Stats.GetTeamPlay() == Foosball.Avatar.AvatarStats.ETeamPlay.Selfless)
                    {
                        PassChoice += (PassChoice * Brain.GetConstant("TeamplayPassOverShootInfluence"));
                    }

                    if (Brain.IsMySpecialSkill(EAction.Pass))
                    {
                        PassChoice *= 1.25f;
                    }

                    if (UnityEngine.Random.value < PassChoice || this.IsBallHolderSinceLongTime() || m_HomeBaseReached)
                    {
                        Brain.Passing(BestCenter, true);
                        return true;
                    }
                }
            }

            return false;
        }

        //—————————————————————————————————————————————————————————————————————————
        private bool TryOverflow()
        {
            // Overflows the teammate from WhoToOverflow with probability OverflowChoice; stats and
            // skills do not scale it.
            AiAvatar BestTeamOverflow = Brain.WhoToOverflow();
            if (BestTeamOverflow != null)
            {
                if (UnityEngine.Random.value < Brain.GetConstant("OverflowChoice"))
                {
                    Brain.Overflowing(BestTeamOverflow);
                    return true;
                }
            }

            return false;
        }

        //—————————————————————————————————————————————————————————————————————————
        private bool TryDodge()
        {
            // Dodges the closest opponent with probability DodgeChoice; otherwise Update continues
            // down its list.
            if(UnityEngine.Random.value < Brain.GetConstant("DodgeChoice"))
            {
                Brain.Dodging(Brain.ClosestEnnemy);
                return true;
            }

            return false;
        }

        #endregion

        //—————————————————————————————————————————————————————————————————————————
        protected bool ChooseActionWithBall()
        {
            // Receivers are only searched when the computed shoot direction's y minus x is below
            // AlwaysShootMinCone, or the avatar is nearer the opponent goal than the opposing
            // goalkeeper. Otherwise BestPass stays null and a shot is taken if possible.
            Vector2 Direction = Brain.ComputeShootDirection();

            AiAvatar BestPass = null;
            bool IsCenter = true;

            float PlayerSqrDist = (this.Position       - this.OpponentGoal.Position).sqrMagnitude;
            float GoalSqrDist   = (this.OpponentTeam.AiBrain.GoalKeeper.Position - this.OpponentGoal.Position).sqrMagnitude;

            if((Direction.y - Direction.x < this.Brain.GetConstant("AlwaysShootMinCone")) || PlayerSqrDist < GoalSqrDist)
            {
                // Falls back from Decisive to Tactical to Retreat receivers.
                BestPass = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Decisive, out IsCenter);
                if (BestPass == null)
                {
                    BestPass = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out IsCenter);
                }
                if (BestPass == null)
                {
                    BestPass = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Retreat, out IsCenter);
                }
            }

            if ( Brain.CouldShoot())
            {
                if (BestPass != null)
                {
                    // This is the chance of passing instead of shooting, scaled by team play like
                    // PassChoice and then ×1.1 for a Pass specialist and ×0.75 for a Shoot
                    // specialist. Example: 0.5 for a Shoot specialist gives 0.375, so rolls above
                    // 0.375 shoot.
                    float PassOverShootChoice = Brain.GetConstant("PassOverShootChoice");
                    if (AvatarControlled.Stats.GetTeamPlay() == Foosball.Avatar.AvatarStats.ETeamPlay.Selfish)
                    {
                        PassOverShootChoice -= (PassOverShootChoice * Brain.GetConstant("TeamplayPassOverShootInfluence"));
                    }
                    else if (AvatarControlled.Stats.GetTeamPlay() == Foosball.Avatar.AvatarStats.ETeamPlay.Selfless)
                    {
                        PassOverShootChoice += (PassOverShootChoice * Brain.GetConstant("TeamplayPassOverShootInfluence"));
                    }

                    if (Brain.IsMySpecialSkill(EAction.Pass))
                    {
                        PassOverShootChoice *= 1.1f;
                    }
                    if (Brain.IsMySpecialSkill(EAction.Shoot))
                    {
                        PassOverShootChoice *= 0.75f;
                    }

                    if (UnityEngine.Random.value > PassOverShootChoice)
                    {
                        Brain.Shooting(false);
                        return true;
                    }
                    else
                    {
                        Brain.Passing(BestPass, IsCenter);
                        return true;
                    }
                }
                Brain.Shooting(false);
                return true;
            }
            else
            {
                // Without a shot, the avatar passes if a receiver was found. Returning false means
                // neither a shot nor a pass was possible, so the caller keeps moving.
                if (BestPass != null)
                {
                    Brain.Passing(BestPass, IsCenter);
                    return true;
                }
            }

            return false;
        }

        //—————————————————————————————————————————————————————————————————————————
        protected bool ChooseHowToAvoidTackle()
        {
            // The constant is the chance of the pass-side option. It is lowered for a Confident
            // avatar and raised for a Loser by MoralPassOverDribbleInfluence, then ×1.25 for a
            // Pass specialist and ×0.75 for a Dribble specialist.
            bool CanDribble = this.CanDribble();
            AiAvatar BestSafePass = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Pressing);
            float DribbleOverPassChoice = Brain.GetConstant("PassOverDribbleChoice");
            if (AvatarControlled.Stats.GetMoral() == Foosball.Avatar.AvatarStats.EMoral.Confident)
            {
                DribbleOverPassChoice -= (DribbleOverPassChoice * Brain.GetConstant("MoralPassOverDribbleInfluence"));
            }
            else if(AvatarControlled.Stats.GetMoral() == Foosball.Avatar.AvatarStats.EMoral.Loser)
            {
                DribbleOverPassChoice += (DribbleOverPassChoice * Brain.GetConstant("MoralPassOverDribbleInfluence"));
            }

            if(Brain.IsMySpecialSkill(EAction.Pass))
            {
                DribbleOverPassChoice *= 1.25f;
            }
            if(Brain.IsMySpecialSkill(EAction.Dribble))
            {
                DribbleOverPassChoice *= 0.75f;
            }


            // A roll above the chance picks the evasive move: dribble when CanDribble allows it,
            // otherwise a dodge of the tackler. A roll at or below it passes to the Pressing
            // receiver.
            if(BestSafePass != null)
            {
                if(CanDribble)
                {
                    if(UnityEngine.Random.value > DribbleOverPassChoice)
                    {
                        Brain.Dribbling();
                    }
                    else
                    {
                        Brain.Passing(BestSafePass, false);
                    }
                }
                else
                {
                    if(UnityEngine.Random.value > DribbleOverPassChoice)
                    {
                        Brain.Dodging(Brain.Tackler);
                    }
                    else
                    {
                        Brain.Passing(BestSafePass, false);
                    }
                }
                return true;
            }
            else
            {
                // With no receiver, the same roll chooses between dribble and dodge. When
                // dribbling is impossible the avatar dodges outright.
                if(CanDribble)
                {
                    if(UnityEngine.Random.value > DribbleOverPassChoice)
                    {
                        Brain.Dribbling();
                    }
                    else
                    {
                        Brain.Dodging(Brain.Tackler);
                    }
                    return true;
                }
                Brain.Dodging(Brain.Tackler);
                return true;
            }

            return false;
        }

        //—————————————————————————————————————————————————————————————————————————
        protected bool ChoosHowToDemark()
        {
            // Overflow is tried only when Brain.CouldBeBlocked and the OverflowChoice roll
            // succeeds. After that comes a shot or pass, then a clearance. False returns control
            // to the remaining options in Update.
            if (Brain.CouldBeBlocked() && UnityEngine.Random.value < Brain.GetConstant("OverflowChoice"))
            {
                Brain.Overflowing(Brain.OverFlowTarget);
                return true;
            }

            if (ChooseActionWithBall()) return true;

            if (Brain.CouldClear())
            {
                Brain.Clearing();
                return true;
            }

            return false;
        }
    }
}
