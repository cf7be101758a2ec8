/*
 * Geometry and integer helpers: angles between WPF points, moving a point along a ray, rounding, a
 * non-negative modulo, and Euclid's GCD with LCM.
 */
namespace DevExpress.Xpf.Gantt.Native {
    using System;
    using System.Linq;
    using DevExpress.Data;
    using System.Windows;
    using System.Windows.Media.Animation;
    using DevExpress.Xpf.Grid;

    internal static class MathHelper {
        public static double GetAngleRad(this Point point, Point from) {
            double dy = point.Y - from.Y;
            double dx = point.X - from.X;
            return Math.Atan2(dy, dx);
        }

        public static double GetAngle(this Point point, Point from) {
            return point.GetAngleRad(from) * (180.0 / Math.PI);
        }

        public static double GetAngle(Point p, Point p1, Point p2) {
            return GetAngleRad(p, p1, p2) * (180.0 / Math.PI);
        }

        public static double GetAngleRad(Point p, Point p1, Point p2) {
            var v1 = p1 - p;
            // Signed turn at p1 from direction p→p1 to p1→p2; Vector.AngleBetween gives degrees,
            // converted here to radians. E.g. (0,0),(1,0),(1,1) gives π/2.
            var v2 = p2 - p1;
            var angle = Vector.AngleBetween(v1, v2) * Math.PI / 180.0;
            return angle;
        }

        /// <summary>
        /// Keeps the direction from `from` and sets the distance to the old length plus delta; e.g.
        /// from (0,0), point (3,4) and delta 1 give (3.6, 4.8).
        /// </summary>
        public static Point MovePoint(this Point movablePoint, Point from, double delta) {
            Vector movVector = movablePoint - from;
            double oldLength = movVector.Length;
            movVector.Normalize();
            return from + movVector * (oldLength + delta);
        }

        public static Point Round(this Point point) => point.Round(MidpointRounding.AwayFromZero);
        public static Point Round(this Point point, MidpointRounding mode)
            => new Point(Math.Round(point.X, mode), Math.Round(point.Y, mode));

        /// <summary>
        /// The result is in [0, divisor) for a positive divisor, unlike %: Mod(-7, 3) = 2.
        /// </summary>
        public static int Mod(int v, int divisor) => ((v % divisor) + divisor) % divisor;
        public static long Mod(long v, long divisor) => ((v % divisor) + divisor) % divisor;

        public static int Gcd(int x, int y) {
            while (y != 0) {
                int temp = y;
                y = x % y;
                x = temp;
            }
            return x;
        }
        /// <summary>
        /// Divides before multiplying to keep the intermediate small: Lcm(4, 6) = 4 * (6 / 2) = 12.
        /// </summary>
        public static int Lcm(int x, int y) { return x * (y / Gcd(x, y)); }
        public static long Gcd(long x, long y) {
            while (y != 0) {
                long temp = y;
                y = x % y;
                x = temp;
            }
            return x;
        }
        public static long Lcm(long x, long y) { return x * (y / Gcd(x, y)); }
    }
}
