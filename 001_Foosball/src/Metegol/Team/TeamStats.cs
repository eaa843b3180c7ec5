/*
 * Holds one team's special-skill gauge, clamped to 0..1, and the rates that move it, which
 * SetStats loads from team config. It also holds the fair-play value and per-side ball times used
 * to suggest a side. Team calls the Update methods every frame and IncreaseSpecialSkill per
 * action; increases stop once the gauge reaches 1. The first instance constructed reads the
 * side-change threshold from the AI config into a static shared by all instances.
 */
using System;
using MelvoNia.Config;
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;

namespace Metegol.Team
{
	[Serializable]
	/// <summary>
	/// Team stats.
	/// </summary>
	public class TeamStats
	{
		#region Methods
		
		/// <summary>
		/// Time margin for GetSuggestedSide, compared against accumulated deltaTime sums; the 30
		/// default stays if the AI config file is missing.
		/// </summary>
		private static float s_SideChangeMinDif = 30.0f;
		
		public TeamStats()
		{
			if( s_Initialized == false ) 
			{
				ConfigAi aiConfigFile = JalbeVio.Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi;
				if( aiConfigFile != null ) 
				{
					s_SideChangeMinDif = aiConfigFile.TryGetvalue("TeamSideChangeMinDif") ;
				}
				s_Initialized = true;
			}
			
			// With int arguments, Random.Range excludes the upper bound, so the starting side is
			// value 0 or 1, never 2.
			m_SuggestedSide = (ESide)UnityEngine.Random.Range(0,2);		
		}
		
		/// <summary>
		/// Specials the skill available.
		/// </summary>
		/// <returns>
		/// The skill available.
		/// </returns>
		public bool				SpecialSkillAvailable()
		{
			return( m_SpecialSkill >= 1.0f );
		}
		
		/// <summary>
		/// Specials the skill disabled.
		/// </summary>
		/// <returns>
		/// The skill disabled.
		/// </returns>
		public bool				SpecialSkillDisabled()
		{
			return(m_SpecialSkill <= 0.0f);
		}
		/// <summary>
		/// Updates the decrease special skill.
		/// </summary>
		public void UpdateDecreaseSpecialSkill()
		{
			// No lower check here; the setter clamps the result at 0.
			SpecialSkill -= m_DecreaseSpecialSkillValue * Time.deltaTime;
		}
		/// <summary>
		/// Updates the increase special skill.
		/// </summary>
		public void UpdateIncreaseSpecialSkill()
		{
			if( SpecialSkill < 1.0f ) 
			{
				// The rate is scaled by 1.5; for example, 0.02 gives 0.03 per second, filling an
				// empty gauge in about 33 seconds.
				SpecialSkill += m_IncreaseSpecialSkillValue * Time.deltaTime * 1.5f;
			}
		}
		/// <summary>
		/// Keeps the the ball increase special skill.
		/// </summary>
		public void KeepTheBallIncreaseSpecialSkill()
		{
			if( SpecialSkill < 1.0f ) 
			{
				// Adds the KeepBall value on top of the normal rate, using smoothDeltaTime and
				// without the 1.5 factor.
				SpecialSkill += ( m_SpecialSkillValues[(int)EAction.KeepBall] * Time.smoothDeltaTime ) 
								+ ( m_IncreaseSpecialSkillValue * Time.smoothDeltaTime) ;
			}
		}
		/// <summary>
		/// Resets the special skill.
		/// </summary>
		public void ResetSpecialSkill()
		{
			m_SpecialSkill = 0.0f;
		}
		/// <summary>
		/// Increases the special skill.
		/// </summary>
		/// <param name='action'>
		/// Action.
		/// </param>
		public void IncreaseSpecialSkill( EAction action )
		{
			if( SpecialSkill < 1.0f ) 
			{
				// The setter clamps, so 0.9 plus a scaled value of 0.3 stops at 1.
				SpecialSkill += m_SpecialSkillValues[(int)action] * 1.5f;
			}
		}
		
		/// <summary>
		/// Updates the field usage.
		/// </summary>
		/// <param name='side'>
		/// Side.
		/// </param>
		public void UpdateFieldUsage( ESide side )
		{
			// Accumulates seconds per side; the value of side is used directly as the index into
			// the three-slot array.
			m_BallSideTimes[(int)side] += Time.deltaTime;
		}
		
		/// <summary>
		/// Gets the field usage.
		/// </summary>
		/// <returns>
		/// The field usage.
		/// </returns>
		public Vector3 GetFieldUsage()
		{
			// Returns each side's share as a rounded percentage; for example, 30, 10 and 60
			// seconds give (30, 10, 60). Rounded shares need not sum to exactly 100.
			Vector3 result = new Vector3( m_BallSideTimes[0], m_BallSideTimes[1], m_BallSideTimes[2] );
			float total = m_BallSideTimes[(int)ESide.Left] + m_BallSideTimes[(int)ESide.Middle] + m_BallSideTimes[(int)ESide.Right];
			result.x = Mathf.Round ( result.x / total * 100 );
			result.y = Mathf.Round ( result.y / total * 100 );
			result.z = Mathf.Round ( result.z / total * 100 );	
			return result;
		}
		
		/// <summary>
		/// Gets the suggested side so the opponent can defend.
		/// </summary>
		/// <returns>
		/// The suggested side.
		/// </returns>
		public ESide GetSuggestedSide()
		{
			// If the ball spent more than the threshold in the current suggestion and less than it
			// in the other two combined, the suggestion moves at random to one of the other two.
			// For example, with a threshold of 30, suggestion Middle, Middle = 40 and Left + Right
			// = 20, it switches.
			if( m_BallSideTimes[((int)m_SuggestedSide + 1) % (int)ESide.Count] + 
				m_BallSideTimes[((int)m_SuggestedSide + 2) % (int)ESide.Count] < s_SideChangeMinDif && 
				m_BallSideTimes[(int)m_SuggestedSide] > s_SideChangeMinDif)
			{
				if(UnityEngine.Random.value >= 0.5f)
					m_SuggestedSide = (ESide)(((int)m_SuggestedSide + 1) % (int)ESide.Count);
				else
					m_SuggestedSide = (ESide)(((int)m_SuggestedSide + 2) % (int)ESide.Count);
			}
			
			// Each of these checks forces the side whose time trails both others by more than the
			// threshold. At most one can hold; for example, Left 10, Middle 50 and Right 45 select
			// Left.
			if( m_BallSideTimes[(int)ESide.Left] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Middle] && 
				m_BallSideTimes[(int)ESide.Left] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Right])
			{
				m_SuggestedSide = ESide.Left;
			}
			
			if( m_BallSideTimes[(int)ESide.Middle] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Left] && 
				m_BallSideTimes[(int)ESide.Middle] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Right])
			{
				m_SuggestedSide = ESide.Middle;
			}
			
			if( m_BallSideTimes[(int)ESide.Right] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Left] && 
				m_BallSideTimes[(int)ESide.Right] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Middle])
			{
				m_SuggestedSide = ESide.Right;
			}
			
			return( m_SuggestedSide );
		}
		public float SpecialSkill
		{
			get { return(m_SpecialSkill); }
			
			// All writes through the property are clamped to 0..1.
			private set { m_SpecialSkill = Mathf.Clamp01(value); }
		}
		
		public float FairPlay
		{
			get 
			{	
				// The FairPlay spirit overrides the config value with 0.9; SetOwner must have run
				// first.
				if( m_Owner.TeamSpirit == ESpirit.FairPlay) return 0.9f;
				
				return (m_FairPlay); 
			}
		}

		private ITeam m_Owner = null;
		public Vector3 BallSideTimes
		{
			get { return( new Vector3( m_BallSideTimes[0], m_BallSideTimes[1], m_BallSideTimes[2] ) ); }
		}
		
		/// <summary>
		/// Fills the per-action gauge values by EAction index; actions not listed keep 0 and add
		/// nothing to the gauge.
		/// </summary>
		public void SetStats( ConfigTeams.STeamDatas stats )
		{
			m_FairPlay 			= stats.FairPlay;
			
			m_DecreaseSpecialSkillValue 					= stats.DecreaseSpecialSkillValue;
			m_IncreaseSpecialSkillValue						= stats.IncreaseSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.Shoot]		= stats.ShootSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.Dribble]		= stats.DribbleSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.Pass]			= stats.PassSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.Tackle]		= stats.TackleSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.DodgeTackle]	= stats.DodgeTackleSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.MarkFoul]		= stats.MarkFoulSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.MakeFoul]		= stats.MakeFoulSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.MakeArrest]	= stats.MakeArrestSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.RetakeBall]	= stats.RetakeBallSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.KeepBall]		= stats.KeepBallSpecialSkillValue;
			
		}
		
		public void SetOwner( ITeam owner )
		{
			m_Owner = owner;
		}
		
		public void SetDebugSpecialSkillValue( float value )
		{
			// Sets the field directly but clamps it the same way as the setter.
			m_SpecialSkill = Mathf.Clamp01(value);
		}
		
		#endregion
		#region Members
		// Stats. ( Varians between 0 and 1 )
		//				   0									1
		// FairPlay	|Cheater							|FairPlayer				|
		[SerializeField]
		private float	m_IncreaseSpecialSkillValue		= 0.0f		;
		[SerializeField]
		private float	m_DecreaseSpecialSkillValue   	= 0.03f		;
		[SerializeField]
		private float	m_SpecialSkill					= 0.0f		;
		[SerializeField]
		private float[]	m_SpecialSkillValues			= new float[(int)EAction.Count]	;
		[SerializeField]
		private float	m_FairPlay						= 0.25f		;
		
		/// <summary>
		/// Seconds the ball spent on each of the three sides.
		/// </summary>
		private float[]	m_BallSideTimes					= new float[3]	;
		private ESide	m_SuggestedSide					= ESide.Middle	;
		
		/// <summary>
		/// Static, so the AI config is read only by the first constructor call.
		/// </summary>
		private static bool s_Initialized;
		#endregion
	}
}
