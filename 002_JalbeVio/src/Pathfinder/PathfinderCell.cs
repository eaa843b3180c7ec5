/*
 * Holds one grid cell for an A*-style search: its grid position, up to four neighbour links, a
 * parent link and per-reference cost tables keyed by any object. SetCost and SetParent derive the
 * absolute cost from the start by adding the parent's GetCost to this cell's relative cost, so a
 * parent's costs must be set before its children's. GetF adds a Manhattan heuristic to that cost,
 * and GetPossibleNodes yields the linked neighbours. Initialize seeds the default key, and Reset
 * and Shutdown clear search and link state.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace JalbeVio.Pathfinder
{
    public class PathfinderCell : TalreVia
    {
        /// <summary>
        /// The cell this one is reached from; SetCost, SetParent and CostWillBe add its GetCost, so
        /// costs build up along the parent chain.
        /// </summary>
        protected PathfinderCell m_Parent;
        protected IntPair m_GridPos = new IntPair();

        /// <summary>
        /// Indexed by ENeighbourDirection cast to int; empty slots stay null and GetPossibleNodes
        /// skips them.
        /// </summary>
        protected PathfinderCell[] m_Neighbourhood = new PathfinderCell[4];

        //cost for moving from parent
        protected Hashtable m_RelativeCost = new Hashtable();

        // cost from start to this including this cost
        protected Hashtable m_AbsoluteCost = new Hashtable();

        //additional weight (weighs cell during search,cell is not really more expensive)
        protected Hashtable m_AdditionalWeight = new Hashtable();

        //F = G + H
        // G = cost
        // H = heuristics - approximation to the remaining cost
        protected Hashtable m_F = new Hashtable();

        #region Constructor, copy constructor

        //--------------------------------------------------------
        public PathfinderCell() { }

        //--------------------------------------------------------
        public PathfinderCell(PathfinderCell cell)
        {
            // The tables are cloned so that later cost or weight edits on either cell leave the
            // other's tables alone; parent, neighbours and the F table are not carried over, so
            // the copy starts unlinked.
            m_GridPos = cell.m_GridPos;
            m_RelativeCost = (Hashtable)cell.m_RelativeCost.Clone();
            m_AbsoluteCost = (Hashtable)cell.m_AbsoluteCost.Clone();
            m_AdditionalWeight = (Hashtable)cell.m_AdditionalWeight.Clone();
        }

        #endregion Constructor, copy constructor


        #region TalreVia interface

        //--------------------------------------------------------
        public override void Initialize()
        {
            // Seeds the default key that every method falls back to for a null reference, so
            // GetCost and GetRelativeCost can read it without throwing.
            m_AbsoluteCost[""] = m_RelativeCost[""] = m_AdditionalWeight[""] =0;
            // Reset restores the same -1; GetF works out F on demand and does not read this table.
            m_F[""] = -1;
        }

        //--------------------------------------------------------
        public override void Reset()
        {
            base.Reset();
            m_F[""] = -1;
            // With no parent, a later SetCost stores the plain cost as the absolute cost.
            m_Parent = null;
            m_AbsoluteCost = m_RelativeCost;
        }

        //--------------------------------------------------------
        public override void Shutdown()
        {
            // Shutdown must be the last call, since afterwards the array is null and SetNeighbour
            // or GetPossibleNodes would throw.
            for (int i = 0; i < 4; ++i)
                m_Neighbourhood[i] = null;
            m_Neighbourhood = null;

            m_Parent = null;
        }


        #endregion TalreVia interface

        #region Setters And Getters

        //--------------------------------------------------------
        public virtual IntPair GridPos
        {
            set { m_GridPos = value; }
            get { return m_GridPos; }
        }

        //--------------------------------------------------------
        public virtual void SetCost(int cost, Object reference)
        {
            if (reference == null)
                reference = "";

            // Both tables take the raw cost first. With a parent, the absolute cost becomes the
            // parent's GetCost plus it, so a parent at 5 (cost 4, weight 1) and a cost of 3 give
            // 8. That sum is not updated if the parent's cost changes later.
            m_RelativeCost[reference] = cost;
            m_AbsoluteCost[reference] = cost;

            if (m_Parent != null)
            {
                int tmp = m_Parent.GetCost(reference) + (int)m_AbsoluteCost[reference];
                m_AbsoluteCost[reference] = tmp;
            }
        }

        //--------------------------------------------------------
        public virtual int GetCost(Object reference)
        {
           
            if (reference == null)
                reference = "";

            // Throws if the key is missing from the cost table; a missing weight counts as 0, as
            // in GetAdditionalWeight.
            return (int)m_AbsoluteCost[reference] + (m_AdditionalWeight.ContainsKey(reference) ? (int)m_AdditionalWeight[reference] : 0);          
        }

        //--------------------------------------------------------
        public virtual int GetRelativeCost(Object reference)
        {
            if (reference == null)
                reference = "";
            return (int)m_RelativeCost[reference];
        }

        //--------------------------------------------------------
        public virtual int CostWillBe(Object reference)
        {
            if (reference == null)
                reference = "";
            // Previews the cost through the current parent without storing it, adding this cell's
            // weight: parent 5, relative 2 and weight 1 give 8. A cell with no parent, such as the
            // start, yields 0, and a missing relative cost for the key throws.
            if(m_Parent != null)
                return m_Parent.GetCost(reference) + (int)m_RelativeCost[reference] + (m_AdditionalWeight.ContainsKey(reference) ? (int)m_AdditionalWeight[reference] : 0);
            return 0;
            
        }

        // Expected distance from this cell to target in cells
        //--------------------------------------------------------
        public virtual int GetHeuristic(IntPair target)
        {
            int dist = 0;

            // Manhattan distance, matching the four-way neighbourhood: from (1,2) to (4,0) it is 3
            // + 2 = 5.
            dist += Math.Abs(target.A - m_GridPos.A);
            dist += Math.Abs(target.B - m_GridPos.B);

            return dist;
        }

        //--------------------------------------------------------
        public virtual int GetF(IntPair target, object reference)
        {
            // Uses GetCost, so additional weight steers the ordering too: a cost of 8 and a
            // heuristic of 5 give an F of 13.
            int f = GetCost(reference) + GetHeuristic(target);
            return f;
        }

        //--------------------------------------------------------
        public virtual PathfinderCell Parent
        {
            get { return m_Parent; }
        }

        //--------------------------------------------------------
        public virtual void SetParent(PathfinderCell parent)
        {
            m_Parent = parent;
            // Rebuilding from the relative table drops any cost added from an earlier parent
            // before the new parent's is added.
            m_AbsoluteCost = (Hashtable)m_RelativeCost.Clone();//abs. cost from start

            if (m_Parent != null)
            {
                // Sums go into a separate table because assigning into m_AbsoluteCost while
                // enumerating its Keys would invalidate the enumerator and throw.
                Hashtable hash = new Hashtable();
                foreach (object key in m_AbsoluteCost.Keys)
                {
                    // Keys the parent has no absolute cost for keep only the relative cost.
                    if (m_Parent.m_AbsoluteCost.ContainsKey(key))
                    {
                        int tmp = (int)m_AbsoluteCost[key] + m_Parent.GetCost(key);
                        hash.Add(key, tmp);
                    }
                }

                foreach (object key in hash.Keys)
                    m_AbsoluteCost[key] = hash[key];
            }
        }

        //--------------------------------------------------------
        public void SetNeighbour(PathfinderCell neighbour, ENeighbourDirection dir)
        {
            m_Neighbourhood[(int)dir] = neighbour;
        }

        #endregion Setters And Getters

        #region Other Methods

        // Get all cells to which is possible to move from this square
        //--------------------------------------------------------
        public virtual List<PathfinderCell> GetPossibleNodes(int attempt, Object reference)
        {
            if (reference == null)
                reference = "";
            int i;
            // A new list on each call, in direction order, holding only the non-null neighbours.
            List<PathfinderCell> ret = new List<PathfinderCell>();
            for (i = 0; i < 4; ++i)
            {
                if (m_Neighbourhood[i] != null)
                    ret.Add(m_Neighbourhood[i]);
            }
            return ret;
        }

        //--------------------------------------------------------
        public virtual int GetAdditionalWeight(object reference)
        {
            if (reference == null)
                reference = "";
            // A missing key yields 0 with a logged warning, while GetCost and CostWillBe add 0
            // without logging.
            int ret = 0;
            if (m_AdditionalWeight.ContainsKey(reference))
                ret = (int)m_AdditionalWeight[reference];
            else
                Logger.Log("Warning", "PathfinderCell.GetAdditionalWeight key not found:" + reference);
            return ret;
        }

        //--------------------------------------------------------
        public virtual void SetAdditionalWeight(int weight, object reference)
        {
            if (reference == null)
                reference = "";
            // The weight reaches GetCost, CostWillBe and GetF but leaves the relative cost
            // unchanged; children that already took this cell's GetCost through SetParent or
            // SetCost keep the old sum.
            m_AdditionalWeight[reference] = weight;
        }

        #endregion Other Methods
    }
}
