/*
 * Checks PointSourceIdentification on plume grids: which cells PollutionPointEegedetect2D marks,
 * which cells TraceEdge marks from a seed, and which centres N_det_save returns. Edge arrays are
 * indexed [row, column], the transpose of the grid data.
 */
using System;
using System.Linq;
using Xunit;

namespace PMTPointSourceIdentification.Tests
{
    public class PointSourceIdentificationTests
    {
        private static PointSourceIdentification Identification(double height, params (int Column, int Row)[] centres)
        {
            // Builds a 30 by 40 grid on a 0.3 background; these thresholds hold unless a test
            // resets one.
            return new PointSourceIdentification { DataSource = Grids.Plumes(height, centres), DRateLow = 1, Exta_rth = 0.5, Dis_rth = 150 };
        }

        [Fact]
        public void PollutionPointEegedetect2D_MarksTheEdgesAroundThePlume()
        {
            var identification = Identification(1, (15, 25));

            identification.PollutionPointEegedetect2D(out double[,] N);

            int marked = 0;
            for (int x = 0; x < 40; x++)
            {
                for (int y = 0; y < 30; y++)
                {
                    // x is the row and y the column, so near means within 4 cells of row 25,
                    // column 15, the plume centre.
                    bool near = Math.Abs(x - 25) <= 4 && Math.Abs(y - 15) <= 4;
                    // A marked cell is expected to hold 10 × 1.3, ten times the plume's peak
                    // value.
                    Assert.True(N[x, y] == 0 || (near && N[x, y] == 10 * 1.3));
                    marked += N[x, y] == 0 ? 0 : 1;
                }
            }
            Assert.True(marked >= 8);

            // A hard target in column 1 gives a magnitude above 1023, and it is still an edge.
            identification = Identification(1);
            identification.DataSource.Data[1, 20] = 3000;
            identification.PollutionPointEegedetect2D(out N);
            // Grid cell [1, 20] is column 1, row 20, so it appears in N at [20, 1].
            Assert.Equal(10 * 3000, N[20, 1]);
        }

        [Fact]
        public void TraceEdge_MarksTheEdgeCellsItFollows()
        {
            var identification = Identification(1, (15, 25));
            var N = new double[40, 30];
            // Each step takes the previous step's outputs, so this order is needed before
            // TraceEdge.
            identification.ComValueDirection(out double[,] P, out double[,] Q, out double[,] M, out double[,] Theta);
            identification.NonMaximumSuppression(P, Q, M, Theta, N);
            identification.GradientThresholdSelect(M, N, out double nThrHigh, out double nThrLow);

            // The seed is row 22, column 15, three rows from the plume centre; the low threshold
            // is truncated to int.
            identification.TraceEdge(22, 15, (int)nThrLow, N, M);

            // Over the flattened 40 by 30 array, k / 30 is the row and k % 30 the column, and
            // traced cells are expected to hold 15.
            var traced = Enumerable.Range(0, 40 * 30).Where(k => N[k / 30, k % 30] == 15).ToList();
            Assert.True(traced.Count >= 4);
            Assert.All(traced, k => Assert.True(Math.Abs(k / 30 - 25) <= 4 && Math.Abs(k % 30 - 15) <= 4));
        }

        [Fact]
        public void N_det_save_GivesTheCentreOfEachPlume()
        {
            var identification = Identification(1, (8, 22), (22, 30));
            identification.PollutionPointEegedetect2D(out double[,] N);
            double[,] NN = null;
            int iss = 0;

            // NN and iss are passed by ref and set by the call. Each row of Aver_setua is one
            // source, given as column then row.
            identification.N_det_save(N, out double[,] Nds2, out double[,] Aver_setua, ref NN, ref iss);

            Assert.Equal(2, Aver_setua.GetLength(0));
            Assert.InRange(Aver_setua[0, 0], 6, 10);
            Assert.InRange(Aver_setua[0, 1], 20, 24);
            Assert.InRange(Aver_setua[1, 0], 20, 24);
            Assert.InRange(Aver_setua[1, 1], 28, 32);
            Assert.NotEqual(0, NN[0, 2]);

            // The second seed lies within Spl of the origin, where the consumed slots are.
            identification = Identification(1, (27, 19), (4, 21));
            identification.Dis_rth = 300;
            identification.PollutionPointEegedetect2D(out N);
            // NN and iss still hold the state left by the first call, so this run starts from that
            // state.
            identification.N_det_save(N, out Nds2, out Aver_setua, ref NN, ref iss);
            Assert.Equal(2, Aver_setua.GetLength(0));
            Assert.InRange(Aver_setua[1, 0], 1, 5);
            Assert.InRange(Aver_setua[1, 1], 19, 23);
        }

        [Fact]
        public void N_det_save_WithoutEdges_GivesSingleZeros()
        {
            var identification = Identification(1);
            identification.PollutionPointEegedetect2D(out double[,] N);
            double[,] NN = null;
            int iss = 0;

            identification.N_det_save(N, out double[,] Nds2, out double[,] Aver_setua, ref NN, ref iss);

            // A flat 0.3 grid has no edges, so both outputs are expected to be a single zero cell.
            Assert.Equal(new double[1, 1], Aver_setua);
            Assert.Equal(new double[1, 1], NN);
        }

        [Fact]
        public void PollutionPointEegedetect2D_WithDefaultThresholds_MarksNoEdgeAboveRow15()
        {
            var identification = Identification(1, (8, 22), (22, 30));
            identification.DRateLow = 0;
            identification.Exta_rth = 0;

            identification.PollutionPointEegedetect2D(out double[,] N);

            // The plumes sit at rows 22 and 30, so with both thresholds at 0, rows 1 to 14 of N
            // must stay unmarked.
            for (int x = 1; x < 15; x++)
            {
                for (int y = 0; y < 30; y++)
                {
                    Assert.Equal(0, N[x, y]);
                }
            }
        }
    }
}
