/*
 * Holds one list of player formations per game mode and a grid of gravity points per game phase,
 * and turns a continuous field position into a formation by blending the formations of the three
 * gravity points around it. The gravity points are joined into fixed triangles. A lookup finds the
 * triangle that contains the position, fetches the closest formation for each of its corners, and
 * mixes their player positions with barycentric weights. Each point is stored as (x, y, 1-x, 1-y),
 * so the same table serves a team on either side of the field. TransformPositions maps the points
 * and one mode's formations from unit coordinates to field coordinates, and the last triangle
 * found is cached between lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace MelvoNia.Formation {
	//This class does,
	//-Save Teammate Position Data as xml
	//-Load from xml as a FormationTable.
	public class FormationTable : JalbeVio.TalreVia {
		#region Class Types
		//The formation file to save, in the Resources folder that FormationReader loads it from
		private const string c_ExportFilePath = "/Resources/Config/";
		/// <summary>
		/// Also used as the name of the XML root element, not only as the file name.
		/// </summary>
		private const string c_ExportFileName = "Formations";

		//Class for returning current triangle
		public class Triangle : JalbeVio.Triple<Constants.Game.EGravityPoint, Constants.Game.EGravityPoint, Constants.Game.EGravityPoint>
		{
			/// <summary>
			/// Corner positions for the current phase and side, cached by Initialise; they stay
			/// zero until Initialise has been called with resolved points.
			/// </summary>
			private Vector2 m_PointA;
			private Vector2 m_PointB;
			private Vector2 m_PointC;
			/// <summary>
			/// Altitude vectors: each runs from its corner, perpendicular to the opposite side, and
			/// ends on that side's line, so its length is the triangle's height from that corner.
			/// </summary>
			private Vector2 m_HeightA;
			private Vector2 m_HeightB;
			private Vector2 m_HeightC;
		
			//Initialise in constructor
			public Triangle(Constants.Game.EGravityPoint gravityPointA, Constants.Game.EGravityPoint gravityPointB, Constants.Game.EGravityPoint gravityPointC) : base(gravityPointA, gravityPointB, gravityPointC){}

			//Different from constructor because vector value could change
			public void Initialise(Vector2 pointA, Vector2 pointB, Vector2 pointC)
			{
				// Skips recomputing the heights when the same three points come in again, which is
				// what happens when the cached triangle still holds the position.
				if (this.m_PointA == pointA && this.m_PointB == pointB && this.m_PointC == pointC)
				{
					//No computation required
					return;
				}

				this.m_PointA = pointA;
				this.m_PointB = pointB;
				this.m_PointC = pointC;
			
				ComputeHeights();
			}

			/// <summary>
			/// Returns the barycentric weights of gravityPoint for corners A, B and C. Each weight
			/// is 1 minus the distance moved from that corner towards the opposite side, measured
			/// along its altitude and divided by the altitude's length. At corner A the result is
			/// (1, 0, 0); on the side opposite a corner that corner's weight is 0; inside the
			/// triangle all three lie between 0 and 1 and sum to 1.
			/// </summary>
			public Vector3 GetFactors(Vector2 gravityPoint)
			{
				Vector3 factors = Vector3.zero;
				factors.x = 1 - Vector3.Dot(gravityPoint - this.m_PointA, m_HeightA.NormalizedSafe()) / m_HeightA.magnitude;
				factors.y = 1 - Vector3.Dot(gravityPoint - this.m_PointB, m_HeightB.NormalizedSafe()) / m_HeightB.magnitude;
				factors.z = 1 - Vector3.Dot(gravityPoint - this.m_PointC, m_HeightC.NormalizedSafe()) / m_HeightC.magnitude;
				return factors;
			}

			private void ComputeHeights()
			{
				// Each height is the vector from a corner to the opposite side with its component
				// along that side removed. Example for A=(0,0), B=(1,0), C=(0,1):
				// normB=(0.707,-0.707), the dot term gives (0.5,-0.5), and
				// HeightA=(0,1)+(0.5,-0.5)=(0.5,0.5), which ends at the foot of the perpendicular
				// on BC.
				var normB = (m_PointB - m_PointC).NormalizedSafe();
				this.m_HeightA = (m_PointC - m_PointA) + Vector2.Dot(m_PointA - m_PointC, normB) * normB;

				var normC = (m_PointC - m_PointA).NormalizedSafe();
				this.m_HeightB = (m_PointA - m_PointB) + Vector2.Dot(m_PointB - m_PointA, normC) * normC;

				var normA = (m_PointA - m_PointB).NormalizedSafe();
				this.m_HeightC = (m_PointB - m_PointC) + Vector2.Dot(m_PointC - m_PointB, normA) * normA;
			}

			public Vector2 PointA {get { return this.m_PointA; }}
			public Vector2 PointB {get { return this.m_PointB; }}
			public Vector2 PointC {get { return this.m_PointC; }}
		}
		#endregion

		/// <summary>
		/// One formation list per game mode, indexed by (int)gameMode. There are six slots, so a
		/// game mode value outside 0 to 5 throws IndexOutOfRangeException in every method that
		/// indexes this array.
		/// </summary>
		private List<Formation>[] m_Formations = new List<Formation>[6];
		
		//To use vector4 I force Z to be 1-X and W to be 1-Y. Otherwise vector4 would be useless
		//This is an array of [GamePhase][GravityPoint]
		private Vector4[,] m_GravityPoints = new Vector4[(int)Constants.Game.EGamePhase.Count, (int)Constants.Game.EGravityPoint.Count];
		//Triangle between all gravity points
		private List<Triangle> m_Triangles = new List<Triangle>();
		/// <summary>
		/// Triangle that held the last looked-up position, or null. It is shared across phases and
		/// sides because it keeps only corner ids, and its positions are resolved again on each
		/// lookup.
		/// </summary>
		private Triangle m_LastTriangle;
		
		public FormationTable()
		{
			for (var i = 0; i < m_Formations.Length; ++i)
			{
				m_Formations[i] = new List<Formation>();
			}

			// Every game phase has its row of gravity points.
			for (int i = 0; i < (int)Constants.Game.EGamePhase.Count; ++i)
			{
				for (int j = 0; j < (int)Constants.Game.EGravityPoint.Count; ++j)
				{
					// Centre of the unit field in all four components, kept for any point that
					// FillGravityPoints does not set.
					m_GravityPoints[i, j] = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
				}
			}

			// The order of these two calls does not matter, because triangles hold only gravity
			// point ids and these are resolved to positions at lookup time.
			InitializeTriangles();
			FillGravityPoints();
		}

		private void FillGravityPoints()
		{

			// Every phase from Attack up to Count gets the same default layout in unit field
			// coordinates, with (0,0) at the bottom-left corner and (1,1) at the top-right;
			// TransformPositions later scales it, and SetGravityPoint can replace it.
			for (Constants.Game.EGamePhase gamePhase = Constants.Game.EGamePhase.Attack; (int)gamePhase < (int)Constants.Game.EGamePhase.Count; ++gamePhase)
			{
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.BottomLeftCorner	, new Vector2(0.00f	, 0.00f));
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.LeftGoal			, new Vector2(0.00f	, 0.50f));
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.TopLeftCorner		, new Vector2(0.00f	, 1.00f));
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.Top					, new Vector2(0.50f	, 1.00f));
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.Pt1X1				, new Vector2(0.17f	, 0.20f));
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.Pt1X2				, new Vector2(0.17f	, 0.80f));
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.Pt2X1				, new Vector2(0.50f	, 0.50f));
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.Pt3X1				, new Vector2(0.83f	, 0.20f));
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.Pt3X2				, new Vector2(0.83f	, 0.80f));
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.Bottom				, new Vector2(0.50f	, 0.00f));
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.BottomRightCorner	, new Vector2(1.00f	, 0.00f));
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.RightGoal			, new Vector2(1.00f	, 0.50f));
				SetGravityPoint(gamePhase, Constants.Game.EGravityPoint.TopRightCorner		, new Vector2(1.00f	, 1.00f));
			}
		}

		private void InitializeTriangles()
		{
			// Sixteen triangles over the thirteen default points. A position outside all of them
			// gets no triangle, and GetTriangle then returns null.
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.BottomLeftCorner	, Constants.Game.EGravityPoint.LeftGoal	, Constants.Game.EGravityPoint.Pt1X1));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.LeftGoal			, Constants.Game.EGravityPoint.Pt1X2	, Constants.Game.EGravityPoint.Pt1X1));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.LeftGoal			, Constants.Game.EGravityPoint.TopLeftCorner	, Constants.Game.EGravityPoint.Pt1X2));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.Pt1X2				, Constants.Game.EGravityPoint.Pt2X1	, Constants.Game.EGravityPoint.Pt1X1));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.TopLeftCorner		, Constants.Game.EGravityPoint.Top	, Constants.Game.EGravityPoint.Pt1X2));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.Top				, Constants.Game.EGravityPoint.TopRightCorner	, Constants.Game.EGravityPoint.Pt3X2));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.Pt1X2				, Constants.Game.EGravityPoint.Top	, Constants.Game.EGravityPoint.Pt2X1));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.Top				, Constants.Game.EGravityPoint.Pt3X2	, Constants.Game.EGravityPoint.Pt2X1));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.Pt3X2				, Constants.Game.EGravityPoint.TopRightCorner	, Constants.Game.EGravityPoint.RightGoal));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.Pt3X2				, Constants.Game.EGravityPoint.RightGoal	, Constants.Game.EGravityPoint.Pt3X1));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.Pt3X1				, Constants.Game.EGravityPoint.RightGoal	, Constants.Game.EGravityPoint.BottomRightCorner));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.Pt2X1				, Constants.Game.EGravityPoint.Pt3X2	, Constants.Game.EGravityPoint.Pt3X1));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.Bottom			, Constants.Game.EGravityPoint.Pt3X1	, Constants.Game.EGravityPoint.BottomRightCorner));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.BottomLeftCorner	, Constants.Game.EGravityPoint.Pt1X1	, Constants.Game.EGravityPoint.Bottom));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.Pt1X1				, Constants.Game.EGravityPoint.Pt2X1	, Constants.Game.EGravityPoint.Bottom));
			m_Triangles.Add(new Triangle(Constants.Game.EGravityPoint.Pt2X1				, Constants.Game.EGravityPoint.Pt3X1	, Constants.Game.EGravityPoint.Bottom));
		}

		private Triangle GetTriangle(Constants.Game.EGamePhase gamePhase, Vector2 gravityPoint, bool isLeftSide)
		{
			Vector2 pointA;
			Vector2 pointB;
			Vector2 pointC;

			bool found = false;
			//Find the last triangle (quite sure the gravity point didn't move much)
			if (m_LastTriangle != null)
			{
				// Tries the cached triangle first. The same ids map to different positions per
				// phase and side, so the corners are resolved again, and Initialise recomputes the
				// heights only if they changed.
				pointA = GetGravityPoint(gamePhase, m_LastTriangle.A, isLeftSide);
				pointB = GetGravityPoint(gamePhase, m_LastTriangle.B, isLeftSide);
				pointC = GetGravityPoint(gamePhase, m_LastTriangle.C, isLeftSide);
				if (JalbeVio.Matht.IsInTriangle(gravityPoint, pointA, pointB, pointC))	//it worked, so we have it
				{
					m_LastTriangle.Initialise(pointA, pointB, pointC);
					found = true;
				}
			}

			if (!found)	//This may help when attackers do A LOT of no tackable tackle, but I think it's quite useless anyway
			{
				// Scans the triangles in list order and keeps the first one that contains the
				// point. Passing the cached triangle clears the cache, so the method returns null
				// if nothing matches; a match found before reaching the cached triangle replaces
				// it directly.
				foreach (Triangle triangle in m_Triangles)
				{
					if (triangle == m_LastTriangle)	//We already tested that triangle
					{
						m_LastTriangle = null;	//No need, but it's safer;
						continue;
					}
					else
					{
						pointA = GetGravityPoint(gamePhase, triangle.A, isLeftSide);
						pointB = GetGravityPoint(gamePhase, triangle.B, isLeftSide);
						pointC = GetGravityPoint(gamePhase, triangle.C, isLeftSide);
						if (JalbeVio.Matht.IsInTriangle(gravityPoint, pointA, pointB, pointC))	//it worked, so we have it
						{
							m_LastTriangle = triangle;
							m_LastTriangle.Initialise(pointA, pointB, pointC);
							break;
						}
					}
				}
			}

			if (m_LastTriangle != null)
			{
				SetONDebug(m_LastTriangle.A);
				SetONDebug(m_LastTriangle.B);
				SetONDebug(m_LastTriangle.C);
			}

			// Null when the point lies in no triangle.
			return m_LastTriangle;
		}
		
		private Formation BlendFormations(Formation formA, Formation formB, Formation formC, Vector2 gravityPoint, Triangle triangle)
		{
			// Starts from a copy of the corner formation with the largest weight, so its
			// non-positional fields win; a tie for the largest weight falls through to formC.
			Formation formation = null;
			Vector3 factors = triangle.GetFactors(gravityPoint);
			if (factors.x > factors.y && factors.x > factors.z)
			{
				formation = new Formation(formA);
			}
			else if (factors.y > factors.x && factors.y > factors.z)
			{
				formation = new Formation(formB);
			}
			else
			{
				formation = new Formation(formC);
			}

			// Players are paired by index across the three formations, so the corner formations
			// must list the same players in the same order, each with at least as many entries as
			// the copied one.
			for (Int32 i = 0; i < formation.Players.Count; ++i)
			{
				// Starts from formA's entry, but IsBallHolderAtStart and Post are then taken from
				// the dominant copy, so only the three positions are blended.
				Formation.SPlayer player = formA.Players[i];
				player.RelativePosition = Blend(gravityPoint, formA.Players[i].RelativePosition, formB.Players[i].RelativePosition, formC.Players[i].RelativePosition, factors, triangle);
				player.FieldPositionLeft = Blend(gravityPoint, formA.Players[i].FieldPositionLeft, formB.Players[i].FieldPositionLeft, formC.Players[i].FieldPositionLeft, factors, triangle);
				player.FieldPositionRight = Blend(gravityPoint, formA.Players[i].FieldPositionRight, formB.Players[i].FieldPositionRight, formC.Players[i].FieldPositionRight, factors, triangle);
				player.IsBallHolderAtStart = formation.Players[i].IsBallHolderAtStart;
				player.Post = formation.Players[i].Post;
				formation.Players[i] = player;
			}

			return formation;
		}

		private Vector2 Blend(Vector2 gravityPoint, Vector2 formA, Vector2 formB, Vector2 formC, Vector3 factors, Triangle triangle)
		{
			// Adds to the actual position each corner formation's offset from its own gravity
			// point, weighted by the factors. At corner A the factors are (1, 0, 0), so the result
			// is P + (formA - PointA) = formA and that corner's formation comes back unchanged; at
			// the midpoint of AB the result is P plus the average of the A and B offsets.
			return gravityPoint
				+ (formA - triangle.PointA) * factors.x
				+ (formB - triangle.PointB) * factors.y
				+ (formC - triangle.PointC) * factors.z;
		}

		private bool FindTriangleFormation(Constants.Game.EGameMode gameMode, Constants.Game.EGamePhase gamePhase, Constants.Game.ETeam team, Vector2 gravityPoint, bool isLeftSide, out Formation formation)
		{
			// The caller gets false and a null formation if no triangle contains the point or if
			// any corner has no matching formation.
			Triangle triangle = GetTriangle(gamePhase, gravityPoint, isLeftSide);
			if (triangle != null)
			{
				// Each corner is matched by its gravity point id under the wildcard rules of the
				// private FindMatchingFormation, so a formation with no specific gravity point can
				// stand in for a corner.
				Formation formA = FindMatchingFormation(gameMode, gamePhase, team, triangle.A);
				Formation formB = FindMatchingFormation(gameMode, gamePhase, team, triangle.B);
				Formation formC = FindMatchingFormation(gameMode, gamePhase, team, triangle.C);
				if (formA == null || formB == null || formC == null)
				{
					formation = null;
					return false;
				}
				formation = BlendFormations(formA, formB, formC, gravityPoint, triangle);
				return true;
			}

			formation = null;
			return false;
		}

		private bool FindOneWayFormation(Constants.Game.EGameMode gameMode, Constants.Game.EGamePhase gamePhase, Constants.Game.ETeam team, out Formation formation)
		{
			// EGravityPoint.Count as the query means any gravity point, so the result is the best
			// phase and team match regardless of position.
			formation = FindMatchingFormation(gameMode, gamePhase, team, Constants.Game.EGravityPoint.Count);
			if (formation != null)
			{
				return true;
			}

			return false;
		}
		
		//gamePhase
		//gravityPoint (x , y, not x, not y)
		public void SetGravityPoint(Constants.Game.EGamePhase gamePhase, Constants.Game.EGravityPoint gravityPoint, Vector4 position)
		{
			// Phases at or beyond Count are ignored. The caller supplies all four components, so z
			// and w must follow the (1-x, 1-y) convention in the same coordinate space, or
			// right-side lookups will not mirror left-side ones.
			if (gamePhase < Constants.Game.EGamePhase.Count)
			{
				m_GravityPoints[(int)gamePhase, (int)gravityPoint] = position;
			}
		}
		
		//gamePhase
		//gravityPoint (x , y)
		public void SetGravityPoint(Constants.Game.EGamePhase gamePhase, Constants.Game.EGravityPoint gravityPoint, Vector2 position)
		{
			if (gamePhase < Constants.Game.EGamePhase.Count)
			{
				// Stores the mirrored coordinates next to the point: (0.17, 0.2) becomes (0.17,
				// 0.2, 0.83, 0.8).
				m_GravityPoints[(int)gamePhase, (int)gravityPoint] = new Vector4(position.x, position.y, 1-position.x, 1-position.y);
			}
		}

		//gamePhase
		//gravityPoint (x , y, not x, not y)
		public Vector4 GetGravityPoint(Constants.Game.EGamePhase gamePhase, Constants.Game.EGravityPoint gravityPoint)
		{
			if (gamePhase < Constants.Game.EGamePhase.Count)
			{
				return m_GravityPoints[(int)gamePhase, (int)gravityPoint];
			}
			// A phase out of range yields all zeros instead of throwing.
			return Vector4.zero;
		}
		
		//gamePhase
		//gravityPoint (x , y), corrected with the field side (isLeftSide)
		public Vector2 GetGravityPoint(Constants.Game.EGamePhase gamePhase, Constants.Game.EGravityPoint gravityPoint, bool leftside)
		{
			if (gamePhase < Constants.Game.EGamePhase.Count)
			{
				Vector2 vct = Vector3.zero;
				// The left side reads (x, y) and the right side reads (z, w). That is the point
				// flipped in both axes, which is a reflection through the field centre, so a team
				// on the right uses the same layout turned around.
				if (leftside)
				{
					vct.x = GetGravityPoint(gamePhase, gravityPoint).x;
					vct.y = GetGravityPoint(gamePhase, gravityPoint).y;
				}
				else
				{
					vct.x = GetGravityPoint(gamePhase, gravityPoint).z;
					vct.y = GetGravityPoint(gamePhase, gravityPoint).w;
				}
				return vct;
			}
			return Vector2.zero;
		}

		//Add a formation in gameMode Indexed list
		public void AddFormation(Constants.Game.EGameMode gameMode, Formation formation)
		{
			// Duplicates are allowed: nothing checks whether a formation with the same phase,
			// point and team is already in the list.
			m_Formations[(int)gameMode].Add(formation);
		}

		//Remove a formation in gameMode Indexed list
		public void RemoveFormation(Constants.Game.EGameMode gameMode, Formation formation)
		{
			// List.Remove drops only the first entry equal to formation.
			m_Formations[(int)gameMode].Remove(formation);
		}

		public Formation FindMatchingFormation(Constants.Game.EGameMode gameMode, Constants.Game.EGamePhase gamePhase, Constants.Game.ETeam team)
		{
			// Passing EGravityPoint.Count as the query point makes the gravity point filter accept
			// every formation.
			return FindMatchingFormation(gameMode, gamePhase, team, Constants.Game.EGravityPoint.Count);
		}

		//WILL PICK THE FORMATION MATCHING PASSED ARGUMENT
		//e.g. Gravity point = Pt1X2?
		//Find among 5v5 list the closest formation 
		public Formation FindMatchingFormation(Constants.Game.EGameMode gameMode, Constants.Game.EGamePhase gamePhase, Constants.Game.ETeam team, Vector2 gravityPoint, bool isLeftSide)
		{
			if (gamePhase < Constants.Game.EGamePhase.Count)
			{
				// Primes the triangle cache, so the GetTriangle call inside FindTriangleFormation
				// finds the same triangle on its first test.
				GetTriangle(gamePhase, gravityPoint, isLeftSide);
				Formation formation = null;
				if (FindTriangleFormation(gameMode, gamePhase, team, gravityPoint, isLeftSide, out formation))
				{
					return formation;
				}
			}
			// Falls back to the best match that ignores position if the phase is out of range, no
			// triangle holds the point, or a corner has no formation.
			return FindMatchingFormation(gameMode, gamePhase, team);
		}
		
		//NO CHECK !!
		//Find a formation given gamePhase, gravityPoint and team
		public Formation FindFormation(Constants.Game.EGameMode gameMode, Constants.Game.EGamePhase gamePhase, Constants.Game.ETeam team, Constants.Game.EGravityPoint gravityPoint)
		{
			List<Formation> formations = m_Formations[(int)gameMode];
			for (int i = 0; i < formations.Count; ++i)
			{
				var formation = formations[i];
				// Exact match on phase, gravity point and team, with no wildcards; the first match
				// in list order wins, and the method returns null if none matches.
				if (formation.GamePhase == gamePhase && formation.GravityPoint == gravityPoint && formation.Team == team)
				{
					return formations[i];
				}
			}
			return null;
		}
		
		//Find the formation that correpsonds the most with argument
		//WILL PICK THE FORMATION MATCHING PASSED ARGUMENT
		//e.g. Gravity point = Pt1X2?
		//Find among 5v5 list the closest formation 
		private Formation FindMatchingFormation(Constants.Game.EGameMode gameMode, Constants.Game.EGamePhase gamePhase, Constants.Game.ETeam team, Constants.Game.EGravityPoint gravityPoint)
		{
			List<Formation> formations = m_Formations[(int)gameMode];
			List<Formation> matchingFormations = new List<Formation>();
			for (int i = 0; i < formations.Count; ++i)
			{
				bool isMatching = true;
				var formation = formations[i];
				// A formation passes only if each of its fields equals the query or is a wildcard:
				// EGamePhase.Default, EGravityPoint.Count and ETeam.Count on the formation side,
				// plus EGravityPoint.Count on the query side.
				isMatching = formation.GamePhase == Constants.Game.EGamePhase.Default
					|| formation.GamePhase == gamePhase;
				if (!isMatching)
				{
					continue;
				}
				isMatching = formation.GravityPoint == Constants.Game.EGravityPoint.Count
					|| formation.GravityPoint == gravityPoint
					|| gravityPoint == Constants.Game.EGravityPoint.Count;
				if (!isMatching)
				{
					continue;
				}
				isMatching = formation.Team == Constants.Game.ETeam.Count
					|| formation.Team == team;
				if (!isMatching)
				{
					continue;
				}

				matchingFormations.Add(formation);
			}

			if (matchingFormations.Count > 0)
			{
				// Each candidate scores one point per exact equality, and the highest score wins.
				// The strict comparison keeps the earliest candidate on ties, and if every score
				// is 0 the first one is returned. Example: querying (Attack, Pt2X1, team T)
				// against (Default, Count, Count) with score 0 and (Attack, Count, T) with score 2
				// picks the second.
				Int32 bestMatchIndex = 0;
				Int32 bestMatchAmount = 0;
				for (int i = 0; i < matchingFormations.Count; ++i)
				{
					int matchingAmount = 0;
					var formation = matchingFormations[i];
					if (formation.GamePhase == gamePhase)
					{
						++matchingAmount;
					}
					if (formation.GravityPoint == gravityPoint)
					{
						++matchingAmount;
					}
					if (formation.Team == team)
					{
						++matchingAmount;
					}
					if (matchingAmount > bestMatchAmount)
					{
						bestMatchAmount = matchingAmount;
						bestMatchIndex = i;
					}
				}

				return matchingFormations[bestMatchIndex];
			}
			
			// Null when no formation in this mode passes the filter.
			return null;
		}

		//Return a formation list
		private List<Formation> GetFormations(Constants.Game.EGameMode gameMode)
		{
			return m_Formations[(int)gameMode];
		}

		public void SaveAsXML()
		{
			//Create string file
			var stringWriter = new StringWriter();
			var xmlDocument = new XmlDocument();
			
			//Create root node
			XmlNode rootNode = xmlDocument.CreateElement(c_ExportFileName);
			xmlDocument.AppendChild(rootNode);
			
			//Create gravity points node
			XmlNode gravityNode = xmlDocument.CreateElement("GravityPoints");
			rootNode.AppendChild(gravityNode);
			
			for (var i = 0; i < (int)Constants.Game.EGamePhase.Count; ++i)
			{
				XmlNode gamePhaseNode = xmlDocument.CreateElement(((Constants.Game.EGamePhase)i).ToString());
				gravityNode.AppendChild(gamePhaseNode);
				// Only the points with enum values 3 to 8 are written, and only their x and y, not
				// the mirrored z and w.
				for (var j = 3; j < 9; ++j)
				{
					XmlNode pointNode = xmlDocument.CreateElement("Point");	
					gamePhaseNode.AppendChild(pointNode);
					//name
					pointNode.Attributes.Append(xmlDocument.CreateAttribute("Name")).Value = ((Constants.Game.EGravityPoint)j).ToString();
					//position
					pointNode.Attributes.Append(xmlDocument.CreateAttribute("X")).Value = m_GravityPoints[i, j].x.ToString(System.Globalization.CultureInfo.InvariantCulture);
					// Values are written as currently stored, so after TransformPositions they are
					// field coordinates rather than unit ones. InvariantCulture keeps '.' as the
					// decimal separator on any locale.
					pointNode.Attributes.Append(xmlDocument.CreateAttribute("Y")).Value = m_GravityPoints[i, j].y.ToString(System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			
			// Writes one GameMode element per slot, including empty ones, named by casting the
			// index to EGameMode; each formation appends its own nodes under it.
			for (var i = 0; i < m_Formations.Length; ++i)
			{
				//Create current type node
				XmlNode node = xmlDocument.CreateElement("GameMode");
				rootNode.AppendChild(node);
				node.Attributes.Append(xmlDocument.CreateAttribute("Type")).Value = ((Constants.Game.EGameMode)i).ToString();
				
				List<Formation> formations = m_Formations[i];
				for (var j = 0; j < formations.Count; ++j)
				{
					//Save each player data as node
					formations[j].SaveAsXML(xmlDocument, node);
				}
			}

			// The document is built in memory and handed to SaveFile as one string, to be written
			// under Application.dataPath.
			xmlDocument.Save(stringWriter);
			JalbeVio.Data.IO.SaveFile(Application.dataPath + c_ExportFilePath, c_ExportFileName + ".xml", stringWriter.ToString());
			stringWriter.Dispose();
		}
		
		//Transform all position field from save format (local to prefab, local to window ) to ingame
		public void TransformPositions(Constants.Game.EGameMode gameMode, Vector2 fieldBottomLeftCorner, Vector2 fieldSize)
		{
			// Only this game mode's formations are converted, but the gravity points are shared by
			// every mode and rewritten in place, so each call scales and offsets all of them
			// again.
			List<Formation> formations = m_Formations[(int)gameMode];
			for (var i = 0; i < formations.Count; ++i)
			{
				formations[i].TransformPosition(fieldBottomLeftCorner, fieldSize);
			}

			for (Int32 i = 0; i < (int)Constants.Game.EGamePhase.Count; ++i)
			{
				for (Int32 j = 0; j < (int)Constants.Game.EGravityPoint.Count; ++j)
				{
					// x and z are scaled by the width and y and w by the height, then all are
					// shifted by the corner, which keeps z and w as the reflection through the
					// field centre. Example: corner (-10, -5) and size (20, 10) turn (0.17, 0.2,
					// 0.83, 0.8) into (-6.6, -3, 6.6, 3).
					Vector4 gravityPoint = m_GravityPoints[i, j];
					gravityPoint.x *= fieldSize.x;
					gravityPoint.z *= fieldSize.x;
					gravityPoint.y *= fieldSize.y;
					gravityPoint.w *= fieldSize.y;
					gravityPoint.x += fieldBottomLeftCorner.x;
					gravityPoint.z += fieldBottomLeftCorner.x;
					gravityPoint.y += fieldBottomLeftCorner.y;
					gravityPoint.w += fieldBottomLeftCorner.y;
					m_GravityPoints[i,j] = gravityPoint;
					CreateDebug(gravityPoint, j);
				}
			}
		}

		private void CreateDebug(Vector2 point, Int32 gravityPoint)
		{
		}
		private void ClearDebug()
		{
		}

		private void SetONDebug(Constants.Game.EGravityPoint point)
		{
		}

		#region Callbacks
		public override void Initialize ()
		{
		}
		
		public override void Shutdown ()
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Exposes the live list and its shared Triangle objects, whose cached corner points change
		/// on every lookup.
		/// </summary>
		public List<Triangle> Triangles {get { return m_Triangles; }}
		#endregion

		/// <summary>
		/// Builds a new FormationReader on each call and returns the table it exposes.
		/// </summary>
		public static FormationTable CreateFormationTable()
		{
			FormationReader formationReader = new FormationReader();
			return formationReader.FormationTable;
		}
	}
}
