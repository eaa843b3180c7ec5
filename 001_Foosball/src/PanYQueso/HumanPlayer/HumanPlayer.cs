/*
 * Holds one human player's selection state: the avatar it drives, its side, its selector position
 * and flags for the selection phases. SetControllable moves control from one avatar to another,
 * and Enable highlights the current avatar in the controller's colour. The other members are plain
 * storage that the controller reads and writes.
 */
using JalbeVio;
using Foosball.Avatar;
using Foosball.Team;
using Foosball.Field;
using MelvoNia.HumanPlayer;
using PanYQueso.Avatar;
using UnityEngine;

namespace PanYQueso.HumanPlayer
{
	using EPlayerId = MelvoNia.Constants.Game.EPlayerId;
	using EController = MelvoNia.Constants.Game.EController;

	/// <summary>
	/// BaseHumanPlayer.
	/// Entite humaine du jeu, liée a un controller.
	/// 
	/// </summary>
	public class HumanPlayer : MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam>
	{
		/// <summary>
		/// Defaults the controller to GamePad1.
		/// </summary>
		public HumanPlayer(EPlayerId playerId, Sports.ADataTable dataTable) : this(playerId, dataTable, EController.GamePad1)
		{
		}
		
		public HumanPlayer(EPlayerId playerId, Sports.ADataTable dataTable, EController ctrlType)
			: base(playerId, dataTable, ctrlType)
		{
		}
		
		public bool IsAlreadyControlled(Avatar.Avatar avatar)
		{
			// Compares references, so a null argument matches when no avatar is held.
			return avatar == m_AvatarControllable;
		}
		
		public void Enable(bool enable)
		{
			m_Enabled = enable;
			
			if (m_AvatarControllable!= null)
				m_AvatarControllable.SelectPlayer(enable, MelvoNia.Constants.Game.GetControllerColor(Controller));
		}

		/// <summary>
		/// Switching first releases the previous avatar, clearing IsControlled and deselecting it,
		/// before taking the new one. Passing the current avatar returns early, and passing null
		/// just releases.
		/// </summary>
		public void SetControllable(Avatar.Avatar avatar)
		{
			if (IsAlreadyControlled(avatar))
				return;
			
			if (m_AvatarControllable != null)
			{
				m_AvatarControllable.IsControlled = false;
				m_AvatarControllable.SelectPlayer(false); 
			}
			
			m_AvatarControllable = avatar;
			if (m_AvatarControllable!= null)
				m_AvatarControllable.IsControlled = (avatar != null);
			
			if (m_AvatarControllable != null)
				m_AvatarControllable.SelectPlayer(true);
		}

		public Avatar.Avatar AvatarControllable
		{
			get { return m_AvatarControllable; }
		}

		public int Side
		{
			get { return m_Side; }
			set { m_Side = value; }
		}

		public bool IsSelectingPlayer
		{
			get { return m_IsSelectingPlayer; }
			set { m_IsSelectingPlayer = value; }
		}

		public bool IsSelectorActive
		{
			get { return m_IsSelectorActive; }
			set { m_IsSelectorActive = value; }
		}

		public int SelectorIndex
		{
			get { return m_SelectorIndex; }
			// Clamped to 0..4, so a step past either end stays on that end; setting 5 stores 4.
			set { m_SelectorIndex = Mathf.Clamp(value, 0, 4); }
		}

		public bool CaptainPlaced
		{
			get { return m_CaptainPlaced; }
			set { m_CaptainPlaced = value; }
		}

		private Avatar.Avatar m_AvatarControllable;
		private int m_Side;
		private bool m_IsSelectingPlayer;
		private bool m_IsSelectorActive;
		/// <summary>
		/// Starts at 4, the top of the clamp range.
		/// </summary>
		private int m_SelectorIndex = 4;
		private bool m_CaptainPlaced;
	}
}
