/*
 * Locates named marker transforms under the field object and turns them into court bounds, start
 * and service positions and an over-net point. It also classifies positions into court sides.
 * Initialize must run before the getters or GetSideOfPosition are used, because until then the
 * corner transforms are null and the position arrays hold zero vectors. A marker that is not found
 * leaves its value untouched.
 */
using UnityEngine;

using static MelvoNia.Constants.Game;

namespace Futvolley.Field
{
    public class Field : Sports.Field.AField<Field, IField, IFieldComponent>, IField
	{
		private Transform m_BottomLeftCorner;
		private Transform m_TopRightCorner;

		private float m_NetXPos;
		
		private Vector3 m_OverNetPos= Vector3.zero;
		private Vector3[] m_StartPosLeft= new Vector3[2];
		private Vector3[] m_StartPosRight= new Vector3[2];
		private Vector3[] m_ServicePos= new Vector3[2];

		////////////////////////////////////////////////////////////////////////
        public override void Initialize()
        {
            base.Initialize();
            
			m_BottomLeftCorner= JalbeVio.Finder.FindTransform(transform, "BottomLeftFV", false);
			m_TopRightCorner= JalbeVio.Finder.FindTransform(transform, "TopRightFV", false);
			
			// Bounds are 2D: world x maps to x and world z maps to y, so height is ignored.
			if(this.IsValid( m_BottomLeftCorner, "BoundsFV/BottomLeftFV"))
			{
				m_BottomLeftBound.x= m_BottomLeftCorner.position.x;
				m_BottomLeftBound.y= m_BottomLeftCorner.position.z;
			}
			
			if(this.IsValid( m_TopRightCorner, "BoundsFV/TopRightFV"))
			{
				m_TopRightBound.x= m_TopRightCorner.position.x;
				m_TopRightBound.y= m_TopRightCorner.position.z;
			}
			
			// In each start array, index 0 holds the bottom marker and index 1 the top one; in
			// ServicePos, index 0 is left and index 1 is right.
			Transform tStartPosLeftBottom= JalbeVio.Finder.FindTransform(transform, "LeftBotStartPosFV", false);
			if(this.IsValid(tStartPosLeftBottom, "StartPositionsFV/LeftBotStartPosFV"))
				m_StartPosLeft[0]= tStartPosLeftBottom.position;
			
			Transform tStartPosLeftTop= JalbeVio.Finder.FindTransform(transform, "LeftTopStartPosFV", false);
			if(this.IsValid(tStartPosLeftTop, "StartPositionsFV/LeftTopStartPosFV"))
				m_StartPosLeft[1]= tStartPosLeftTop.position;
			
			Transform tStartPosRightBottom= JalbeVio.Finder.FindTransform(transform, "RightBotStartPosFV", false);
			if(this.IsValid(tStartPosRightBottom, "StartPositionsFV/RightBotStartPosFV"))
				m_StartPosRight[0]= tStartPosRightBottom.position;
			
			Transform tStartPosRightTop= JalbeVio.Finder.FindTransform(transform, "RightTopStartPosFV", false);
			if(this.IsValid(tStartPosRightTop, "StartPositionsFV/RightTopStartPosFV"))
				m_StartPosRight[1]= tStartPosRightTop.position;
			
			Transform tStartPosServiceLeft= JalbeVio.Finder.FindTransform(transform, "LeftServiceStartPosFV", false);
			if(this.IsValid(tStartPosServiceLeft, "StartPositionsFV/LeftServiceStartPosFV"))
				m_ServicePos[0]= tStartPosServiceLeft.position;
			
			Transform tStartPosServiceRight= JalbeVio.Finder.FindTransform(transform, "RightServiceStartPosFV", false);
			if(this.IsValid(tStartPosServiceRight, "StartPositionsFV/RightServiceStartPosFV"))
				m_ServicePos[1]= tStartPosServiceRight.position;

			Transform tOverNetPos= JalbeVio.Finder.FindTransform(transform, "FutvolleyOverNet", false);
			if(this.IsValid(tOverNetPos, "FutvolleyOverNet"))
			{
				m_OverNetPos = tOverNetPos.position;
				
				// The net is the marker's parent. Its render queue is set to 3002 through an added
				// component, except on RollingPlayers fields.
				Transform tNet = tOverNetPos.parent;
				if(this.IsValid(tNet, "FutvolleyNet") && FieldEnum != ETeam.RollingPlayers)
				{
					JalbeVio.Graphics.ShaderRenderQueueScript ss = tNet.gameObject.AddComponent<JalbeVio.Graphics.ShaderRenderQueueScript>();
					ss.SetRenderQueue(3002);
				}
			}
			// Field size is the width and depth between the two corners; for example corners
			// (-8,-4) and (8,4) give (16,8).
			m_FieldSize = m_TopRightBound - m_BottomLeftBound;
		}
		
		////////////////////////////////////////////////////////////////////////
		public ESide GetSideOfPosition(Vector3 position)
		{
			// The dead zone is a tenth of the corner-to-corner z distance, measured around z = 0,
			// and positive z means the Left side. Example: corners at z -10 and 10 give a dead
			// zone of 2, so z 3 is Left, z -3 is Right and z 1.5 is Middle.
			float hysteresis= (TopRightCorner.position.z - BottomLeftCorner.position.z) / 10.0f;
			
			float middlePos= 0.0f;
			
			if(position.z > middlePos + hysteresis)
				return ESide.Left;
			else if(position.z < middlePos - hysteresis)
				return ESide.Right;
			else
				return ESide.Middle;
		}
		
		public Transform BottomLeftCorner{ get{ return m_BottomLeftCorner; } }
		public Transform TopRightCorner{ get{ return m_TopRightCorner; } }
		public Vector3 OverNetPos{ get{ return m_OverNetPos; } }
		public Vector3[] StartPosLeft{ get{ return m_StartPosLeft; } }
		public Vector3[] StartPosRight{ get{ return m_StartPosRight; } }
		public Vector3[] ServicePos{ get{ return m_ServicePos; } }
		
		public float NetXPos{ get{ return m_NetXPos; } }
    }
}
