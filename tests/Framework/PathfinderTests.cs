/*
 * Runs Pathfinder.ComputeBestPath on small uniform grids. The tests check path length, unit
 * four-way steps and detours around costly cells, and expect null when the request has no path.
 */
using JalbeVio;
using JalbeVio.Pathfinder;
using System.Collections.Generic;
using Xunit;

public class PathfinderTests
{
	static PathfinderGrid Grid(int w, int h)
	{
		PathfinderGrid grid = new PathfinderGrid();
		grid.Initialize(w, h);
		return grid;
	}

	[Fact]
	public void FindsAShortestFourWayPathEndingOnTheTarget()
	{
		// From (0,0) to (3,2) takes 3 + 2 = 5 moves, and the path has 5 cells, so it leaves out
		// the start and ends on the target.
		List<PathfinderCell> path = new Pathfinder().ComputeBestPath(Grid(4, 3), new IntPair(0, 0), new IntPair(3, 2));

		Assert.Equal(5, path.Count);
		Assert.Equal(3, path[path.Count - 1].GridPos.A);
		Assert.Equal(2, path[path.Count - 1].GridPos.B);
		for (int i = 1; i < path.Count; ++i)
			Assert.Equal(1, System.Math.Abs(path[i].GridPos.A - path[i - 1].GridPos.A) + System.Math.Abs(path[i].GridPos.B - path[i - 1].GridPos.B));
	}

	[Fact]
	public void GoesAroundCostlyCells()
	{
		PathfinderGrid grid = Grid(3, 3);
		// Costing 50 on (1,0) and (1,1) forces the route over (1,2):
		// (0,1),(0,2),(1,2),(2,2),(2,1),(2,0) are 6 cells.
		grid.GetCellAt(1, 0).SetCost(50, null);
		grid.GetCellAt(1, 1).SetCost(50, null);

		List<PathfinderCell> path = new Pathfinder().ComputeBestPath(grid, new IntPair(0, 0), new IntPair(2, 0));

		Assert.DoesNotContain(path, c => c.GridPos.A == 1 && c.GridPos.B < 2);
		Assert.Equal(6, path.Count);
	}

	[Fact]
	public void SameStartAndEndOrAnOffGridCellGiveNoPath()
	{
		Pathfinder finder = new Pathfinder();
		// A start equal to the end, or a target off the grid, returns null rather than an empty
		// list.
		Assert.Null(finder.ComputeBestPath(Grid(3, 3), new IntPair(1, 1), new IntPair(1, 1)));
		Assert.Null(finder.ComputeBestPath(Grid(3, 3), new IntPair(0, 0), new IntPair(5, 5)));
	}
}
