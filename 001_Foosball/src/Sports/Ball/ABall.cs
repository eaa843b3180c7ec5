/*
 * Base for ball actors. It holds the ball's radius, resistance and name, and wires in two helpers:
 * a BallRotator added in Start and a TrailFader found among its children. Radius is read lazily
 * from a sphere collider the first time it is requested while still negative. SetLayer moves the
 * ball to another layer for a number of frames, and Update counts those frames down, then restores
 * the earlier layer.
 */
using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Pause;
using UnityEngine;
using Sports.Actor;
using MelvoNia.Constants.Layer;

namespace Sports.Ball
{
	/// <summary>
	/// RealType is the concrete ball class itself, and it must also implement BallInterface.
	/// </summary>
	public abstract class ABall<RealType, BallInterface, BallComponentInterface> : 
		AActorTyped<RealType, BallInterface, BallComponentInterface>,
		IActorBase, IBall
		where RealType : ABall<RealType, BallInterface, BallComponentInterface>, BallInterface
		where BallInterface : IActorBase, IBall
		where BallComponentInterface : IActorComponent
	{
		[SerializeField]
		protected double m_Resistance;

		private BallRotator	m_BallRotator;
		private TrailFader m_TrailFader;

		[SerializeField]
		protected float		m_Radius					= -1.0f;
		[SerializeField]
		protected string	m_BallName					= string.Empty;

		private bool m_CanRotate = true;

		private int m_PreviousLayer = -1;
		private int m_LayerFrameCount = -1;

		protected override void Start()
		{
			base.Start();

            m_TrailFader = gameObject.GetComponentInChildren<TrailFader>();

            if (m_BallRotator == null)
            {
                m_BallRotator = gameObject.AddComponent<BallRotator>();
                // A CanRotate value set before Start is carried over to the new rotator here;
                // after Start, the CanRotate setter forwards it directly.
                m_BallRotator.CanRotate = m_CanRotate;
            }
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// The component lets go of the events it registered to, which would keep it alive.
			ShutDown();
		}

        protected override void Update()
        {
            base.Update();

            if( m_LayerFrameCount > 0 )
            {
                // Example: after SetLayer(layer, 3), the count drops to 2, then 1, then 0, and the
                // earlier layer is restored on the third Update.
                if ((--m_LayerFrameCount) <= 0)
                {
                    gameObject.layer = m_PreviousLayer;
                }
            }
        }

        private void GetRadius()
        {
            SphereCollider sphereCollider = collider as SphereCollider;
            if (sphereCollider.IsValid("ABall.sphereCollider"))
            {
                m_Radius = sphereCollider.radius;
            }
            else
            {
                // Without a sphere collider, the radius falls back to 10.
                m_Radius = 10.0f;
            }
        }

        public float Radius
		{
			get
			{
				if( m_Radius < 0 )
					GetRadius();
				return m_Radius;
			}

			set
			{
				m_Radius = value;
            }
        }


		public double Resistance
		{
			get
			{
				return m_Resistance;
			}
			set
			{
				m_Resistance = value;
            }
        }


		public string BallName
		{
			get
			{
				return m_BallName;
			}
			set
			{
				m_BallName = value;
            }
        }


        /// <summary>
        /// The base class reports zero; subclasses override this to give a real velocity.
        /// </summary>
        public virtual Vector3 Velocity
		{
			get
			{
				return Vector3.zero;
			}
        }

        public bool CanRotate
		{
			get
			{
				return m_CanRotate;
			}
			set
			{
				m_CanRotate = value;
				
				if( m_BallRotator != null )
				{
					m_BallRotator.CanRotate = m_CanRotate;
				}
            }
        }

        public TrailFader TrailFader
        {
            get
            {
                return m_TrailFader;
            }
        }

		public virtual void ActivateTrail(TrailFader.ETrail trail)
		{
			if( m_TrailFader != null )
			{
				m_TrailFader.NextTrail = trail;
			}
		}
        
        public void SetLayer(ELayer layer, int frameCount)
        {
            // The current layer is saved only when no countdown is running. A second call during a
            // countdown therefore still restores the original layer, not the temporary one.
            if (m_LayerFrameCount <= 0)
                m_PreviousLayer = gameObject.layer;
            m_LayerFrameCount = frameCount;
            gameObject.layer = (int)layer;
        }

    }
}
