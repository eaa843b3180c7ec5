/*
 * Team variant with Balanced team spirit. Each avatar's behaviour is decorated with the Stripped
 * dribble decorator, and the Stripped special skill is registered.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace Foosball.Team {
	public class Stripped : Team {

		// *******************************************************************
		#region Public_Methods 

		public override void InflateAvatarBehaviour( Avatar.IAvatar avatar ) 
		{
			// The decorator's builder is taken from Singleton.
			avatar.DecorateBehaviour<Avatar.AvatarDecoratorStrippedDribble, Avatar.AvatarDecoratorStrippedDribble.Builder>( Singleton<Avatar.AvatarDecoratorStrippedDribble.Builder>.Instance );
			
			avatar.RegisterSpecialSkill( ETeam.Stripped );
		}

		public override void InitTeamSpirit()
		{
			m_TeamSpirit = ESpirit.Balanced;
		}
		
		#endregion
		
	}
}
