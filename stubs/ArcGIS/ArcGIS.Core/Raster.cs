// Stand-in for the ArcGIS Pro SDK (ArcGIS.Core.Data.Raster): an in-memory raster, a grid of cells per band placed by its
// upper-left corner and cell size; map coordinates convert to pixel (column, row) and a pixel reads its band value.
using System;

namespace ArcGIS.Core.Data.Raster
{
    public class Raster : CoreObjectsBase
    {
        private readonly double _xMin, _yMax, _cellWidth, _cellHeight;
        private readonly object[][,] _bands;

        // bands[b][row, column]
        internal Raster(double xMin, double yMax, double cellWidth, double cellHeight, object[][,] bands)
        {
            _xMin = xMin; _yMax = yMax; _cellWidth = cellWidth; _cellHeight = cellHeight; _bands = bands;
        }

        public Tuple<int, int> MapToPixel(double x, double y) =>
            Tuple.Create((int)Math.Floor((x - _xMin) / _cellWidth), (int)Math.Floor((_yMax - y) / _cellHeight));

        public object GetPixelValue(int band, int column, int row)
        {
            var grid = _bands[band];
            if (row < 0 || column < 0 || row >= grid.GetLength(0) || column >= grid.GetLength(1)) return null;
            return grid[row, column];
        }
    }
}
