using System;
using System.Collections;
using UnityEngine;

namespace AStar {
    /// <summary>
    /// A* search where both step cost and heuristic are straight-line distance. Each call replaces
    /// both static lists.
    /// </summary>
    public class AStar {
        public static NodeSort closedList;
        public static NodeSort openList;

        private static float HeuristicEstimateCost(Node curNode, Node goalNode) {
            return (goalNode.position - curNode.position).magnitude;
        }

        /// <summary>
        /// Returns the nodes from start to goal inclusive, or null. G, H and parent are written
        /// onto the nodes themselves.
        /// </summary>
        public static ArrayList FindPath(Node start, Node goal) {
            // create query list
            openList = new NodeSort();
            // constract the beginning of the list, put the start point into query list
            openList.Push(start);
            // set the see guess value to zero
            start.G_Cost = 0.0f;
            // the path ends at start, whatever parent an earlier search gave it
            start.parent = null;
            // set H guess value as the whole distance value
            start.H_Cost = HeuristicEstimateCost(start, goal);
            closedList = new NodeSort();
            Node node = null;

            // execute while the query list no empty.
            while (openList.Length != 0) 
            {
                // when queue has values, extract the first value of current queried node (the first one is the closest)
                node = openList.First();
                
                // put cost node into close node list
                closedList.Push(node);
                
                // remove cost node from query list
                openList.Remove(node);
                
                // if find the end position, return the last path
                if (node.position == goal.position) {
                    // Goal match uses Vector3 ==, which Unity treats as approximate equality.
                    return CalculatePath(node);
                }
                
                // get all the nodes adjacent to the cost query node
                ArrayList neighbours = new ArrayList();
                NodeManager.instance.GetNeighbours(node, neighbours);
                // ReSharper disable once ForCanBeConvertedToForeach
                for (int i = 0; i < neighbours.Count; i++) {
                    var neighbour = (Node) neighbours[i];

                    if (!closedList.Contains(neighbour)) {
                        if (!openList.Contains(neighbour)) {
                            // The step cost is the distance between the two nodes.
                            float cost = HeuristicEstimateCost(node, neighbour);
                            float G = node.G_Cost + cost;
                            float H = HeuristicEstimateCost(neighbour, goal);
                            neighbour.G_Cost = G;
                            neighbour.parent = node;
                            neighbour.H_Cost = H;
                            openList.Push(neighbour);
                        }
                        else {
                            float cost = HeuristicEstimateCost(node, neighbour);
                            float G = node.G_Cost + cost;
                            // A cheaper route re-parents the neighbour. H is left as it is because
                            // it depends only on position.
                            if (neighbour.G_Cost > G) {
                                neighbour.G_Cost = G;
                                neighbour.parent = node;
                            }
                        }
                    }
                }
            }

            // Reached once the open list runs out; node is then the last node closed, and start is
            // always pushed, so node is never null here.
            if (node.position != goal.position) {
                return null;
            }

            return CalculatePath(node);
        }

        /// <summary>
        /// Follows parent links back to a node with no parent, then reverses so start comes first.
        /// </summary>
        private static ArrayList CalculatePath(Node node) {
            var list = new ArrayList();
            while (node != null) {
                list.Add(node);
                node = node.parent;
            }

            list.Reverse();
            return list;
        }
    }

    public class Node : IComparable {
        public float G_Cost;
        public float H_Cost;
        public bool isObstacle;
        public Node parent;

        public Vector3 position;

        public Node() {
            G_Cost = 0.0f;
            H_Cost = 0.0f;
            isObstacle = false;
            parent = null;
        }

        public Node(Vector3 pos) {
            G_Cost = 0.0f;
            H_Cost = 0.0f;
            isObstacle = false;
            parent = null;
            position = pos;
        }

        public void MarkAsObstacle() {
            isObstacle = true;
        }

        /// <summary>
        /// Orders by G+H. It never returns 0, so a tie ranks this node after the other. A non-Node
        /// argument throws on the cast.
        /// </summary>
        public int CompareTo(object obj) {
            var node = (Node) obj;
            if (G_Cost + H_Cost < node.G_Cost + node.H_Cost) {
                return -1;
            }

            return 1;
        }
    }
}
