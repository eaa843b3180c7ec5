/*
 * Team variant whose InflateAvatarBehaviour is empty: it adds no decorator and no special skill,
 * and only sets team spirit to Ultimate.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace Foosball.Team {
	public class Ultimates : Team {

		// *******************************************************************
		#region Public_Methods 

		public override void InflateAvatarBehaviour( Avatar.IAvatar avatar ) 
		{
		}

		public override void InitTeamSpirit()
		{
			m_TeamSpirit = ESpirit.Ultimate;
		}
		
		#endregion
		
	}
}
