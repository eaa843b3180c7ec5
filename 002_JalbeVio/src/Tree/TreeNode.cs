/*
 * A generic tree node holding one value, a parent link and an ordered child list, which passes
 * lifecycle calls down the tree. Shutdown stops the children before the node itself, while the
 * update calls run the node first and then its children.
 */
namespace JalbeVio.Tree
{
	using System.Collections.Generic;

	public class TreeNode<T> : TalreVia
	{
		public T Object
		{
			get
			{
				return m_Object;
			}
			set
			{
				m_Object = value;
			}
		}

		public TreeNode<T> Parent
		{
			get
			{
				return m_Parent;
			}
		}

		public override void Initialize ()
		{
			base.Initialize ();
		}

		public override void Shutdown ()
		{
			for(int i = 0; i < m_Childs.Count; i++)
			{
				m_Childs[i].Shutdown();
			}
			base.Shutdown ();
		}

		public override void Update ()
		{
			base.Update ();
			for(int i = 0; i < m_Childs.Count; i++)
			{
				m_Childs[i].Update();
			}
		}

		public override void FixedUpdate ()
		{
			base.FixedUpdate ();
			for(int i = 0; i < m_Childs.Count; i++)
			{
				m_Childs[i].FixedUpdate();
			}
		}

		public override void LateUpdate ()
		{
			base.LateUpdate ();
			for(int i = 0; i < m_Childs.Count; i++)
			{
				m_Childs[i].LateUpdate();
			}
		}

		public bool IsLeaf()
		{
			return m_Childs.Count == 0;
		}

		public bool IsRootNode()
		{
			return m_Parent == null;
		}

		public void PushChild(TreeNode<T> child)
		{
			child.m_Parent = this;
			m_Childs.Add(child);
		}

		/// <summary>
		/// Walks from this node up to the root, skipping null values. For a root holding null with
		/// child A and grandchild B, B.GetPath(false) gives [B, A] and GetPath(true) gives [A, B].
		/// </summary>
		public List<T> GetPath(bool reverse)
		{
			List<T> path = new List<T>();

			TreeNode<T> currentNode = this.m_Parent;
			if(m_Object != null)
				path.Add(m_Object);
			while(currentNode != null)
			{
				if(currentNode.m_Object != null)
					path.Add(currentNode.m_Object);
				currentNode = currentNode.m_Parent;
			}

			if(reverse)
				path.Reverse();
			
			return path;
		}

		private T m_Object = default(T);
		private TreeNode<T> m_Parent;
		/// <summary>
		/// Children are updated and shut down in the order they were pushed.
		/// </summary>
		private List<TreeNode<T>> m_Childs = new List<TreeNode<T>>();
	}
}
