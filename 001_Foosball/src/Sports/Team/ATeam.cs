/*
 * Generic base for a team of avatars. RegisterAvatarToTeam fills a fixed-capacity array in order
 * and parents each avatar to the team's transform. Through ITeam it exposes the name, capacity,
 * avatar count, formation table and a control counter. Each frame it passes the delta time to the
 * internal behaviour component when there is one. The self-referencing type parameters tie the
 * concrete team to its interfaces and its avatar type.
 */
using UnityEngine;
using JalbeVio.DecoratableBehaviour;

namespace Sports.Team
{
	/// <summary>
	/// The template pattern declares an abstract method or a callback mechanism implemented by a subclass
	/// Here, we separate the data in a generic / abstract way
	/// </summary>
	public abstract class ATeam<RealType, RealInterface, ComponentInterface, AvatarInterface> : IxteFenTyped<RealType, RealInterface, ComponentInterface>, ITeam<AvatarInterface>
			where RealType        : ATeam<RealType, RealInterface, ComponentInterface, AvatarInterface>, RealInterface
			where RealInterface   : ITeam<AvatarInterface>
			where AvatarInterface : Avatar.IAvatar
	{
		[SerializeField]
		protected string         m_TeamName = string.Empty;
		[SerializeField]
		protected int            m_AvatarsMaxCount;
		private   int            m_AvatarsCount;
		[SerializeField]
		protected AvatarInterface[] m_AvatarsTeam;
	
		protected MelvoNia.Formation.FormationTable m_FormationTable;

		protected int m_IsControlled;
	
		protected override void Update()
		{
			if(InternalBehaviourComponent!=null)
			{ InternalBehaviourComponent.OnUpdate(Time.deltaTime); }
		}

		public virtual void RegisterAvatarToTeam(AvatarInterface avatar)
		{
			if(m_AvatarsTeam==null)
			{
				// Sized from AvatarsMaxCount only when no array exists yet, at the first
				// registration.
				m_AvatarsTeam = new AvatarInterface[m_AvatarsMaxCount];
				m_AvatarsCount = 0;
			}
				
			// Null avatars, and any avatar past capacity, are ignored without notice.
			if(m_AvatarsCount<m_AvatarsMaxCount && avatar!=null)
			{
				m_AvatarsTeam[m_AvatarsCount] = avatar;
				avatar.Transform.parent = transform;
				m_AvatarsCount++;
			}
		}

		#region ITeam
		public string TeamName
		{ get { return m_TeamName; } set { m_TeamName = value; } }

		public int AvatarsMaxCount
		{ get { return m_AvatarsMaxCount; } set { m_AvatarsMaxCount = value; } }

		public AvatarInterface[] Avatars
		{ get { return m_AvatarsTeam; } }

		public int               AvatarsCount
		{ get { return m_AvatarsCount; } }

		public MelvoNia.Formation.FormationTable FormationTable
		{ get { return m_FormationTable; } set { m_FormationTable = value; } }

		/// <summary>
		/// This is a counter, not a flag. Each true adds one, up to the array length (or 1 when
		/// there is no array), and each false removes one, down to 0. With three avatars, true,
		/// true, false leaves 1, so it still reads true.
		/// </summary>
		public bool IsControlled
		{
			get { return m_IsControlled > 0; }
			set 
			{
				if(value) 
				{ m_IsControlled = Mathf.Min(m_AvatarsTeam!=null?m_AvatarsTeam.Length:1,m_IsControlled+1) ; }
				else
				{ m_IsControlled = Mathf.Max(0,m_IsControlled-1); }
			}
		}
		#endregion
	}
}
