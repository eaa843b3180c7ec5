/*
 * Sets up and serves the playing area for a match. Initialize reads the corner and six-metre
 * markers from child transforms and records the ground rectangle in x/z. It then links the goal,
 * out-of-field and in-field child components to the shared DataTable. Those components report back
 * through GoalTriggered and OutFieldTriggered, which turn each hit into an EEvent.Goal or
 * EEvent.OutOfField broadcast on the NotifierManager. The geometry helpers classify, test and
 * clamp positions against the rectangle, and Pause/Resume freeze and restart the child particle
 * systems and animations. Initialize must run first, since it fills the bounds, the arrays and the
 * event manager.
 */
using System.Collections.Generic;
using MelvoNia.Constants.Event;
using Foosball.Avatar;
using UnityEngine;
using JalbeVio.Pause;
using JalbeVio;
using static MelvoNia.Constants.Game;
using Sports.Field;

namespace Foosball.Field
{
	public class Field : AField<Field, IField, IFieldComponent>, IPausable, IField
	{
		/// <summary>
		/// Fixed size of m_Goals; RegisterGoal ignores any goal once this many have been accepted.
		/// </summary>
		private const int				c_GoalsCount = 2; 
		
		// Goals Generation Variables
		// -------------------------------------
		private DataTable				m_DataTable;

		/// <summary>
		/// Created by RegisterGoal on first use and indexed by the EGoal id, so a slot stays null
		/// if no goal was registered with that id.
		/// </summary>
		private GoalFB[]				m_Goals;					
		/// <summary>
		/// Counts accepted RegisterGoal calls, not distinct ids, so two calls with the same id
		/// still use up the limit.
		/// </summary>
		private int						m_GoalsCount;

		// Out Field
		// -------------------------------------
		private OutFieldFB[]			m_OutFields;

		/// <summary>
		/// Marker transforms under the Bounds child; Initialize copies their x and z into
		/// m_BottomLeftBound and m_TopRightBound.
		/// </summary>
		private Transform				m_BottomLeftCorner;
		private Transform				m_TopRightCorner;

		/// <summary>
		/// Looked up directly under the field root; OutFieldTriggered drops the ball on them for a
		/// six-metre restart, and the penalty spot properties return the same transforms.
		/// </summary>
		private Transform				m_Left6m;
		private Transform				m_Right6m;

		/// <summary>
		/// Added as a component near the end of Initialize; it runs the timed field event for this
		/// field type.
		/// </summary>
		private FieldEventManager		m_FieldEventManager;

		// Game Events Variable
		// -------------------------------------
		private ParticleSystem[]		m_ParticleSystems;
		/// <summary>
		/// Gathered from all children once during Initialize; Pause and Resume act on every entry,
		/// and AnimWaterEvent acts only on the water animations.
		/// </summary>
		private Animation[]				m_Animations;


		// Pause
		private PauseManager	        m_PauseManager;

//-----------------------------------------------------------------------------
		public Field()
		{
		}

//-----------------------------------------------------------------------------

		public bool Initialize(DataTable dataTable, string name, ETeam eField, int maxGoalsCount)
		{
			// Caches the PauseManager singleton; Register at the end of this method looks it up
			// again and registers on the Game layer.
			Singleton<PauseManager>.GetInstance(ref m_PauseManager);

			Initialize();

			// Bounds Zones
			Transform bounds;

			// A missing Bounds child aborts setup with false before any goal or zone is linked.
			bounds = Finder.FindTransform(transform, "Bounds");
			if (!bounds.IsValid("Field.Bounds"))
				return false;

			// The corners are looked up under Bounds, while the six-metre markers are looked up
			// under the field root.
			m_BottomLeftCorner	= Finder.FindTransform(bounds, "BottomLeft");
			m_TopRightCorner	= Finder.FindTransform(bounds, "TopRight");
					
			m_Left6m			= Finder.FindTransform(transform, "Left6m");
			m_Right6m			= Finder.FindTransform(transform, "Right6m");

			// Each corner is optional: when a marker is missing, its bound keeps its previous
			// value. Vector2.y stores world z because the field lies in the x/z plane.
			if (m_BottomLeftCorner.IsValid("Bounds/BottomLeft"))
			{
				m_BottomLeftBound.x = m_BottomLeftCorner.position.x;
				m_BottomLeftBound.y = m_BottomLeftCorner.position.z;
			}

			if (m_TopRightCorner.IsValid("Bounds/TopRight"))
			{
				m_TopRightBound.x = m_TopRightCorner.position.x;
				m_TopRightBound.y = m_TopRightCorner.position.z;
			}

			// Width in x and depth in z; corners at (-40, -25) and (40, 25) give a size of (80,
			// 50).
			m_FieldSize = m_TopRightBound - m_BottomLeftBound;

			
			gameObject.name = name;
			// The field name comes from the ETeam value; the name argument only renames the
			// GameObject.
			m_FieldName = eField.ToString();

			m_DataTable = dataTable;

			
			// Goals
			GoalFB[] goalList = GetComponentsInChildren<GoalFB>();
			// At most maxGoalsCount goals are taken, in child order, and the child index becomes
			// the EGoal id, so the first goal found is id 0.
			int goalsCount = Mathf.Clamp(goalList.Length, 0, maxGoalsCount);
			// Finding no goals, or a maxGoalsCount of zero, fails the whole setup.
			if (goalsCount == 0)
			{
				Logger.Log("Error", "Field has no goal.");
				return false;
			}

			for (int i = 0; i < goalsCount; ++i)
			{
				RegisterGoal(goalList[i], (EGoal)i);
				// Goals receive the DataTable after RegisterGoal has already run their Initialize;
				// out-field zones below receive it before theirs.
				goalList[i].DataTable = m_DataTable;
			}

			// OutFields
			OutFieldFB[] outFieldList = GetComponentsInChildren<OutFieldFB>();
			// At least one out-field zone is required. Zones are stored by their EOut side, so a
			// later zone with the same side replaces an earlier one.
			if (outFieldList.Length == 0)
			{
				Logger.Log("Error", "Field has no out field zone.");
				return false;
			}

			for (int i = 0; i < outFieldList.Length; ++i)
			{
				outFieldList[i].DataTable = m_DataTable;
				RegisterOutField(outFieldList[i]);
			}

			// InFields
			InFieldFB[] inFieldList = GetComponentsInChildren<InFieldFB>();
			// In-field zones must exist and are given the DataTable, but the field keeps no
			// reference to them.
			if (inFieldList.Length == 0)
			{
				Logger.Log("Error", "Field has no in field zone.");
				return false;
			}

			for (int i = 0; i < inFieldList.Length; ++i)
			{
				inFieldList[i].DataTable = m_DataTable;
			}

			// FieldEvent
			m_FieldEventManager = gameObject.AddComponent<FieldEventManager>();
			m_FieldEventManager.Initialize(m_DataTable, this, eField);


			// GameEvent
			// -------------------------------------
			m_ParticleSystems	= GetComponentsInChildren<ParticleSystem>();
			// Collected after the children are in place, so every particle system and animation
			// under the field is paused and resumed, whatever it belongs to.
			m_Animations		= GetComponentsInChildren<Animation>();


			// Pause Manager
			// -------------------------------------
			Register(PauseManager.ELayer.Game);


			return true;
		}

//-----------------------------------------------------------------------------
		/// <summary>
		/// The Unibrownies field event plays the field's water animations while a ball is launched.
		/// </summary>
		public void AnimWaterEvent(bool play)
		{
			// Only animations whose GameObject name contains "Water" are affected; true plays each
			// one's default clip and false stops all of its clips.
			for(int index = 0; index < m_Animations.Length; ++index)
			{
				if(!m_Animations[index].name.Contains("Water")) continue;
				if(play) m_Animations[index].Play();
				else m_Animations[index].Stop();
			}
		}

		/// <summary>
		/// Set when the launched ball rolls in front of the camera; nothing sets it in this game.
		/// </summary>
		public bool BallUnibrowniesForeground { get; set; }

//-----------------------------------------------------------------------------
		public void RegisterGoal(GoalFB goal, EGoal goalId)
		{
			// The array gets c_GoalsCount slots on first use.
			if (m_Goals == null)
			{
				m_Goals = new GoalFB[c_GoalsCount];
			}

			// Extra goals past the limit are silently ignored; an accepted goal gets its field
			// back-reference before its Initialize runs.
			if (m_GoalsCount < c_GoalsCount)						
			{
				// goalId must be below c_GoalsCount, or this store throws
				// IndexOutOfRangeException.
				m_Goals[(int)goalId] = goal;
				goal.Field = this;
				goal.Initialize();

				++m_GoalsCount;
			}
		}

//-----------------------------------------------------------------------------
		public void GoalTriggered(GoalFB goal)
		{
			Logger.Log("Ruler", name + " - GoalTriggered - goal: " + goal.name);

			// The scoring team is the one that does not own the goal: with team ids 0 and 1, a
			// ball in team 0's goal sends 1.
			object[] goalParams = new object[]
			{
				1 - goal.GoalOwner.TeamIdentifier
			};

			Singleton<NotifierManager>.Instance.SendEvent(EEvent.Goal, goalParams);
		}

//-----------------------------------------------------------------------------

		public void RegisterOutField(OutFieldFB outField)
		{
			// Sized for twelve EOut sides; a Side value of 12 or more throws when stored.
			if (m_OutFields == null)
			{
				m_OutFields = new OutFieldFB[12];
			}

			// The zone gets this field as its owner before its Initialize runs.
			outField.Field = this;
			outField.Initialize();

			m_OutFields[(int)outField.Side] = outField;
		}

		public void OutFieldTriggered(OutFieldFB outField)
		{
			Logger.Log("Ruler", name + " - OutFieldTriggered - outField: " + outField.name);

			// Count stands for no event yet; every branch of the switch below replaces it.
			EGameEvent gameEvent = EGameEvent.Count;
			Vector3 dropPos = Vector3.zero;

			// The ball holder takes priority over the latest toucher; when there is neither, team
			// 0 is held responsible.
			int lastTeamTouching = 0;

			if (m_DataTable.BallHolder != null)
			{
				lastTeamTouching = m_DataTable.BallHolder.Team.TeamIdentifier;
			}
			else if (m_DataTable.LatestBallToucher != null)
			{
				lastTeamTouching = m_DataTable.LatestBallToucher.Team.TeamIdentifier;
			}

			switch (outField.Side)
			{
				// Left-side zones: if the last team to touch plays on the left, the restart is a
				// left corner. Otherwise it is a left six-metre kick from the LeftGoal6m marker.
				case EOut.BottomLeft:
				case EOut.MiddleLeft:
				case EOut.TopLeft:

					if (m_DataTable.Teams[lastTeamTouching].IsLeftSide)
					{
						dropPos.x = BottomLeftBound.x;
						// The top edge is used when the ball's z is positive and the bottom edge
						// otherwise, so a ball leaving at z = 12 restarts at TopRightBound.y,
						// lifted by its radius.
						dropPos.z = (m_DataTable.Ball.Position.z > 0) ? TopRightBound.y : BottomLeftBound.y;
						dropPos.y = m_DataTable.Ball.Radius;

						gameEvent = EGameEvent.LeftCorner;
					}
					else
					{
						// The six-metre position is read through the DataTable's Field, not
						// through this instance.
						dropPos = m_DataTable.Field.LeftGoal6m.position;
						gameEvent = EGameEvent.Left6m;
					}

				break;				

				case EOut.TopRight:
				case EOut.MiddleRight:
				case EOut.BottomRight:

					// Mirror of the left case: a right-side team touching last gives a right
					// corner, and a left-side team gives a right six-metre kick.
					if (!m_DataTable.Teams[lastTeamTouching].IsLeftSide)
					{
						dropPos.x = TopRightBound.x;
						dropPos.z = (m_DataTable.Ball.Position.z > 0) ? TopRightBound.y : BottomLeftBound.y;
						dropPos.y = m_DataTable.Ball.Radius;
						gameEvent = EGameEvent.RightCorner;
					}
					else
					{
						dropPos = m_DataTable.Field.RightGoal6m.position;
						gameEvent = EGameEvent.Right6m;
					}

					break;

				// Any other EOut side is a touch restart: x stays where the ball crossed and z
				// snaps to the edge chosen by the sign of the ball's z.
				default:
					dropPos.x = m_DataTable.Ball.Position.x;
					dropPos.z = (m_DataTable.Ball.Position.z > 0) ? TopRightBound.y : BottomLeftBound.y;
					dropPos.y = m_DataTable.Ball.Radius;
					gameEvent = EGameEvent.Touch;
				break;
			}

			// Listeners receive the event type, the zone side, the responsible team id and the
			// drop position, in that order.
			object[] outFieldParams = new object[]
			{
				gameEvent,
				outField.Side,
				lastTeamTouching,
				dropPos
			};

			Singleton<NotifierManager>.Instance.SendEvent(EEvent.OutOfField, outFieldParams);
		}

//-----------------------------------------------------------------------------
		public ESide GetLSideOfPosition(Vector3 position)
		{
			// The centre is taken as z = 0. Points above +FieldSize.x/8 return Left, points below
			// its negative return Right, and anything between returns Middle. With FieldSize.x =
			// 80 the middle band is z in [-10, 10], so z = 12 is Left and z = -5 is Middle.
			float halfSize				= FieldSize.x / 8;
			float middle				= 0;
			if (position.z > (middle + halfSize))
			{
				return ESide.Left;
			}
			else if (position.z < (middle - halfSize))
			{
				return ESide.Right;
			}

			return ESide.Middle;
		}

//-----------------------------------------------------------------------------
		public ESide GetVSideOfPosition(Vector3 position)
		{
			// Same banding on x, using FieldSize.y/8 around x = 0, but positive x maps to Right;
			// with FieldSize.y = 50 the middle band is x in [-6.25, 6.25].
			float halfSize				= FieldSize.y/8;
			float middle				= 0;

			if (position.x > (middle + halfSize))
			{
				return ESide.Right;
			}
			else if (position.x < (middle - halfSize))
			{
				return ESide.Left;
			}

			return ESide.Middle;
		}

//-----------------------------------------------------------------------------
		public bool IsOutOfField(Vector3 position)
		{
			// Only x and z are tested, and a point lying exactly on an edge counts as inside.
			if (position.x > TopRightBound.x)
				return true;
			if (position.x < BottomLeftBound.x)
				return true;

			if (position.z > TopRightBound.y)
				return true;
			if (position.z < BottomLeftBound.y)
				return true;

			return false;
		}

//-----------------------------------------------------------------------------
		public Vector3 ClampPositionInField(Vector3 position)
		{
			Vector3 clampedPos = position;
			// y passes through unchanged; only x and z are held inside the rectangle.
			clampedPos.x = Mathf.Clamp(clampedPos.x, BottomLeftBound.x, TopRightBound.x);
			clampedPos.z = Mathf.Clamp(clampedPos.z, BottomLeftBound.y, TopRightBound.y);
			return clampedPos;
		}

//-----------------------------------------------------------------------------
		public Vector3 ClampPositionInField(Vector3 position, float margin)
		{
			Vector3 clampedPos = position;
			// The margin shrinks the rectangle on every side; with x bounds of [-40, 40] and a
			// margin of 2, the result stays in [-38, 38].
			clampedPos.x = Mathf.Clamp(clampedPos.x, BottomLeftBound.x + margin, TopRightBound.x - margin);
			clampedPos.z = Mathf.Clamp(clampedPos.z, BottomLeftBound.y + margin, TopRightBound.y - margin);
			return clampedPos;
		}

//-----------------------------------------------------------------------------
		
		public void GetAvatarsInCenterZone(Transform spot, IAvatar[] avatarsList, List<IAvatar> inCenterZone, float side)
		{
			Vector3 centerCirclePos			= spot.position;
			// A radius of 7 units, compared squared so no square root is needed.
			float sqrCenterCircleRadius		= 7 * 7;

			// Matches are appended to inCenterZone without clearing it, so the caller decides
			// whether to reuse the list.
			foreach (IAvatar avatar in avatarsList)
			{
				if (avatar == null)
				{
					Logger.Log("Error", "Field.GetAvatarsInCenterZone: an avatar is null");
					continue;
				}

				// The sign of side selects a half of the field: 1 keeps avatars with z > 0 and -1
				// keeps those with z < 0. Avatars exactly on z = 0, or every avatar when side is
				// 0, are skipped.
				if (avatar.Position.z * side <= 0)
					continue;

				// The distance is measured in 3D, so the avatar's height counts too.
				float sqrDistance = (avatar.Position - centerCirclePos).sqrMagnitude;
				if ( sqrDistance <= sqrCenterCircleRadius)
				{
					inCenterZone.Add(avatar);
				}
			}
		}

//-----------------------------------------------------------------------------
		
		public void GetAvatarsInCenterZoneForCrossBack(Transform spot, IAvatar[] avatarsList, List<IAvatar> inCenterZone)
		{
			// Same 7-unit circle test as GetAvatarsInCenterZone, but with no half-field filter, so
			// avatars on both sides of z = 0 are collected.
			Vector3 centerCirclePos			= spot.position;
			float sqrCenterCircleRadius		= 7 * 7;

			foreach (IAvatar avatar in avatarsList)
			{
				if (avatar == null)
				{
					Logger.Log("Error", "Field.GetAvatarsInCenterZone: an avatar is null");
					continue;
				}

				float sqrDistance = (avatar.Position - centerCirclePos).sqrMagnitude;
				if ( sqrDistance <= sqrCenterCircleRadius)
				{
					inCenterZone.Add(avatar);
				}
			}
		}
//-----------------------------------------------------------------------------
		public virtual object[] Pause(object layer)
		{
			// Records one bool per particle system saying whether it was playing, so Resume
			// restarts only those and leaves systems that were already stopped alone.
			object[] pauseParams	= new object[m_ParticleSystems.Length];
			for(int index = 0; index < m_ParticleSystems.Length; ++index)
			{
				pauseParams[index]	= m_ParticleSystems[index].isPlaying;
				if(m_ParticleSystems[index].isPlaying)
				{
					m_ParticleSystems[index].Pause();
				}
			}


			for(int index = 0; index < m_Animations.Length; ++index)
			{
				foreach (AnimationState anim in m_Animations[index])
				{
					// Animations are frozen by setting speed to zero rather than stopped, so they
					// keep their current time.
					anim.speed = 0;
				}
			}
			
			return pauseParams;
		}

//-----------------------------------------------------------------------------
		public virtual void Resume(object[] param, object layer)
		{		
			// A null param returns early, which also leaves every animation speed at zero.
			if(param == null)
				return;
			
			for(int index = 0; index < param.Length; ++index)
			{
				// param must be the array Pause returned, so its indexes line up with
				// m_ParticleSystems.
				if((bool)param[index])
				{
					m_ParticleSystems[index].Play();
				}
			}

			for(int index = 0; index < m_Animations.Length; ++index)
			{
				foreach (AnimationState anim in m_Animations[index])
				{
					// Every state goes back to speed 1, whatever speed it had before Pause.
					anim.speed = 1;
				}
			}
		}

//-----------------------------------------------------------------------------
		public virtual void Register(object layer)
		{
			Singleton<PauseManager>.GetInstance(ref m_PauseManager);
			m_PauseManager.RegisterObject(this, layer);
		}

//-----------------------------------------------------------------------------
		public virtual void Unregister()
		{
			// Uses the manager cached by Initialize or Register, so one of them must have run
			// first.
			m_PauseManager.UnregisterObject(this);
		}

//-----------------------------------------------------------------------------

		public DataTable DataTable
		{			
			set
			{
				// Write-only; it changes the DataTable used by OutFieldTriggered but not the ones
				// already handed to goals and zones.
				m_DataTable = value;
			}
		}

		public GoalFB[] Goals
		{
			get 
			{
				return m_Goals;
			}
		}

		public OutFieldFB[] OutFields
		{
			get 
			{
				return m_OutFields;
			}
		}



		public Transform BottomLeftCorner
		{
			get 
			{
				return m_BottomLeftCorner;
			}
		}

		public Transform TopRightCorner
		{
			get 
			{
				return m_TopRightCorner;
			}
		}



		public Transform LeftGoal6m
		{
			get 
			{
				return m_Left6m;
			}
		}

		public Transform RightGoal6m
		{
			get 
			{
				return m_Right6m;
			}
		}


		/// <summary>
		/// The penalty spots are the same transforms as the six-metre markers.
		/// </summary>
		public Transform LeftPenaltySpot
		{
			get
			{
				return LeftGoal6m;
			}
		}



		public Transform RightPenaltySpot
		{
			get
			{
				return RightGoal6m;
			}
		}


		public FieldEventManager FieldEventManager
		{
			get
			{
				return m_FieldEventManager;
			}
		}

		
	}
}
