using System;
using System.Collections.Generic;
using JalbeVio;



namespace JalbeVio.Pathfinder
{
	/// <summary>
	/// A* search over a PathfinderGrid; the open list stays sorted by ascending F, so index 0 is
	/// always the next cell to expand.
	/// </summary>
	public class Pathfinder : TalreVia
	{
		
		
		protected List<PathfinderCell> m_OpenList = new List<PathfinderCell>();
		protected List<PathfinderCell> m_CloseList = new List<PathfinderCell>();
		protected object m_Reference = null;

		
		public Pathfinder() : base()
		{
		}
		
		
		public Pathfinder(Pathfinder finder) : base()
		{
		}
		
		
		public static int GetCost(List<PathfinderCell> cells, object reference)
		{
			int cost = 0;
			
			for (int i=0; i<cells.Count; ++i)
				cost += (cells[i]).GetCost(reference);
			
			return cost;
		}
		
		public int GetCost(PathfinderGrid grid, IntPair start, IntPair end, object reference)
		{
			// Equal positions cost 0 without a search; an unreachable end costs int.MaxValue.
			if ((IntPair)start == (IntPair)end)
				return 0;
			
			List<PathfinderCell> moves = ComputeBestPath(grid, start, end, reference);
			
			if (moves == null)
				return int.MaxValue;
			
			return Pathfinder.GetCost(moves, reference);
		}
		
		public static int GetCost(List<PathfinderCell> cells)
		{
			return GetCost(cells, null);
		}
		
		public int GetCost(PathfinderGrid grid, IntPair start, IntPair end)
		{
			return GetCost(grid, start, end, this.m_Reference);
		}
		
		public void Clear()
		{
			m_OpenList.Clear();
			m_CloseList.Clear();
		}
		
		public List<PathfinderCell> ComputeBestPath(PathfinderGrid grid, IntPair start, IntPair end, object reference)
		{
			// Attempt 0 first; attempt 1, passed on to GetPossibleNodes, runs only when attempt 0
			// finds no path.
			List<PathfinderCell> path = ComputeBestPath(grid, start, end, 0, reference);
			if (path == null)
				path = ComputeBestPath(grid, start, end, 1, reference);
			return path;
		}
		
		public List<PathfinderCell> ComputeBestPath(PathfinderGrid grid, IntPair start, IntPair end)
		{
			return ComputeBestPath(grid, start, end, this.m_Reference);
		}
		
		protected List<PathfinderCell> ComputeBestPath(PathfinderGrid grid, IntPair start, IntPair end, int attempt)
		{
			return ComputeBestPath(grid, start, end, attempt, this.m_Reference);
		}
		
		protected List<PathfinderCell> ComputeBestPath(PathfinderGrid grid, IntPair start, IntPair end, int attempt, object reference)
		{
			List<PathfinderCell> result = new List<PathfinderCell>();
			
			PathfinderCell startCell = grid.GetCellAt(start);
			PathfinderCell endCell 	 = grid.GetCellAt(end);
			
			// Missing cells or identical start and end give null rather than an empty path.
			if (startCell == null || endCell == null || startCell == endCell)
			{
				if (startCell == null)
					Logger.Log("Error", "Start node == null");
				if (endCell == null)
					Logger.Log("Error", "End node == null");
				if (endCell == startCell)
					Logger.Log("Error", "End node == Start node");
				return null;
			}
			
			int nbIteration  = 0;
			
			grid.Reset();
			
			// Add the departure node in Liste ouverte.
			m_OpenList.Add(startCell);
			
			while (m_OpenList.Count > 0)
			{
				// Retrieve the best node.
				PathfinderCell cell = m_OpenList[0];
				m_OpenList.RemoveAt(0);
				
				++nbIteration;
				
				//  Have we reached the target ?
				if (cell.GridPos.A == end.A && cell.GridPos.B == end.B)
				{
					// Build a tour from the History of
					// Nodes visited.
					PathfinderCell tnode;
					// The start cell has no parent, so once reversed the result runs from the
					// first step to the end cell inclusive, and its summed cost excludes the start
					// cell.
					while (cell.Parent != null)
					{
						tnode = cell.Parent;
						
						cell.Reset();
						result.Add(cell);
						
						cell = tnode;
					}
					
					ClearLists();
					
					result.Reverse();
					
					return result;
				}
				
				// Else, closes this node.
				// add it to the closed list.
				
				m_CloseList.Add(cell);
				
				// Add the candidates into Open list.
				AddToOpen(cell, cell.GetPossibleNodes(attempt, reference), end, reference);
				
			}
			
			
			ClearLists();
			result.Clear();
			result = null;
			return null;
		}
		
		
		// Add candidates into the Open list
		protected void AddToOpen(PathfinderCell current, List<PathfinderCell> nodes, IntPair target, object reference)
		{
			// We will insert the child nodes
			// in the list, sorted by stuff.
			// It is the equivalent of a "insertion sort", it's
			// in O(n)
			
			for (int i=0; i<nodes.Count; ++i)
			{
				// Cells in neither list take current as parent and are inserted by F; closed cells
				// are never reopened.
				if (!m_OpenList.Contains(nodes[i]))
				{
					if (!m_CloseList.Contains(nodes[i]))
					{
						// If the node is not in the list open nor
						// in the list closed.
						nodes[i].SetParent(current);
						AddDichotomic(nodes[i], target, reference);
					}
				}
				else
				{
					// This node in already in the Open list, check
					// that it doesn't come with a better F-score	
					int index = m_OpenList.IndexOf(nodes[i]);
					if (nodes[i].CostWillBe(reference) < (m_OpenList[index]).GetCost(reference))
					{
						(nodes[i]).SetParent(current);
					}
				}
			}
			
			// Clear the useless liste
			nodes.Clear();
			nodes = null;
		}
		
		/// <summary>
		/// Binary search for the insertion index that keeps F ascending, e.g. F values [3, 5, 8]
		/// and a node with F 6 give index 2, before the 8; an equal F inserts at the index of the
		/// matching entry.
		/// </summary>
		protected void AddDichotomic(PathfinderCell node, IntPair target, object reference)
		{
			int minPos = 0;
			int middle = 0;
			int maxPos = m_OpenList.Count -1;
			
			while (minPos <= maxPos)
			{
				middle = (minPos + maxPos) / 2;
				
				if (node.GetF(target, reference) < (m_OpenList[middle]).GetF(target, reference))
				{
					maxPos = middle - 1;
				}
				else if (node.GetF(target, reference) > (m_OpenList[middle]).GetF(target, reference))
				{
					minPos = middle + 1;
				}
				else
				{
					minPos = middle;
					break;
				}
			}
			
			m_OpenList.Insert(minPos, node);
			
			return;
		}
		
		/// <summary>
		/// Every cell the search touched is reset before the lists are emptied, so the next search
		/// starts from clean cells.
		/// </summary>
		protected void ClearLists()
		{
			for (int i=0; i<m_CloseList.Count; ++i)
				m_CloseList[i].Reset();
			
			for (int i=0; i<m_OpenList.Count; ++i)
				m_OpenList[i].Reset();
			
			m_CloseList.Clear();
			m_OpenList.Clear();
		}
		
		public object Reference
		{
			get { return this.m_Reference; }
			set { this.m_Reference = value; }
		}
	}	
}
