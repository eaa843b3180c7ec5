/*
 * Team variant with Collective team spirit. Each avatar's behaviour is decorated with the
 * Unibrownies dribble decorator, and the Unibrownies special skill is registered.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace Foosball.Team {
	public class Unibrownies : Team {
		
		// *******************************************************************
		#region Public_Methods 

		public override void InflateAvatarBehaviour( Avatar.IAvatar avatar ) 
		{
			// The decorator's builder is taken from Singleton.
			avatar.DecorateBehaviour<Avatar.AvatarDecoratorUnibrowniesDribble, Avatar.AvatarDecoratorUnibrowniesDribble.Builder>( Singleton<Avatar.AvatarDecoratorUnibrowniesDribble.Builder>.Instance );
			
			avatar.RegisterSpecialSkill( ETeam.Unibrownies );
		}

		public override void InitTeamSpirit()
		{
			m_TeamSpirit = ESpirit.Collective;
		}
		
		#endregion

	}
}
