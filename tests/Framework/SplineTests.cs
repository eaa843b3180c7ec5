/*
 * Checks BSpline and Catmull: point objects, parented in order, become curves of several kinds,
 * and items advance along them each frame through MoveAlongSpline, which takes and returns the
 * distance travelled. Start points, lengths, the end, facing, rotation, placement and Catmull-Rom
 * values are compared with worked numbers.
 */
using JalbeVio.Spline;
using UnityEngine;
using Xunit;

public class SplineTests : StandInScene
{
	/// <summary>
	/// The order of the children is the order of the control points.
	/// </summary>
	static Transform Points(params Vector3[] positions)
	{
		Transform parent = new GameObject("Points").transform;
		foreach (Vector3 position in positions)
		{
			Transform point = new GameObject("Point").transform;
			point.position = position;
			point.parent = parent;
		}
		return parent;
	}

	/// <summary>
	/// Four collinear points one unit apart on x.
	/// </summary>
	static Transform Line()
	{
		return Points(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0));
	}

	[Fact]
	public void AnItemMovesAlongTheSampledCurveFacingItsWay()
	{
		// Ten calls bring the distance to 1 and move the item from the start at x = 0.5 to 1.5,
		// facing +x along the straight curve.
		BSpline spline = BSpline.CreateBSpline(new GameObject("Spline"), Line(), 10);
		Transform item = new GameObject("Item").transform;
		item.position = spline.GetStartingPoint();

		float travelled = 0;
		for (int i = 0; i < 10; ++i)
		{
			PlayerLoop.RunFrame();
			travelled = spline.MoveAlongSpline(item, Vector3.zero, travelled, 1, 60);
		}

		Assert.Equal(1, travelled, 4);
		Assert.Equal(1.5f, item.position.x, 4);
		Assert.True((item.forward - Vector3.right).magnitude < 1e-4f);
	}

	[Fact]
	public void AnItemThatHasTravelledTheWholeCurveStaysAtItsEnd()
	{
		BSpline spline = BSpline.CreateBSpline(new GameObject("Spline"), Line(), 10);
		Transform item = new GameObject("Item").transform;
		// The open curve ends at x = 2.5; at full length, both the returned distance and the
		// position stay put.
		item.position = new Vector3(2.5f, 0, 0);

		PlayerLoop.RunFrame();
		Assert.Equal(spline.GetCurveLength(), spline.MoveAlongSpline(item, Vector3.zero, spline.GetCurveLength(), 1, 60));
		Assert.Equal(new Vector3(2.5f, 0, 0), item.position);
	}

	[Fact]
	public void AnItemInheritingItsPointsRotationTakesThatRotationOnlyOnce()
	{
		Transform points = Line();
		foreach (Transform point in points)
			point.eulerAngles = new Vector3(0, 30, 0);
		// After five calls the yaw is 30, not a multiple of it, so the points' rotation is applied
		// only once.
		BSpline spline = BSpline.CreateBSpline(new GameObject("Spline"), points, 10, true, false, false, false);
		Transform item = new GameObject("Item").transform;
		item.position = spline.GetStartingPoint();

		float travelled = 0;
		for (int i = 0; i < 5; ++i)
		{
			PlayerLoop.RunFrame();
			travelled = spline.MoveAlongSpline(item, Vector3.zero, travelled, 1, 60);
		}

		Assert.Equal(30, item.eulerAngles.y, 3);
	}

	[Fact]
	public void AnItemFollowsACurveTheSameWayWhereverTheCurveStands()
	{
		// Two copies of the curve, 100 apart on x and z, must give equal distances and positions
		// that differ only by that offset.
		Vector3 far = new Vector3(100, 0, 100);
		BSpline nearSpline = BSpline.CreateBSpline(new GameObject("Near"), Points(new Vector3(-1.5f, 0, 0), new Vector3(-0.5f, 0, 0), new Vector3(0.5f, 0, 0), new Vector3(1.5f, 0, 0)), 1);
		BSpline farSpline = BSpline.CreateBSpline(new GameObject("Far"), Points(new Vector3(-1.5f, 0, 0) + far, new Vector3(-0.5f, 0, 0) + far, new Vector3(0.5f, 0, 0) + far, new Vector3(1.5f, 0, 0) + far), 1);
		Transform nearItem = new GameObject("Near item").transform;
		Transform farItem = new GameObject("Far item").transform;
		nearItem.position = nearSpline.GetStartingPoint();
		farItem.position = farSpline.GetStartingPoint();

		float nearTravelled = 0;
		float farTravelled = 0;
		for (int i = 0; i < 2; ++i)
		{
			PlayerLoop.RunFrame();
			nearTravelled = nearSpline.MoveAlongSpline(nearItem, Vector3.zero, nearTravelled, 0.6f, 60);
			farTravelled = farSpline.MoveAlongSpline(farItem, Vector3.zero, farTravelled, 0.6f, 60);
		}

		Assert.Equal(farTravelled, nearTravelled, 4);
		Assert.True((farItem.position - far - nearItem.position).magnitude < 1e-4f);
	}

	[Fact]
	public void OpenCurvesJoinMidpointsClampedOnesTheEndsLoopedOnesCloseAndCatmullRomRunsFromP1ToP2()
	{
		// An open curve runs between the midpoints of its end pairs, 0.5 to 2.5, for a length of
		// 2; the clamped one runs from point 0 over all 3 units; the looped square starts at the
		// midpoint of its last and first points, (0,0,1); two points give length 0 and a start at
		// zero.
		BSpline open = BSpline.CreateBSpline(new GameObject("Open"), Line(), 10);
		BSpline clamped = BSpline.CreateBSpline(new GameObject("Clamped"), Line(), 10, true, true, false, true);
		BSpline both = BSpline.CreateBSpline(new GameObject("Both"), Line(), 10, true, true, true, true);
		Transform square = Points(new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 2), new Vector3(0, 0, 2));
		BSpline looped = BSpline.CreateBSpline(new GameObject("Looped"), square, 10, true, true, true, false);
		BSpline tooShort = BSpline.CreateBSpline(new GameObject("Short"), Points(Vector3.zero, Vector3.one), 10);

		Assert.Equal(new Vector3(0.5f, 0, 0), open.GetStartingPoint());
		Assert.Equal(2, open.GetCurveLength(), 4);
		Assert.Equal(Vector3.zero, clamped.GetStartingPoint());
		Assert.Equal(3, clamped.GetCurveLength(), 4);
		Assert.Equal(new Vector3(0.5f, 0, 0), both.GetStartingPoint());
		Assert.True((new Vector3(0, 0, 1) - looped.GetStartingPoint()).magnitude < 1e-5f);
		Assert.Equal(0, tooShort.GetCurveLength());
		Assert.Equal(Vector3.zero, tooShort.GetStartingPoint());

		// The values fit the uniform Catmull-Rom polynomial: bend at 0.5 gives x = 0.5(2·1 + 1·0.5
		// − 1·0.25) = 1.125 and y = 0.5(0.5 + 3·0.25 − 2·0.125) = 0.5.
		Catmull line = new Catmull(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0));
		Catmull bend = new Catmull(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0));

		Assert.Equal(new Vector3(1.5f, 0, 0), line.ComputeValue(0.5f));
		Assert.Equal(bend.P1, bend.ComputeValue(0));
		Assert.Equal(bend.P2, bend.ComputeValue(1));
		Assert.True((new Vector3(1.125f, 0.5f, 0) - bend.ComputeValue(0.5f)).magnitude < 1e-5f);
	}
}
