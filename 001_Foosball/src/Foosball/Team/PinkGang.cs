/*
 * Team variant with Dribble team spirit. Each avatar's behaviour is decorated with the PinkGang
 * dribble decorator, and the PinkGang special skill is registered.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace Foosball.Team {
	public class PinkGang : Team {

		// *******************************************************************
		#region Public_Methods 

		public override void InflateAvatarBehaviour( Avatar.IAvatar avatar ) 
		{
			// The decorator's builder is taken from Singleton.
			avatar.DecorateBehaviour<Avatar.AvatarDecoratorPinkGangDribble, Avatar.AvatarDecoratorPinkGangDribble.Builder>( Singleton<Avatar.AvatarDecoratorPinkGangDribble.Builder>.Instance );
			
			avatar.RegisterSpecialSkill( ETeam.PinkGang );
		}

		public override void InitTeamSpirit()
		{
			m_TeamSpirit = ESpirit.Dribble;
		}
		
		#endregion
		
	}
}
