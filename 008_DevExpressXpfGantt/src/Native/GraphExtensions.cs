/*
 * Answers graph questions over a GraphWalker that exposes both a tree (parents and children) and
 * outgoing connections. HasCycle runs a depth-first search from the predecessor whose first step
 * also takes in the successor's leaves. Each step moves from a node to the leaves under its
 * connection targets and to its tree parent. Nodes on the current search path are flagged in a
 * per-call dictionary; meeting a flagged node means a cycle.
 */
namespace DevExpress.Xpf.Gantt.Native {
    using System.Collections.Generic;
    using System.Linq;
    using DevExpress.Mvvm.Native;
    static class GraphExtensions {
        /// <summary>
        /// Yields ancestors nearest first and stops at the first null parent, so a root yields
        /// nothing.
        /// </summary>
        public static IEnumerable<T> EnumerateParents<T>(this GraphWalker<T> graphWalker, T node) {
            var parent = graphWalker.GetTreeParent(node);
            while (parent != null) {
                yield return parent;
                parent = graphWalker.GetTreeParent(parent);
            }
        }
        /// <summary>
        /// The predecessor is registered and flagged first, so any path leading back to it reports
        /// true instead of searching it again.
        /// </summary>
        public static bool HasCycle<T>(this GraphWalker<T> graph, T predecessor, T successor) {
            Dictionary<T, GraphNodeWrapper> wrappers = new Dictionary<T, GraphNodeWrapper>();
            return graph.IsCyclic(wrappers.GetOrAdd(predecessor, () => new GraphNodeWrapper()), graph.GenerateOutgoingConnections(predecessor).Concat(graph.GetLeafs(successor)), wrappers);
        }
        static IEnumerable<T> GenerateOutgoingConnections<T>(this GraphWalker<T> graph, T node) {
            // Links to a node that has children are widened to its leaf descendants, and the
            // node's own tree parent also counts as a step.
            return graph.GetOutgoingConnections(node).SelectMany(x => graph.GetLeafs(x)).Concat(graph.GetTreeParent(node).YieldIfNotNull());
        }
        /// <summary>
        /// A childless node yields itself; for A with children B and C, where C has D and E, this
        /// yields B, D and E.
        /// </summary>
        static IEnumerable<T> GetLeafs<T>(this GraphWalker<T> graph, T node) {
            var children = graph.GetTreeChildren(node);
            if(!children.Any()) {
                yield return node;
                yield break;
            }
            foreach (var item in children.SelectMany(x => graph.GetLeafs(x)))
                yield return item;
        }
        static GraphNodeWrapper GetWrapper<T>(T node, Dictionary<T, GraphNodeWrapper> wrappers, out bool alreadyVisited) {
            GraphNodeWrapper wrapper;
            alreadyVisited = wrappers.TryGetValue(node, out wrapper);
            if (!alreadyVisited) {
                wrapper = new GraphNodeWrapper();
                wrappers.Add(node, wrapper);
            }
            return wrapper;
        }
        /// <summary>
        /// A connection already finished and no longer on the path is skipped; the flag is cleared
        /// only when no cycle is found.
        /// </summary>
        static bool IsCyclic<T>(this GraphWalker<T> graph, GraphNodeWrapper nodeWrapper, IEnumerable<T> connections, Dictionary<T, GraphNodeWrapper> wrappers) {
            nodeWrapper.InStack = true;
            foreach (var connection in connections) {
                bool alreadyVisited;
                var connectionWrapper = GetWrapper(connection, wrappers, out alreadyVisited);
                // Reaching a node still flagged as on the path means a cycle.
                if ((!alreadyVisited && graph.IsCyclic(connectionWrapper, graph.GenerateOutgoingConnections(connection), wrappers)) || connectionWrapper.InStack)
                    return true;
            }
            nodeWrapper.InStack = false;
            return false;
        }
        class GraphNodeWrapper {
            public bool InStack { get; set; }
        }
    }
}
