/*
 * Extension methods on Node that read and change its 16 link slots. Each slot's Link points
 * through Pair to the matching Link on the neighbour, whose Parent is that neighbour and whose ID
 * is its slot. The path walkers turn a NetPath into a node one step at a time and stop at the
 * first free slot; Map builds its operations on them.
 */
namespace Tormeno.Net.Map
{
    public static class NodeStuff
    {
        public static bool isFreeDirection(this Node self, int dirID)
        {
            return self[dirID].Pair == null;
        }

        public static bool isLinked(this Node self, Node node)
        {
            return self.findCommonDirection(node) != -1;
        }

        public static bool isLinked(this Node self)
        {
            for (int i = 0; i < 16; i++)
                if (self[i].Pair != null) return true;
            return false;
        }

        public static int getLinkCount(this Node self)
        {
            int count = 0;
            for (int i = 0; i < 16; i++)
                if (self[i].Pair != null) count++;
            return count;
        }

        public static int getOppositeDirection(this Node self, int dir) { return self[dir].Pair == null ? -1 : self[dir].Pair.ID; }
        /// <summary>
        /// True only when the slot is linked and the neighbour's Link points back to this node.
        /// </summary>
        public static bool isMutualLinked(this Node self, int dir)
        {
            Link link = self[dir];
            if (link.Pair == null) return false;
            if (link.Pair.Pair==null) return false;
            if (link.Pair.Pair.Parent != self) return false;
            return true;
        }

        /// <summary>
        /// Sets both Pair fields so the link is symmetric; it does not check that either slot is
        /// free, so callers check first.
        /// </summary>
        public static void link(this Node self, int directionID, Node linkedNode, int linkedNodeDirectionID)
        {
            self[directionID].Pair = linkedNode[linkedNodeDirectionID];
            linkedNode[linkedNodeDirectionID].Pair = self[directionID];
        }

        public static bool unlink(this Node self, Node node)
        {
            int dir = self.findCommonDirection(node);
            if (dir < 0) return false;
            // The neighbour's side is cleared first, because self's Pair is needed to find that
            // slot.
            node[self[dir].Pair.ID].Pair = null;
            self[dir].Pair = null;
            return true;
        }

        public static bool unlink(this Node self, int directionID)
        {
            Node node = self.getNode(directionID);
            if (node == null) return false;
            node[self[directionID].Pair.ID].Pair = null;
            self[directionID].Pair = null;
            return true;
        }

        /// <summary>
        /// A free slot reads as int.MaxValue, the same value as an unreachable neighbour.
        /// </summary>
        public static int getWeight(this Node self, int dirID)
        {
            Link link = self[dirID].Pair;
            return link == null ? int.MaxValue : link.Parent.Weight;
        }

        public static Node getNode(this Node self, int dirID)
        {
            Link link = self[dirID].Pair;
            return link == null ? null : link.Parent;
        }

        public static Node getNode(this Node self, NetPath path)
        {
            Node current_node = self;
            for (int i = 0; i < path.Length; i++)
            {
                current_node = current_node.getNode(path[i]);
                if (current_node == null) return null;
            }
            return current_node;
        }

        /// <summary>
        /// Returns the deepest node reached before a free slot, or self when the first step is
        /// free.
        /// </summary>
        public static Node getNearestNode(this Node self, NetPath path)
        {
            Node current_node = self;
            Node recode_node = self;
            for (int i = 0; i < path.Length; i++)
            {
                current_node = current_node.getNode(path[i]);
                if (current_node == null) return recode_node;
                recode_node = current_node;
            }
            return recode_node;
        }

        /// <summary>
        /// Returns the slot on the node at p that leads back to the node one step earlier, or -1
        /// for an empty or unresolvable path.
        /// </summary>
        public static int getUpDirection(this Node self, NetPath p)
        {
            if (p.Length == 0) return -1;
            Node parent = self.getLastNode(p);
            if(parent==null) return -1;
            return parent.getOppositeDirection(p.Back);
        }

        /// <summary>
        /// Walks every step but the last, returning the node the last step starts from; paths of
        /// length 0 or 1 both give self.
        /// </summary>
        public static Node getLastNode(this Node self, NetPath path)
        {
            Node current_node = self;
            for (int i = 0, len = path.Length - 1; i < len; i++)
            {
                current_node = current_node.getNode(path[i]);
                if (current_node == null) return null;
            }
            return current_node;
        }

        /// <summary>
        /// Returns the lowest slot linked to node, or -1 when the two are not linked.
        /// </summary>
        public static int findCommonDirection(this Node self, Node node)
        {
            for (int i = 0; i < 16; i++)
                if (self[i].Pair != null && self[i].Pair.Parent == node) return i;
            return -1;
        }

        /// <summary>
        /// Turns a forward path into the reverse route by prepending the neighbour's slot back at
        /// each step. Self by slot 2 to A, then slot 7 to B, with A's slot back being 4 and B's
        /// being 1, gives 1, 4, leading from B to self; null if a step is free.
        /// </summary>
        public static NetPath f2bPath(this Node self, NetPath fp)
        {
            NetPath recode_path = new NetPath();
            Node current_node = self;
            for (int i=0; i < fp.Length; i++)
            {
                var len = fp[i];
                var next_node = current_node.getNode(len);
                if (next_node == null) return null;
                recode_path.push_front(current_node[len].Pair.ID);
                current_node = next_node;
            }
            return recode_path;
        }

        /// <summary>
        /// Walks a back path from its first step to its last, starting at self, and returns the
        /// forward path that leads back to self.
        /// </summary>
        public static NetPath b2fPath(this Node self, NetPath bp)
        {
            NetPath recode_path = new NetPath();
            Node current_node = self;
            for (int i = 0; i < bp.Length; i++)
            {
                var len = bp[i];
                var next_node = current_node.getNode(len);
                if (next_node == null) return null;
                recode_path.push_front(current_node[len].Pair.ID);
                current_node = next_node;
            }
            return recode_path;
        }
    }
}
