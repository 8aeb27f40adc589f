/*
 * Checks ContourIdentification. PreProcessDataSource should take AvgMedian from a centred window
 * of the sorted samples and AvgMax from the top ones. ProcessContour should return contiguous
 * bands, from high to low, with closed lines around a plume.
 */
using System.Linq;
using LidarWare.Controls.WPF;
using Xunit;

namespace PMTPointSourceIdentification.Tests
{
    public class ContourIdentificationTests
    {
        [Fact]
        public void PreProcessDataSource_AveragesTheCentredWindowAndTheTopValuesCappedAtOne()
        {
            ContourIdentification Process(double scale)
            {
                // Twelve samples 0.1 to 1.2 times scale; 0, -1, 2 and 5 lie outside (0, 2).
                var data = new double[4, 4];
                for (int k = 0; k < 12; k++)
                {
                    // k % 4 is the column and k / 4 the row, so rows 0 to 2 are filled and cell
                    // [3, 3] stays 0.
                    data[k % 4, k / 4] = (k + 1) / 10.0 * scale;
                }
                data[0, 3] = -1;
                data[1, 3] = 2;
                data[2, 3] = 5;
                var contour = new ContourIdentification { DataSource = new GridDataSource<double>(data), MeanLength = 4 };
                contour.PreProcessDataSource();
                return contour;
            }

            var half = Process(0.5);
            // At scale 0.5 the samples run from 0.05 to 0.6. The middle four, 0.25 to 0.4, average
            // 0.325, and the top four, 0.45 to 0.6, average 0.525.
            Assert.Equal(0.325, half.AvgMedian, 9);
            Assert.Equal(0.525, half.AvgMax, 9);

            var full = Process(1);
            Assert.Equal(0.65, full.AvgMedian, 9);
            // At scale 1 the top four average 1.05, which is capped to 1.
            Assert.Equal(1, full.AvgMax);
        }

        [Fact]
        public void PreProcessDataSource_WithFewerSamplesThanMeanLength_AveragesAllAndKeepsAvgMax()
        {
            var contour = new ContourIdentification { DataSource = new GridDataSource<double>(new double[,] { { 0.2, 0.4 }, { 0.6, 1.6 } }) };

            contour.PreProcessDataSource();

            // The four samples average 2.8 / 4 = 0.7, and AvgMax is expected to stay at 0.8.
            Assert.Equal(0.7, contour.AvgMedian, 9);
            Assert.Equal(0.8, contour.AvgMax);
        }

        [Fact]
        public void ProcessContour_OnOnePlume_ReturnsBandsFromHighToLowWithLinesAroundThePlume()
        {
            var contour = new ContourIdentification { DataSource = Grids.Plumes(1, (15, 25)) };
            contour.PreProcessDataSource();

            var bands = contour.ProcessContour();

            Assert.Equal(3, bands.Length);
            Assert.Equal(2, bands[0].MaxLevel);
            for (int k = 0; k < bands.Length; k++)
            {
                // Each band starts where the one above it ends.
                Assert.True(k == 0 || bands[k].MaxLevel == bands[k - 1].MinLevel);
                var line = Assert.Single(bands[k].Collection.Lines);
                Assert.Equal(line.First(), line.Last());
                // X is the column and Y the row, so each line must enclose the plume centre at
                // column 15, row 25.
                Assert.True(line.Min(p => p.X) < 15 && line.Max(p => p.X) > 15);
                Assert.True(line.Min(p => p.Y) < 25 && line.Max(p => p.Y) > 25);
            }
        }

        [Fact]
        public void ProcessContour_DropsBandsWithoutLinesButKeepsTheTopBand()
        {
            // Levels 0.37, 0.475, 0.65, 0.825 and 0.93 over a plume that peaks at 0.6.
            var contour = new ContourIdentification { DataSource = Grids.Plumes(0.3, (15, 25)), AvgMedian = 0.3, AvgMax = 1 };

            // PreProcessDataSource is skipped, so the averages set above fix the levels. The band
            // starting at 0.65 lies above the 0.6 peak, gets no line and is expected to be absent,
            // while the empty top band stays.
            var bands = contour.ProcessContour();

            Assert.Equal(2, bands.Length);
            Assert.Equal(0.825, bands[0].MinLevel, 9);
            Assert.Empty(bands[0].Collection.Lines);
            Assert.Equal(0.475, bands[1].MinLevel, 9);
            Assert.Equal(0.65, bands[1].MaxLevel, 9);
            Assert.Single(bands[1].Collection.Lines);
        }
    }
}
