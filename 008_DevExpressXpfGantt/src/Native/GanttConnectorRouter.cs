/*
 * Computes the drawn polyline for each Gantt connector. RouteConnectors gathers, for each
 * connector, its begin and end drawing points and time-range data for the task rows it touches. It
 * hands that data to an IGanttRouter and stores the routed points back into the connector's data.
 * GetNodeRouteData supplies the per-task part: the task's row, its visible range widened by the
 * connector's time margin, and the midpoint of the unwidened range.
 */
namespace DevExpress.Xpf.Gantt.Native {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Linq.Expressions;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.Native;
    using DevExpress.Xpf.Grid;
    using System.Runtime.CompilerServices;
    using DevExpress.Utils.Routing;

    internal class GanttConnectorRouter {
        readonly IGanttRouter router;
        /// <summary>
        /// The parameterless constructor uses the A* based GanttRouter; the internal one lets
        /// another IGanttRouter be supplied.
        /// </summary>
        public GanttConnectorRouter() : this(new GanttRouter()) { }

        internal GanttConnectorRouter(IGanttRouter router) {
            this.router = router;
        }

        public void RouteConnectors(GanttView view, IEnumerable<GanttConnector> connectors) {
            // Keys are the connectors themselves, so a connector passed twice makes ToDictionary
            // throw.
            var pointRoutes = connectors.ToDictionary(x => x, x => {
                var pointBegin = x.GetDrawingPoint(ConnectorPointType.Begin);
                var pointEnd = x.GetDrawingPoint(ConnectorPointType.End);
                var tasks = new List<GanttNodeRouteData>() { GetNodeRouteData(view, x, ConnectorPointType.Begin) };
                // The end task is added only when the end point lies on another row, since the
                // router's grid keys tasks by row and a second entry for the same row would
                // collide there.
                if (pointBegin.GetVisibleIndex() != pointEnd.GetVisibleIndex())
                    tasks.Add(GetNodeRouteData(view, x, ConnectorPointType.End));
                return new GanttRouteData(pointBegin, pointEnd, tasks, x.IsTopBottomPoint(ConnectorPointType.End));
            });
            // Every route is computed and materialized into a read-only list before any
            // connector's Points is assigned.
            var routes = pointRoutes.ToDictionary(x => x.Key, x => router.RouteGanttConnector(x.Value).ToList().AsReadOnly());
            routes.ForEach(x => x.Key.GetConnectorData().Points = x.Value);
        }

        GanttNodeRouteData GetNodeRouteData(GanttView view, GanttConnector connector, ConnectorPointType pointType) {
            var node = (GanttNode)connector.LogicalToDisplay.GetNodeByIndex(connector.GetPoint(pointType).Index);
            var range = node.GetVisibleRange(view);
            // Middle is taken before the margin is added, so it stays the centre of the task's own
            // range; e.g. a task from 8:00 to 12:00 has middle 10:00 whatever the margin.
            var middle = range.Start + range.Duration.MultiplyExact(0.5);
            range = range.Enlarge(connector.GetTimeMargin(pointType), view);
            return new GanttNodeRouteData(connector.LogicalToDisplay.GetNodeVisibleIndex(node), range, middle);
        }
    }

    internal class GanttRouteData {
        public readonly GanttPointF BeginPoint;
        public readonly GanttPointF EndPoint;
        public readonly bool IsTopBottom;
        public IEnumerable<GanttNodeRouteData> Tasks;

        public GanttRouteData(GanttPointF beginPoint, GanttPointF endPoint, IEnumerable<GanttNodeRouteData> tasks, bool isTopBottom) {
            BeginPoint = beginPoint;
            EndPoint = endPoint;
            Tasks = tasks;
            IsTopBottom = isTopBottom;
        }
    }
    
    internal class GanttNodeRouteData {
        public readonly int VisibleIndex;
        public readonly DateTimeRange Range;
        public readonly DateTime Middle;

        public GanttNodeRouteData(int visibleIndex, DateTimeRange range, DateTime middle) {
            Range = range;
            Middle = middle;
            VisibleIndex = visibleIndex;
        }
    }
}
