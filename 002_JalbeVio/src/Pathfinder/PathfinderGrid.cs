/*
 * Stores a rectangular pathfinding grid as a flat, row-major array of cells, with cell (i, j) at
 * index width * j + i. Initialize builds every cell and links it to its four direct neighbours.
 * Because GetCellAt returns null off the grid, edge cells get null neighbours. Positions are
 * IntPair values with A as column and B as row. Helpers clamp, validate and classify positions,
 * and AddDigressiveWeightToCells layers extra cost around a point.
 */
namespace JalbeVio.Pathfinder
{
	public class PathfinderGrid : TalreVia
	{
	//======================================================================================
	// Protected member datas
	//======================================================================================
		protected int			m_Width;
		protected int			m_Height;
	
		protected int			m_CellCount;
		protected PathfinderCell[]	m_Cells;
	
	
		//======================================================================================
		// public member functions
		//======================================================================================
		public PathfinderGrid( ) { }
	
		/// <summary>
		/// Allocates the array only; its entries stay null until Initialize fills them.
		/// </summary>
		public PathfinderGrid( int width, int heigh )
		{
			m_Width = width;
			m_Height = heigh;
			m_CellCount = m_Height * m_Width;
			m_Cells = new PathfinderCell[ m_CellCount ];
		}
	
		/// <summary>
		/// Shares the other grid's cell array instead of copying it, so changes to cells show in
		/// both grids.
		/// </summary>
		public PathfinderGrid( PathfinderGrid grid )
		{
			m_Width = grid.m_Width;
			m_Height = grid.m_Height;
			m_CellCount = grid.m_CellCount;
			m_Cells = grid.m_Cells;
		}
	
		public virtual void Initialize( int w, int h )
		{
			m_Width = w;
			m_Height = h;
			m_CellCount = m_Width * m_Height;
			m_Cells = new PathfinderCell[ m_CellCount ];
			
			for ( int i = 0; i < m_CellCount; ++i )
			{
				m_Cells[ i ] = new PathfinderCell( );
				m_Cells[ i ].Initialize( );
				m_Cells[ i ].Reset( );
			}
			
			// Linking is a second pass because the neighbours must already exist when each cell is
			// wired.
			for ( int j = 0; j < m_Height; ++j )
			{
				for ( int i = 0; i < m_Width; ++i )
				{
					IntPair gridPos = new IntPair( i, j );
					PathfinderCell cell = GetCellAt( gridPos );
					if ( cell != null )
					{
						cell.GridPos = gridPos;
						for ( int d = 0; d < 4; ++d )
						{
							IntPair dirGridPos = GetPositionInDirection( gridPos, (ENeighbourDirection)d );
							cell.SetNeighbour( GetCellAt( dirGridPos ), (ENeighbourDirection)d );
						}
					}
				}
			}
		}
	
		public override void Reset( )
		{
			base.Reset( );
	
			if ( m_Cells == null ) return;
			
			// Expects every entry to be filled, as Initialize does.
			for ( int i = 0; i < m_CellCount; ++i )
			{
				m_Cells[ i ].Reset( );
			}
		}
	
		public void Clear( )
		{
			if ( m_Cells == null ) return;
			
			for ( int i = 0; i < m_CellCount; ++i )
			{
				if ( m_Cells[ i ] != null )
				{
					m_Cells[ i ].Shutdown( );
					m_Cells[ i ] = null;
				}
			}
			// The dimensions are zeroed along with the array, so IsValidPos rejects every position
			// and GetCellAt returns null.
			m_Width = 0;
			m_Height = 0;
			m_CellCount = 0;
			m_Cells = null;
		}
	
		public void AddDigressiveWeightToCells( int weighStep, IntPair centerCell, int width, int factor, object reference )
		{
			int weight = weighStep;
			// Nested squares shrink toward the center: pass w covers a side of (width - w) * 2 - 1
			// cells starting w cells in from the origin, and the weight is multiplied by 1 +
			// factor * w. Example: width 2, step 10, factor 1, center (5,5) adds 10 to cells
			// (4..6, 4..6), then the weight becomes 20 and only (5,5) gets it, for a total of 30
			// there. Cells off the grid are skipped.
			IntPair gridOrigin = new IntPair( centerCell.A - ( width - 1 ), centerCell.B - ( width - 1 ) );
			for ( int w = 0; w < width; ++w )
			{
				weight += weight * factor * w;
				for ( int j = w, endj = (width - w) * 2 - 1 + w; j < endj; ++j )
				{
					for ( int i = w; i < (width - w) * 2 - 1 + w; ++i )
					{
						IntPair gridpos = new IntPair( i + gridOrigin.A, j + gridOrigin.B );
						PathfinderCell cell = GetCellAt( gridpos );
						if ( cell != null )
						{
							int old = cell.GetAdditionalWeight( reference );
							cell.SetAdditionalWeight( old + weight, reference );
						}
					}
				}
			}
		}
	
		public void Clamp( ref IntPair gridPos )
		{
			// Each coordinate is pulled into range on its own, in place through ref.
			if ( gridPos.A < 0 ) gridPos.A = 0;
			else if ( gridPos.A >= m_Width ) gridPos.A = m_Width - 1;
			if ( gridPos.B < 0 ) gridPos.B = 0;
			else if ( gridPos.B >= m_Height ) gridPos.B = m_Height - 1;
		}
	
		public virtual PathfinderCell GetCellAt( IntPair pos )	{ return GetCellAt( pos.A, pos.B ); }
		public virtual PathfinderCell GetCellAt( int i, int j )
		{
			if ( m_Cells == null ) return null;
			if( !IsValidPos( i, j) ) return null;
			
			// Example: on a grid 4 cells wide, (1, 2) maps to index 9.
			return m_Cells[ m_Width * j + i ];
		}
		public virtual PathfinderCell[] GetCells()	{ return m_Cells; }
	
		public bool IsValidPos( int i, int j )
		{
			if( i < 0 ) return false;
			if( j < 0 ) return false;
			if( i >= m_Width ) return false;
			if( j >= m_Height ) return false;
			return true;
		}
		
		public int Width		{ get { return m_Width;	} }
		public int Height	{ get { return m_Height; } }
		
		
		//======================================================================================
		// protected member functions
		//======================================================================================
		protected IntPair GetPositionInDirection( IntPair pos, ENeighbourDirection dir )
		{
			IntPair dirPos = GetDirection( dir );
			dirPos.A += pos.A;
			dirPos.B += pos.B;
			return dirPos;
		}
		
		protected IntPair GetDirection( ENeighbourDirection dir )
		{
			IntPair ret = new IntPair( );
			switch( dir )
			{
			case ENeighbourDirection.Right:
				ret.A = 1;
				break;
			case ENeighbourDirection.Top:
				ret.B = 1;
				break;
			case ENeighbourDirection.Left:
				ret.A = -1;
				break;
			case ENeighbourDirection.Bot:
				ret.B = -1;
				break;
			}
			return ret;
		}
		/// <summary>
		/// Checks only the edge rows and columns; a position outside the grid such as (-1, 3)
		/// returns false.
		/// </summary>
		public bool IsBorder( IntPair gridPos )
		{
			if( gridPos.A == 0 ) return true;
			if( gridPos.B == 0 ) return true;
			if( gridPos.A == m_Width - 1 ) return true;
			if( gridPos.B == m_Height - 1 ) return true;
			
			return false;
		}
		/// <summary>
		/// The exact inverse of IsValidPos.
		/// </summary>
		public bool IsOuterGrid( IntPair gridpos )
		{
			if( gridpos.A < 0 || gridpos.A >= m_Width ||  gridpos.B < 0 || gridpos.B >= m_Height ) return true;
			return false;
		}
	}
}
