/*
 * Team variant with Defensive team spirit. Each avatar's behaviour is decorated with the Granates
 * dribble decorator, and the Granates special skill is registered for it.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace Foosball.Team {
	public class Granates : Team {

		// *******************************************************************
		#region Public_Methods 

		public override void InflateAvatarBehaviour( Avatar.IAvatar avatar ) 
		{
			// The decorator's builder comes from Singleton, not from a new instance.
			avatar.DecorateBehaviour<Avatar.AvatarDecoratorGranatesDribble, Avatar.AvatarDecoratorGranatesDribble.Builder>( Singleton< Avatar.AvatarDecoratorGranatesDribble.Builder >.Instance );
			
			avatar.RegisterSpecialSkill( ETeam.Granates );
		}

		public override void InitTeamSpirit()
		{
			m_TeamSpirit = ESpirit.Defensive;
		}

    	#endregion
    	
	}
}
