using System;
using System.Linq;
using LidarWare.Controls.WPF;

namespace PMTPointSourceIdentification.Tests
{
    internal static class Grids
    {
        /// <summary>
        /// 30 columns by 40 rows: a background of 0.3 and a round plume of the given height at each
        /// (column, row).
        /// </summary>
        public static GridDataSource<double> Plumes(double height, params (int Column, int Row)[] centres)
        {
            var data = new double[30, 40];
            for (int i = 0; i < 30; i++)
            {
                for (int j = 0; j < 40; j++)
                {
                    data[i, j] = 0.3 + centres.Sum(c => height * Math.Exp(-(Math.Pow(i - c.Column, 2) + Math.Pow(j - c.Row, 2)) / 12.5));
                }
            }

            return new GridDataSource<double>(data);
        }
    }
}
