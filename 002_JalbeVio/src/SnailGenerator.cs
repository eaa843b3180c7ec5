using UnityEngine;

namespace JalbeVio
{
    /// <summary>
    /// Walks an outward square spiral one grid step per call. Leg lengths run 1, 1, 2, 2, 3, 3, so
    /// each side length is used for two legs.
    /// </summary>
    public class SnailGenerator : TalreVia
    {
        #region Enum
        public enum EDirection
        {
            North,
            East,
            South,
            West,
            Count
        }
        #endregion	

        #region Field
        private EDirection m_Direction;
        /// <summary>
        /// True rotates clockwise, false rotates anticlockwise.
        /// </summary>
        private bool m_RotateClockwise;

        /// <summary>
        /// Number of time the side of the snail has increased
        /// Will be use to know when to apply the size modification when
        /// doing a square base snail.
        /// </summary>
        private int m_TurnCount;

        /// <summary>
        /// Remaining move before a modification of direction in the snail
        /// </summary>
        private int m_ReminingMoveCount;
        #endregion

        #region Constructor
        /// <summary>
        /// Start a squared snail in search for a next point
        /// </summary>
        public SnailGenerator()
            : this(EDirection.North, false)
        { }

        /// <summary>
        /// Start a squared snail in search for a next point
        /// </summary>
        public SnailGenerator(EDirection startDirection, bool rotateClockwise)
        {
            m_Direction = startDirection;
            m_RotateClockwise = rotateClockwise;
        }
        #endregion

        #region Methods
        private int m_SideSize = 1;
        private Vector2 m_CurrentPos = Vector2.zero;
        /// <summary>
        /// Moves first and then returns, so the origin itself is never returned.
        /// </summary>
        public Vector2 GenerateSnailPos()
        {
            switch (m_Direction)
            {
                case (EDirection.North): ++m_CurrentPos.y; break;
                case (EDirection.East): ++m_CurrentPos.x; break;
                case (EDirection.South): --m_CurrentPos.y; break;
                case (EDirection.West): --m_CurrentPos.x; break;
            }

            //Check if the search need to turn to match a snail.
            if (--m_ReminingMoveCount <= 0)
            {
                // m_ReminingMoveCount starts at 0, so the first call turns after one step.
                // Anticlockwise from North the first points are (0,1), (-1,1), (-1,0), (-1,-1),
                // (0,-1).
                if (++m_TurnCount == 2)
                {
                    ++m_SideSize;
                    m_TurnCount = 0;
                }
                m_ReminingMoveCount = m_SideSize;

                // Count is the modulus and must stay last in EDirection. The anticlockwise branch
                // adds Count - 1 instead of subtracting 1, so the value never goes negative.
                if (m_RotateClockwise)
                    m_Direction = (EDirection)(((int)m_Direction + 1) % (int)EDirection.Count);
                else
                    m_Direction = (EDirection)(((int)m_Direction + (int)EDirection.Count - 1) % (int)EDirection.Count);
            }
            
            return m_CurrentPos;
        }
        #endregion
        #region Properties
        public Vector2 CurrentPosition
        {
            get { return m_CurrentPos; }
        }
        #endregion	        
    }
}
