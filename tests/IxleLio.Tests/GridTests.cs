/*
 * Tests Grid.ReadFile on ESRI, GRASS and header-less grids, and on input it should reject. Each
 * case goes through read, which writes the text to a temporary file, reads it back and deletes the
 * file before returning the grid.
 */
using System.Globalization;
using System.IO;
using IxleLio.Classes;
using Xunit;

namespace IxleLio.Tests
{
    public class GridTests
    {
        private static Grid read(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            Grid grid = Grid.ReadFile(file);
            File.Delete(file);
            return grid;
        }

        [Fact]
        public void ReadsEsriGrid()
        {
            // The header mixes upper case, tabs and a blank line, and the first data row has a
            // comma after 1, so the reader is expected to tolerate all of these.
            Grid grid = read(
                "NCOLS 3\nnrows\t2\nxllcorner 100\nyllcorner 200\ncellsize 10\nNODATA_value -9999\n\n" +
                "1,\t-9999 3\n\n4 5\t6\n");

            Assert.True(grid.IsEsriGrid);
            Assert.False(grid.IsGrassGrid);
            Assert.Equal(3, grid.Ncols);
            Assert.Equal(2, grid.Nrows);
            // The upper-right corner is lower-left plus size times cellsize: 100 + 3 × 10 = 130
            // and 200 + 2 × 10 = 220.
            Assert.Equal(130, grid.Xrucorner);
            Assert.Equal(220, grid.Yrucorner);
            Assert.Equal(-9999, grid.Datas[1, 0]);
            Assert.Equal(4, grid.Datas[0, 1]);
            // Min is expected to be 1, not -9999, so cells equal to NODATA_value are left out of
            // the range.
            Assert.Equal(1, grid.Min);
            Assert.Equal(6, grid.Max);
            Assert.Equal(grid.Min, grid.DisplayMin);
            Assert.Equal(grid.Max, grid.DisplayMax);

            // Without the NODATA_value line the default -9999 applies; dots stay decimal points
            // under a culture that writes decimal commas.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The finally block restores the old culture even if read throws, so later tests keep
            // their own number format.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                grid = read("ncols 2\nnrows 1\nxllcorner 0.5\nyllcorner 0\ncellsize 1\n-9999 2.5\n");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.True(grid.IsEsriGrid);
            // 0.5 + 2 × 1 = 2.5, and the -9999 cell is skipped, so Min is 2.5.
            Assert.Equal(2.5, grid.Xrucorner);
            Assert.Equal(2.5, grid.Datas[1, 0]);
            Assert.Equal(2.5, grid.Min);
        }

        [Fact]
        public void ReadsGrassGrid()
        {
            Grid grid = read(
                "north: 40\nsouth: 10\neast: 70\nwest: 20\nrows: 2\ncols: 3\n" +
                "1 2 3\n4 -9999 6\n");

            Assert.True(grid.IsGrassGrid);
            Assert.False(grid.IsEsriGrid);
            Assert.Equal(20, grid.Xllcorner);
            Assert.Equal(10, grid.Yllcorner);
            Assert.Equal(70, grid.Xrucorner);
            Assert.Equal(40, grid.Yrucorner);
            Assert.Equal(2, grid.Nrows);
            Assert.Equal(3, grid.Ncols);
            Assert.Equal(1, grid.Cellsize);
            Assert.Equal(6, grid.Datas[2, 1]);
            // Here -9999 is expected as Min, so in a GRASS grid it counts as an ordinary value.
            Assert.Equal(-9999, grid.Min);
            Assert.Equal(6, grid.Max);
        }

        [Fact]
        public void ReadsBareNumbers()
        {
            // Each line becomes a row and its token count the column count; the trailing blank
            // line adds no row.
            Grid grid = read("1 2\n3 4\n5 6\n\n");

            Assert.False(grid.IsEsriGrid);
            Assert.False(grid.IsGrassGrid);
            Assert.Equal(2, grid.Ncols);
            Assert.Equal(3, grid.Nrows);
            Assert.Equal(2, grid.Datas[1, 0]);
            Assert.Equal(5, grid.Datas[0, 2]);
            Assert.Equal(1, grid.Min);
            Assert.Equal(6, grid.Max);
        }

        [Fact]
        public void ReturnsNullForUnreadableInput()
        {
            // Null is expected for each of four inputs: a path in a missing directory, a
            // non-numeric cell, a grid whose values all equal NODATA_value, and a header that ends
            // before cellsize and data.
            Assert.Null(Grid.ReadFile(Path.Combine(Path.GetTempPath(), "no-such-dir", "missing.asc")));
            Assert.Null(read("1 2\n3 x\n"));
            Assert.Null(read(
                "ncols 2\nnrows 1\nxllcorner 0\nyllcorner 0\ncellsize 1\nNODATA_value -1\n-1 -1\n"));
            Assert.Null(read("ncols 2\nnrows 1\nxllcorner 0\nyllcorner 0\n"));
        }
    }
}
