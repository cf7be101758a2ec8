/*
 * Small helpers for Gantt points: copies with one coordinate replaced, a corner test, and path
 * simplification used by the connector router, where the whole part of a position is its visible
 * row.
 */
namespace DevExpress.Xpf.Gantt.Native {

    using System;
    using System.Linq;
    using System.Windows;

    internal static class GanttPointExtensions {
        public static GanttAttachmentPoint WithNewDate(this GanttAttachmentPoint point, DateTime dateTime)
            => new GanttAttachmentPoint(dateTime, point.Index, point.TargetKind);
        public static GanttPoint WithNewDate(this GanttPoint point, DateTime dateTime)
            => new GanttPoint(dateTime, point.Index);
        public static GanttPointF WithNewDate(this GanttPointF point, DateTime dateTime)
            => new GanttPointF(dateTime, point.Position);
        public static GanttPointF OffsetDate(this GanttPointF point, TimeSpan offset)
            => new GanttPointF(point.DateTime.Add(offset), point.Position);
        public static GanttPointF WithNewPosition(this GanttPointF point, double position)
            => new GanttPointF(point.DateTime, position);
        /// <summary>
        /// A point is a corner unless it and its neighbours form a straight run on one position or
        /// on one date; e.g. (d1,0),(d2,0),(d2,1) has a corner in the middle, (d1,0),(d1,1),(d1,2)
        /// does not.
        /// </summary>
        public static bool IsCorner(this GanttPointF point, GanttPointF prevPoint, GanttPointF nextPoint) {
            if ((prevPoint.Position == point.Position) && (point.Position == nextPoint.Position))
                return false;
            return (prevPoint.DateTime != point.DateTime) || (point.DateTime != nextPoint.DateTime);
        }
        public static GanttPoint CalcLeftTopPoint(this GanttAttachmentPoint ganttPoint, GanttAttachmentPoint point)
            => new GanttPoint(DateTimeExtensions.Min(point.DateTime, ganttPoint.DateTime), Math.Min(point.Index, ganttPoint.Index));

        public static System.Collections.Generic.IEnumerable<GanttPointF> NormalizePath(System.Collections.Generic.IEnumerable<GanttPointF> path) {
            var normalizedPath = path.ToList();
            // Drops each middle point that is not a corner, then steps back one so the previous
            // triple is rechecked with its new neighbour; e.g. A(d1,0),B(d2,0),C(d3,0),D(d3,1)
            // loses B and keeps A,C,D. Paths under three points come back as they are.
            for (int i = 0; i < normalizedPath.Count - 2;) {
                if (normalizedPath[i + 1].IsCorner(normalizedPath[i], normalizedPath[i + 2])) {
                    i++;
                    continue;
                }
                normalizedPath.RemoveAt(i + 1);
                i = Math.Max(0, i - 1);
            }
            return normalizedPath;
        }
        public static int GetVisibleIndex(this GanttPointF point)
            => GetVisibleIndex(point.Position);
        /// <summary>
        /// Floor rather than truncation, so -0.5 maps to row -1 and 2.5 to row 2.
        /// </summary>
        public static int GetVisibleIndex(double position)
            => (int)Math.Floor(position);
    }
}
