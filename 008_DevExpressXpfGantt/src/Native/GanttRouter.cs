/*
 * Routes one connector by A* search over a sparse grid of candidate lines. GanttRouterGrid builds
 * the grid from the end point and the task rows and dates, and yields, for a point, steps to the
 * adjacent grid lines that pass its checks against the task bars. FindPath searches these steps
 * from begin to end with a cost that penalizes turns, and RouteGanttConnector then drops the
 * points that are not corners.
 */
namespace DevExpress.Xpf.Gantt.Native {

    using System;
    using System.Linq;
    using System.Collections.Generic;
    using DevExpress.Mvvm.Native;
    using DevExpress.Utils.Routing;

    internal class GanttRouter : IGanttRouter {
        public IEnumerable<GanttPointF> RouteGanttConnector(GanttRouteData data) {
            var grid = new GanttRouterGrid(data);
            var result = FindPath(grid, data.BeginPoint, data.EndPoint);
            return GanttPointExtensions.NormalizePath(result);
        }

        static IEnumerable<GanttPointF> FindPath(GanttRouterGrid grid, GanttPointF start, GanttPointF end) {
            // openSet orders nodes by F for DequeueMin, openMap finds an open node by its point,
            // and closeMap keeps the G with which each point was closed; if the open nodes run
            // out, an empty route is returned.
            var openSet = new SortedDictionaryOfQueues<double, AStarNode<GanttPointF>>(x => x.F);
            var openMap = new Dictionary<GanttPointF, AStarNode<GanttPointF>>();

            var closeMap = new Dictionary<GanttPointF, double>();

            AStarNode<GanttPointF> current = new AStarNode<GanttPointF>(start, CalculateH(start, end));
            openSet.Enqueue(current);
            openMap[current.Position] = current;

            AStarNode<GanttPointF> child = null;
            while (openMap.Count > 0) {
                current = openSet.DequeueMin();
                if (end.Equals(current.Position))
                    return current.GetPath();
                openMap.Remove(current.Position);
                closeMap[current.Position] = current.G;
                var children = grid.GetNeighbourPoints(current.Position);
                foreach (var point in children) {
                    if (current.Parent != null) {
                        if (current.Parent.Position.Equals(point))
                            continue;
                    }
                    var g = CalculateG(current, point);
                    double oldG;
                    // A closed point is reopened only when this path reaches it more cheaply.
                    if (closeMap.TryGetValue(point, out oldG)) {
                        if (oldG <= g)
                            continue;
                        closeMap.Remove(point);
                    }
                    if (openMap.TryGetValue(point, out child)) {
                        // For a cheaper path to an open node, the node leaves the open set before
                        // its cost changes and is enqueued again under its new F.
                        if (child.G > g) {
                            openSet.Remove(child);
                            child.UpdateParent(current, g);
                            openSet.Enqueue(child);
                        }
                    } else {
                        child = new AStarNode<GanttPointF>(point, CalculateH(point, end));
                        child.UpdateParent(current, g);
                        openSet.Enqueue(child);
                        openMap[child.Position] = child;
                    }
                }
            }
            return Array.Empty<GanttPointF>();
        }

        static double CalculateG(AStarNode<GanttPointF> current, GanttPointF point) {
            var deltaG = CalculateH(point, current.Position);
            // One extra unit is added when the step turns current into a corner, so among routes
            // of equal length the one with fewer bends wins.
            if (current.Parent != null && current.Position.IsCorner(current.Parent.Position, point))
                deltaG += 1;
            return current.G + deltaG;
        }

        static double CalculateH(GanttPointF current, GanttPointF target) {
            // Row distance is weighted by 13 and date distance counts whole hours (36,000,000,000
            // ticks), truncated; e.g. one row and 90 minutes apart gives 13 + 1 = 14.
            var positionH = Math.Abs(target.Position - current.Position) * 13;
            long dateH = Math.Abs((target.DateTime - current.DateTime).Ticks) / 36000000000;
            return positionH + dateH;
        }

        class GanttRouterGrid {
            readonly Dictionary<int, GanttNodeRouteData> Tasks;
            readonly double[] Positions;
            readonly DateTime[] Dates;
            readonly TimeSpan DateMargin = TimeSpan.FromTicks(1);
            readonly int EndIndex;
            readonly GanttRouteData Data;
            GanttPointF BeginPoint => Data.BeginPoint;
            GanttPointF EndPoint => Data.EndPoint;

            public GanttRouterGrid(GanttRouteData data) {
                Data = data;
                Tasks = data.Tasks.ToDictionary(x => x.VisibleIndex, x => x);
                // Positions are the task rows plus the end position, which may lie inside a row;
                // Dates are the bounds of each valid task range plus the end date. Both are sorted
                // for binary search, and the begin point is not itself a grid line.
                Positions = data.Tasks.Select(node => (double)node.VisibleIndex).Concat(EndPoint.Position.Yield()).Distinct().ToArray();
                Dates = data.Tasks.Where(x => x.Range.IsValid).SelectMany(x => new[] { x.Range.Start, x.Range.End }).Concat(EndPoint.DateTime.Yield()).Distinct().ToArray();
                Array.Sort(Dates);
                Array.Sort(Positions);
                EndIndex = EndPoint.GetVisibleIndex();
            }

            public IEnumerable<GanttPointF> GetNeighbourPoints(GanttPointF point) {
                // From the begin point the only move is along its row to the task's start or end,
                // whichever side of the middle the point is on.
                if (BeginPoint.Equals(point)) {
                    var task = Tasks[BeginPoint.GetVisibleIndex()];
                    var range = task.Range; 
                    var date = point.DateTime <= task.Middle ? range.Start : range.End;
                    yield return point.WithNewDate(date);
                    yield break;
                }
                // An absent date yields the complement of its insertion index, so dateIndex
                // becomes the next later date; e.g. Dates [d1, d3, d5] with point d2 gives d3 and
                // d1, and point d3 gives d5 and d1.
                int dateIndex = Array.BinarySearch(Dates, point.DateTime);
                if (dateIndex < 0) {
                    dateIndex = ~dateIndex;
                    if (IsDateIndexValid(dateIndex, point))
                        yield return point.WithNewDate(Dates[dateIndex]);
                } else if (IsDateIndexValid(dateIndex + 1, point))
                    yield return point.WithNewDate(Dates[dateIndex + 1]);
                if (IsDateIndexValid(dateIndex - 1, point))
                    yield return point.WithNewDate(Dates[dateIndex - 1]);

                // The same search on Positions gives the adjacent rows, so a point has at most
                // four neighbours.
                int visibleIndex = Array.BinarySearch(Positions, point.Position);
                if (visibleIndex < 0) {
                    visibleIndex = ~visibleIndex;
                    if (IsVisibleIndexValid(visibleIndex, point))
                        yield return point.WithNewPosition(Positions[visibleIndex]);
                } else if (IsVisibleIndexValid(visibleIndex + 1, point))
                    yield return point.WithNewPosition(Positions[visibleIndex + 1]);
                if (IsVisibleIndexValid(visibleIndex - 1, point))
                    yield return point.WithNewPosition(Positions[visibleIndex - 1]);
            }

            bool IsVisibleIndexValid(int idx, GanttPointF point) {
                if (!IsIndexValid(idx, Positions))
                    return false;
                var value = Positions[idx];
                var visibleIndex = GanttPointExtensions.GetVisibleIndex(value);
                // Moves to a line outside the end row, to a row boundary, or on a top/bottom route
                // pass. The fractional end position is refused while the current date lies inside
                // the end task's range enlarged by the negated one-tick margin.
                if (visibleIndex != EndIndex || Data.IsTopBottom || (Math.Abs(visibleIndex - value) < 0.0001))
                    return true;

                return !Tasks[EndIndex].Range
                    .Enlarge(-DateMargin)
                    .Contains(point.DateTime, false);
            }

            bool IsDateIndexValid(int idx, GanttPointF point) {
                if (!IsIndexValid(idx, Dates))
                    return false;
                var visibleIndex = point.GetVisibleIndex();
                // On a whole position the point runs along a row boundary, so any horizontal step
                // passes.
                if (visibleIndex == point.Position)
                    return true;
                var nodeData = Tasks[visibleIndex];
                var range = nodeData.Range;
                var date = Dates[idx];
                var route = DateTimeExtensions.MakeValidRange(date, point.DateTime);
                // Inside a row, a step whose span covers the whole task range would cross the bar
                // and is refused.
                if (route.Contains(range))
                    return false;
                // A step ending inside the task range passes only if it does not cross the task's
                // middle; on the begin point's position it must also start inside the range
                // narrowed by one tick.
                if (range.Contains(date, false)) {
                    if (point.Position == BeginPoint.Position) {
                        if (!range.Enlarge(-DateMargin).Contains(point.DateTime, false))
                            return false;
                    }
                    return !route.Contains(nodeData.Middle, false);
                }
                return true;
            }

            static bool IsIndexValid(int index, Array array)
                => index >= 0 && index < array.Length;
        }
    }
}
