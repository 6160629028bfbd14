using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using System.Collections;

namespace torneTec.PlatformManagement.Platforms
{
    /// <summary>
    /// MPTopologyNode: A single Hardware Node for MPPlatform gigalink Topology.
    /// An Hardwarenode consists of itself (int) and a list of connected Neighbours (ints)
    /// </summary>
    class MPTopologyNode
    {
        /// <summary>
        /// Neighbour serials in link order; a position's index is later shown as the link number,
        /// and 0 marks an unconnected link.
        /// </summary>
        List<int> neighbours;           // Neighbours of hardware
        /// <summary>
        /// Back reference so the search can look up neighbours by serial in the graph's member
        /// table.
        /// </summary>
        MPTopologyGraph graph;			// Topology graph - needed to follow the connection
        int node;						// Node contains hardware addresss
        bool visited;					// For DFS: node already visited?

        /// <summary>
        /// MPTopologyNode: constructor
        /// </summary>
        /// <param name="serialNumber">Serial number of hardware</param>
        /// <param name="NodeNeighbours">List of gigalink connected hardwares</param>
        /// <param name="Graph">Topology graph, needed to follow the linked connections</param>
        public MPTopologyNode(int serialNumber, IEnumerable<int> NodeNeighbours, MPTopologyGraph Graph)
        {
            node = serialNumber;
            neighbours = new List<int>(NodeNeighbours);
            graph = Graph;
            visited = false;
        }

        /// <summary>
        /// MPTopologyNode: DFS visited
        /// </summary>
        public bool Visited
        {
            get
            {
                return visited;
            }
            set
            {
                visited = value;
            }
        }

        /// <summary>
        /// MPTopologyNode: follow connection
        /// </summary>
        public List<int> Neighbours
        {
            get
            {
                return neighbours;
            }
        }

        /// <summary>
        /// MPTopologyNode: current hardware node
        /// </summary>
        public int Node
        {
            get
            {
                return node;
            }
            set
            {
                node = value;
            }
        }

        /// <summary>
        /// Depth-first walk from this node that marks every reachable member as visited. It returns
        /// true if any link leads to a serial that is not a member. A link that is not wired both
        /// ways is only traced and does not change the result.
        /// </summary>
        public bool PerformDFS()
        {
            bool anyNonMembers = false;
            Visited = true;

            foreach (int x in Neighbours)
            {
                // Serial 0 is an unconnected link and is ignored.
                if (x != 0)
                {
                    if (graph.Members.ContainsKey(x))
                    {
                        // Already visited nodes are not entered again, so a cycle in the wiring
                        // still ends the walk.
                        if (!graph.Members[x].Visited)  // When visited stop - 'cycle' in graph is okay, loops in configation NOT
                        {
                            anyNonMembers |= graph.Members[x].PerformDFS();
                        }
                        // Runs for visited neighbours too, so every link from this node is checked
                        // for its reverse link.
                        if (!graph.Members[x].Neighbours.Contains(this.Node))
                        {
                            string errorMessage = string.Format("[MPPlatform] Gigalink error: {0} is connected to {1}, but {1} is not connected to {0}", Node.ToString(), x.ToString());
                            System.Diagnostics.Trace.WriteLine(errorMessage);
                        }
                    }
                    else
                    {
                        // The neighbour is outside the member set. The walk does not follow it but
                        // reports it to the caller.
                        anyNonMembers = true;
                    }
                }
            }
            return (anyNonMembers);
        }
    }
}
