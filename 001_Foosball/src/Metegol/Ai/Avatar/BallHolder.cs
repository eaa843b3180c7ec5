/*
 * Picks what an AI player does each update while it holds the ball, trying options in a fixed
 * priority order until one takes effect. Update first leaves the state when the ball is lost, then
 * handles tackle pressure, marking, crossing and overflow, then leaving or using the goal area,
 * and otherwise heads for the home position. Each Try and Choose helper returns true once it has
 * handed control to a Brain action such as Passing, Shooting, Dribbling or Dodging, and Update
 * returns at the first true. Many choices are random rolls of Random.value against tuning
 * constants, shifted by the player's stats and special skill. SetDebugString records which branch
 * ran and how long the same one has repeated.
 */
namespace Metegol.Ai.Avatar
{
	using UnityEngine;

	using JalbeVio;

	using Metegol.Avatar;

	using Metegol.Steering;


	internal class BallHolder : AvatarState
	{
		private bool m_HomeBaseReached = false;
		private Vector3[] m_Destinations;
		private Vector3 m_CurrentDestination;
		private float m_SqrFleeDistance;
		/// <summary>
		/// Keeps the flee from the goal going across updates once it has started, until FleeFrom
		/// reports true.
		/// </summary>
		private bool m_DoesGetOutOfZone = false;
		private string debugString = string.Empty;
		/// <summary>
		/// Seconds the same debug message has been repeated in a row; SetDebugString resets it to
		/// zero whenever the message changes.
		/// </summary>
		private float bugTime;

		public BallHolder()
		{

		}

		/// <summary>
		/// Turns on avoidance of every player for as long as the avatar carries the ball, and
		/// clears the home-base flag that forces a pass in TryPass and TryCenter.
		/// </summary>
		public override void Enter()
		{
			base.Enter();
			m_HomeBaseReached = false;
			Brain.Avoidance = true;
			Brain.AvoidMask = RadarME.EFilterMask.AllPlayer;
		}

		public override void Update()
		{

			if (!IsBallHolder())
			{
				Brain.DefaultState();
				SetDebugString("defaultstate");
				return;
			}

			// ChooseHowToAvoidTackle returns true on every branch, so Update always stops here
			// when a tackle is happening or possible.
			if (Brain.IsTackled() || Brain.CouldBeTackled())
			{
				if (ChooseHowToAvoidTackle())
				{
					SetDebugString("ChooseHowToAvoidTackle");
					return;
				}
				
			}


			// A coming mark gets a random dodge. A mark already in place instead gets the unmark
			// options, which may pass, shoot or clear.
			if (Brain.WillBeMarked())
			{
				if (TryDodge())
				{
					SetDebugString("TryDodge");
					return;
				}
				
			}
			else
			{
				if (Brain.IsMarked() && this.ChoosHowToDemark())
				{
					SetDebugString("ChoosHowToDemark");
					return;
				}
				
			}

			if (TryCenter())
			{
				SetDebugString("TryCenter");
				return;
			}
			
			if (TryOverflow())
			{
				SetDebugString("TryOverflow");
				return;
			}
			

			// Squared distances: 36 is 6 units from the goal. If FleeFrom returns false, seek
			// steering is turned off and the flag is set, so the next updates go on fleeing even
			// after the player is more than 6 units away.
			if (m_DoesGetOutOfZone || (Position - Goal.Position).sqrMagnitude < 36.0f)
			{
				if (this.FleeFrom(Goal.Position, 64.0f))
				{
					this.m_DoesGetOutOfZone = false;
					return;
				}
				else
				{
					this.Brain.SeekSteer.Disable();
					this.m_DoesGetOutOfZone = true;
					return;
				}
			}

			// 49 is 7 units squared. Because the 6-unit case has already returned, this branch
			// only covers the 6 to 7 unit ring. There the player shoots only if it is nearer the
			// goal line in z than the keeper, CanShootToGoal returns null and CouldShoot holds;
			// otherwise it passes to the closest teammate.
			if ((Position - Goal.Position).sqrMagnitude < 49.0f)
			{
				if (Position.z < DataTable.GoalKeeper.Position.z && Brain.CanShootToGoal() == null && Brain.CouldShoot())
				{
					Brain.Shooting(true);
				}
				else
				{
					Brain.Passing(Brain.ClosestFriend, true);
				}
				SetDebugString("shooting range");
				return;
			}
			
			GoToPosition(Brain.HomePosition);

		}

		/// <summary>
		/// Compares with the previous message: a repeat adds this frame's deltaTime to bugTime, and
		/// a new message resets bugTime to 0.
		/// </summary>
		private void SetDebugString(string msg)
		{
			if (debugString == msg)
			{
				bugTime += Time.deltaTime;
			}
			else
			{
				bugTime = 0;
				
			}


			debugString =msg;
		}

		public override void OnDrawGizmos()
		{

		}

		protected bool IsBallHolderSinceLongTime()
		{
			return (Brain.TimeSinceHasTheBall() > Brain.GetConstant("BallHolderMaxDuration"));
		}

		/// <summary>
		/// Requires the dribble clock to be open and the point DribbleSafeDistance ahead along the
		/// avatar's forward to lie inside the field. The field bounds are 2D, so their y is
		/// compared against the world z.
		/// </summary>
		protected bool CanDribble()
		{
			if (Brain.GetClock(AiAvatar.EClockName.Dribble))
			{
				Vector3 safeZone = Position + AvatarControlled.Transform.forward * Brain.GetConstant("DribbleSafeDistance");
				if (safeZone.x > Field.TopRightBound.x || safeZone.z > Field.TopRightBound.y)
				{
					return false;
				}

				if (safeZone.x < Field.BottomLeftBound.x || safeZone.z < Field.BottomLeftBound.y)
				{
					return false;
				}

				return true;
			}

			return false;
		}

		private bool TryPass()
		{
			// Looks for a decisive pass first and falls back to a tactical one. shortPass comes
			// from whichever lookup ran last.
			AiAvatar passTo = null;
			bool shortPass;

			passTo = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Decisive, out shortPass);

			if (passTo == null)
			{
				passTo = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out shortPass);
			}

			if (passTo != null)
			{
				// Example: PassChoice 0.4 and an influence of 0.5 give 0.2 for a selfish player
				// and 0.6 for a selfless one. A pass special skill then multiplies the result by
				// 1.25.
				var passChoice = Brain.GetConstant("PassChoice");

				if (AvatarControlled.Stats.GetTeamPlay() == AvatarStats.ETeamPlay.Selfish)
				{
					passChoice -= passChoice * Brain.GetConstant("TeamplayPassOverShootInfluence");
				}
				else if (AvatarControlled.Stats.GetTeamPlay() == AvatarStats.ETeamPlay.Selfless)
				{
					passChoice += passChoice * Brain.GetConstant("TeamplayPassOverShootInfluence");
				}

				if (Brain.IsMySpecialSkill(MelvoNia.Constants.Game.EAction.Pass))
				{
					passChoice = passChoice * 1.25f;
				}

				// Random.value lies in [0, 1], so values at or above 1 always pass. Holding the
				// ball too long, or having reached the home base, forces the pass whatever the
				// roll.
				if (Random.value < passChoice || IsBallHolderSinceLongTime() || m_HomeBaseReached)
				{
					Brain.Passing(passTo, shortPass);

					return true;
				}

			}

			return false;
		}

		private bool TryCenter()
		{

			// Works the same way as TryPass, but uses the CenterChoice constant and the
			// WhoToCenter lookups, and always sends a short pass.
			if (Brain.CouldCenter())
			{
				AiAvatar passTo = null;
				passTo = Brain.WhoToCenter(AiAvatar.EPassType.Decisive);

				if (passTo == null)
				{
					passTo = Brain.WhoToCenter(AiAvatar.EPassType.Tactical);
				}

				if (passTo != null)
				{
					float passChoice = Brain.GetConstant("CenterChoice");

					if (AvatarControlled.Stats.GetTeamPlay() == AvatarStats.ETeamPlay.Selfish)
					{
						passChoice -= passChoice * Brain.GetConstant("TeamplayPassOverShootInfluence");
					}
					else if (AvatarControlled.Stats.GetTeamPlay() == AvatarStats.ETeamPlay.Selfless)
					{
						passChoice += passChoice * Brain.GetConstant("TeamplayPassOverShootInfluence");
					}

					if (Brain.IsMySpecialSkill(MelvoNia.Constants.Game.EAction.Pass))
					{
						passChoice = passChoice * 1.25f;
					}

					if (Random.value < passChoice || IsBallHolderSinceLongTime() || m_HomeBaseReached)
					{
						Brain.Passing(passTo, true);

						return true;
					}

				}
			}

			return false;
		}

		private bool TryOverflow()
		{
			AiAvatar overflowTarget = Brain.WhoToOverflow();

			if (overflowTarget != null &&
				Random.value < Brain.GetConstant("OverflowChoice"))
			{
				Brain.Overflowing(overflowTarget);

				return true;
			}

			return false;
		}

		private bool TryDodge()
		{
			if (Random.value < Brain.GetConstant("DodgeChoice"))
			{
				Brain.Dodging(Brain.ClosestEnnemy);
				return true;
			}

			return false;
		}

		protected bool ChooseActionWithBall()
		{
			// direction.y minus direction.x is used as the width of the open shooting cone.
			Vector2 direction = Brain.ComputeShootDirection();
			AiAvatar shareWith = null;
			bool shortPass = true;
			// Despite its name, this holds the ball holder's own squared distance to the goal. It
			// is compared with the goalkeeper's, so a holder nearer the goal than the keeper also
			// looks for a receiver.
			float closestEnnemyDistanceSq = (Position - Goal.Position).sqrMagnitude;
			float goalKeeperDistanceSq = (DataTable.GoalKeeper.Position - Goal.Position).sqrMagnitude;
			if (direction.y - direction.x < Brain.GetConstant("AlwaysShootMinCone") || closestEnnemyDistanceSq < goalKeeperDistanceSq)
			{
				// Receivers are tried in order: decisive, then tactical, then retreat. The first
				// non-null one is kept.
				shareWith = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Decisive, out shortPass);
				if (shareWith == null)
				{
					shareWith = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out shortPass);
				}

				if (shareWith == null)
				{
					shareWith = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Retreat, out shortPass);
				}
			}

			if (Brain.CouldShoot())
			{

				if (shareWith != null)
				{
					float passOverShootChoice = Brain.GetConstant("PassOverShootChoice");

					if (AvatarControlled.Stats.GetTeamPlay() == AvatarStats.ETeamPlay.Selfish)
					{
						passOverShootChoice -= passOverShootChoice * Brain.GetConstant("TeamplayPassOverShootInfluence");
					}
					else if (AvatarControlled.Stats.GetTeamPlay() == AvatarStats.ETeamPlay.Selfless)
					{
						passOverShootChoice += passOverShootChoice * Brain.GetConstant("TeamplayPassOverShootInfluence");
					}

					// Example: PassOverShootChoice 0.6 with a shoot special skill becomes 0.45, so
					// a roll of 0.5 shoots and a roll of 0.3 passes.
					if (Brain.IsMySpecialSkill(MelvoNia.Constants.Game.EAction.Pass))
					{
						passOverShootChoice = passOverShootChoice * 1.25f;
					}

					if (Brain.IsMySpecialSkill(MelvoNia.Constants.Game.EAction.Shoot))
					{
						passOverShootChoice = passOverShootChoice * 0.75f;
					}


					if (Random.value > passOverShootChoice)
					{
						Brain.Shooting(false);
					}
					else
					{
						Brain.Passing(shareWith, shortPass);
					}

					return true;

				}
				else
				{
					Brain.Shooting(false);
					return true;
				}
			}
			else if (shareWith != null)
			{
				Brain.Passing(shareWith, shortPass);
				return true;
			}
			else
			{
				return false;
			}

		}

		/// <summary>
		/// Chooses the response to tackle pressure from two facts: whether a pressing-pass receiver
		/// exists and whether there is room to dribble. With a receiver and room, it dribbles or
		/// passes. With a receiver and no room, it dodges the tackler or passes. With room and no
		/// receiver, it dribbles or dodges. With neither, it always dodges.
		/// </summary>
		protected bool ChooseHowToAvoidTackle()
		{
			bool canDribble = this.CanDribble();
			AiAvatar shareWith = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Pressing);

			float passOverDribbleChoice = Brain.GetConstant("PassOverDribbleChoice");

			// A confident morale lowers the pass weight and a losing morale raises it, by
			// MoralPassOverDribbleInfluence of its own value. A pass skill then multiplies the
			// weight by 1.25, and a dribble skill by 0.75.
			if (AvatarControlled.Stats.GetMoral() == AvatarStats.EMoral.Confident)
			{
				passOverDribbleChoice -= passOverDribbleChoice * Brain.GetConstant("MoralPassOverDribbleInfluence");
			}
			else if (AvatarControlled.Stats.GetMoral() == AvatarStats.EMoral.Loser)
			{
				passOverDribbleChoice += passOverDribbleChoice * Brain.GetConstant("MoralPassOverDribbleInfluence");
			}

			if (Brain.IsMySpecialSkill(MelvoNia.Constants.Game.EAction.Pass))
			{
				passOverDribbleChoice = passOverDribbleChoice * 1.25f;
			}
			if (Brain.IsMySpecialSkill(MelvoNia.Constants.Game.EAction.Dribble))
			{
				passOverDribbleChoice = passOverDribbleChoice * 0.75f;
			}

			if (shareWith != null)
			{
				if (canDribble)
				{
					if (Random.value > passOverDribbleChoice)
					{
						Brain.Dribbling();
					}
					else
					{
						Brain.Passing(shareWith, false);
					}

					return true;
				}
				else
				{
					if (Random.value > passOverDribbleChoice)
					{
						Brain.Dodging(Brain.Tackler);

					}
					else
					{
						Brain.Passing(shareWith, false);
					}
					return true;
				}
			}
			else
			{
				if (canDribble)
				{
					if (Random.value > passOverDribbleChoice)
					{
						Brain.Dribbling();
					}
					else
					{
						Brain.Dodging(Brain.Tackler);

					}

					return true;

				}
				else
				{
					Brain.Dodging(Brain.Tackler);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// When the holder could be blocked, a random roll may overflow toward
		/// Brain.OverFlowTarget. Otherwise it falls back to ChooseActionWithBall and then to a
		/// clearance, and returns false only if none of these apply.
		/// </summary>
		protected bool ChoosHowToDemark()
		{
			bool blockable = Brain.CouldBeBlocked();

			if (blockable && Random.value < Brain.GetConstant("OverflowChoice"))
			{
				Brain.Overflowing(Brain.OverFlowTarget);
				return true;
			}


			if (ChooseActionWithBall())
			{
				return true;
			}

			if (Brain.CouldClear())
			{
				Brain.Clearing();
				return true;
			}

			return false;
		}
	}
}
