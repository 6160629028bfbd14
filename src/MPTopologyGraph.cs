/*
 * Models the gigalink wiring between member processors as a graph keyed by serial number. Each
 * node lists its neighbour serials by port, and 0 marks an unconnected port. PerformDFS clears
 * every visited flag and walks the graph from one member. AllMembersConnected only gives a
 * meaningful answer after PerformDFS has run. GetGridList turns the wiring into processor names
 * for output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace torneTec.PlatformManagement.Platforms
{
    internal class MPTopologyGraph
    {
        /// <summary>
        /// Keyed by serial number. AddMember throws on a duplicate serial, because Dictionary.Add
        /// rejects duplicate keys.
        /// </summary>
        private Dictionary<int, MPTopologyNode> members;
        private GetProcNameFromSerialFunctor ProcNameGetter { get; set; }

        public MPTopologyGraph(GetProcNameFromSerialFunctor procNameGetter)
        {
            this.ProcNameGetter = procNameGetter;
            this.members = new Dictionary<int, MPTopologyNode>();
        }

        public Dictionary<int, MPTopologyNode> Members
        {
            get
            {
                return this.members;
            }
            set
            {
                this.members = value;
            }
        }

        public void AddMember(int serialMember, IEnumerable<int> Neighbours)
        {
            var topologyNode = new MPTopologyNode(serialMember, Neighbours, this);
            Members.Add(serialMember, topologyNode);
        }

        /// <summary>
        /// Start Depth First Search, for connection check
        /// </summary>
        /// <returns>true=any member cannot be reached by this connection configuration</returns>
        public bool PerformDFS()
        {
            // Reset members visited flags
            foreach (MPTopologyNode x in Members.Values)
            {
                x.Visited = false;
            }

            // Throws on an empty graph. The start member is the first entry in dictionary order.
            // The result is true when a reachable node lists a serial that is not a member.
            return Members.First().Value.PerformDFS();
        }

        /// <summary>
        /// Return true, when all members are connected
        /// </summary>
        /// <returns></returns>
        public bool AllMembersConnected()
        {
            foreach (MPTopologyNode x in Members.Values)
            {
                if (!x.Visited) return false;
            }

            return true;
        }

        internal IDictionary<string, IEnumerable<string>> GetGridList()
        {
            var gridList = new Dictionary<string, IEnumerable<string>>();
            foreach (KeyValuePair<int, MPTopologyNode> item in Members)
            {
                // Each port gives "NC" when unconnected, or the neighbour's name followed by ":k",
                // where k is the neighbour's port that links back. For example, with 5 → [7,0] and
                // 7 → [0,5], entry 5 becomes [name(7)+":1", "NC"]. Two serials that map to the
                // same name make Add throw.
                gridList.Add(this.ProcNameGetter(item.Key), item.Value.Neighbours.ConvertAll(
                    ((x) =>
                    {
                        if (x == 0)
                        {
                            return "NC";
                        }
                        string linkNr = string.Empty;
                        // A neighbour that is not a member, or that does not link back, gets its
                        // name with no port suffix.
                        if (this.members.ContainsKey(x) && (null != this.members[x]))
                        {
                            var neighbour = this.members[x];
                            if (neighbour.Neighbours.Contains(item.Key)) // if a member is not connected, the members node can be null
                            {
                                int connection = neighbour.Neighbours.IndexOf(item.Key);
                                linkNr = string.Format(":{0}", connection);
                            }
                        }
                        return this.ProcNameGetter(x) + linkNr;
                    })));
            }
            return gridList;
        }

    }
}
