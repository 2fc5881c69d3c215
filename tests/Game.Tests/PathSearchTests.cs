using System.Collections;
using AStar;
using Xunit;

namespace Game.Tests
{
    public class PathSearchTests : EngineTest
    {
        static Node At(int col, int row) { return NodeManager.instance.nodes[col, row]; }

        static void Grid(int cols, int rows)
        {
            NodeManager.instance.gridCellSize = 50;
            NodeManager.instance.numOfColumns = cols;
            NodeManager.instance.numOfRows = rows;
            NodeManager.instance.CreateNodes();
        }

        [Fact]
        public void AStarFindsTheShortestPathAroundAWallAndNoneThroughAClosedOne()
        {
            // A wall in column 2 leaves only row 4 open: 4 steps across, 4 down and 4 up again.
            Grid(5, 5);
            for (int row = 0; row < 4; row++) At(2, row).isObstacle = true;
            ArrayList path = AStar.AStar.FindPath(At(0, 0), At(4, 0));

            Assert.Equal(13, path.Count);
            Assert.Same(At(0, 0), path[0]);
            Assert.Same(At(4, 0), path[12]);
            for (int i = 1; i < path.Count; i++)
            {
                Node a = (Node)path[i - 1], b = (Node)path[i];
                int cols = NodeManager.instance.GetNodeColumn(a.position) - NodeManager.instance.GetNodeColumn(b.position);
                int rows = NodeManager.instance.GetNodeRow(a.position) - NodeManager.instance.GetNodeRow(b.position);
                Assert.Equal(1, System.Math.Abs(cols) + System.Math.Abs(rows));
                Assert.False(b.isObstacle);
            }

            // A fresh grid forgets the wall; closing the last gap leaves no path.
            Grid(5, 5);
            Assert.Equal(5, AStar.AStar.FindPath(At(0, 0), At(4, 0)).Count);
            for (int row = 0; row < 5; row++) At(2, row).isObstacle = true;
            Assert.Null(AStar.AStar.FindPath(At(0, 0), At(4, 0)));

            // A search from a node an earlier search reached ends at it, not at its old parent.
            Grid(5, 2);
            Assert.Same(At(3, 0), AStar.AStar.FindPath(At(0, 0), At(4, 0))[3]);
            At(3, 0).isObstacle = true;
            Assert.Equal(2, AStar.AStar.FindPath(At(4, 0), At(4, 1)).Count);
        }
    }
}
