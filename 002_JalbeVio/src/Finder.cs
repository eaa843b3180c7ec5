/*
 * Locates objects in the Unity transform hierarchy by name, searching either downward through
 * descendants or upward through ancestors. Most searches compare names exactly, and the "C"
 * variants match by substring instead. The public GameObject and Transform overloads are thin
 * wrappers: they turn a GameObject into its transform, call one private recursive search, and
 * return the hit's gameObject or null. The plural forms fill a list passed by ref and convert it
 * with TransformListToGameObjects. A static name-to-Transform table caches named container roots,
 * which FindRoot creates on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio
{
	public static class Finder
	{
		/// <summary>
		/// Shared by every caller and keyed by root name, each entry holding a Transform. An entry
		/// stays until RemoveRoot, DestroyRoot or ClearRoots removes it.
		/// </summary>
		private static Hashtable m_RootObjects = new Hashtable();
		
		/// <summary>
		/// Returns rootParent followed by each ancestor up to the scene root, nearest first: for C
		/// under B under A, FindParents(C) gives [C, B, A]. A null input yields an empty array, and
		/// each level recurses once, building and copying a new array at every level.
		/// </summary>
		public static GameObject[] FindParents( GameObject rootParent )
		{
			List<GameObject> parents = new List<GameObject>();

			// When the root parent is valid
			if ( rootParent != null && rootParent.transform != null)
			{
				parents.Add( rootParent );

				if ( rootParent.transform.parent != null )
				{
					parents.AddRange( FindParents( rootParent.transform.parent.gameObject ) );
				}
			}

			return parents.ToArray();
		}

		/// <summary>
		/// Searches ancestors only, nearest first, by exact name; with considerRoot the start
		/// object is tested first. A null rootParent becomes a null transform, which makes the
		/// private search fall back to a scene-wide GameObject.Find.
		/// </summary>
		public static GameObject FindGameObjectUpwardStraight( GameObject rootParent, string objName, bool considerRoot )
		{
			Transform rootParentTransform = ( rootParent != null )? rootParent.transform : null;
			Transform trsf = FindObjectUpwardStraight( rootParentTransform, objName, considerRoot );

			if ( trsf != null )
			{
				return trsf.gameObject;
			}
			else
			{
				return null;
			}
		}

		public static GameObject FindGameObjectUpwardStraight( Transform rootParent, string objName, bool considerRoot )
		{
			Transform trsf = FindObjectUpwardStraight( rootParent, objName, considerRoot );

			if ( trsf != null )
			{
				return trsf.gameObject;
			}
			else
			{
				return null;
			}
		}

		public static Transform FindTransformUpwardStraight( Transform rootParent, string objName, bool considerRoot )
		{
			return FindObjectUpwardStraight( rootParent, objName, considerRoot );
		}

		/// <summary>
		/// Searches depth-first below rootParent by exact name, and considerRoot also lets
		/// rootParent itself match. A null rootParent switches the search to a scene-wide
		/// GameObject.Find.
		/// </summary>
		public static GameObject FindGameObject( GameObject rootParent, string objName, bool considerRoot = false )
		{
			Transform rootParentTransform = ( rootParent != null )? rootParent.transform : null;
			Transform trsf = FindObject( rootParentTransform, objName, considerRoot );
			
			if ( trsf != null )
			{
				return trsf.gameObject;
			}
			else
			{
				return null;
			}
		}
		
		public static GameObject FindGameObject( Transform rootParent, string objName, bool considerRoot = false )
		{
			Transform trsf = FindObject( rootParent, objName, considerRoot );
			
			if ( trsf != null )
			{
				return trsf.gameObject;
			}
			else
			{
				return null;
			}
		}

		public static Transform FindTransform( Transform rootParent, string objName, bool considerRoot = false )
		{
			return FindObject( rootParent, objName, considerRoot );
		}

		/// <summary>
		/// Transform.Find looks only at direct children unless objName is a slash-separated path.
		/// Unlike FindTransform, this logs an error on a null parent or a miss before returning
		/// null.
		/// </summary>
		public static Transform FindInChildren( Transform rootParent, string objName )
		{
			if ( rootParent == null )
			{
				Logger.Log( "Error", "Finder :: FindInChildren -> The given parent is null" );
				return null;
			}

			Transform trsf = rootParent.Find( objName );

			if ( trsf == null )
			{
				Logger.Log( "Error", "Finder :: FindInChildren -> Cannot find any object of name " + objName + " in " + rootParent.name + " children" );
				return null;
			}

			return trsf;
		}

		public static GameObject[] FindAllGameObjectsIn( Transform root )
		{
			// A null root returns null here, not an empty array, after logging.
			if ( root == null )
			{
				Logger.Log( "Error", "Finder :: FindInAllChildren -> The given root is null" );
				return null;
			}

			// GetComponentsInChildren includes root itself, so the array starts with root and maps
			// one entry per Transform found.
			Transform[] transforms = root.GetComponentsInChildren<Transform>();

			GameObject[] gameObjects = new GameObject[transforms.Length];

			for ( int i=0; i<transforms.Length; ++i )
			{
				if ( transforms != null )
				{
					gameObjects[i] = transforms[i].gameObject;
				}
			}

			return gameObjects;
		}

		public static GameObject FindGameObjectUpward( GameObject rootParent, string objName )
		{
			Transform rootParentTransform = ( rootParent != null )? rootParent.transform : null;
			Transform trsf = FindObjectUpward( rootParentTransform, objName );
			if ( trsf != null )
			{
				return trsf.gameObject;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Routes to FindObjectUpward rather than the ancestor-only search, so the start object,
		/// its siblings and each ancestor's siblings can match as well as ancestors.
		/// </summary>
		public static GameObject FindGameObjectUpwardStraight( Transform rootParent, string objName )
		{
			Transform trsf = FindObjectUpward( rootParent, objName );
			if ( trsf != null )
			{
				return trsf.gameObject;
			}
			else
			{
				return null;
			}
		}

		public static Transform FindTransformUpwardStraight( Transform rootParent, string objName )
		{
			return FindObjectUpward( rootParent, objName );
		}

		/// <summary>
		/// Walks from child itself up through each parent and stops at the first object carrying a
		/// T. The loop test uses Unity's null comparison on the component, and a null child returns
		/// default(T), which is null.
		/// </summary>
		public static T FindComponentInDirectParents<T>( Transform child ) where T : Component
		{
			T component = default( T );
			for ( Transform t=child; component == null && t != null; t=t.parent )
			{
				component = t.gameObject.GetComponent<T>();
			}

			return component;
		}

		#region Contains Search
		public static GameObject FindGameObjectC( GameObject rootParent, string objName, bool considerRoot )
		{
			Transform rootParentTransform = ( rootParent != null )? rootParent.transform : null;
			Transform trsf = FindObjectC( rootParentTransform, objName, considerRoot );

			if ( trsf != null )
			{
				return trsf.gameObject;
			}
			else
			{
				return null;
			}
		}

		public static GameObject FindGameObjectC( Transform rootParent, string objName, bool considerRoot = false )
		{
			Transform trsf = FindObjectC( rootParent, objName, considerRoot );

			if ( trsf != null )
			{
				return trsf.gameObject;
			}
			else
			{
				return null;
			}
		}
		
		public static Transform FindTransformC( Transform rootParent, string objName, bool considerRoot = false )
		{
			return FindObjectC( rootParent, objName, considerRoot );
		}
		
		public static GameObject FindGameObjectUpwardStraightC( GameObject rootParent, string objName, bool considerRoot = false )
		{
			Transform rootParentTransform = ( rootParent != null )? rootParent.transform : null;
			Transform trsf = FindObjectUpwardStraightC( rootParentTransform, objName, considerRoot );
			
			if ( trsf != null )
			{
				return trsf.gameObject;
			}
			else
			{
				return null;
			}
		}
		
		public static GameObject FindGameObjectUpwardStraightC( Transform rootParent, string objName, bool considerRoot )
		{
			Transform trsf = FindObjectUpwardStraightC( rootParent, objName, considerRoot );
			
			if ( trsf != null )
			{
				return trsf.gameObject;
			}
			else
			{
				return null;
			}
		}
		
		public static Transform FindTransformUpwardStraightC( Transform rootParent, string objName, bool considerRoot )
		{
			return FindObjectUpwardStraightC( rootParent, objName, considerRoot );
		}

		public static GameObject FindGameObjectUpwardC( GameObject rootParent, string objName )
		{
			Transform rootParentTransform = ( rootParent != null )? rootParent.transform : null;
			Transform trsf = FindObjectUpwardC( rootParentTransform, objName );
			
			if ( trsf != null )
			{
				return trsf.gameObject;
			}
			else
			{
				return null;
			}
		}
		
		/// <summary>
		/// Calls FindObjectUpwardC, so the start object, its siblings and each ancestor's siblings
		/// are tested, not ancestors alone.
		/// </summary>
		public static GameObject FindGameObjectUpwardStraightC( Transform rootParent, string objName )
		{
			Transform trsf = FindObjectUpwardC( rootParent, objName );
			
			if ( trsf != null )
			{
				return trsf.gameObject;
			}
			else
			{
				return null;
			}
		}
		
		public static Transform FindTransformUpwardStraightC( Transform rootParent, string objName )
		{
			return FindObjectUpwardC( rootParent, objName );
		}

		/// <summary>
		/// Collects every descendant whose name contains objName, in preorder. A null rootParent
		/// gives an empty array, because FindObjectsC has no scene-wide fallback.
		/// </summary>
		public static GameObject[] FindGameObjectsC( GameObject rootParent, string objName, bool considerRoot = false )
		{
			Transform rootParentTransform = ( rootParent != null )? rootParent.transform : null;
			List<Transform> trsfs = new List<Transform>();
			FindObjectsC( rootParentTransform, objName, considerRoot, ref trsfs );

			return TransformListToGameObjects( trsfs );
		}

		public static GameObject[] FindGameObjectsC( Transform rootParent, string objName, bool considerRoot = false )
		{
			List<Transform> trsfs = new List<Transform>();
			FindObjectsC( rootParent, objName, considerRoot, ref trsfs );
			
			return TransformListToGameObjects( trsfs );
		}
		
		public static Transform[] FindTransformsC( Transform rootParent, string objName, bool considerRoot )
		{
			List<Transform> trsfs = new List<Transform>();
			FindObjectsC( rootParent, objName, considerRoot, ref trsfs );
			
			return trsfs.ToArray();
		}
					
		/// <summary>
		/// Collects every ancestor with the exact name, nearest first, plus the start object when
		/// considerRoot is set. A null start gives an empty array.
		/// </summary>
		public static GameObject[] FindGameObjectsUpward( GameObject rootParent, string objName, bool considerRoot )
		{
			Transform rootParentTransform = ( rootParent != null )? rootParent.transform : null;
			List<Transform> trsfs = new List<Transform>();
			FindObjectsUpwardStraight( rootParentTransform, objName, considerRoot, ref trsfs );
			
			return TransformListToGameObjects( trsfs );
		}
		
		public static GameObject[] FindGameObjectsUpward( Transform rootParent, string objName, bool considerRoot )
		{
			List<Transform> trsfs = new List<Transform>();
			FindObjectsUpwardStraight( rootParent, objName, considerRoot, ref trsfs );
			
			return TransformListToGameObjects( trsfs );
		}
		
		public static Transform[] FindTransformsUpward( Transform rootParent, string objName, bool considerRoot )
		{
			List<Transform> trsfs = new List<Transform>();
			FindObjectsUpwardStraight( rootParent, objName, considerRoot, ref trsfs );
			
			return trsfs.ToArray();
		}

		public static GameObject[] FindGameObjectsUpwardC( GameObject rootParent, string objName, bool considerRoot )
		{
			Transform rootParentTransform = ( rootParent != null )? rootParent.transform : null;
			List<Transform> trsfs = new List<Transform>();
			FindObjectsUpwardStraightC( rootParentTransform, objName, considerRoot, ref trsfs );
			
			return TransformListToGameObjects( trsfs );
		}
		
		public static GameObject[] FindGameObjectsUpwardC( Transform rootParent, string objName, bool considerRoot )
		{
			List<Transform> trsfs = new List<Transform>();
			FindObjectsUpwardStraightC( rootParent, objName, considerRoot, ref trsfs );
			
			return TransformListToGameObjects( trsfs );
		}
		
		public static Transform[] FindTransformsUpwardC( Transform rootParent, string objName, bool considerRoot )
		{
			List<Transform> trsfs = new List<Transform>();
			FindObjectsUpwardStraightC( rootParent, objName, considerRoot, ref trsfs );
			
			return trsfs.ToArray();
		}
		#endregion

		#region Roots
		/// <summary>
		/// The first registration for a name wins: a later AddRoot with the same name is ignored
		/// without logging and keeps the earlier Transform.
		/// </summary>
		public static void AddRoot( string rootName, Transform root )
		{
			if ( m_RootObjects.ContainsKey( rootName ) == true )
				return;

			m_RootObjects.Add( rootName, root );
		}
		
		/// <summary>
		/// Drops only the table entry; the GameObject stays in the scene.
		/// </summary>
		public static void RemoveRoot( string rootName )
		{
			if ( m_RootObjects.ContainsKey( rootName ) == false )
			{
				Logger.Log( "Error", "RemoveRoot(" + rootName + "): Root is not referenced" );
				return;
			}
			
			m_RootObjects.Remove( rootName );
		}
		
		/// <summary>
		/// On a cache miss this searches the scene by exact name and, if nothing is found, creates
		/// an empty GameObject of that name. It caches whichever object it got, so an unknown name
		/// never produces a null result.
		/// </summary>
		public static Transform FindRoot( string rootName )
		{
			if ( m_RootObjects.ContainsKey( rootName ) )
				return ( Transform )m_RootObjects[ rootName ];
			
			// The cast selects the GameObject overload, because a bare null would fit both
			// FindGameObject overloads. The null root then sends FindObject to GameObject.Find.
			GameObject root = FindGameObject( ( GameObject )null, rootName, true );
			if ( root == null )
			{
				root = new GameObject( rootName );
			}
			
			m_RootObjects.Add( rootName, root.transform );
			return root.transform;
		}

		public static void ClearRoots()
		{
			m_RootObjects.Clear();
		}

		/// <summary>
		/// Obtains the root through FindRoot, creating it if needed, then passes obj and the root
		/// to Scene.SetParent.
		/// </summary>
		public static Transform PushToRoot( string rootName, Transform obj )
		{
			Transform root = FindRoot( rootName );

			Scene.SetParent( obj, root, true );

			return root;
		}
		
		/// <summary>
		/// Always creates a new GameObject. If rootName is already cached, AddRoot keeps the older
		/// Transform, so the object returned here is not the one FindRoot later returns.
		/// </summary>
		public static Transform CreateRoot( string rootName )
		{
			Transform root = new GameObject( rootName ).transform;
			AddRoot( rootName, root );
			return root;
		}
		
		/// <summary>
		/// FindRoot runs first, so an unknown name creates a root only to destroy it, and
		/// RemoveRoot then finds the entry and logs nothing. Object.Destroy takes effect at the end
		/// of the frame, while the cache entry is removed at once.
		/// </summary>
		public static void DestroyRoot( string rootName )
		{
			Transform root = FindRoot( rootName );
			
			UnityEngine.Object.Destroy( root.gameObject );
			RemoveRoot( rootName );
		}
		#endregion

		/// <summary>
		/// Counts t plus every descendant. For A with children B (which holds C) and D, the result
		/// is 1 + (1+1) + 1 = 4.
		/// </summary>
		public static int CountNodesRecursively( Transform t )
		{
			int cnt = 0;
			for ( int i=0; i<t.childCount; ++i )
			{
				cnt += CountNodesRecursively( t.GetChild( i ) );
			}

			return cnt + 1;
		}

		#region Private
		/// <summary>
		/// Depth-first: each child's name is tested before its subtree is searched, and one child's
		/// whole subtree is searched before the next sibling. With Root &gt; [X &gt; [T], T],
		/// searching for T returns X's child, not Root's second child. considerRoot is passed down,
		/// so each child is also retested as a root inside its recursive call.
		/// </summary>
		private static Transform FindObject( Transform rootParent, string objName, bool considerRoot )
		{
			if ( rootParent != null )
			{
				if ( considerRoot == true && rootParent.name == objName )
					return rootParent;
				
				for ( int i=0; i<rootParent.childCount; ++i )
				{
					Transform child = rootParent.GetChild( i );
					if ( child.name == objName )
					{
						return child;
					}
					else
					{
						child = FindObject( child, objName, considerRoot );
						if ( child != null )
						{
							return child;
						}
					}
				}
			}
			else
			{
				GameObject go = GameObject.Find( objName );
				if ( go != null )
				{
					return go.transform;
				}
			}

			return null;
		}

		/// <summary>
		/// Follows the same walk as FindObject, but descendants match by substring while
		/// rootParent, with considerRoot, must match exactly. An empty objName matches the first
		/// child. The null-root fallback, GameObject.Find, compares exact names only.
		/// </summary>
		private static Transform FindObjectC( Transform rootParent, string objName, bool considerRoot )
		{
			if ( rootParent != null )
			{
				if ( considerRoot == true && rootParent.name == objName )
					return rootParent;
				
				for ( int i=0; i<rootParent.childCount; ++i )
				{
					Transform child = rootParent.GetChild( i );
					if ( child.name.Contains( objName ) )
					{
						return child;
					}
					else
					{
						child = FindObjectC( child, objName, considerRoot );
						if ( child != null )
						{
							return child;
						}
					}
				}
			}
			else
			{
				GameObject go = GameObject.Find( objName );
				if ( go != null )
				{
					return go.transform;
				}
			}
			
			return null;
		}

		private static void FindObjects( Transform rootParent, string objName, bool considerRoot, ref List<Transform> transforms )
		{
			if ( rootParent != null )
			{
				if ( considerRoot == true && rootParent.name == objName )
					transforms.Add( rootParent );
				
				for ( int i=0; i<rootParent.childCount; ++i )
				{
					Transform child = rootParent.GetChild( i );
					if ( child.name == objName )
						transforms.Add( child );

					FindObjects( child, objName, false, ref transforms );
				}
			}
		}

		/// <summary>
		/// Collects all substring matches below rootParent in preorder, each parent before its
		/// descendants. Recursion passes considerRoot as false, so every node is tested once, and
		/// results accumulate in the caller's list.
		/// </summary>
		private static void FindObjectsC( Transform rootParent, string objName, bool considerRoot, ref List<Transform> transforms )
		{
			if ( rootParent != null )
			{
				if ( considerRoot == true && rootParent.name.Contains( objName ) )
					transforms.Add( rootParent );
				
				for ( int i=0; i<rootParent.childCount; ++i )
				{
					Transform child = rootParent.GetChild( i );
					if ( child.name.Contains( objName ) )
						transforms.Add( child );
					
					FindObjectsC( child, objName, false, ref transforms );
				}
			}
		}
		
		/// <summary>
		/// Tests rootParent, then every child of its parent (its siblings, and itself again), then
		/// recurses on the parent. For example, from C in A &gt; B &gt; C, searching for A: C
		/// fails, B's child C fails, B fails, A's child B fails, and the recursion on A matches.
		/// Scene roots beside the topmost ancestor are never scanned, because a node without a
		/// parent returns null there.
		/// </summary>
		private static Transform FindObjectUpward( Transform rootParent, string objName )
		{
			if ( rootParent != null )
			{
				if ( rootParent.name == objName )
				{
					return rootParent;
				}
				else
				{
					Transform parent = rootParent.parent;
					int i;
					Transform result;
					if ( parent == null ) return null;
					
					for ( i=0; i<parent.childCount; ++i )
					{
						result = parent.GetChild( i );
						if ( result != null && result.name == objName )
						{
							return result;
						}
					}

					result = FindObjectUpward( parent, objName );
					if ( result != null && result.name == objName)
						return result;
				}
			}
			else
			{
				GameObject go = GameObject.Find( objName );
				if ( go != null )
				{
					return go.transform;
				}
			}

			return null;
		}

		/// <summary>
		/// With considerRoot the start object may match; otherwise only strict ancestors are
		/// tested, nearest first, by exact name.
		/// </summary>
		private static Transform FindObjectUpwardStraight( Transform rootParent, string objName, bool considerRoot )
		{
			if ( rootParent != null )
			{
				if ( considerRoot == true && rootParent.name == objName )
					return rootParent;
				
				return FindObjectUpwardStraight( rootParent, objName );
			}
			else
			{
				GameObject go = GameObject.Find( objName );
				if ( go != null )
				{
					return go.transform;
				}
			}

			return null;
		}

		/// <summary>
		/// Walks up the parent chain and returns the first ancestor named objName, or null at the
		/// scene root. The start object itself is never tested here.
		/// </summary>
		private static Transform FindObjectUpwardStraight( Transform rootParent, string objName )
		{
			if ( rootParent != null )
			{
				Transform parent = rootParent.parent;
				if ( parent != null )
				{
					if ( parent.name == objName )
					{
						return parent;
					}
					else
					{
						return FindObjectUpwardStraight( parent, objName );
					}
				}
			}
			else
			{
				GameObject go = GameObject.Find( objName );
				if ( go != null )
				{
					return go.transform;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Substring counterpart of FindObjectUpward, visiting nodes in the same order.
		/// </summary>
		private static Transform FindObjectUpwardC( Transform rootParent, string objName )
		{
			if ( rootParent != null )
			{
				if ( rootParent.name.Contains( objName ) )
				{
					return rootParent;
				}
				else
				{
					Transform parent = rootParent.parent;
					int i;
					Transform result;
					if ( parent == null ) return null;
					
					for ( i=0; i<parent.childCount; ++i )
					{
						result = parent.GetChild( i );
						if ( result != null && result.name.Contains( objName ) )
						{
							return result;
						}
					}
					
					result = FindObjectUpwardC( parent, objName );
					if ( result != null && result.name.Contains( objName ))
						return result;
				}
			}
			else
			{
				GameObject go = GameObject.Find( objName );
				if ( go != null )
				{
					return go.transform;
				}
			}

			return null;
		}
		
		private static Transform FindObjectUpwardStraightC( Transform rootParent, string objName, bool considerRoot )
		{
			if ( rootParent != null )
			{
				if ( considerRoot == true && rootParent.name.Contains( objName ) )
					return rootParent;
				
				return FindObjectUpwardStraightC( rootParent, objName );
			}
			else
			{
				GameObject go = GameObject.Find( objName );
				if ( go != null )
				{
					return go.transform;
				}
			}
			
			return null;
		}
		
		private static Transform FindObjectUpwardStraightC( Transform rootParent, string objName )
		{
			if ( rootParent != null )
			{
				Transform parent = rootParent.parent;
				if ( parent != null )
				{
					if ( parent.name.Contains( objName ) )
					{
						return parent;
					}
					else
					{
						return FindObjectUpwardStraightC( parent, objName );
					}
				}
			}
			else
			{
				GameObject go = GameObject.Find( objName );
				if ( go != null )
				{
					return go.transform;
				}
			}
			
			return null;
		}
		
		private static void FindObjectsUpwardStraight( Transform rootParent, string objName, bool considerRoot, ref List<Transform> transforms )
		{
			if ( rootParent != null )
			{
				if ( considerRoot == true && rootParent.name == objName )
					transforms.Add( rootParent );
				
				FindObjectsUpwardStraight( rootParent, objName, ref transforms );
			}
		}

		/// <summary>
		/// Adds each matching ancestor, nearest first, and keeps climbing past matches so all of
		/// them are collected; rootParent.parent is the same object as parent.
		/// </summary>
		private static void FindObjectsUpwardStraight( Transform rootParent, string objName, ref List<Transform> transforms )
		{
			if ( rootParent != null )
			{
				Transform parent = rootParent.parent;
				if ( parent != null )
				{
					if ( parent.name == objName )
						transforms.Add( rootParent.parent );
					
					FindObjectsUpwardStraight( parent, objName, ref transforms );
				}
			}
		}

		private static void FindObjectsUpwardStraightC( Transform rootParent, string objName, bool considerRoot, ref List<Transform> transforms )
		{
			if ( rootParent != null )
			{
				if ( considerRoot == true && rootParent.name.Contains( objName ) )
					transforms.Add( rootParent );
				
				FindObjectsUpwardStraightC( rootParent, objName, ref transforms );
			}
		}
		
		private static void FindObjectsUpwardStraightC( Transform rootParent, string objName, ref List<Transform> transforms )
		{
			if ( rootParent != null )
			{
				Transform parent = rootParent.parent;
				if ( parent != null )
				{
					if ( parent.name.Contains( objName ) )
						transforms.Add( parent );
					
					FindObjectsUpwardStraightC( parent, objName, ref transforms );
				}
			}
		}

		/// <summary>
		/// Keeps the list order, and an empty list yields an empty array.
		/// </summary>
		private static GameObject[] TransformListToGameObjects( List<Transform> transforms )
		{
			int count = transforms.Count;
			GameObject[] results = new GameObject[ count ];
			
			for ( int i=0; i<count; ++i )
			{
				results[i] = transforms[i].gameObject;
			}
			
			return results;
		}
		#endregion
	}
}
