/*
 * Team variant with FairPlay team spirit. Each avatar's behaviour is decorated with the
 * RollingPlayers dribble decorator, and the RollingPlayers special skill is registered.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace Foosball.Team {
	public class RollingPlayers : Team {

		// *******************************************************************
		#region Public_Methods 

		public override void InflateAvatarBehaviour( Avatar.IAvatar avatar ) 
		{
			// The decorator's builder is taken from Singleton.
			avatar.DecorateBehaviour<Avatar.AvatarDecoratorRollingPlayersDribble, Avatar.AvatarDecoratorRollingPlayersDribble.Builder>( Singleton<Avatar.AvatarDecoratorRollingPlayersDribble.Builder>.Instance );
			
			avatar.RegisterSpecialSkill( ETeam.RollingPlayers );
		}

		public override void InitTeamSpirit()
		{
			m_TeamSpirit = ESpirit.FairPlay;
		}
		
		#endregion
		
	}
}
