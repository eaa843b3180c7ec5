/*
 * Team variant with Agressive team spirit. Each avatar gets the IntentionalFoolers dribble
 * decorator and registers the IntentionalFoolers special skill.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace Foosball.Team {
	public class IntentionalFoulers : Team {

		// *******************************************************************
		#region Public_Methods 

		public override void InflateAvatarBehaviour( Avatar.IAvatar avatar ) 
		{
			// The decorator and ETeam names are spelled IntentionalFoolers, while the class is
			// IntentionalFoulers.
			avatar.DecorateBehaviour<Avatar.AvatarDecoratorIntentionalFoolersDribble, Avatar.AvatarDecoratorIntentionalFoolersDribble.Builder>( Singleton<Avatar.AvatarDecoratorIntentionalFoolersDribble.Builder>.Instance );
			
			avatar.RegisterSpecialSkill( ETeam.IntentionalFoolers );
		}

		public override void InitTeamSpirit()
		{
			m_TeamSpirit = ESpirit.Agressive;
		}
		
		#endregion
		
	}
}
