// Stand-in for LidarWare.Controls.WPF's GridDataSource<T>, which no registry here serves: only what src/ uses.
namespace LidarWare.Controls.WPF
{
    public class GridDataSource<T>
    {
        public GridDataSource(T[,] data)
        {
            Data = data;
        }

        /// <summary>
        /// Indexed [column, row].
        /// </summary>
        public T[,] Data { get; set; }

        public int Width => Data.GetLength(0);

        public int Height => Data.GetLength(1);
    }
}
