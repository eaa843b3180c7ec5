/*
 * A conic radar that accepts only avatar vehicles passing a team filter. AddNeighboor admits a
 * vehicle only if CheckPlayerMask passes. ShouldRemoveNeighboor also reports removal for vehicles
 * that fail the filter. Start moves the child named "Radar" to layer 22.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio.Steering.Radars;
using JalbeVio.Steering;
using JalbeVio;

namespace Foosball.Steering {
	public class RadarFB : ConicRadar {
	    /// <summary>
	    /// CheckPlayerMask compares these values for exact equality. AllPlayer is 15, and any
	    /// unnamed value rejects every vehicle.
	    /// </summary>
	    public enum EFilterMask
	    {
	        NoBody      = 0,
	        Team        = 3,        // boolean values
	        EnnemyTeam  = 12,
	        AllPlayer   = Team | EnnemyTeam
	    };

		// *******************************************************************
		#region Variables
		
    	[SerializeField]
    	private EFilterMask m_FilterMask = EFilterMask.NoBody;
        private Avatar.IAvatar   m_Avatar;

		#endregion
		
		// *******************************************************************
		#region Unity_Methods 

	    protected override void Start()
	    {
	        base.Start();
	        
	        Transform feetTr = JalbeVio.Finder.FindTransform( transform , "Radar" , true );

			feetTr.gameObject.layer = 22;
	    }

		#endregion

		// *******************************************************************
		#region Public_Methods 

	    public override void AddNeighboor( Vehicle vehicle )
    	{
			if( CheckPlayerMask( vehicle ) )
			{
				base.AddNeighboor( vehicle );
			}
		}

		#endregion

		// *******************************************************************
		#region Protected_Methods 

	    protected override bool ShouldRemoveNeighboor( Vehicle vehicle )
		{
	        // Removal happens if either the base rule or the team filter says so.
	        if( base.ShouldRemoveNeighboor( vehicle ) || !CheckPlayerMask( vehicle ) ) return true;
	        return false;
		}

	    #endregion

		// *******************************************************************
		#region Private_Methods 

	    public bool CheckPlayerMask( Vehicle vehicle ) 
	    {
			// NoBody rejects everything before any cast is tried.
			if( m_FilterMask == EFilterMask.NoBody )
			{
				return false;
			}
	    
	    	// Any vehicle that isn't an AvatarVehicle is rejected, whatever the mask.
	    	AvatarVehicle avatarVehic = vehicle as AvatarVehicle;
			if( avatarVehic != null ) 
			{
				if( m_FilterMask == EFilterMask.AllPlayer )
				{
					return true;
				}
				else if( m_FilterMask == EFilterMask.Team )
				{
					// Requires Avatar to be set, since the radar's own avatar team is the
					// reference.
					return (avatarVehic.Avatar.Team == m_Avatar.Team);
				}
				else if( m_FilterMask == EFilterMask.EnnemyTeam )
				{
					// Matches only vehicles on the own team's OpponentTeam.
					return (avatarVehic.Avatar.Team == m_Avatar.Team.OpponentTeam);
				}
        	}
        	
        	return false;
        }

        #endregion
		
		// *******************************************************************
		#region Accessors 
	    
    	public EFilterMask FilterMask
		{
			set { m_FilterMask = value; }
			get { return m_FilterMask; }
		}


	    public Avatar.IAvatar Avatar
	    {
	        get { return m_Avatar; }
	        set { m_Avatar = value; }
	    }
    	
		#endregion

	}
}
