/*
 * Derives two levels from the grid's values and builds contour bands between them.
 * PreProcessDataSource sets AvgMedian and AvgMax from the values strictly between 0 and 2.
 * ProcessContour reads those two properties, so it should run after PreProcessDataSource or after
 * they are set by hand. It passes the range and a set of levels to the shared ContourBuilder. The
 * result lists the band running up to 2 first, then lower bands in falling order.
 */
using System.Collections.Generic;
using System.Linq;
using LidarWare.Controls.WPF;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace PMTPointSourceIdentification
{
    public class ContourIdentification
    {
        private readonly ContourBuilder _contourBuilder = new ContourBuilder();

        public int AreaLength { get; set; } = 5;

        /// <summary>
        /// Number of sorted values averaged for each level; when fewer values qualify, all of them
        /// are averaged for AvgMedian.
        /// </summary>
        public int MeanLength { get; set; } = 150;

        /// <summary>
        /// Number of levels ProcessContour computes; it must be at least 2, because levels[Length -
        /// 2] is read.
        /// </summary>
        public int IsolinesDensity { get; set; } = 5;

        public double AvgMedian { get; set; } = 0.5;

        public double AvgMax { get; set; } = 0.8;

        public GridDataSource<double> DataSource { get; set; }

        /// <summary>
        /// Fraction of the AvgMedian-to-AvgMax span by which the first and last levels are pulled
        /// inward.
        /// </summary>
        private const double shiftPercent = 0.1;

        public void PreProcessDataSource()
        {
            #region MeanSigns

            var bufData = new List<double>();

            for (int i = 0; i < DataSource.Width; i++)
            {
                for (int j = 0; j < DataSource.Height; j++)
                {
                    // Data is read as [column, row] here, with the first index below Width.
                    if (DataSource.Data[i, j] > 0 && DataSource.Data[i, j] < 2)
                    {
                        bufData.Add(DataSource.Data[i, j]);
                    }
                }
            }

            var minValues = bufData.OrderBy(val => val).ToList();
            var maxValues = bufData.OrderByDescending(val => val).ToList();

            // With fewer values than MeanLength only AvgMedian changes and AvgMax keeps its prior
            // value; with no qualifying value at all, Average throws InvalidOperationException.
            if (MeanLength > minValues.Count)
            {
                AvgMedian = minValues.Average();
            }
            else
            {
                // Takes the middle MeanLength values: with 400 values and MeanLength 150, length
                // is 125, so indices 125 to 274 are averaged.
                int length = (minValues.Count - MeanLength) / 2;
                AvgMedian = minValues.Skip(length).Take(MeanLength).Average();
                // AvgMax is the mean of the largest MeanLength values, capped at 1.
                AvgMax = maxValues.Take(MeanLength).Average();
                if (AvgMax > 1)
                {
                    AvgMax = 1;
                }
            }

            #endregion
        }

        public IdentificationResult[] ProcessContour()
        {
            _contourBuilder.DataSource = DataSource;
            _contourBuilder.MinMax = new Range<double>(AvgMedian, AvgMax);

            double delta = AvgMax - AvgMedian;
            double step = delta / (IsolinesDensity - 1);

            double[] levels = new double[IsolinesDensity];
            // Example with AvgMedian 0.5, AvgMax 0.8 and density 5: delta 0.3, step 0.075, levels
            // 0.53, 0.575, 0.65, 0.725, 0.77.
            levels[0] = AvgMedian + delta * shiftPercent;
            levels[levels.Length - 1] = AvgMax - delta * shiftPercent;
            for (int i = 1; i < levels.Length - 1; i++)
            {
                levels[i] = AvgMedian + i * step;
            }

            var collections = new List<IdentificationResult>();

            // The band at the second-highest level, 0.725 in the example, is always added even
            // with no lines and runs up to 2; the first and last levels never seed a contour.
            var col = _contourBuilder.BuildContour(levels[levels.Length - 2]);
            collections.Add(new IdentificationResult
            {
                MinLevel = levels[levels.Length - 2],
                MaxLevel = 2,
                Collection = col
            });

            // Lower bands span one level to the next and are kept only when they have lines; in
            // the example they are 0.65 to 0.725, then 0.575 to 0.65.
            for (int i = levels.Length - 3; i > 0; i--)
            {
                var collection = _contourBuilder.BuildContour(levels[i]);
                if (collection.Lines.Count > 0)
                {
                    collections.Add(new IdentificationResult
                    {
                        MinLevel = levels[i],
                        MaxLevel = levels[i + 1],
                        Collection = collection
                    });
                }
            }

            return collections.ToArray();
        }
    }
}
