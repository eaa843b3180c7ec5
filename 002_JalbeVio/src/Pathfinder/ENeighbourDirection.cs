/*
 * Four grid neighbour directions, numbered counterclockwise starting from Right.
 */
using UnityEngine;

namespace JalbeVio.Pathfinder
{
    public enum ENeighbourDirection
    {
        Right = 0,
        Top = 1,
        Left = 2,
        Bot = 3,
    }
}
