using System;
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio.DecoratableBehaviour;
using Sports.Avatar.Helpers;
using JalbeVio;

/// <summary>
/// AField class
/// </summary>
/// This class define the basic parameters and behavior for any Field class.
/// It should be derived before you derive the IField interface.
/// Using this technique will allow you to take advantages of the DecoratableBehaviour library
/// and use IBehaviorComponent in your derived class.
/// Simple use cases might be to create a ValidBattlingGround or Useless battlingGround
/// to determine where a Avatar have to go if he reaches this particular field.
namespace Sports.Field
{
	/// <summary>
	/// RealType is the deriving class itself; it must derive AField with these same arguments and
	/// also implement FieldInterface.
	/// </summary>
	public abstract class AField<RealType, FieldInterface, FieldComponentInterface> :	IxteFenTyped<RealType, FieldInterface, FieldComponentInterface>,
																				IField
																where RealType : AField<RealType, FieldInterface, FieldComponentInterface>, FieldInterface
																where FieldInterface : IField
	{	
		[SerializeField]
		protected double 			m_FrictionCoefficient;
		
		[SerializeField]
		protected string 			m_FieldName = string.Empty;
		
		[SerializeField]
		protected Vector2 			m_FieldSize = Vector2.one;
		
		/// <summary>
		/// Not serialized and not assigned in this class, so they stay (0,0) and (1,1) unless a
		/// derived class sets them.
		/// </summary>
		protected Vector2			m_BottomLeftBound = Vector2.zero;
		protected Vector2			m_TopRightBound = Vector2.one;
		
		[SerializeField]
		protected Vector3 			m_CameraBoundMin = Vector3.one * -10;		// used to define the extreme position the camera can have.
		[SerializeField]
		protected Vector3 			m_CameraBoundMax = Vector3.one * 10;
		
		[SerializeField]
		protected RenderingPath		m_RenderingPath = RenderingPath.UsePlayerSettings;

		[SerializeField]
		protected ETeam 			m_FieldEnum = ETeam.Count;
		
		[SerializeField]
		protected Color 			m_SelfIllumColor = Color.white;
		
		// ---
		
		protected AField()
		{
		}

		// ---

		public virtual void Initialize()
		{
			// Shutdown reverts this rendering path change, so the two calls should come in pairs.
			Singleton<CameraManager>.Instance.ChangeRenderingPath3D(m_RenderingPath);
			// Assigned on the AvatarColorModifier type, so the last field initialized replaces any
			// colour set earlier.
			AvatarColorModifier.SelfIllumColor = m_SelfIllumColor;
		}
		
		public virtual void Shutdown()
		{
			Singleton<CameraManager>.Instance.RevertRenderingPath3D();
		}

		#region GAMEBASE LOOP
		
		protected override void Update ()
		{
			// Without a behaviour component the field does no per-frame work.
			if (InternalBehaviourComponent != null)
			{
				InternalBehaviourComponent.OnUpdate(Time.deltaTime);
			}
        }       
		#endregion 
        
		#region IField Implementation

		public String FieldName
		{
			get 
			{ 
				return m_FieldName;
			}
			
			set
			{
				m_FieldName = value;
				
				// The first team in enum order from DefaultTeam whose name appears anywhere in the
				// field name wins; with no match the previous team is kept, and a null name throws
				// in Contains.
				for (ETeam teamVal = ETeam.DefaultTeam; teamVal < ETeam.Count; ++teamVal)
				{
					if (m_FieldName.Contains(teamVal.ToString()) == true)
					{
						m_FieldEnum = teamVal;
						break;
					}
				}
			}
		}

		public float Width
		{
			get
			{
				// Width is the y of the size and Length the x.
				return m_FieldSize.y;
			}
		}
		
		public float Length
		{
			get
			{
				return m_FieldSize.x;
			}
		}
		
		public double FrictionCoefficient
		{
			get
			{
				return m_FrictionCoefficient;
			}
			
			set
			{
				m_FrictionCoefficient = value;
			}
		}
		
		public GameObject GameObject
		{
			get
			{
				return gameObject;
			}
		}

		public Transform Transform
		{
			get
			{
				return transform;
			}
		}
		
		public Vector2 BottomLeftBound
		{
			get 
			{ 
				return m_BottomLeftBound; 
			}
		}
		
		public Vector2 TopRightBound
		{
			get
			{
				return m_TopRightBound;
			}
		}
		
		public Vector2 FieldSize
		{
			get 
			{ 
				return m_FieldSize;
			}
			
			set
			{
				m_FieldSize = value;
			}
		}
		
		public Vector3 CameraBoundMin
		{
			get 
			{ 
				return m_CameraBoundMin;
			}
			
			set
			{
				m_CameraBoundMin = value;
			}
		}
		
		public Vector3 CameraBoundMax
		{
			get 
			{ 
				return m_CameraBoundMax;
			}
			
			set
			{
				m_CameraBoundMax = value;
			}
		}
		
		public ETeam FieldEnum
		{
			get
			{
				return m_FieldEnum;
			}
			
			set
			{
				m_FieldEnum = value;
			}
		}
		
		public Color SelfIllumColor
		{
			get
			{
				return m_SelfIllumColor;
			}
			
			set
			{
				m_SelfIllumColor = value;
			}
		}
		
		public RenderingPath RenderingPath
		{
			get 
			{ 
				return m_RenderingPath; 
			}
			set
			{
				m_RenderingPath = value;
			}
		}
		#endregion
	}
}
