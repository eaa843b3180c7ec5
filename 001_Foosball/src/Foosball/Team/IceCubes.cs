/*
 * Team variant with Fortress team spirit. Each avatar's behaviour is decorated with the
 * EasternIceCubes dribble decorator, and the EasternIceCubes special skill is registered.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace Foosball.Team
{
    public class IceCubes : Team 
	{

	    // *******************************************************************
	    #region Public_Methods

	    public override void InflateAvatarBehaviour( Avatar.IAvatar avatar ) 
		{
			// The builder instance comes from Singleton; the skill registered next uses
			// ETeam.EasternIceCubes.
			avatar.DecorateBehaviour< Avatar.AvatarDecoratorEasternIceCubesDribble, Avatar.AvatarDecoratorEasternIceCubesDribble.Builder>( Singleton<Avatar.AvatarDecoratorEasternIceCubesDribble.Builder>.Instance );
			
			avatar.RegisterSpecialSkill( ETeam.EasternIceCubes );
		}
	    
	    public override void InitTeamSpirit()
	    {
	        m_TeamSpirit = ESpirit.Fortress;
	    }
	    
	    #endregion
		
    }
}
