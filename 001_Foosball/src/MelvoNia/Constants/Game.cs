/*
 * Holds the game-wide constants and enumerations, two six-entry colour tables, a
 * team-to-special-skill mapping and helpers that read typed values from XML attributes. The colour
 * getters index the static tables by controller or team number and fall back to black past the
 * end. The enum readers accept an attribute only when its text is exactly one of the enum's
 * declared names. The integer readers accept any text int.TryParse can parse. Every reader logs
 * through Logger and returns false on bad input.
 */
using System;
using System.Xml;

using UnityEngine;

using JalbeVio;

namespace MelvoNia.Constants
{
	public static class Game
	{
		#region Constants

		/// <summary>
		/// One 255th, about 0.00392; multiplying a Color built from 0 to 255 channel values by it
		/// maps each channel into Unity's 0 to 1 float range, so 255 becomes 1.
		/// </summary>
		private const float m_ToColor = 1f/255f;

		public const int c_FoosballTeamCount = 2;
		public const int c_FutvolleyTeamCount = 2;
		public const int c_JokguTeamCount = 2;
		public const int c_PassToTenTeamCount = 2;
		public const int c_MetegolTeamCount = 2;
		
		public const int c_FoosballAvatarsCountPerTeam = 5;
		public const int c_FutvolleyAvatarsCountPerTeam = 2;
		public const int c_JokguAvatarsCountPerTeam = 3;
		public const int c_PassToTenAvatarsCountPerTeam = 3;
		public const int c_PanYQuesoAvatarsCountPerTeam = 5;
		public const int c_MetegolAvatarsCountPerTeam = 2;

		/// <summary>
		/// Each total is the team count times the per-team count: Foosball 2 * 5 = 10, Futvolley 2
		/// * 2 = 4, Jokgu and PassToTen 2 * 3 = 6. Metegol also counts its one shared goalkeeper:
		/// 2 * 2 + 1 = 5.
		/// </summary>
		public const int c_FoosballAvatarsCount = 10;
		public const int c_FutvolleyAvatarsCount = 4;
		public const int c_JokguAvatarsCount = 6;
		public const int c_PassToTenAvatarsCount = 6;
		/// <summary>
		/// PanYQueso has no team-count constant here; its total of 10 is twice its per-team count
		/// of 5.
		/// </summary>
		public const int c_PanYQuesoAvatarsCount = 10;
		public const int c_MetegolAvatarsCount = 5;

		public const int c_MaxTeamPlayerCount = 4;
		public const int c_MaxGoalsCount = 2;
		public const int c_MaxTeamsCount = 2;

		public const float c_PartFieldShootCompleteAccuracy = 0.33f;
		public const float c_CenterZoneRadius = 7f;

		public const int c_GamePhaseUsingGravityPoint = 2;

		public static class Effects
		{
			/// <summary>
			/// The top walking speed of an avatar; above it, the avatar sprints.
			/// </summary>
			public const float c_MaximumDisplacementThreshold = 1.0f;
		}

		#endregion

		#region Enumerators
		/// <summary>
		/// Count marks the end of the real actions, and None sits after it.
		/// ConvertTeamToSpecialSkill returns Count for teams that have no special skill.
		/// </summary>
		public enum EAction
		{
			Action = 0,
			Shoot,
			Dribble,
			Pass,
			Tackle,
			DodgeTackle,
			MarkFoul,
			MakeFoul,
			MakeArrest,
			RetakeBall,
			KeepBall,
			Count,
			None,
		}
		
		public enum EAvatar
		{
			Man = 0,
			Default,
			GoalKeeper,
			Captain,
			Capi,
			Beto,
			Lechuga,
			Loco,
			FullBack,
			LeftWing,
			EasternIceCubes,
			Granates,
			IntentionalFoolers,
			PinkGang,
			RollingPlayers,
			Stripped,
			Tanneds,
			Unibrownies,
			Count,
		}
		
		/// <summary>
		/// Captain is declared after Count, so it falls outside the 0 to Count-1 range of the five
		/// regular ids.
		/// </summary>
		public enum EAvatarId
		{
			GoalKeeper = 0,
			Generic1,
			Generic2,
			Generic3,
			Generic4,
			Count,
			Captain,
		}
		
		/// <summary>
		/// Default follows Count, so loops up to Count never reach it.
		/// </summary>
		public enum EBall
		{
			BrightBall = 0,
			DarkBall,
			UltimateBall,
			RollingPlayersBall,
			EasternIceCubesBall,
			UnibrowniesBall,
			IntentionalFoolersBall,
			PinkGangBall,
			TannedsBall,
			GranatesBall,
			Count,
			Default,
		}

		public enum EBallEvent
		{
			CatchFromTackle = 0,
			DropFromEvent,
			DropFromFall,
			DropFromPass,
			AbortPass,
			DropFromShoot,
			DropFromStun,
			DropFromVanish,
			TeleportTo,
		}

		public enum EBodyPart
		{
			Body = 0,
			Head,
			Hair,
			Accessory,
			Count,
		}

		public enum EConfigFile
		{
			Config = 0,
			Achievements,
			Vests,
			FieldBallTable,
			Game,
			Campaigns,
			Avatars,
			Ai,
			Teams,
			Balls,
			FieldEvents,
			UnlockTable,
			StoryStartSide,
			Dialog,
			Sequence,
			Count,
		}

		public enum EController
		{
			GamePad1 = 0,
			GamePad2,
			GamePad3,
			GamePad4,
			Keyboard1,
			Keyboard2,
			Keyboard1Only,
			KeyboardMenu,
			Count
		}

		public enum ECutscene
		{
			Opening = 0,
			Count
		}

		/// <summary>
		/// None is -1 so that it stays apart from the valid 0 to Count-1 range.
		/// </summary>
		public enum EDifficulty
		{
			Easy = 0,
			Medium,
			Hard,
			Count,
			None = -1,
		}

		public enum EDribbleObject
		{
			FoosballEasternIceCubesDRFXImpact = 0,
			FoosballEasternIceCubesDRFXStart,
			FoosballPinkGangDRFXHeart,
			FoosballPinkGangDRFXKiss,
			FoosballPinkGangDRFXPlan,
			FoosballIntentionalFoolersDRFXImpact,
			Count
		}

		public enum EGameEvent
		{
			Touch = 0,
			Left6m,
			Right6m,
			LeftCorner,
			RightCorner,
			Goal,
			KickOff,
			Foul,
			Advantage,
			FreeKick,
			Count,
		}

		public enum EGameMode
		{
			Foosball = 0,
			Futvolley,
			Jokgu,
			PassToTen,
			MetegolEntra,
			PanYQueso,
			Count,
			/// <summary>
			/// Story is declared after Count, so it is not one of the modes counted by Count; None
			/// is -1, out of the 0 to Count-1 range.
			/// </summary>
			Story,
			NONE = -1,
		}

		public enum EGamePhase
		{
			Attack = 0,
			Defense,
			Default,
			KickOff,
			KickOffVersus,
			GoalKick,
			GoalKickVersus,
			LeftCornerAttack,
			LeftCornerDefense,
			RightCornerAttack,
			RightCornerDefense,
			Spawn,
			SpawnVersus,
			Count,
		}

		public enum EGoal
		{
			Left = 0,
			Right
		}

		public enum EGravityPoint
		{
			BottomLeftCorner = 0,
			LeftGoal,
			TopLeftCorner,
			Top,
			Pt1X1,
			Pt1X2,
			Pt2X1,
			Pt3X1,
			Pt3X2,
			BottomRightCorner,
			RightGoal,
			TopRightCorner,
			Bottom,
			Count
		}

		public enum EIdleType
		{
			Normal = 0,
			Tired,
			Transfert,
			Curtsy,
			Count,
		}

		public enum EInterceptionType
		{
			Tackle = 0,
			Goalkeeper,
		}

		/// <summary>
		/// The layers of the ball and of the out-of-field triggers, as compared with
		/// GameObject.layer; the same numbers as in Layer.ELayer.
		/// </summary>
		public enum ELayerMask
		{
			Ball = (int)Layer.ELayer.Ball,
			BallTrigger = (int)Layer.ELayer.BallTrigger,
			InfiniteTrigger = (int)Layer.ELayer.InfiniteTrigger,
		}

		public enum ELockable
		{
			GameMode = 0,
			Team,
			Field,
			SuperSkill,
			Dribble,
			Spirit,
			Count
		}

		public enum EMoveType
		{
			Normal = 0,
			NormalWithoutTurnBack,
			Backwalk,
			StrafeLeft,
			StrafeRight,
		}

		public enum EOut
		{
			BottomLeft = 0,
			MiddleLeft,
			TopLeft,
			LeftTop,
			MiddleTop,
			RightTop,
			TopRight,
			MiddleRight,
			BottomRight,
			LeftBottom,
			MiddleBottom,
			RightBottom,
			Count
		}
		
		public enum EPassType
		{
			Normal = 0,
			Center,
			Missed,
			Air,
			Count,
		}
		
		public enum EPlayerController
		{
			Menu = 0,
			Defensive,
			Offensive,
			Count,
		}
		
		/// <summary>
		/// Numbering starts at 1, so Player1 is 1 and Player6 is 6, unlike the zero-based enums
		/// around it.
		/// </summary>
		public enum EPlayerId
		{
			Player1 = 1,
			Player2,
			Player3,
			Player4,
			Player5,
			Player6,
		}
		
		public enum EPlayerType
		{
			Basic = 0,
			GoalKeeper,
			Defender,
			Supporter,
			Attacker,
			BasicCaptain,
			GoalCaptain,
			DefenderCaptain,
			SupporterCaptain,
			AttackerCaptain
		}
		
		public enum EPost
		{
			Goalkeeper = 0,
			Defender,
			MidField,
			Striker,
			Count,
		}
		
		public enum EShootType
		{
			Normal = 0,
			Head,
			VolleyLeft,
			VolleyRight,
			HighVolleyLeft,
			HighVolleyRight,
			NormalTricky,
			SpecialSkill,
			Count,
		}

		public enum ESide
		{
			Left = 0,
			Middle,
			Right,
			Count,
		}

		public enum ESpecialSkillObject
		{
			FoosballBar = 0,
			FoosballStrippedLeftSSFX,
			FoosballStrippedRightSSFX,
			FoosballStrippedSSFXEnd,
			FoosballUnibrowniesSSFXStart,
			FoosballUnibrowniesSSFXEnd,
			FoosballRollingPlayersSSFXStart,
			FoosballRollingPlayersSSFXEnd,
			FoosballTannedsSSFXEnd,
			FoosballTannedsSSFXTrail,
			FoosballGranatesSSFX,
			FoosballIntentionalFoolersSSFX,
			FoosballPinkGangSSFX,
			FoosballEasternIceCubesSSFXPlaneMan,
			FoosballUnibrowniesSSFXPaper,
			FoosballUnibrowniesSSFXTrail,
			FoosballUnibrowniesSSFXMiddle,
			FoosballFridaysSSFXEnd,
			FoosballSweetDishesSSFX,
			FoosballRelaxedRatsSSFX,
			FoosballRelaxedRatsSSFXPopcorn,
			FoosballTannedsSSFXMain,
			FoosballPunksSSFX,
			FoosballVioletteSSFX,
			FoosballRepressedTorpedSSFXStart,
			FoosballRepressedTorpedSSFXMiddle,
			FoosballRepressedFocusSSFX,
			FoosballRollingPlayerRollerSSFX,
			FoosballRollingPlayersSSFX,
			FoosballPradoPlayersSSFX,
			Count
		}

		public enum ESpirit
		{
			Balanced,
			Defensive,
			Offensive,
			Agressive,
			Dribble,
			FairPlay,
			Collective,
			Fortress,
			Ultimate,
			Count,
			/// <summary>
			/// Spirits after Count are still valid names, but Count does not include them.
			/// </summary>
			Charisma,
			Physical,
			Playmaker,
		}
		
		public enum ETeam
		{
			DefaultTeam = 0,
			Stripped,
			RollingPlayers,
			EasternIceCubes,
			Unibrownies,
			IntentionalFoolers,
			PinkGang,
			Tanneds,
			Granates,
			Ultimate,
			/// <summary>
			/// Teams declared after Count are still parseable names for ReadTeamValue, but they lie
			/// outside the 0 to Count-1 range.
			/// </summary>
			Count,
			Common,
			Unibrownies_Test,
			Massilia,
			FatherAndSon,
			MixedTeam,
			Rookies,
			Shorties,
			Losers,
			Vegetables,
			PanYQueso,
			WarCaps,
			/// <summary>
			/// No team. -1 keeps None out of any 0 to Count-1 range.
			/// </summary>
			None = -1,
		}
		
		public enum EVest
		{
			Common = 0,
			Home,
			Visitors,
			Count,
		}

		public enum EVictoryMode
		{
			Time = 0,
			Rounds,
			Count,
		}

		#endregion

		#region Members

		/// <summary>
		/// Six colours built from 0 to 255 channel values scaled by m_ToColor, indexed by
		/// EController value. GamePad1 through Keyboard2 (0 to 5) each have an entry.
		/// </summary>
		private static Color[] s_ControllerColors = { new Color(255f, 59f, 39f, 255f) * m_ToColor, new Color(105f, 205f, 80f, 255f) * m_ToColor, new Color(70f, 70f, 185f, 255f) * m_ToColor,
													  new Color(30f, 200f, 250f, 255f) * m_ToColor, new Color(255f, 190f, 10f, 255f) * m_ToColor, new Color(255f, 105f, 150f, 255f) * m_ToColor}; 
		/// <summary>
		/// Holds the same six colours as s_ControllerColors, in its own array, indexed by team
		/// number.
		/// </summary>
		private static Color[] s_TeamColors = { new Color(255f, 59f, 39f, 255f) * m_ToColor, new Color(105f, 205f, 80f, 255f) * m_ToColor, new Color(70f, 70f, 185f, 255f) * m_ToColor,
												new Color(30f, 200f, 250f, 255f) * m_ToColor, new Color(255f, 190f, 10f, 255f) * m_ToColor, new Color(255f, 105f, 150f, 255f) * m_ToColor}; 
		#endregion

		#region Methods

		public static Color GetControllerColor(this EController idx)
		{
			// Keyboard1Only reuses Keyboard1's colour, so its value 6 is read as 4.
			if (idx == EController.Keyboard1Only)
				idx = EController.Keyboard1;

			// KeyboardMenu (7) and Count (8) are past the six entries and get black.
			if ((int)idx < s_ControllerColors.Length)
				return s_ControllerColors[(int)idx];
			else
				return Color.black;
		}

		// Returns an array with all color controllers
		public static Color[] ControllerColors
		{
			// Returns the shared static array itself, not a copy, so writing into it changes the
			// colours every later GetControllerColor call sees.
			get { return s_ControllerColors; }
		}

		// Returns the color linked to this team
		public static Color GetTeamColor(int idx)
		{
			// Any index of 6 or more yields black, for example GetTeamColor(6).
			if (idx < s_TeamColors.Length)
				return s_TeamColors[idx];
			else
				return Color.black;
		}

		// Returns an array with all team colors
		public static Color[] TeamColors
		{
			// Like ControllerColors, this exposes the live static array, so edits through it
			// change GetTeamColor results.
			get { return s_TeamColors; }
		}

		// Returns the right special skill action given the passed team
		public static EAction ConvertTeamToSpecialSkill(ETeam team)
		{
			// EAction.Count is the no-skill result, kept for DefaultTeam, Ultimate and every team
			// after Count, since those fall to the default branch.
			EAction result = EAction.Count;
			switch (team)
			{
				// Three teams map to a shooting skill; Stripped, for example, returns
				// EAction.Shoot.
				case Constants.Game.ETeam.Stripped:
				case Constants.Game.ETeam.RollingPlayers:
				case Constants.Game.ETeam.Tanneds:
					result = EAction.Shoot;
					break;
				case Constants.Game.ETeam.IntentionalFoolers:
				case Constants.Game.ETeam.PinkGang:
				case Constants.Game.ETeam.Granates:
					result = EAction.Dribble;
					break;
				case Constants.Game.ETeam.Unibrownies:
					result = EAction.Pass;
					break;
				// EasternIceCubes maps to the generic EAction.Action rather than to one of the
				// specific actions.
				case Constants.Game.ETeam.EasternIceCubes:
					result = EAction.Action;
					break;
				default:
					break;
			}
			return result;
		}

		#endregion

		#region Read methods

		// Read a player type node and convert it in a player type
		public static bool ReadPlayerTypeValue(XmlNode node, string attribute, ref EPlayerType playerType)
		{
			// The attribute is read without a null check, so the node must carry it.
			string strValue = node.Attributes[attribute].Value;
			// Enum.IsDefined with a string matches declared names only, and it is case-sensitive.
			// "Defender" parses, but "defender" and the number "2" both fail.
			if (Enum.IsDefined(typeof(EPlayerType), strValue))
				playerType = (EPlayerType)Enum.Parse(typeof(EPlayerType), strValue);
			else
			{
				// On failure, playerType keeps whatever value the caller passed in.
				Logger.Log("Error", "Unable to read player type value at node: " + attribute + " - " + strValue);
				return false;
			}
			return true;
		}

		// Read a team node and convert it in a team
		public static bool ReadTeamValue(XmlNode node, string attribute, ref ETeam team)
		{
			string strValue = node.Attributes[attribute].Value;
			// Names declared after Count, such as Rookies, and None are accepted too, because
			// IsDefined checks every declared name.
			if (Enum.IsDefined(typeof(ETeam), strValue))
				team = (ETeam)Enum.Parse(typeof(ETeam), strValue);
			else
			{
				// The team ref is left unchanged when the name is unknown, so callers can preset a
				// default.
				Logger.Log("Error", "Unable to read team value at node: " + attribute + " - " + strValue);
				return false;
			}
			return true;
		}

		// Read a vest node and convert it in a vest
		public static bool ReadVestValue(XmlNode node, string attribute, ref EVest vest)
		{
			string strValue = node.Attributes[attribute].Value;
			// Only Common, Home, Visitors and Count are accepted names; any other text logs and
			// returns false.
			if (Enum.IsDefined(typeof(EVest), strValue))
				vest = (EVest)Enum.Parse(typeof(EVest), strValue);
			else
			{
				Logger.Log("Error", "Unable to read vest value at node: " + attribute + " - " + strValue);
				return false;
			}
			return true;
		}

		// Read a ball type node and convert it in a ball type
		public static bool ReadBallValue(XmlNode node, string attribute, ref EBall ball)
		{
			string strValue = node.Attributes[attribute].Value;
			// Default and Count are declared names, so they are accepted here as well as the ten
			// balls.
			if (Enum.IsDefined(typeof(EBall), strValue))
				ball = (EBall)Enum.Parse(typeof(EBall), strValue);
			else
			{
				Logger.Log("Error", "Unable to read ball value at node: " + attribute + " - " + strValue);
				return false;
			}
			return true;
		}

		// Read a valToReach node and convert it in an int
		public static bool ReadValToReachValue(XmlNode node, string attribute, ref int valToReach)
		{
			string  strValue = node.Attributes[attribute].Value;
			// TryParse already stores the parsed value, and the int.Parse after it recomputes the
			// same number. With "12", valToReach ends as 12 and the method returns true.
			if (int.TryParse(strValue, out valToReach))
				valToReach = int.Parse(strValue);
			else
			{
				// A failed TryParse has already set valToReach to 0, so unlike the enum readers
				// the caller's previous value is lost. With "abc", valToReach ends as 0 and the
				// method returns false.
				Logger.Log("Error", "Unable to read valToReach value at node: " + attribute + " - " + strValue);
				return false;
			}
			return true;
		}

		// Read a handicap node and convert it in an int
		public static bool ReadHandicapValue(XmlNode node, string attribute, ref int valToReach)
		{
			string  strValue = node.Attributes[attribute].Value;
			// Works the same way as ReadValToReachValue and only changes the log text. With "-3",
			// the result is -3 because int.TryParse accepts a leading sign.
			if (int.TryParse(strValue, out valToReach))
				valToReach = int.Parse(strValue);
			else
			{
				// valToReach is 0 here, set by the failed TryParse.
				Logger.Log("Error", "Unable to read handicap value at node: " + attribute + " - " + strValue);
				return false;
			}
			return true;
		}
		#endregion
	}
}
