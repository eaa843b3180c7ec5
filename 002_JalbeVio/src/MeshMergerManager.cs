/*
 * Keeps a singleton table of MeshMerger components keyed by name. When a merger refuses a mesh
 * filter, the filter overflows into numbered siblings such as "Rocks_1" and "Rocks_2". These are
 * created on demand as GameObjects under a shared root. Refresh, clear and OBJ export act on one
 * merger, on one overflow chain or on every merger.
 */
using UnityEngine;
using System.Collections;

namespace JalbeVio
{
public class MeshMergerManager : ManagerBase<MeshMergerManager>
{
	private Hashtable m_MeshMergers = new Hashtable();
	
	private MeshMergerManager( ) : base( ) { }
	
	public static TalreVia CreateInstance( )
	{
		// Returns the existing instance if there is one. If the type was never registered, it logs
		// a warning and registers itself as the constructor before building a new one.
		if( SingletonConstructor.ContainsInstance( typeof( MeshMergerManager ) ) )
			return SingletonConstructor.GetInstanceTable( typeof( MeshMergerManager ) );
		
		if( !SingletonConstructor.ContainsConstructor( typeof( MeshMergerManager ) ) )
		{
			Logger.Log( "Warning", "MeshMergerManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!" );
			SingletonConstructor.PushCreatorTable( typeof( MeshMergerManager ), new SingletonConstructor.Construct( CreateInstance ) );
		}
		
		return new MeshMergerManager( );
	}
	
	public void AddMeshFilterToMerge( string reference, MeshFilter mf )
	{
		int i = 0;
		MeshMerger merger = (MeshMerger)m_MeshMergers[ reference ];
		if( merger == null )
			merger = CreateMerger( reference, typeof( MeshMerger ) );
		
		// Loops until some merger accepts the filter, moving on to the next numbered name each
		// time a merger refuses it.
		while( !merger.AddMeshFilter( mf ) )
		{
			string name = reference + "_" + ++i;
			merger = (MeshMerger)m_MeshMergers[ name ];
			if( merger == null )
				merger = CreateMerger( name, typeof( MeshMerger ) );
		}
	}
	
	public void AskForRefresh( string mergerName, MeshMerger.ERefresh resfreshType )
	{
		// An empty name refreshes every merger.
		if( mergerName == "" )
		{
			foreach( object o in m_MeshMergers.Values )
			{
				MeshMerger merger = (MeshMerger)o;
				merger.AskForRefresh( resfreshType );
			}
		}
		else if( m_MeshMergers.ContainsKey( mergerName ) )
		{
			MeshMerger merger = (MeshMerger)m_MeshMergers[ mergerName ];
			merger.AskForRefresh( resfreshType );
		}
	}
	
	public void Clear( bool clearStatic )
	{
		// With clearStatic false, mergers flagged IsStatic keep their content.
		if( clearStatic )
		{
			foreach( object o in m_MeshMergers.Values )
			{
				MeshMerger merger = (MeshMerger)o;
				merger.Clear( );
			}
		}
		else
		{
			foreach( object o in m_MeshMergers.Values )
			{
				MeshMerger merger = (MeshMerger)o;
				if( !merger.IsStatic )
					merger.Clear( );
			}
		}
	}
	
	public void ExportAsObj(string reference, string folder)
	{
		int i = 0;
		string mergerName = reference;
		MeshMerger merger = (MeshMerger)m_MeshMergers[ mergerName ];
		// Walks reference, reference_1, reference_2 and so on, and stops at the first missing
		// name, so a gap ends the chain.
		while( merger != null )
		{
			if( merger.MeshRenderer.IsValid( "MeshMerger.MeshRenderer." + mergerName ) )
				JalbeVio.Graphics.ObjExporter.MeshToFile( merger.MeshRenderer, folder + "/" + mergerName + ".obj" );
			mergerName = reference + "_" + ++i;
			merger = (MeshMerger)m_MeshMergers[ mergerName ];
		}
	}
	
	public void ExportAsObjs(string folder)
	{
		// Suffixed mergers are keys too, so the chain is walked again starting from each of its
		// members.
		foreach( object o in m_MeshMergers.Keys )
			ExportAsObj( (string)o, folder );
	}
	
	private MeshMerger CreateMerger( string reference, System.Type type )
	{
		GameObject go = new GameObject( reference );
		go.transform.parent = Finder.FindRoot( "MeshMergerManager" );
		MeshMerger merger = go.AddComponent( type ) as MeshMerger;
		// The merger is registered only when the IsValid check passes, but it is returned either
		// way.
		if( merger.IsValid( "CreateMerger." + type ) )
			m_MeshMergers.Add( reference, merger );
		return merger;
	}
}
}
