using System.Collections;
using UnityEngine;

namespace AStar {
    /// <summary>
    /// The search grid: nodes[column, row], each node at the centre of its cell. Neighbours are
    /// the four adjacent cells that are not obstacles.
    /// </summary>
    public class NodeManager {
        private static NodeManager s_Instance;
        public static NodeManager instance {
            get {
                if (s_Instance == null) {
                    s_Instance = new NodeManager();
                }
                return s_Instance;
            }
        }

        public float gridCellSize = 1.0f;
        public int numOfColumns;
        public int numOfRows;
        public Node[,] nodes;

        /// <summary>
        /// Builds a fresh grid, so costs, parents and obstacles from an earlier search are gone.
        /// </summary>
        public void CreateNodes() {
            nodes = new Node[numOfColumns, numOfRows];
            for (int col = 0; col < numOfColumns; col++) {
                for (int row = 0; row < numOfRows; row++) {
                    nodes[col, row] = new Node(new Vector3((col + 0.5f) * gridCellSize, (row + 0.5f) * gridCellSize, 0.0f));
                }
            }
        }

        public int GetNodeColumn(Vector3 position) {
            return (int)(position.x / gridCellSize);
        }

        public int GetNodeRow(Vector3 position) {
            return (int)(position.y / gridCellSize);
        }

        public void GetNeighbours(Node node, ArrayList neighbours) {
            int col = GetNodeColumn(node.position);
            int row = GetNodeRow(node.position);
            AddNeighbour(col, row - 1, neighbours);
            AddNeighbour(col - 1, row, neighbours);
            AddNeighbour(col + 1, row, neighbours);
            AddNeighbour(col, row + 1, neighbours);
        }

        private void AddNeighbour(int col, int row, ArrayList neighbours) {
            if (col >= 0 && col < numOfColumns && row >= 0 && row < numOfRows && !nodes[col, row].isObstacle) {
                neighbours.Add(nodes[col, row]);
            }
        }
    }

    /// <summary>
    /// A node list kept in Node.CompareTo order (cheapest G+H first); a node joins after those it
    /// ties with. Contains and Remove go by reference.
    /// </summary>
    public class NodeSort {
        private ArrayList nodes = new ArrayList();

        public int Length {
            get { return nodes.Count; }
        }

        public void Push(Node node) {
            int index = 0;
            while (index < nodes.Count && node.CompareTo(nodes[index]) > 0) {
                index++;
            }
            nodes.Insert(index, node);
        }

        public Node First() {
            return nodes.Count > 0 ? (Node)nodes[0] : null;
        }

        public void Remove(Node node) {
            nodes.Remove(node);
        }

        public bool Contains(Node node) {
            return nodes.Contains(node);
        }
    }
}
