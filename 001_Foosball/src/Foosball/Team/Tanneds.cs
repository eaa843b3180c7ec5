/*
 * Team variant with Offensive team spirit. Each avatar's behaviour is decorated with the Tanneds
 * dribble decorator, and the Tanneds special skill is registered.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace Foosball.Team {
	public class Tanneds : Team {

		// *******************************************************************
		#region Public_Methods 

		public override void InflateAvatarBehaviour( Avatar.IAvatar avatar ) 
		{
			// The decorator's builder is taken from Singleton.
			avatar.DecorateBehaviour<Avatar.AvatarDecoratorTannedsDribble, Avatar.AvatarDecoratorTannedsDribble.Builder>( Singleton<Avatar.AvatarDecoratorTannedsDribble.Builder>.Instance );
			
			avatar.RegisterSpecialSkill( ETeam.Tanneds );
		}

		public override void InitTeamSpirit()
		{
			m_TeamSpirit = ESpirit.Offensive;
		}
		
		#endregion
		
	}
}
