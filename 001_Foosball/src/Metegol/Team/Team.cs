/*
 * Builds and runs one side of a match. It spawns the team's avatars from prefabs, gives them team-
 * and vest-specific materials and config stats, tracks which avatar holds the ball, and drives a
 * shared special-skill gauge kept in a TeamStats object. SetDatas and SetCompositions must run
 * before GenerateAvatars, because avatar generation reads m_Compositions row 0 and m_Datas entries
 * 1 and 2. Each frame, Update moves the gauge unless the pause manager reports the team paused.
 * Action results arriving through the observer callback update per-avatar stats and then, through
 * ProceedActionResult(evt), raise the gauge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Pause;
using MelvoNia;
using MelvoNia.Config;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using MelvoNia.HumanPlayer;
using Sports.Observation;
using Sports.Team;
using Metegol.Observation;
using Metegol.Avatar;
using Metegol.Ai;

namespace Metegol.Team
{
	/// <summary>
	/// Team.
	/// </summary>
	public class Team : ATeam<Team, ITeam, ITeamComponent, IAvatar>, IPausable, ITeam, IObjectObserver<ActionResultEvent>
	{
		/// <summary>
		/// Compared against evt.Avatar.Team.TeamIdentifier to tell own-team action results from
		/// rival ones, and against the fouling team's id in DoesMarkFoul.
		/// </summary>
		protected int			m_TeamId				= 0			;
		protected ITeam			m_OpponentTeam			= null		;
		
		protected ETeam			m_TeamEnum				= 0			;
		/// <summary>
		/// Starts at the Count member, so it equals no real spirit until set; TeamStats.FairPlay
		/// checks it for ESpirit.FairPlay.
		/// </summary>
		protected ESpirit		m_TeamSpirit			= ESpirit.Count			;
		protected EVest			m_VestEnum				= EVest.Home			;	
		
		/// <summary>
		/// Copied onto every avatar passed to RegisterAvatarToTeam, and chooses the left or right
		/// PYQ material folder during avatar generation.
		/// </summary>
		protected bool			m_IsLeftSide			= false		;
		/// <summary>
		/// Chooses which team data entry supplies the captain id: m_Datas[1] when at home,
		/// m_Datas[2] when away.
		/// </summary>
		protected bool			m_IsAtHome				= true		;
		
		/// <summary>
		/// Only row 0 is read; it is indexed by the numeric value of an EAvatarId to get the avatar
		/// type.
		/// </summary>
		protected EAvatar[][]						m_Compositions;
		/// <summary>
		/// Entry 0 feeds the team's TeamStats; entries 1 and 2 hold the home and away captain ids,
		/// so at least three entries are needed before avatars are generated.
		/// </summary>
		protected ConfigTeams.STeamDatas[]			m_Datas;
		protected HumanPlayer<IAvatar,ITeam>[]		m_HumanPlayer			= null		;
		protected AiTeam							m_AiBrain				= null		;
		
		/// <summary>
		/// Null means no avatar of this team holds the ball; HasTheBall, and so the faster gauge
		/// growth, depends on it.
		/// </summary>
		protected IAvatar		m_AvatarWithBall		= null	;
		
		protected Material		m_TeamColor				= null	;
		protected Material		m_GoalKeeperColor		= null	;
	
		[SerializeField]
		protected float			m_OffensiveCoeff		= 0.0f	;
		[SerializeField]
		protected float			m_DefensiveCoeff		= 0.0f	;
		
		[SerializeField]
		protected int			m_AchievedRounds		= 0	;
		
		protected bool			m_ShootAvailable		= true	;
		
		[SerializeField]
		protected TeamStats		m_Stats					= new TeamStats()		;
		
		/// <summary>
		/// Cached in Start and read every frame by UpdateSpecialSkillGauge; Unity runs Start before
		/// the first Update, so the gauge never reads it unset.
		/// </summary>
		private PauseManager		m_PauseManager	= null;		
		private NotifierManager		m_NotifierManager= null;		
		
		/// <summary>
		/// Gate set through the SpecialSkillAvailable setter; while false, no action result can
		/// raise the gauge and CanActiveSpecialSkill returns false.
		/// </summary>
		protected bool m_SpecialSkillAvailable	= true		;
		/// <summary>
		/// True while the gauge is draining. ActiveSpecialSkill sets it; it is cleared when the
		/// drained gauge reaches zero with no avatar still using its skill, or by
		/// ResetSpecialSkillGauge or Reset.
		/// </summary>
		protected bool m_SpecialSkillEnabled		= false		;
		/// <summary>
		/// Set only by the BallInPlay and BallOutOfPlay notifier handlers.
		/// </summary>
		protected bool m_BallInPlay				= false		;
		
		//--------------------------------------------------------------
		public Team ()
		{
		}
		//--------------------------------------------------------------
		public void			SetDatas( ConfigTeams.STeamDatas[] teamDatas )
		{
			// Only entry 0 is used here; the captain entries are read later, per avatar.
			m_Datas = teamDatas 																																	;
			// The localization key is built from the enum name, so TeamEnum must be assigned
			// before this call to get this team's name.
			TeamName = Localization.GetLocalizedText("Team" + m_TeamEnum.ToString())				;
			m_Stats.SetStats( m_Datas[0] )																							;
			// Gives TeamStats.FairPlay access to this team's TeamSpirit.
			m_Stats.SetOwner( this )																								;
		}
		//--------------------------------------------------------------
		public void			SetCompositions( EAvatar[][] compositions )
		{
			m_Compositions = compositions 																							;
		}
		//--------------------------------------------------------------
		public void		SetDebugSpecialSkillValue( float value )
		{
			m_Stats.SetDebugSpecialSkillValue( value )																				;
		}
		//--------------------------------------------------------------
		protected bool m_HasPanYQuesoBody = false;
		public void SetPanYQuesoBody( bool value )
		{
			m_HasPanYQuesoBody = value																								;
		}
		//--------------------------------------------------------------
		protected override void		Start ()
		{
			base.Start ();
		
			// The team is paused on both the GUI and game layers, and UpdateSpecialSkillGauge
			// checks that pause state before moving the gauge.
			Register( PauseManager.ELayer.GUI )																						;
			Register( PauseManager.ELayer.Game )																				;
			
			// Cached here so the per-frame gauge update can ask whether this team is paused.
			m_PauseManager = Singleton<PauseManager>.Instance																		;
			Singleton<NotifierManager>.GetInstance(ref m_NotifierManager)															;
			// Goal and out-of-field validations always mark the ball as dead; foul validations do
			// so only when the debug foul flag is on at Start.
			m_NotifierManager.RegisterDelegate( BallOutOfPlay, EEvent.Goal_Validated )												;
			m_NotifierManager.RegisterDelegate( BallOutOfPlay, EEvent.OutOfField_Validated )										;
			
			if( DebugComponent_Metegol.FoulActive ) 
			{		
				m_NotifierManager.RegisterDelegate( BallOutOfPlay, EEvent.Foul_Validated )											;
			}
			
			// The only event that sets m_BallInPlay back to true.
			m_NotifierManager.RegisterDelegate( BallInPlay, EEvent.BallInPlay )														;
		}
		//--------------------------------------------------------------
		protected override void ShutDown( )
		{
			base.ShutDown() 																										;
			// Removes the pause registrations made in Start through Register.
			Unregister()																											;
		}
		//--------------------------------------------------------------
		protected override void Update()
		{
			base.Update( )																											;
			// Runs after the base update, once per frame.
			UpdateSpecialSkillGauge()																								;
		}
		//--------------------------------------------------------------
		public virtual AvatarBehaviour GenerateAvatarFromId<AvatarBehaviour> ( AssetManager assetManager, ConfigManager configManager, EAvatarId id )where AvatarBehaviour : UnityEngine.Component, IAvatar
		{
			// The avatar type comes from composition row 0, indexed by the id's numeric value; for
			// example, an id whose value is 3 reads m_Compositions[0][3].
			EAvatar avatarType																										= m_Compositions[0][(int)id]													;

			ConfigAvatars avatarsFile 																								= Singleton<ConfigManager>.Instance.GetConfigFile( EConfigFile.Avatars ) as ConfigAvatars		;
			ConfigAvatars.SAvatarDatas avatarStats 																					= avatarsFile.GetStats( m_TeamEnum, avatarType )												;
			
			// Prefab path is "MetegolEntra/" followed by the team enum name and the prefab name
			// from the avatar config entry.
			GameObject newAvatarBehaviour 																							= assetManager.InstantiatePrefab("Avatar","MetegolEntra/" + m_TeamEnum.ToString() + "/" + avatarStats.Prefab)		;
			
			Transform ballObject	 																								= Finder.FindTransform( newAvatarBehaviour.transform, "Ball", true )							;
			// Any child named Ball is removed with DestroyImmediate, which destroys it at once
			// instead of at the end of the frame.
			if( ballObject != null ) 
			{
				GameObject.DestroyImmediate( ballObject.gameObject )																																;
			}
			
			// Enum.Format with "d" gives the numeric value, so an id whose value is 3 names the
			// object "Avatar3".
			newAvatarBehaviour.name 																								= "Avatar" + Enum.Format( typeof( EAvatarId ) , id, "d" )		;
			
			// Stays empty unless m_HasPanYQuesoBody is set; then a side-dependent folder is
			// inserted between the vest folder and the body material name.
			string											pyqExistenceString														= string.Empty							;
			if( m_HasPanYQuesoBody ==  true )																						
			{
				if( m_IsLeftSide ==  true )																							
				{
					pyqExistenceString															 									= "PYQ_LeftTeam/"						;	
				}
				else																												
				{
					pyqExistenceString															 									= "PYQ_RightTeam/"						;	
				}
			}
			
			GameObject manBody 																										= Finder.FindGameObject( newAvatarBehaviour, "Man_Body", false)		;
			if( manBody != null ) 
			{
				// Resulting path is team/vest/[side folder]/body material; for example, a
				// left-side team with the flag set gives
				// "<team>/<vest>/PYQ_LeftTeam/<BodyMaterial>".
				manBody.renderer.sharedMaterial 																					= assetManager.LoadResource<Material>
																									( 
																										"Material",
																										m_TeamEnum									+ 
																										"/"											+ 
																										m_VestEnum									+ 
																										"/"											+ 
																										pyqExistenceString							+ 
																										avatarStats.BodyMaterial							
																									)																		;
			}
			
			
			
			// This team alone gets a vest-specific hair material.
			if( m_TeamEnum == ETeam.PinkGang )
			{
				GameObject manHair 																									= Finder.FindGameObject( newAvatarBehaviour, "Man_Hair", false)	;
				
				if( manHair != null ) 
				{
					manHair.renderer.sharedMaterial 																					= assetManager.LoadResource<Material>
																										( 
																											"Material",
																											m_TeamEnum + "/" + m_VestEnum + "/ManHair"
																										)																	;
				}
			}
			
			// Accessories are recolored only when the config names a props material; a single
			// material is loaded and shared by all objects matched with "_Accessory".
			if( avatarStats.PropsMaterial != string.Empty ) 
			{
				GameObject[] accessories 															 								= Finder.FindGameObjectsC( newAvatarBehaviour, "_Accessory", false)	;
				if( accessories != null && accessories.Length > 0 ) 
				{
					Material propsMaterial 															 								=  assetManager.LoadResource<Material>
																							 														( 	
																							 															"Material",
																							 															m_TeamEnum + "/" + m_VestEnum + "/" + avatarStats.PropsMaterial
																							 														)			;
					foreach( GameObject acces in accessories )
					{
						acces.renderer.sharedMaterial 																					= propsMaterial;
					}
						
				}
			}
			
			AvatarBehaviour resultBehaviour = newAvatarBehaviour.AddComponent<AvatarBehaviour>()																	;			
			// If the component is not valid, the error is logged and null is returned;
			// GenerateAvatars stores that null in its result array.
			if( resultBehaviour.IsValid("avatar") == false ) 
			{
				JalbeVio.Logger.Log( "Error", "Cannot add Avatar.Avatar Component.")													;
				return null																															;	
			}
			
			// Base stats come from the avatar config, and the owner is set to the new behaviour
			// itself.
			resultBehaviour.Stats.SetStats( avatarStats )							;
			resultBehaviour.Stats.SetOwner( resultBehaviour )						;
			resultBehaviour.AvatarEnum = avatarStats.Avatar;
			
			// Placeholder value only; one of the two branches below always overwrites it.
			EAvatarId captain																										= EAvatarId.Generic1					;
			
			if( m_IsAtHome == true )																										
			{
				captain 																											= m_Datas[1].Captain					;
			}
			else																													
			{
				captain 																											= m_Datas[2].Captain					;
			}
			
			ConfigAvatars.SAvatarDatas captainStats																					= new ConfigAvatars.SAvatarDatas()	;
			// Because of &&, the Captain reference stats are looked up only for the captain id,
			// and the bonus is applied only if that lookup succeeds.
			if( captain == id && avatarsFile.GetReferenceStats( "Captain", out captainStats ) == true ) 
			{
				resultBehaviour.Stats.Modulate( captainStats )																										;
			}
			
			ConfigTeams teamsFile = ( Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Teams) as ConfigTeams )											;
			ConfigTeams.STeamDatas[] teamInflator = teamsFile.GetDatas( m_TeamEnum )																				;

			// Modulation order is avatar base stats, then the captain bonus, then team entry 0,
			// which applies to every avatar including the captain.
			resultBehaviour.Stats.Modulate( teamInflator[0] )																										;
			
			return resultBehaviour																																	;
		}
		//--------------------------------------------------------------
		public virtual AvatarBehaviour[] GenerateAvatars<AvatarBehaviour> ( AssetManager assetManager, ConfigManager configManager, int avatarsCount) where AvatarBehaviour : UnityEngine.Component, IAvatar
		{
			AvatarBehaviour[] resultAvatars																																		;
			// Ids start at 1: counter 0 produces (EAvatarId)1, so an avatarsCount of 4 generates
			// ids 1 to 4. A count of 0 returns an empty array.
			resultAvatars 																																						= new AvatarBehaviour[avatarsCount]		;
			for( int avatarCounter = 0 ; avatarCounter < avatarsCount ; avatarCounter++ )
			{
				resultAvatars[avatarCounter] 																																	= GenerateAvatarFromId<AvatarBehaviour>( assetManager, configManager, (EAvatarId)(avatarCounter+1))		;
			}
			
			return resultAvatars 																																				;
		}
		//--------------------------------------------------------------
		public static AvatarBehaviour GenerateGoal<AvatarBehaviour> ( AssetManager assetManager, ConfigManager configManager, ETeam team )where AvatarBehaviour : UnityEngine.Component, IAvatar
		{
			// Static goalkeeper version of GenerateAvatarFromId. It needs only the team enum and
			// always uses the Home vest. It applies no captain bonus and no side folder, and names
			// the object after EAvatarId.GoalKeeper's numeric value.
			ConfigAvatars avatarsFile 																												= Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Avatars) as ConfigAvatars;
			ConfigAvatars.SAvatarDatas avatarStats																									= avatarsFile.GetStats( team, EAvatar.GoalKeeper )	;
			
			EVest vest 																																= EVest.Home;
			
			GameObject newAvatarBehaviour																											= assetManager.InstantiatePrefab("Avatar","MetegolEntra/" + team.ToString() + "/" + avatarStats.Prefab)		;
			
			Transform ballObject	 																												= Finder.FindTransform( newAvatarBehaviour.transform, "Ball", true )							;
			if( ballObject != null ) 
			{
				GameObject.DestroyImmediate( ballObject.gameObject )																																;
			}
			
			newAvatarBehaviour.name 																												= "Avatar" + Enum.Format( typeof( EAvatarId ) , EAvatarId.GoalKeeper, "d" )		;
			
			GameObject manBody 																														= Finder.FindGameObject( newAvatarBehaviour, "Man_Body", false)						;
			if( manBody != null ) 
			{
				manBody.renderer.sharedMaterial 																									= assetManager.LoadResource<Material>
																													( 
																														"Material",
																														team			+ 
																														"/"				+ 
																														vest			+ 
																														"/"				+ 
																														avatarStats.BodyMaterial							
																													)													;
			}
			
			if( team == ETeam.PinkGang )
			{
				GameObject manHair 																													= Finder.FindGameObject( newAvatarBehaviour, "Man_Hair", false)	;
				
				if( manHair != null ) 
				{
					manHair.renderer.sharedMaterial 																								= assetManager.LoadResource<Material>
																													( 
																														"Material",
																														team + "/" + vest + "/ManHair"
																													)													;
				}
			}
			
			if( avatarStats.PropsMaterial != string.Empty ) 
			{
				GameObject[] accessories 															 												= Finder.FindGameObjectsC( newAvatarBehaviour, "_Accessory", false)	;
				if( accessories != null && accessories.Length > 0 ) 
				{
					Material propsMaterial 															 												=  assetManager.LoadResource<Material>
																							 																		( 	
																							 																			"Material",
																							 																			team + "/" + vest + "/" + avatarStats.PropsMaterial
																							 																		)			;
					foreach( GameObject acces in accessories )
					{
						acces.renderer.sharedMaterial 																									= propsMaterial;
					}
						
				}
			}
			
			AvatarBehaviour resultBehaviour = newAvatarBehaviour.AddComponent<AvatarBehaviour>()													;
			if( resultBehaviour.IsValid("avatar") == false ) 
			{
				JalbeVio.Logger.Log( "Error", "Cannot add Avatar.Avatar Component.")													;
				return null																															;	
			}
			
			resultBehaviour.Stats.SetStats( avatarStats )				;
			resultBehaviour.Stats.SetOwner( resultBehaviour )			;
			resultBehaviour.AvatarEnum = avatarStats.Avatar				;

			ConfigTeams teamsFile = ( Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Teams) as ConfigTeams )							;
			ConfigTeams.STeamDatas[] teamInflator = teamsFile.GetDatas( team )																		;
			resultBehaviour.Stats.Modulate( teamInflator[0] )																						;
				
			return resultBehaviour																													;
		}
		//--------------------------------------------------------------
		public override void RegisterAvatarToTeam( IAvatar avatar )
		{
			// An avatar that fails the IsValid check is ignored without being registered.
			if( avatar.IsValid("RegisterAvatarToTeam.Avatar") == true ) 
			{
				base.RegisterAvatarToTeam( avatar )													;
				avatar.Team 			= this														;
				avatar.IsLeftSide 		= m_IsLeftSide												;
				// Facing is set to world forward whichever side the team plays on.
				avatar.Transform.forward = Vector3.forward											;
			}
		}
		//--------------------------------------------------------------
		public virtual void 				InflateAvatarBehaviour( IAvatar avatar)
		{
		}
		//--------------------------------------------------------------
		public virtual void					InitTeamSpirit ()
		{
		}
		//--------------------------------------------------------------
		public bool HasTheBall()
		{
			return ( m_AvatarWithBall == null ) == false														;
		}
		//--------------------------------------------------------------
		public void ActiveSpecialSkill()
		{
			// Sets the drain flag without checking the gauge; callers are expected to check
			// CanActiveSpecialSkill first.
			m_SpecialSkillEnabled = true																		;
		}
		//--------------------------------------------------------------
		public void	UpdateSpecialSkillGauge()
		{
			if( m_PauseManager.IsPaused( this ) == false )
			{
				if( m_SpecialSkillEnabled == true )																					
				{
					Stats.UpdateDecreaseSpecialSkill()																		;
					foreach( IAvatar avatar in Avatars )
					{
						if( avatar.SpecialSkillActive() == true )
						{
							//One avatar is using special skill
							return																							;
						}
					}
					
					m_SpecialSkillEnabled = ( Stats.SpecialSkillDisabled() == false )										;
					if( m_SpecialSkillEnabled == false )																		
					{
						ResetSpecialSkill()																					;
					}
					
				}
				else if( HasTheBall() == true )
				{
					Stats.KeepTheBallIncreaseSpecialSkill()																	;
				}	
				else 																											
				{
					Stats.UpdateIncreaseSpecialSkill()																		;
				}
			}
		}
		//--------------------------------------------------------------
		private void ResetSpecialSkill()
		{
			// Announces the end of the special skill before resetting each non-goalkeeper avatar.
			m_NotifierManager.SendEvent( AvatarActionEvent.EValue.SpecialSkill, AvatarActionEvent.ETime.End )       ;
			
			foreach( IAvatar avatar in Avatars )
			{
				if( avatar.IsGoalKeeper() == true ) 
				{
					continue																						;
				}
				avatar.ResetSpecialSkill()																			;
			}
		}
		//--------------------------------------------------------------
		public void ResetSpecialSkillComponent()
		{
			// Same goalkeeper skip as ResetSpecialSkill, but sends no event and leaves the gauge
			// untouched.
			foreach( IAvatar avatar in Avatars )
			{
				if( avatar.IsGoalKeeper() == true ) 
				{
					continue																						;
				}
				avatar.ResetSpecialSkillComponent()																	;
			}
		}
		//--------------------------------------------------------------
		public bool IsSpecialSkillEnabled()
		{
			return m_SpecialSkillEnabled																			;
		}
		//--------------------------------------------------------------
		public void ResetSpecialSkillGauge()
		{
			// Empties the gauge, stops draining, and sends the end event with per-avatar resets.
			Stats.ResetSpecialSkill()																				;
			m_SpecialSkillEnabled = false																			;
			
			ResetSpecialSkill()																						;
			
		}
		//--------------------------------------------------------------
		public virtual void ProceedActionResult( ActionResultEvent evt )
		{
			switch( evt.Action ) 
			{
				case EAction.None:
				case EAction.Count:
				break;
				
				case EAction.Shoot:
					if( m_SpecialSkillEnabled == false && m_SpecialSkillAvailable == true )
					{
						if( evt.Avatar.Team.TeamIdentifier == TeamIdentifier && 
							evt.Value == ActionResultEvent.EValue.None )
						{
							//Self team avatar shot. modulate my special skill bar
							Stats.IncreaseSpecialSkill( evt.Action );
						}
						else if( evt.Avatar.Team.TeamIdentifier != TeamIdentifier && 
								 evt.Value == ActionResultEvent.EValue.Fail ) 
						{
							//Rival avatar missed a goal. Modulate my spectial skill bar
							Stats.IncreaseSpecialSkill( EAction.MakeArrest );
						}
					}
				break;
				
				default:
					if( m_SpecialSkillEnabled == false && m_SpecialSkillAvailable == true && evt.Value == ActionResultEvent.EValue.None ) 
					{
						Stats.IncreaseSpecialSkill( evt.Action );
					}
				break;
			}
		}
		//--------------------------------------------------------------
		public bool CanActiveSpecialSkill()
		{
			// Returns false whenever IsControlled is true. Otherwise it needs the gauge at 1, the
			// gate open, and no drain already running.
			if( IsControlled == true ) 
			{
				return false;
			}
			
			if( m_Stats.SpecialSkillAvailable() && m_SpecialSkillAvailable && m_SpecialSkillEnabled == false ) 
			{
				return true;
			}
			
			return false;
		}
		//--------------------------------------------------------------
		public void Reset()
		{
			// Clears rounds, the drain flag and stats; the ball holder, side and avatars are left
			// as they were.
			m_AchievedRounds 		= 0			;
			m_SpecialSkillEnabled 	= false		;
			m_Stats 				= new TeamStats()	;
		}
		//--------------------------------------------------------------
		public virtual bool DoesMarkFoul( int foulerTeam )
		{
			// Returns false whenever IsControlled is true. UnityEngine.Random.value lies in 0..1,
			// so this team's own foul is marked with probability FairPlay and a rival's with about
			// 1 − FairPlay. For example, FairPlay 0.25 marks own fouls about 25% of the time and
			// rival fouls about 75%; the FairPlay spirit's 0.9 turns that into 90% and 10%.
			if( IsControlled == true )
			{
				return false;
			}
			
			float doesMarkFoul 		= UnityEngine.Random.value;

			if(foulerTeam == TeamIdentifier)
			{
					if(doesMarkFoul < m_Stats.FairPlay)			{ return true;} else {return false;}
			}
			else
			{
					if(doesMarkFoul > m_Stats.FairPlay)			{ return true;} else {return false;}
			}
		}
		//--------------------------------------------------------------
		private void BallInPlay( object[] args )
		{
			m_BallInPlay = true;
		}
		//--------------------------------------------------------------
		private void BallOutOfPlay( object[] args )
		{
			m_BallInPlay = false;
		}
		//--------------------------------------------------------------
		
		#region IObserver implementation
		/// <summary>
		/// Notifies the observer added.
		/// </summary>
		/// <param name='objectObserver'>
		/// Object observer.
		/// </param>
		/// <param name='observableObject'>
		/// Observable object.
		/// </param>
		public void NotifyObserverAdded (IObjectObserver<ActionResultEvent> objectObserver, AObservableObject<ActionResultEvent> observableObject)
		{
			
		}
		
		/// <summary>
		/// Notifies the observer removed.
		/// </summary>
		/// <param name='objectObserver'>
		/// Object observer.
		/// </param>
		/// <param name='observableObject'>
		/// Observable object.
		/// </param>
		public void NotifyObserverRemoved (IObjectObserver<ActionResultEvent> objectObserver, AObservableObject<ActionResultEvent> observableObject)
		{
			
		}

		/// <summary>
		/// Notifies the event register needed.
		/// </summary>
		/// <param name='observableObject'>
		/// Observable object.
		/// </param>
		public void NotifyEventRegisterNeeded (AObservableObject<ActionResultEvent> observableObject)
		{
			// Subscribes the private two-argument overload, which records avatar stats before
			// forwarding to the gauge logic.
			observableObject.RegisterToEvent( this, ProceedActionResult );
		}
		
		/// <summary>
		/// Notifies the event unregister needed.
		/// </summary>
		/// <param name='observableObject'>
		/// Observable object.
		/// </param>
		public void NotifyEventUnregisterNeeded (AObservableObject<ActionResultEvent> observableObject)
		{
			observableObject.UnregisterFromEvent( this, ProceedActionResult );
		}
		
		/// <summary>
		/// Proceeds the action result.
		/// </summary>
		/// <param name='owner'>
		/// Owner.
		/// </param>
		/// <param name='evt'>
		/// Evt.
		/// </param>
		private void ProceedActionResult( AObservableObject<ActionResultEvent> owner, ActionResultEvent evt )
		{	
			// For own-team events, records each avatar's outcome and then forwards the event to
			// the gauge logic. Events whose avatar has no team are handled like rival events, and
			// of those only failed shots are forwarded. A Shoot with a value other than None or
			// Fail updates no avatar stat but is still forwarded.
			if( evt.Avatar.Team != null && evt.Avatar.Team.TeamIdentifier == TeamIdentifier ) 
			{
				switch( evt.Action )
				{
					case EAction.Pass:
						if( evt.Value == ActionResultEvent.EValue.None ) 
						{
							evt.Avatar.Stats.PassSuccess()				;
						}
						else 
						{
							evt.Avatar.Stats.PassFailed()				;
						}
					break;
					
				 	case EAction.Tackle:
						// A tackle also updates the tackled avatar's stats when a target is
						// present: TackledSuccessfully on success, TackleAvoided on failure.
						if( evt.Value == ActionResultEvent.EValue.None ) 
						{
							evt.Avatar.Stats.TackleSuccess()			;
							if( evt.Target != null ) 
							{
								evt.Target.Stats.TackledSuccessfully()	;
							}
						}
						else 
						{
							evt.Avatar.Stats.TackleFailed()				;
							if( evt.Target != null ) 
							{
								evt.Target.Stats.TackleAvoided()		;
							}
						}
					break;	
					
					case EAction.Dribble:
						if( evt.Value == ActionResultEvent.EValue.None ) 
						{
							evt.Avatar.Stats.DribbleSuccess()			;
						}
						else 
						{
							evt.Avatar.Stats.DribbleFailed()			;
						}
					break;			
	
					case EAction.Shoot:
						 if( evt.Value == ActionResultEvent.EValue.None ) 
						 {
						 	evt.Avatar.Stats.ShootSuccess()				;
						 }
						 else if( evt.Value == ActionResultEvent.EValue.Fail ) 
						 {
						 	evt.Avatar.Stats.ShootFailed()				;
						 }
					break;
				}
				
				ProceedActionResult( evt )								;	
			}
			else 
			{
				if( evt.Action == EAction.Shoot ) 
				{
					 if( evt.Value == ActionResultEvent.EValue.Fail ) 
					 {
					 	ProceedActionResult( evt )									;
					 }
				}
			}
		}
		
		#endregion
		
		#region IPausable implementation
		
		/// <summary>
		/// Pause the specified layer.
		/// </summary>
		/// <param name='layer'>
		/// Layer.
		/// </param>
		public virtual object[] Pause(object layer)
		{
			// Saves nothing, so the returned array is always empty.
			List<object> result = new List<object>();
			return( result.ToArray() );
		}
		
		/// <summary>
		/// Resume the specified param and layer.
		/// </summary>
		/// <param name='param'>
		/// Parameter.
		/// </param>
		/// <param name='layer'>
		/// Layer.
		/// </param>
		public virtual void Resume(object[] param, object layer)
		{
			// Nothing is restored on resume, whatever the parameters.
			if(param == null)
			{
				return; 
			}
			
		}
		
		/// <summary>
		/// Register the specified layer.
		/// </summary>
		/// <param name='layer'>
		/// Layer.
		/// </param>
		public virtual void Register( object layer )
		{
			// Called once per layer; Start registers the GUI and Game layers.
			Singleton<PauseManager>.Instance.RegisterObject(this,layer)			;
		}
		
		/// <summary>
		/// Unregister this instance.
		/// </summary>
		public virtual void Unregister()
		{
			Singleton<PauseManager>.Instance.UnregisterObject(this)				;
		}

		#endregion
		
		#region IMirrored Properties

		public ETeam TeamEnum 
		{
			get { return m_TeamEnum; }
			set { m_TeamEnum = value; }
		}
		
		public bool ShootAvailable
		{
			get { return m_ShootAvailable; }
			set { m_ShootAvailable = value; }
		}
		
		public ESpirit TeamSpirit
		{
			get { return m_TeamSpirit; }
			set { m_TeamSpirit = value; }
		}
		
		public EVest VestEnum
		{
			get { return m_VestEnum; }
			set { m_VestEnum = value; }
		}
		
		public int TeamIdentifier
        {
			get { return m_TeamId; }
			set { m_TeamId = value; }
        }
		
		public Material TeamColor
        {
			get { return m_TeamColor; }
			set { m_TeamColor = value; }
        }

		public Material GoalKeeperColor
        {
			get { return m_GoalKeeperColor; }
			set { m_GoalKeeperColor = value; }
        }
		
		public TeamStats Stats
        {
			get { return m_Stats; }
        }
		
		public  ITeam OpponentTeam
        {
			get { return m_OpponentTeam; }
			set { m_OpponentTeam = value; }
        }
		
		public HumanPlayer<IAvatar,ITeam>[] HumanPlayers
        {
			get { return m_HumanPlayer; }
			set { m_HumanPlayer = value; }
        }
		
		public IAvatar AvatarWithBall
        {
			get { return m_AvatarWithBall; }
			set { m_AvatarWithBall = value; }
        }
		
		public bool IsAtHome
        {
			get { return m_IsAtHome; }
			set { m_IsAtHome = value; }
        }
		
		public AiTeam AiBrain
        {
			get { return m_AiBrain; }
			set { m_AiBrain = value; }
        }
		
		public float OffensiveCoefficient
        {
			get { return m_OffensiveCoeff; }
			set { m_OffensiveCoeff = value; }
        }
		
		public float DefensiveCoefficient
        {
			get { return m_DefensiveCoeff; }
			set { m_DefensiveCoeff = value; }
        }
		
		public bool SpecialSkillEnabled
        {
			get { return ( m_SpecialSkillEnabled ); }
        }
		
		/// <summary>
		/// The getter also requires a full gauge, so setting it to true does not by itself make it
		/// read true.
		/// </summary>
		public bool SpecialSkillAvailable
        {
			get { return ( m_Stats.SpecialSkillAvailable() && m_SpecialSkillAvailable); }
			set { m_SpecialSkillAvailable = value; }
        }

		public float SpecialSkillGauge
        {
			// The current gauge level, kept within 0..1 by TeamStats.
			get { return ( m_Stats.SpecialSkill ); }
        }
		
		public int AchievedRounds
        {
			get { return m_AchievedRounds; }
			set { m_AchievedRounds = value;  }
        }
			
		#endregion
	}
}
