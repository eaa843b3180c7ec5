/*
 * Defines one goal mouth as a ball trigger plus the geometry that other code queries about it. A
 * non-trigger collider on the Ball, BallTrigger or InfiniteTrigger layer reports a goal to the
 * field only while the shared DataTable's WaitForInField flag is false. It then sets that flag, so
 * repeated contacts stay silent until InFieldFB clears it. Initialize must run before any geometry
 * query: it picks the side, finds the three posts, and derives the goal center, the interception
 * circle and the keeper zone.
 */
using MelvoNia.Constants;

using UnityEngine;
using JalbeVio;
using Foosball.Team;

namespace Foosball.Field
{
	public class GoalFB : IxteFen
	{
        /// <summary>
        /// Radius of the interception circle. Its center sits half a radius behind the goal line,
        /// so a keeper can come out at most 1.5 units in front of the line.
        /// </summary>
        private const float c_GoalRadius = 3.0f;
        /// <summary>
        /// Half-width in z of the keeper zone. That zone reaches 6.5 in x from the goal center
        /// toward the field.
        /// </summary>
        public const float c_GoalZoneX = 6.5f;                                  // Extra Bounds allowed behind the goal, in front of the goal and between the goal posts
        public const float c_GoalZoneZ = 5.5f;

		private DataTable m_DataTable;
		private IField m_Field;
		private Transform m_LeftPost;
		private Transform m_RightPost;
		private Transform m_TopPost;
		private bool m_IsLeftSide;

		private Vector3 m_GoalCenter = Vector3.zero;
		private Vector3 m_GoalCircleCenter = Vector3.zero;

        private Vector3 m_MinBounds = Vector3.zero;
        private Vector3 m_MaxBounds = Vector3.zero;

		/// <summary>
		/// Stored only for callers; nothing in this class reads it.
		/// </summary>
		private ITeam m_GoalOwner;

        protected void OnTriggerEnter( Collider collider )
        {
            if ( !collider.isTrigger )
            {
                if(collider.gameObject.layer == (int)MelvoNia.Constants.Game.ELayerMask.Ball ||
                   collider.gameObject.layer == (int)MelvoNia.Constants.Game.ELayerMask.BallTrigger ||
                   collider.gameObject.layer == (int)MelvoNia.Constants.Game.ELayerMask.InfiniteTrigger )
                {
                    if ( m_DataTable.IsValid( "GoalFB.DataTable" ) && m_DataTable.WaitForInField == false )
                    {
                        m_Field.GoalTriggered( this );
                        m_DataTable.WaitForInField = true;
                    }
                }
            }
        }

		protected void OnDrawGizmos() 
		{
			// The posts are looked up in Initialize, so outside play mode these references may be
			// unset.
			if (!Application.isPlaying)
				return;

			if( DebugComponent_AI.DisplayGoal )
			{
				Gizmos.color = Color.yellow;
                Gizmos.DrawWireSphere( m_GoalCircleCenter, c_GoalRadius );
                Gizmos.DrawLine( m_LeftPost.position, m_RightPost.position );
                Gizmos.color = Color.white;
			}
		}

        public void Initialize()
        {
            // The side is read from the grandparent's name when there is one, otherwise from the
            // direct parent.
            Transform field = transform.parent;
            if ( field != null && field.parent != null )
                field = field.parent;

            m_IsLeftSide = field.name.Contains("Left");
            if( m_IsLeftSide )
            {
                m_LeftPost = Finder.FindTransformC( field, "LeftGoalLeft" );
                ((Object)m_LeftPost).IsValid( "LeftGoalLeft doesn't exist" );
                m_RightPost = Finder.FindTransformC( field, "LeftGoalRight" );
                ((Object)m_RightPost).IsValid( "LeftGoalRight doesn't exist" );
                m_TopPost = Finder.FindTransformC( field, "LeftGoalTop" );
                ((Object)m_TopPost).IsValid( "LeftGoalTop doesn't exist" );

                m_GoalCenter = ( m_LeftPost.transform.position + m_RightPost.transform.position ) / 2.0f;
                // Vector3.left moves the circle away from the field, since the left goal's zone
                // extends toward +x.
                m_GoalCircleCenter = m_GoalCenter + Vector3.left*c_GoalRadius/2.0f;

                // The zone is based on the goal center, not this transform. It spans x to x+6.5,
                // z±5.5, and y from 0 up to the top post.
                m_MinBounds = new Vector3( this.Position.x, 0, this.Position.z - c_GoalZoneZ );
                m_MaxBounds = new Vector3( this.Position.x + c_GoalZoneX, m_TopPost.position.y, this.Position.z + c_GoalZoneZ );
            }
            else
            {
                m_LeftPost = Finder.FindTransformC( field, "RightGoalLeft" );
                ((Object)m_LeftPost).IsValid( "RightGoalLeft doesn't exist" );
                m_RightPost = Finder.FindTransformC( field, "RightGoalRight" );
                ((Object)m_RightPost).IsValid( "RightGoalRight doesn't exist" );
                m_TopPost = Finder.FindTransformC( field, "RightGoalTop" );
                ((Object)m_TopPost).IsValid( "RightGoalTop doesn't exist" );

                m_GoalCenter = ( m_LeftPost.transform.position + m_RightPost.transform.position ) / 2.0f;
                // Mirror of the left case: the circle moves toward +x, behind a goal whose field
                // lies toward -x.
                m_GoalCircleCenter = m_GoalCenter + Vector3.right*c_GoalRadius/2.0f;

                m_MinBounds = new Vector3( this.Position.x - c_GoalZoneX, 0, this.Position.z - c_GoalZoneZ );
                m_MaxBounds = new Vector3( this.Position.x, m_TopPost.position.y, this.Position.z + c_GoalZoneZ );
            }
        }

		public Vector3 GetInterceptionPosition( Vector3 ballPosition, float overrideY  )
        {
            return GetInterceptionPosition( ballPosition, overrideY, c_GoalRadius );
        }

		/// <summary>
		/// Keeps a defender on an arc around the goal. For the left goal, a ball 10 units straight
		/// out from the circle center gives an offset clamped to 3 units. The result is center.x -
		/// 1.5 + 3, which is 1.5 in front of the goal line.
		/// </summary>
		public Vector3 GetInterceptionPosition( Vector3 ballPosition, float overrideY, float radius )
		{
            // Clamp Position Magnitude
			Vector3 intercept = Vector3.ClampMagnitude( ballPosition - m_GoalCircleCenter, radius);
			intercept += m_GoalCircleCenter;
			intercept.y = overrideY;

			// The part of the circle behind the goal line is cut off, so the point never lies
			// inside the net.
			if( m_IsLeftSide )
			{
				if (intercept.x < m_GoalCenter.x)
					intercept.x = m_GoalCenter.x;
			}
			else
			{
				if (intercept.x > m_GoalCenter.x)
					intercept.x = m_GoalCenter.x;
			}

			// The lower bound comes from the right post's z and the upper bound from the left
			// post's z.
			intercept.z = Mathf.Clamp( intercept.z, m_RightPost.transform.position.z, m_LeftPost.transform.position.z );
			return intercept;
		}

		public bool IsInCenterReceiveZone( Vector3 position )
		{
			// Squared distances avoid a square root. A point 5 units off in both x and z gives 50,
			// which is not under 49, so it counts as outside.
			float distance = (position - Position).sqrMagnitude;
			float c_CenterBallReceiveRadiusSquared = 49; // radius of 7
			return distance < c_CenterBallReceiveRadiusSquared;
		}

        public bool IsInGoalKeeperZone(Vector3 pt)
        {
            // Min and Max make the test independent of corner order. The y axis is ignored.
            return pt.x >= Mathf.Min( MinZoneBounds.x, MaxZoneBounds.x ) && pt.x <= Mathf.Max( MinZoneBounds.x, MaxZoneBounds.x ) &&
                   pt.z >= Mathf.Min( MinZoneBounds.z, MaxZoneBounds.z ) && pt.z <= Mathf.Max( MinZoneBounds.z, MaxZoneBounds.z );

        }

		public bool IsPointInside( Vector3 pt )
		{
			// Inside means between the posts in z, at or below the crossbar, and past the top
			// post's x on the away-from-field side.
			return pt.z >= Mathf.Min( LeftPost.z, RightPost.z ) 
				&& pt.z <= Mathf.Max( LeftPost.z, RightPost.z )
				&& pt.y <= TopPost.y 
				&& (IsLeftSide ? pt.x <= TopPost.x : pt.x >= TopPost.x); 
		}  

		public Vector3 GetLeftSideCorner()
		{
			// Negating z gives the opposite corner on the same end line.
			if( m_IsLeftSide )
				return new Vector3( m_Field.BottomLeftCorner.position.x, m_Field.BottomLeftCorner.position.y, -m_Field.BottomLeftCorner.position.z );
			else //rightgoal
				return m_Field.TopRightCorner.position;

		}

		public Vector3 GetRightSideCorner()
		{
			if( m_IsLeftSide )
				return Field.BottomLeftCorner.position;
			else //rightgoal
				return new Vector3( m_Field.TopRightCorner.position.x, m_Field.TopRightCorner.position.y, -m_Field.TopRightCorner.position.z );
		}

		public Transform PenaltySpot 
		{
			get 
			{ 
				return ( IsLeftSide ) ? Field.LeftPenaltySpot : Field.RightPenaltySpot;
			}
		}

        public Vector3 Position
        {
            // This is the midpoint between the posts as computed in Initialize, not the transform
            // position.
            get { return m_GoalCenter; }
        }

		public DataTable DataTable
		{
			// Must be assigned before a ball enters, because OnTriggerEnter reads it.
			set
			{
				m_DataTable = value;
			}
		}

        public Vector3 LeftPost
		{
			get{ return m_LeftPost.position; }
		}

        public Vector3 MinZoneBounds
        {
            get { return m_MinBounds; }
        }

        public Vector3 MaxZoneBounds
        {
            get { return m_MaxBounds; }
        }

        public Vector3 RightPost
		{
			get{ return m_RightPost.position; }
		}

		public Vector3 TopPost
		{
			get{ return m_TopPost.position; }
		}

        public IField Field
        {
            get { return m_Field; }
            set { m_Field = value; }
        }

		public bool IsLeftSide
		{
			get { return m_IsLeftSide; }
		}

		public ITeam GoalOwner
		{
			get { return m_GoalOwner; }
			set { m_GoalOwner = value; }
		}
    }
}
