/*
 * Plane geometry helpers for points and stylus points. They cover distance measures, midpoint and
 * centroid stylus points with averaged pressure, segment intersection, point-in-polygon by ray
 * crossing, a pass that clips triangles off a vertex list, and signed areas. Most tests build on
 * multi, the cross product of two points taken about a third, whose sign tells turn direction.
 * Regular is used with a Triangle list passed by ref, which it replaces with the triangles it cuts
 * off.
 */
namespace DiaryNameSpace
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;

    public class PologonMath
    {
        public static double distanc(Point p1, Point p2)
        {
            return Math.Sqrt(((p1.X - p2.X)*(p1.X - p2.X)) + ((p1.Y - p2.Y)*(p1.Y - p2.Y)));
        }

        public static double distanc(StylusPoint p1, StylusPoint p2)
        {
            return Math.Sqrt(((p1.X - p2.X)*(p1.X - p2.X)) + ((p1.Y - p2.Y)*(p1.Y - p2.Y)));
        }

        public static double distancQ(Point p1, Point p2)
        {
            // Chebyshev distance: (0,0) to (3,4) gives 4.
            return Math.Max(Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));
        }

        public static double distancQ(StylusPoint p1, StylusPoint p2)
        {
            return Math.Max(Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));
        }

        public static double distancW(StylusPoint p1, StylusPoint p2)
        {
            double dx = Math.Abs(p1.X - p2.X);
            double dy = Math.Abs(p1.Y - p2.Y);
            // Cheap estimate from the larger and smaller axis gaps: dx=3, dy=4 gives 0.5*4+0.5*3 =
            // 3.5, where the Euclidean distance is 5.
            return ((0.5 * Math.Max(dx, dy)) + (0.5 * Math.Min(dx, dy)));
        }

        public static StylusPoint GetAverage(StylusPoint p1, StylusPoint p2)
        {
            return new StylusPoint((p1.X + p2.X)/2.0, (p1.Y + p2.Y)/2.0, (p1.PressureFactor + p2.PressureFactor)/2f);
        }

        public static StylusPoint GetAverage(StylusPoint p1, StylusPoint p2, StylusPoint p3)
        {
            return new StylusPoint(((p1.X + p2.X) + p3.X)/3.0, ((p1.Y + p2.Y) + p3.Y)/3.0, ((p1.PressureFactor + p2.PressureFactor) + p3.PressureFactor)/3f);
        }

        public static bool isIntersected(Point s1, Point e1, Point s2, Point e2)
        {
            // Bounding boxes must overlap, then each segment must straddle the other's line; the
            // >= comparisons count touching endpoints and collinear overlap as intersecting.
            if ((Math.Max(s1.X, e1.X) >= Math.Min(s2.X, e2.X))
                && (Math.Max(s2.X, e2.X) >= Math.Min(s1.X, e1.X))
                && (Math.Max(s1.Y, e1.Y) >= Math.Min(s2.Y, e2.Y))
                && (Math.Max(s2.Y, e2.Y) >= Math.Min(s1.Y, e1.Y))
                && ((multi(s2, e1, s1) * multi(e1, e2, s1)) >= 0.0)
                && ((multi(s1, e2, s2) * multi(e2, e1, s2)) >= 0.0))
            {
                return true;
            }
            return false;
        }

        public static bool Inside(Point q, List<Point> polygon)
        {
            int count = 0;
            int n = polygon.Count;
            Point start = q;
            Point end = q;
            // The ray runs horizontally from q to X = -10000, so crossings are counted on the left
            // of q.
            end.X = -10000.0;
            for (int i = 0; i < polygon.Count; i++)
            {
                Point side1 = polygon[i];
                Point side2 = polygon[(i + 1) % n];
                if (isIntersected(start, end, side1, side2))
                {
                    count++;
                }
                else if (Online(start, end, polygon[(i + 1) % n]))
                {
                    if (!Online(start, end, polygon[(i + 2) % n]) && !sameSide(start, end, polygon[i], polygon[(i + 2) % n]))
                    {
                        count++;
                    }
                    else if (Online(start, end, polygon[(i + 2) % n]) && !sameSide(start, end, polygon[i], polygon[(i + 3) % n]))
                    {
                        count++;
                    }
                }
            }
            // An odd crossing count means inside; an empty polygon gives zero and so false.
            if ((count % 2) == 0)
            {
                return false;
            }
            return true;
        }

        public static List<Point> Regular(List<Point> points, ref List<Triangle> trangles)
        {
            // With fewer than four points the same list is returned and trangles is left
            // unchanged.
            if (points.Count < 4)
            {
                return points;
            }
            trangles = new List<Triangle>();
            List<Point> list = new List<Point>();
            int num;
            // The order of the first three points sets the working orientation; if they turn
            // negatively the list is reversed so that turn becomes positive.
            if (multi(points[0], points[1], points[2]) < 0.0)
            {
                for (num = points.Count - 1; num >= 0; num--)
                {
                    list.Add(points[num]);
                }
            }
            else
            {
                list.AddRange(points);
            }
            num = 0;
            while (num < (list.Count - 2))
            {
                // Whenever three consecutive points turn negatively, they are recorded as a
                // triangle and the middle point is removed, with num not advanced so the new
                // triple is rechecked; the surviving points are returned.
                if (multi(list[num], list[num + 1], list[num + 2]) < 0.0)
                {
                    Triangle item = new Triangle();
                    item.p0 = list[num];
                    item.p1 = list[num + 1];
                    item.p2 = list[num + 2];
                    trangles.Add(item);
                    list.RemoveAt(num + 1);
                }
                else
                {
                    num++;
                }
            }
            return list;
        }

        public static double multi(Point p1, Point p2, Point p0)
        {
            // Cross product of (p1-p0) and (p2-p0): p0=(0,0), p1=(1,0), p2=(0,1) gives 1*1-0*0 =
            // 1.
            return (((p1.X - p0.X)*(p2.Y - p0.Y)) - ((p2.X - p0.X)*(p1.Y - p0.Y)));
        }

        public static bool Online(Point p1, Point p2, Point p)
        {
            // Any p on the same vertical or horizontal line as p1 and p2 returns true here,
            // without checking that p lies between them.
            if (((p1.X == p2.X) && (p2.X == p.X)) || ((p1.Y == p2.Y) && (p2.Y == p.Y)))
            {
                return true;
            }
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            double px = p.X - p1.X;
            double py = p.Y - p1.Y;
            double cross = (dx*py) - (dy*px);
            if (cross > ((5E-08*dx)*px))
            {
                return false;
            }
            // Each product is negative only when p's offset lies strictly between 0 and the
            // segment's extent on that axis.
            if (((px*(px - dx)) < 0.0) || ((py*(py - dy)) < 0.0))
            {
                return true;
            }
            return false;
        }

        public static bool sameSide(Point L1, Point L2, Point p1, Point p2)
        {
            // multi(L2,p2,L1) is the negation of multi(p2,L2,L1), so a negative product means both
            // cross products share a sign and the points lie strictly on the same side.
            return (multi(p1, L2, L1) * multi(L2, p2, L1)) < 0.0;
        }

        public static double TriangleArea(Point p1, Point p2, Point p3)
        {
            // Shoelace formula, signed by vertex order: (0,0),(2,0),(0,2) gives 4-0 = 4, area 2;
            // reversing the order gives -2.
            double twiceArea = (((p1.X * p2.Y) + (p2.X * p3.Y)) + (p3.X * p1.Y)) - (((p1.X * p3.Y) + (p2.X * p1.Y)) + (p3.X * p2.Y));
            return (twiceArea/2.0);
        }

        public class Triangle
        {
            public Point p0;
            public Point p1;
            public Point p2;

            public static double Dot(Point v1, Point v2)
            {
                return (v1.X*v2.X) + (v1.Y*v2.Y);
            }

            public bool IsInTrangle(Point p)
            {
                // Points on an edge or vertex count as inside, because SameSide accepts a zero
                // cross product.
                return ((this.SameSide(this.p0, this.p1, this.p2, p) && this.SameSide(this.p1, this.p2, this.p0, p)) && this.SameSide(this.p2, this.p0, this.p1, p));
            }

            private bool SameSide(Point A, Point B, Point C, Point P)
            {
                Vector ab = B - A;
                Vector ac = C - A;
                Vector ap = P - A;
                double abCrossAc = (ab.X*ac.Y) - (ab.Y*ac.X);
                double abCrossAp = (ab.X*ap.Y) - (ab.Y*ap.X);
                // True when P is on C's side of line AB or on the line itself.
                return ((abCrossAc*abCrossAp) >= 0.0);
            }
        }
    }
}
