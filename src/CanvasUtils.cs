using System.Drawing;
using System.Linq;
using System.Windows;

namespace OpenGLCanvas2DProps
{
    /// <summary>
    /// Utility class providing various useful methods that are used intensively across the OpenGLCanvas2DLib
    /// API.
    /// </summary>
    internal static class CanvasUtils
    {
        #region Public-only methods

        public static Color MixColors(Color colorFirst, Color colorSecond, float key)
        {
            float invertKey = 1.0f - key;
            
            return Color.FromArgb(
                (int)(colorFirst.A * invertKey + colorSecond.A * key),
                (int)(colorFirst.R * invertKey + colorSecond.R * key),
                (int)(colorFirst.G * invertKey + colorSecond.G * key),
                (int)(colorFirst.B * invertKey + colorSecond.B * key));
        }

        /// <summary>
        /// Hit test function for finding the closest polygon node to a given point.
        /// </summary>
        /// <param name="point">Point location</param>
        /// <param name="polygon">An array of polygon nodes</param>
        /// <param name="maxDistance">Maximum distance</param>
        /// <returns></returns>
        public static int ClosestPolygonNodeToPoint(PointF point, PointF[] polygon, float maxDistance)
        {
            int minIndex = -1;
            float minDist = float.MaxValue;

            for (int i = 0; i < polygon.Length; i++)
            {
                var diffVector = new Vector(point.X - polygon[i].X, point.Y - polygon[i].Y);
                float dist = (float)diffVector.Length;

                if (dist <= maxDistance && dist < minDist)
                {
                    minIndex = i;
                    minDist = dist;
                }
            }

            return minIndex;
        }

        /// <summary>
        /// Returns true if given point is inside the specified polygon
        /// </summary>
        /// <param name="point">Point location</param>
        /// <param name="polygon">An array of points representing a polygon</param>
        /// <returns>True if the point is inside the specified polygon.</returns>
        public static bool PointInPolygonTest(PointF point, PointF[] polygon)
        {
            if (polygon.Length < 3)
                return false;

            float total = polygon.Select(
                (t, i) =>
                    ComputeOrientedAngle(t, polygon[(i + 1) % polygon.Length], point)).Sum();

            int count = (int)System.Math.Round(System.Math.Abs(total) / 6.2831855f);

            return count == 1;
        }

        /// <summary>
        /// Returns AABB center coordinate for the specified polygon.
        /// </summary>
        /// <param name="polygon">An array of points representing a polygon</param>
        /// <returns>Center point of the given polygon AABB</returns>
        public static PointF ComputePolygonCenter(PointF[] polygon)
        {
            if (polygon.Length == 0)
                return new PointF();

            float minX = polygon.Min(item => item.X);
            float maxX = polygon.Max(item => item.X);

            float minY = polygon.Min(item => item.Y);
            float maxY = polygon.Max(item => item.Y);

            return new PointF((minX + maxX) * .5f, (minY + maxY) * .5f);
        }

        /// <summary>
        /// Returns oriented angle for two vectors - one from point1 to origin and another from point 2
        /// to origin. If the angle is negative that means it's oriented in clock wise direction, if it's
        /// positive it is oriented in counter clock wise direction.
        /// </summary>
        /// <param name="point1">First vector's end point.</param>
        /// <param name="point2">Second vector's end point.</param>
        /// <param name="origin">Vectors' starting point (origin).</param>
        /// <returns>Oriented angle needed to transform vector 1 into the vector 2.</returns>
        public static float ComputeOrientedAngle(PointF point1, PointF point2, PointF origin)
        {
            var vector1 = new Vector(point1.X - origin.X, point1.Y - origin.Y);
            var vector2 = new Vector(point2.X - origin.X, point2.Y - origin.Y);
            return ComputeOrientedAngle(vector1, vector2);
        }

        /// <summary>
        /// Returns oriented angle for two vectors - one from point1 to origin and another from point 2
        /// to origin. If the angle is negative that means it's oriented in clock wise direction, if it's
        /// positive it is oriented in counter clock wise direction.
        /// </summary>
        /// <param name="vector1">First vector.</param>
        /// <param name="vector2">Second vector.</param>
        /// <returns>Oriented angle needed to transform vector 1 into the vector 2.</returns>
        public static float ComputeOrientedAngle(Vector vector1, Vector vector2)
        {
            if (System.Math.Abs(vector1.X) > double.Epsilon || System.Math.Abs(vector1.Y) > double.Epsilon)
            {
                vector1.Normalize();
            }

            if (System.Math.Abs(vector2.X) > double.Epsilon || System.Math.Abs(vector2.Y) > double.Epsilon)
            {
                vector2.Normalize();
            }

            // cross product
            var zCross = (float)(vector1.X * vector2.Y - vector1.Y * vector2.X);
            // dot product
            double dot = vector1 * vector2;

            if (dot < -1.0 || dot > 1.0)
                return 0.0f;

            float angle = (float)System.Math.Acos(dot);
            angle = zCross > 0 ? angle : -angle;

            return angle;
        }

        /// <summary>
        /// Rotates the specified 2D vector by specified angle in radians.
        /// </summary>
        /// <param name="vector">2D vector to be rotated</param>
        /// <param name="angle">Angle in radians</param>
        /// <returns>A 2D vector rotated by given angle.</returns>
        public static Vector RotateVector(Vector vector, float angle)
        {
            double cosAngle = System.Math.Cos(angle);
            double sinAngle = System.Math.Sin(angle);

            var rx = vector.X * cosAngle - vector.Y * sinAngle;
            var ry = vector.X * sinAngle + vector.Y * cosAngle;

            return new Vector(rx, ry);
        }

        /// <summary>
        /// Returns true if given point is on the line specified by start and end point.
        /// </summary>
        /// <param name="point">Point to be tested</param>
        /// <param name="lineStartPoint">Line start point</param>
        /// <param name="lineEndPoint">Line end point</param>
        /// <param name="lineWidth">Line width (tolerance)</param>
        /// <returns>True if the point is on line.</returns>
        public static bool PointOnLineTest(PointF point, PointF lineStartPoint, PointF lineEndPoint, float lineWidth)
        {
            var lineVector = new Vector(lineEndPoint.X - lineStartPoint.X, lineEndPoint.Y - lineStartPoint.Y);
            float t = ProjectPointToLine(point, lineStartPoint, lineVector);

            if (t < 0.0 || t > 1.0)
                return false;

            // determine exactly the projected point on line
            var closestPoint = new PointF(lineStartPoint.X + (float) (lineVector.X*t),
                                          lineStartPoint.Y + (float) (lineVector.Y*t));

            // compare the distance between the closest point and given point with the line width
            var distVector = new Vector(point.X - closestPoint.X, point.Y - closestPoint.Y);
            float dist = (float)System.Math.Floor(distVector.Length); // rounding should be more stable
            return dist <= lineWidth;
        }

        /// <summary>
        /// Projects the specified point to the line specified by line start point and line vector.
        /// </summary>
        /// <param name="point">point to be projected</param>
        /// <param name="lineStartPoint">Line start point</param>
        /// <param name="lineVector">Line direction</param>
        /// <returns></returns>
        public static float ProjectPointToLine(PointF point, PointF lineStartPoint, Vector lineVector)
        {
            return
                (float)
                (new Vector(point.X - lineStartPoint.X, point.Y - lineStartPoint.Y)*lineVector/
                 (lineVector*lineVector));
        }

        /// <summary>
        /// Computes the intersection line between specified rectangle and infinite line or half-line specifed
        /// by origin and direction.
        /// </summary>
        /// <param name="origin">Rectangle center</param>
        /// <param name="direction">Line direction (normalized)</param>
        /// <param name="rectangle">Rectangle</param>
        /// <param name="halfLineOnly">If true, half line is considered rather than infinite line</param>
        /// <returns></returns>
        public static PointF[] IntersectLineWithRectangle(
            PointF origin, Vector direction, RectangleF rectangle, bool halfLineOnly)
        {
            var hitPoints = new System.Collections.Generic.List<PointF>();

            if (System.Math.Abs(direction.X) > double.Epsilon)
            { // test left side and right side
                {
                    float left = rectangle.Left;
                    float leftDifference = (left - origin.X);

                    float t = leftDifference / (float)direction.X;

                    // if we don't need a half line then an automatic condition t < 0 is met when the side line is beyond the half line
                    if (t >= 0.0f || !halfLineOnly)
                    { // test for intersection or close enough point, ignore otherwise
                        float intersectY = origin.Y + t * (float)direction.Y;

                        var intersectPoint = new PointF(left, intersectY);
                        if (rectangle.Left <= intersectPoint.X && rectangle.Right >= intersectPoint.X &&
                            rectangle.Top <= intersectPoint.Y && rectangle.Bottom >= intersectPoint.Y)
                        { // intersection point lies on the rectangle border so we save it in the hit points list
                            hitPoints.Add(intersectPoint);
                        }
                    }
                }

                {
                    float right = rectangle.Right;
                    float xDifference = (right - origin.X);

                    float t = xDifference / (float)direction.X;

                    if (t >= 0.0f || !halfLineOnly)
                    { // test for intersection or close enough point, ignore otherwise
                        float intersectY = origin.Y + t * (float)direction.Y;

                        var intersectPoint = new PointF(right, intersectY);
                        if (rectangle.Left <= intersectPoint.X && rectangle.Right >= intersectPoint.X &&
                            rectangle.Top <= intersectPoint.Y && rectangle.Bottom >= intersectPoint.Y)
                        { // intersection point lies on the rectangle border so we save it in the hit points list
                            hitPoints.Add(intersectPoint);
                        }
                    }
                }
            }
            
            if (System.Math.Abs(direction.Y) > double.Epsilon)
            { // test top and bottom side
                {
                    float top = rectangle.Top;
                    float topDifference = (top - origin.Y);

                    float t = topDifference / (float)direction.Y;

                    if (t >= 0.0f || !halfLineOnly)
                    { // test for intersection or close enough point, ignore otherwise
                        float intersectX = origin.X + t * (float)direction.X;

                        var intersectPoint = new PointF(intersectX, top);
                        if (rectangle.Left <= intersectPoint.X && rectangle.Right >= intersectPoint.X &&
                            rectangle.Top <= intersectPoint.Y && rectangle.Bottom >= intersectPoint.Y)
                        { // intersection point lies on the rectangle border so we save it in the hit points list
                            hitPoints.Add(intersectPoint);
                        }
                    }
                }

                {
                    float bottom = rectangle.Bottom;
                    float yDifference = (bottom - origin.Y);

                    float t = yDifference / (float) direction.Y;

                    if (t >= 0.0f || !halfLineOnly)
                    { // test for intersection or close enough point, ignore otherwise
                        float intersectX = origin.X + t * (float)direction.X;

                        var intersectPoint = new PointF(intersectX, bottom);
                        if (rectangle.Left <= intersectPoint.X && rectangle.Right >= intersectPoint.X &&
                            rectangle.Top <= intersectPoint.Y && rectangle.Bottom >= intersectPoint.Y)
                        { // intersection point lies on the rectangle border so we save it in the hit points list
                            hitPoints.Add(intersectPoint);
                        }
                    }
                }
            }

            return hitPoints.ToArray();
        }

        #endregion
    }
}
