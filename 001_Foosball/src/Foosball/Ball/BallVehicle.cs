/*
 * Keeps the ball's steering vehicle in step with whoever holds it, and otherwise lets it move on
 * its own. Ball must be assigned before the first physics step, because FixedUpdate reads its
 * Holder.
 */
using UnityEngine;
using MelvoNia;
using static MelvoNia.Constants.Game;
using JalbeVio.Pause;
using JalbeVio.Steering;
using JalbeVio;


namespace Foosball.Ball {
	public class BallVehicle : TrackingVehicle {

		// *******************************************************************
		#region Variables

		private IBall	m_Ball;

		#endregion

		// *******************************************************************
		#region Unity_Methods 

		protected override void FixedUpdate()
		{
			// A held ball ignores its own steering: it follows the holder and returns before
			// base.ReadLastMoves runs.
			if( m_Ball.Holder != null )
		    {
			    if( m_Ball.Holder.IsControlled )
			    {
		    	    m_Ball.Holder.Vehicle.ReadLastMoves( false );
			    }
		        
		        // same as the Avatar
		        m_Velocity = Vector3.Lerp( m_Velocity , m_Ball.Holder.Vehicle.Velocity , 0.5f );
			    m_Acceleration = Vector3.zero;
		    	m_Force = Vector3.zero;
				
		        return;
		    }
		    
		    // A free ball reads its own last moves, passing true where the holder's vehicle is
		    // given false.
		    base.ReadLastMoves( true );
		}
		#endregion

		// *******************************************************************
		#region Accessors

		public IBall Ball
		{
			get { return m_Ball; }
			set { m_Ball = value; }
		}
		
		#endregion

	}
}
