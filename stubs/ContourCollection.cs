// Stand-in for LidarWare.Controls.WPF's ContourCollection, which no registry here serves, with a
// two-double Point in place of WPF's: only what src/ uses.
using System.Collections.Generic;

namespace LidarWare.Controls.WPF
{
    public class ContourCollection
    {
        /// <summary>
        /// The contour lines at one level, each an ordered list of points in grid coordinates
        /// (X = column, Y = row). A closed line ends on its first point.
        /// </summary>
        public List<List<Point>> Lines { get; set; } = new List<List<Point>>();
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
