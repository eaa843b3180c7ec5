/*
 * Shows the opposing team of the current story match: its captain, its name, its description and
 * up to three achievement entries. Enter takes that team from the campaign config using the saved
 * StoryMatchIndex and decodes its unlock flags from the saved LockTable string. Entries with
 * nothing to unlock are moved off screen and the entries after them shift up. The next Enter
 * undoes that layout before laying the entries out again.
 */
using Gui;
using JalbeVio;
using UnityEngine;
using MelvoNia.Config;
using static MelvoNia.Constants.Game;
using System.Collections.Generic;
using System;

namespace Gui
{
	public class GuiInGameAchievementsInfos : GuiState
	{
		UnlockTable m_UnlockTable;
		ETeam m_StoryTeam = ETeam.Stripped; 
		ETeam m_CurrentTeam = ETeam.Granates;

		/// <summary>
		/// Three flags per team (win match, star one, star two), filled by InitUnlocks and read by
		/// IsStarAchieved.
		/// </summary>
		Dictionary<ETeam, bool[]> m_Unlocks = new Dictionary<ETeam, bool[]>();

		public GuiInGameAchievementsInfos() : base("GuiInGameAchievementsInfos")
		{
			m_UnlockTable = m_ConfigManager.GetConfigFile(EConfigFile.UnlockTable) as UnlockTable;
		}

		/// <summary>
		/// Splits the saved LockTable on '-' and uses parts 1, 3 and 4, each indexed by the team's
		/// enum value. A character equal to UnlockedChar marks that item as unlocked. The string
		/// needs at least five parts, each long enough for that index.
		/// </summary>
		void InitUnlocks(){
			var stringLockTable = (string)m_SaveManager.GetValue("LockTable");
			var lockTableArray = stringLockTable.Split (new char[] {'-'});

			var winMatchLockTable = lockTableArray[1];
			var starOneLockTable = lockTableArray[3];
			var starTwoLockTable = lockTableArray[4];

			if (m_Unlocks.ContainsKey(m_CurrentTeam) == false){
				m_Unlocks.Add(m_CurrentTeam, new bool[3]);
			}

			m_Unlocks[m_CurrentTeam][0] = (winMatchLockTable[(int)m_CurrentTeam] == m_LockTableManager.UnlockedChar) ? true : false;
			m_Unlocks[m_CurrentTeam][1] = (starOneLockTable[(int)m_CurrentTeam] == m_LockTableManager.UnlockedChar) ? true : false;
			m_Unlocks[m_CurrentTeam][2] = (starTwoLockTable[(int)m_CurrentTeam] == m_LockTableManager.UnlockedChar) ? true : false;


		}

		
		public override void Enter()
		{
			base.Enter();

			GameObject team = Finder.FindGameObject( m_ScreenPrefab, "TeamPanel", false );

			MelvoNia.Config.ConfigCampaigns campaigns = m_ConfigManager.GetConfigFile(EConfigFile.Campaigns) as MelvoNia.Config.ConfigCampaigns;
			int identifier = (int)m_SaveManager.GetValue("StoryMatchIndex");

			ETeam[] match = campaigns.GetMatch(m_StoryTeam.ToString(), identifier);
			// The match's third entry is taken as the team this screen describes.
			m_CurrentTeam = match[2];

			InitUnlocks();

			//Set Captain sprite
			string gOCaptainPosing = "CaptainPosing";
			string iconCaptain = "Captain_" + match[2].ToString();
			SetGOSprite(gOCaptainPosing, iconCaptain, team);

			//TeamName & description
			
			GameObject child = Finder.FindGameObject( team, "TeamName", false );
			if(child != null)
			{
				tk2dTextMesh textMesh = child.GetComponentInChildren<tk2dTextMesh>();
				if ( textMesh != null )
				{
					SetText( textMesh, Localization.GetLocalizedText( "Team" + m_CurrentTeam.ToString() ) );
				}
			}

			child = Finder.FindGameObject( team, "TeamDescription", false );

			if(child != null)
			{
				tk2dTextMesh textMesh = child.GetComponentInChildren<tk2dTextMesh>();
				if ( textMesh != null )
				{
					SetText( textMesh, Localization.GetLocalizedText( m_CurrentTeam.ToString() + "Description" ) );
				}
			}

			//Achievement Translation.
			GameObject go = null;
			var offsetX = 0.0f;
			bool translationDone = false;

			for( int i = 0; i < 3; i++ )
			{
				go = Finder.FindGameObject(team, "Achievement" + i, false);
				if(go != null)
				{
					// This undoes the previous Enter's layout. Entries pushed off by -100 in x
					// come back, and each entry drops 0.75 for every hidden entry before it.
					if (i != 0 && translationDone){
						go.transform.localPosition += new Vector3( 0.0f, offsetX, 0.0f);
					}

					if (go.transform.localPosition.x < -50.0f){ //Negative and big # to avoid rounding...?
						translationDone = true;
						go.transform.localPosition += new Vector3( 100.0f, 0.0f, 0.0f );
						offsetX -= 0.75f;
					}
				}
			}

			//Achievement Infos
			offsetX = 0.0f;
			
			// offsetX counts 0.75 for each hidden entry so far, and each later entry is translated
			// by that amount in y. For example, if Achievement0 is hidden, entries 1 and 2 each
			// move by 0.75.
			for( int i = 0; i < 3; i++ )
			{
				go = Finder.FindGameObject(team, "Achievement" + i, false);
				if(go != null)
				{
					tk2dSprite sprite = go.GetComponentInChildren<tk2dSprite>();
					if(sprite != null)
					{
						// Entry 0 uses the key AchievementWinMatch and the others use Achievement1
						// and Achievement2. The unlock lookup prefixes the key with the team name.
						var achName = ( i == 0 ) ? "AchievementWinMatch" : ( "Achievement" + i );
						
						go.transform.Translate(new Vector3( 0.0f, offsetX, 0.0f ));
						var hasUnLockables = m_UnlockTable.IsThereAnythingToUnlock(m_CurrentTeam.ToString() + achName);
						
						if(hasUnLockables)
						{
							sprite.SetSprite(IsStarAchieved(m_CurrentTeam, i));
							
							tk2dTextMesh textMesh = go.GetComponentInChildren<tk2dTextMesh>();
							if(textMesh != null)
							{
								
								// Only text meshes that already hold text are filled in.
								if(textMesh.text != string.Empty)
								{
									var rawString = ( i == 0) ? Localization.GetLocalizedText( achName ) : Localization.GetLocalizedText( m_CurrentTeam + achName );
									rawString = rawString +  " ";

									// The Ultimate team reads its info text from keys prefixed
									// with "Ultimate".
									var addedString = (m_CurrentTeam == ETeam.Ultimate) ? "Ultimate" : string.Empty;
									addedString = addedString + achName + "Infos";

									var color = Color.white;

									GuiInGameHUD hud = (GuiInGameHUD)m_GuiFSM.GetState("GuiInGameHUD");
									if (hud != null){
										// Entries 1 and 2 turn green when the HUD's
										// AchievementsDone[0] or [1] is set; entry 0 always stays
										// white.
										if (i > 0){
											color = (hud.GetDataTable.StatsTable.AchievementsDone[i-1]) ? Color.green : Color.white;
										}
									}

									rawString = rawString + Localization.GetLocalizedText(addedString);

									// Both format placeholders, {0} and {1}, receive the team
									// name.
									var valueText = String.Format(rawString, m_CurrentTeam, m_CurrentTeam);
									
									SetText( textMesh, valueText, color);
								}
							}

						}
						else
						{
							//Move so Sprite Stars Empty and Message is not rendered
							go.transform.localPosition += new Vector3( -100.0f, 0.0f, 0.0f );
							offsetX += 0.75f;
						}
					}
				}
			}
		}

		public override void Exit()
		{
			base.Exit();
		}

		public override void OnDelete()
		{
			base.OnDelete();
		}

		public override void Update()
		{
			base.Update();
		}
		
		public override void FixedUpdate()
		{
			base.FixedUpdate();
		}
		
		public override void LateUpdate()
		{
			base.LateUpdate();
		}

		protected override void LoadPrefab()
		{
			LoadPrefab("GuiStates/GuiInGameAchievementsInfos", GuiManager.Anchors.AnchorMiddleCenter.ToString());
		}

		protected override void ReplaceScreenElementsToRatio()
		{
		}

		/// <summary>
		/// Returns true only when the object was found, had a tk2dSprite and had its sprite set.
		/// </summary>
		bool SetGOSprite(string gOToFind, string spriteToSet, GameObject gORoot)
		{
			GameObject go = Finder.FindGameObject(gORoot, gOToFind, false);
			if ( go != null )
			{
				tk2dSprite sprite = go.GetComponent<tk2dSprite>();
				if (sprite != null){
					sprite.SetSprite(spriteToSet);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gives the full or empty star sprite from the cached flags; InitUnlocks must already have
		/// added team i.
		/// </summary>
		string IsStarAchieved(ETeam i, int j){
			var result =  (m_Unlocks[i][j]) ? "Stars_Full" :  "Stars_Empty";
			return result;
		}
	}
}
