/*
 * Keeps a graph of nodes under a fixed root, where each node has 16 direction slots and a link
 * pairs one slot on each of two nodes; nodes are addressed by a NetPath, the directions taken from
 * the root. Every node in the graph sits in one set, and each change notifies the nodes involved
 * through onPlaced, onLink, onUnlink and onDroped. After a cut, a breadth-first weight pass from
 * the root finds and drops nodes that can no longer be reached. findPath reuses the same Weight
 * field.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Map
{
    public class Map<T> where T : Node
    {
        private Func<T> factory;
        /// <summary>
        /// Every node in the map, root included; the sweep for cut-off nodes scans it.
        /// </summary>
        private HashSet<T> nodes = new HashSet<T>();

        public Map(Func<T> node_factory)
        {
            factory  = node_factory;
            RootNode = node_factory();
            nodes.Add(RootNode);
            RootNode.onPlaced();
        }

        public Map(T root_node)
        {
            factory  = null;
            RootNode = root_node;
            nodes.Add(RootNode);
            RootNode.onPlaced();
        }
        public T RootNode { get; private set; }
        public IEnumerable<T> getAllNode() { return nodes; }

        public T getNode(NetPath path) { return NodeStuff.getNode(RootNode, path) as T; }
        public T getNearestNode(NetPath path) { return NodeStuff.getNearestNode(RootNode, path) as T; }

        /// <summary>
        /// Returns the longest prefix of path that can be walked from the root; if the second of 3
        /// steps hits a free slot, only the first step is returned.
        /// </summary>
        public NetPath getNearestPath(NetPath path)
        {
            Node curr_node = RootNode;
            NetPath recode_path = new NetPath();
            for (int i = 0; i < path.Length; i++)
            {
                curr_node = curr_node.getNode(path[i]);
                if (curr_node == null) break;
                recode_path.push_back(path[i]);
            }
            return recode_path;
        }

        /// <summary>
        /// Returns a copy of the path stored on the node when it was added, so any route that
        /// reaches that node collapses to it; null if p does not resolve.
        /// </summary>
        public NetPath simplifyPath(NetPath p)
        {
            Node node = NodeStuff.getNode(RootNode, p);
            if (node == null) return null;
            return new NetPath(node.Path);
        }

        /// <summary>
        /// The last step of the path is the parent's direction toward the new node; backDirectionID
        /// is the new node's direction back to the parent. The factory is called only after the
        /// checks pass; a map built from a root node has none, so null is returned.
        /// </summary>
        public T addNode(NetPath path, int backDirectionID)
        {
            Node parent = NodeStuff.getLastNode(RootNode, path);
            if (parent == null) return null;
            if (path.Length < 1) return null;
            if (!parent.isFreeDirection(path.Back)) return null;
            return addNode(path, factory?.Invoke(), backDirectionID);
        }

        /// <summary>
        /// Path minus its last step must lead to the parent, and the parent's slot for that step
        /// must be free. The node gets its path and onPlaced before the link is made, then both
        /// sides get onLink.
        /// </summary>
        public T addNode(NetPath path, T new_node, int backDirectionID)
        {
            if (new_node == null) return null;
            Node parent = NodeStuff.getLastNode(RootNode, path);
            if (parent == null) return null;
            if (path.Length < 1) return null;
            if (!parent.isFreeDirection(path.Back)) return null;

            new_node.Path.copyFrom(path);
            nodes.Add(new_node);
            new_node.onPlaced();
            NodeStuff.link(parent, path.Back, new_node, backDirectionID);
            parent.onLink(path.Back);
            new_node.onLink(backDirectionID);
            return new_node;
        }

        public bool removeNode(NetPath path)
        {
            Node node = NodeStuff.getNode(RootNode, path);
            if (node == null) return false;
            return removeNode(node as T);
        }

        public bool removeNode(T n)
        {
            if (n == null) return false;
            if (n == RootNode) return false;
            if (!nodes.Remove(n)) return false;
            // A node with fewer than two links carried no other node's route to the root, so the
            // sweep is skipped; with two or more, the parts beyond it may now be cut off.
            if(detach(n) < 2)
            {
                n.onDroped();
                return true;
            }

            n.onDroped();
            removeUnlinkedCluster();
            return true;
        }

        public bool link(NetPath path1, int direction1, NetPath path2, int direction2)
        {
            Node node1 = NodeStuff.getNode(RootNode, path1);
            Node node2 = NodeStuff.getNode(RootNode, path2);
            if (node1 == null || node2 == null) return false;
            if (!node1.isFreeDirection(direction1) || !node2.isFreeDirection(direction2)) return false;
            NodeStuff.link(node1, direction1, node2, direction2);
            node1.onLink(direction1);
            node2.onLink(direction2);
            return true;
        }

        public bool unlink(Node node1, Node node2)
        {
            if (node1 == null || node2 == null) return false;
            int directionID = node1.findCommonDirection(node2);
            if (directionID < 0) return false;
            // Read before the cut, since unlinking clears both Pair fields.
            int node2_directionID = node1[directionID].Pair.ID;
            node1.onUnlink(directionID);
            node2.onUnlink(node2_directionID);
            NodeStuff.unlink(node1, directionID);
            removeUnlinkedCluster();
            return true;
        }
        public bool unlink(NetPath path1, NetPath path2)
        {
            Node node1 = NodeStuff.getNode(RootNode, path1);
            Node node2 = NodeStuff.getNode(RootNode, path2);
            return unlink(node1, node2);
        }
        public bool unlink(NetPath path)
        {
            Node node1 = NodeStuff.getNode(RootNode, path);
            Node node2 = NodeStuff.getLastNode(RootNode, path);
            return unlink(node1, node2);
        }

        /// <summary>
        /// Detaching each non-root node also cuts its links to the root; the set is then rebuilt
        /// with the root alone.
        /// </summary>
        public void clear()
        {
            foreach (T i in nodes)
            {
                if (i != RootNode) { detach(i); i.onDroped(); }
            }
            nodes.Clear();
            nodes.Add(RootNode);
        }

        /// <summary>
        /// Each neighbour whose Weight is not below the current one gets that Weight plus one and
        /// is queued. Nodes unreachable from origin keep int.MaxValue, which findPath and the sweep
        /// read as unreachable.
        /// </summary>
        public void calcDistance(Node origin)          // не потокобезопасен
        {
            fillAllWeight(int.MaxValue);
            origin.Weight = 0;
            Queue<Node> queue = new Queue<Node>();
            queue.Enqueue(origin);
            while (queue.Count > 0)
            {
                Node curr_node = queue.Dequeue();
                for (int i = 0; i < 16; i++)
                {
                    Node next_node = curr_node.getNode(i);
                    if (next_node == null) continue;
                    if (next_node.Weight < curr_node.Weight) continue;
                    next_node.Weight = curr_node.Weight + 1;
                    queue.Enqueue(next_node);
                }

            }
        }

        public void getAllSubNodes(NetPath p, List<T> outList)
        {
            getAllSubNodes(getNode(p), RootNode.getUpDirection(p), outList);
        }

        /// <summary>
        /// Lists descendants before the node itself: it is added at pos to hold its place, its
        /// branches follow, then it moves to the end, so root to A to B yields B, A, root.
        /// </summary>
        private void getAllSubNodes(T node, int src_dir, List<T> outList)
        {
            if (node == null) return;
            // Only the incoming slot is skipped, so a loop of links is walked again until more
            // than 10000 entries end the recursion.
            if (outList.Count > 10000)
            {
                return;
            }

            int pos = outList.Count;
            outList.Add(node);
            for (int i = 0; i < 16; i++)
            {
                if (i == src_dir) continue; // пропускаем наш путь 
                if (node[i].Pair == null) continue;
                getAllSubNodes(node[i].Pair.Parent as T, node[i].Pair.ID, outList);
            }
            outList.RemoveAt(pos);
            outList.Add(node);
        }

        public NetPath findPath(NetPath src, NetPath dest)
        {
            Node src_node = NodeStuff.getNode(RootNode, src);
            Node dest_node = NodeStuff.getNode(RootNode, dest);
            if (src_node == null || dest_node == null) return null;
            return findPath(src_node, dest_node);
        }

        /// <summary>
        /// Walks back from dest, each time stepping to the lowest-Weight neighbour and prepending
        /// that neighbour's slot toward the current node. If src links by slot 3 to A and A by slot
        /// 5 to dest, the result is 3, 5.
        /// </summary>
        public NetPath findPath(Node src, Node dest)
        {
            if (src == dest) return new NetPath();
            calcDistance(src);
            if(dest.Weight == int.MaxValue) return null;
            NetPath raw_path = new NetPath();
            Node curr_node = dest;
            while (curr_node != src)
            {
                int dir_id = findMinWeightDirection(curr_node);
                if (dir_id < 0) return null;
                raw_path.push_front(curr_node.getOppositeDirection(dir_id));
                curr_node = curr_node.getNode(dir_id);
            }
            return raw_path;
        }


        /// <summary>
        /// Free slots and unreachable neighbours read as int.MaxValue and never win, so a node with
        /// no reachable neighbour gives -1.
        /// </summary>
        private int findMinWeightDirection(Node n)
        {
            int w = int.MaxValue;
            int d = -1;
            for (int i = 0; i < 16; i++)
            {
                int iw = n.getWeight(i);
                if (iw < w) { w = iw; d = i; }
            }
            return d;
        }

        /// <summary>
        /// Notifies both sides before each cut and returns how many links were cut; the nodes set
        /// is not touched.
        /// </summary>
        private int detach(Node n)
        {
            int count = 0;
            for (int i = 0; i < 16; i++)
            {
                Link mylink = n[i];
                if (mylink.Pair == null) continue;
                var neighbour = n.getNode(i);
                n.onUnlink(i);
                neighbour.onUnlink(mylink.Pair.ID);
                NodeStuff.unlink(n, i);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Nodes are collected first so the set is not changed while it is being enumerated.
        /// </summary>
        private void removeUnlinkedCluster()
        {
            calcDistance(RootNode);
            List<T> remove_list = null;
            foreach (T node in nodes)
            {
                if (node.Weight != int.MaxValue) continue;
                if (node == RootNode) continue;
                if (remove_list == null) remove_list = new List<T>();
                remove_list.Add(node);
            }
            if (remove_list == null) return;
            foreach(var node in remove_list)
            {
                nodes.Remove(node);
                detach(node);
                node.onDroped();
            }
            remove_list.Clear();
        }

        private void fillAllWeight(int w)
        {
            foreach (T i in nodes) i.Weight = w;
        }
    }
}
