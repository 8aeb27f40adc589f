// Usage: Example GRID DRateLow Exta_rth Dis_rth. GRID has one line per grid row, its values
// separated by spaces.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using LidarWare.Controls.WPF;
using PMTPointSourceIdentification;

// Reads a grid of numbers from the file named by the first argument, finds contour bands and point
// sources in it, and prints both. Blank lines are skipped, and each value is parsed with the
// invariant culture, so the decimal separator is always '.'.
var rows = File.ReadAllLines(args[0])
    .Where(line => line.Trim().Length > 0)
    .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries)
        .Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray())
    .ToArray();
// File rows become the second index because GridDataSource.Data is indexed [column, row]. The
// width comes from the first row, so a longer later row throws IndexOutOfRangeException and a
// shorter one leaves zeros.
var data = new double[rows[0].Length, rows.Length];
for (int j = 0; j < rows.Length; j++)
{
    for (int i = 0; i < rows[j].Length; i++)
    {
        data[i, j] = rows[j][i];
    }
}
var grid = new GridDataSource<double>(data);

var contour = new ContourIdentification { DataSource = grid };
// PreProcessDataSource fills AvgMedian and AvgMax before ProcessContour builds the bands.
contour.PreProcessDataSource();
var bands = contour.ProcessContour();
Console.WriteLine($"AvgMedian {contour.AvgMedian:0.###}, AvgMax {contour.AvgMax:0.###}");
foreach (var band in bands)
{
    Console.WriteLine($"band {band.MinLevel:0.###} to {band.MaxLevel:0.###}: {band.Collection.Lines.Count} lines");
}

var identification = new PointSourceIdentification
{
    DataSource = grid,
    DRateLow = double.Parse(args[1], CultureInfo.InvariantCulture),
    Exta_rth = double.Parse(args[2], CultureInfo.InvariantCulture),
    Dis_rth = double.Parse(args[3], CultureInfo.InvariantCulture)
};
identification.PollutionPointEegedetect2D(out double[,] N);
Console.WriteLine($"edge points: {N.Cast<double>().Count(value => value != 0)}");

double[,] NN = null;
int iss = 0;
identification.N_det_save(N, out double[,] Nds2, out double[,] Aver_setua, ref NN, ref iss);
// A grid without edges yields a single zero cell, so fewer than two columns means no position.
if (Aver_setua.GetLength(1) < 2)
{
    Console.WriteLine("no point source");
}
else
{
    for (int v = 0; v < Aver_setua.GetLength(0); v++)
    {
        // Column 0 of each row is the grid column and column 1 the grid row.
        Console.WriteLine($"point source at column {Aver_setua[v, 0]:0.##}, row {Aver_setua[v, 1]:0.##}");
    }
}
