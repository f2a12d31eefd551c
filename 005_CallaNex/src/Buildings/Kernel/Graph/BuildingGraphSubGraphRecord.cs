/*
 * Wraps a single-edge subgraph record for building division nodes and classifies it by the
 * Division of its start and end nodes. The classifiers differ when IsCompleteSubGraph is false:
 * IsCorner then answers false, while IsBothEnd, IsEnd and IsStartNodeEndDivision answer true.
 */
using CallaNex.Buildings.Kernel.Enums;
using NextDesignerMathematics.GraphTheory;
using System.Collections.Generic;


namespace CallaNex.Buildings.Kernel.Graph
{
    public class BuildingGraphSubGraphRecord<TNode, TEdgeData> : SubGraphRecord<TNode, TEdgeData> where TNode : BuildingDivisionNode
    {
        public BuildingGraphSubGraphRecord(Edge<TEdgeData> edge, TNode startNode, TNode endNode) : base (edge, startNode, endNode)
        {
        }

        /// <summary>
        /// True only for a complete record in which at least one of the two nodes is a Corner.
        /// </summary>
        public bool IsCorner()
        {
            if (IsCompleteSubGraph())
            {
                if(startNode.Division == DivisionType.Corner || endNode.Division == DivisionType.Corner)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both nodes must be End or EndSun; a mixed pair, e.g. End at the start and EndSun at the
        /// end, still counts.
        /// </summary>
        public bool IsBothEnd()
        {
            if (!IsCompleteSubGraph())
            {
                return true;
            }

            if (startNode.Division == DivisionType.End || startNode.Division == DivisionType.EndSun)
            {
                if (endNode.Division == DivisionType.End || endNode.Division == DivisionType.EndSun)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One End or EndSun node on either side is enough, so a Corner–End record answers true
        /// here but false in IsBothEnd.
        /// </summary>
        public bool IsEnd()
        {
            if (!IsCompleteSubGraph())
            {
                return true;
            }

            if (startNode.Division == DivisionType.End || endNode.Division == DivisionType.End)
            {
                return true;
            }

            if (startNode.Division == DivisionType.EndSun || endNode.Division == DivisionType.EndSun)
            {
                return true;
            }
            return false;
        }

        public bool IsStartNodeEndDivision()
        {
            if (!IsCompleteSubGraph())
            {
                return true;
            }

            if (startNode.Division == DivisionType.End)
            {
                return true;
            }
            if (startNode.Division == DivisionType.EndSun)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns zero, one or two nodes, start node first, with each node compared with
        /// divisionType on its own.
        /// </summary>
        public List<TNode> GetNodesByType(DivisionType divisionType)
        {
            List<TNode> divisions = new List<TNode>();

            if (startNode.Division == divisionType)
            {
                divisions.Add(startNode);
            }
            if (endNode.Division == divisionType)
            {
                divisions.Add(endNode);
            }

            return divisions;
        }
    }
}
