// Stand-in for LidarWare.Controls.WPF's ContourBuilder, which no registry here serves: the members
// that src/ uses, with the contour lines computed by marching squares.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace LidarWare.Controls.WPF
{
    public class ContourBuilder
    {
        public GridDataSource<double> DataSource { get; set; }

        public Range<double> MinMax { get; set; }

        public ContourCollection BuildContour(double level)
        {
            var data = DataSource.Data;
            int width = DataSource.Width;
            // Each crossing is keyed by the grid side it lies on, so that two squares sharing a
            // side share the point, and each key links to the crossings it is joined to.
            var points = new Dictionary<int, Point>();
            var links = new Dictionary<int, List<int>>();

            for (int i = 0; i < width - 1; i++)
            {
                for (int j = 0; j < DataSource.Height - 1; j++)
                {
                    // The square's corners in order around it; side k joins corners k and k + 1 and
                    // is crossed from its lower corner, so both squares on a side get one point.
                    int[] cx = { i, i + 1, i + 1, i };
                    int[] cy = { j, j, j + 1, j + 1 };
                    var crossings = new List<int>();
                    for (int k = 0; k < 4; k++)
                    {
                        int a = k < 2 ? k : (k + 1) % 4;
                        int b = k < 2 ? k + 1 : k;
                        if ((data[cx[a], cy[a]] >= level) != (data[cx[b], cy[b]] >= level))
                        {
                            int key = 2 * (cy[a] * width + cx[a]) + (cy[a] == cy[b] ? 0 : 1);
                            double t = (level - data[cx[a], cy[a]]) / (data[cx[b], cy[b]] - data[cx[a], cy[a]]);
                            points[key] = new Point(cx[a] + t * (cx[b] - cx[a]), cy[a] + t * (cy[b] - cy[a]));
                            crossings.Add(key);
                        }
                    }

                    // A saddle: the lines cut off the two corners that lie on the other side of
                    // the level from the square's centre.
                    if (crossings.Count == 4
                        && (data[i + 1, j] >= level) == ((data[i, j] + data[i + 1, j] + data[i + 1, j + 1] + data[i, j + 1]) / 4 >= level))
                    {
                        crossings.Add(crossings[0]);
                        crossings.RemoveAt(0);
                    }

                    for (int k = 0; k < crossings.Count; k += 2)
                    {
                        Link(links, crossings[k], crossings[k + 1]);
                        Link(links, crossings[k + 1], crossings[k]);
                    }
                }
            }

            // Open lines start at a crossing with one link; what is left after them is closed.
            var collection = new ContourCollection();
            var visited = new HashSet<int>();
            foreach (int start in links.Keys.OrderBy(key => links[key].Count).ToList())
            {
                if (!visited.Add(start))
                {
                    continue;
                }

                var line = new List<Point> { points[start] };
                int key = start;
                while (links[key].Any(next => !visited.Contains(next)))
                {
                    key = links[key].First(next => !visited.Contains(next));
                    visited.Add(key);
                    line.Add(points[key]);
                }

                if (links[start].Count == 2)
                {
                    line.Add(points[start]);
                }

                collection.Lines.Add(line);
            }

            return collection;
        }

        private static void Link(Dictionary<int, List<int>> links, int from, int to)
        {
            if (!links.ContainsKey(from))
            {
                links[from] = new List<int>();
            }

            links[from].Add(to);
        }
    }
}
