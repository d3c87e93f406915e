/*
 * Prints a report for each file path given as an argument, using the grid Grid.ReadFile returns.
 * The report has the detected format, size, corner coordinates, cell size, no-data value, value
 * range and every cell row by row. If ReadFile returns null, the program prints a one-line notice
 * and moves on to the next path.
 */
using System;
using System.Linq;
using IxleLio.Classes;

namespace IxleLio.GridInfo
{
    /// <summary>
    /// Reads each grid file named on the command line with Grid.ReadFile and prints what it read.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: GridInfo FILE...");
                // Exit code 2 marks a missing argument; unreadable files still end in 0.
                return 2;
            }

            foreach (string file in args)
            {
                Grid grid = Grid.ReadFile(file);
                if (grid == null)
                {
                    Console.WriteLine(file + ": could not be read");
                    continue;
                }

                // IsEsriGrid is tested first, so it decides the label if both flags are set.
                string format = grid.IsEsriGrid ? "ESRI" : grid.IsGrassGrid ? "GRASS" : "bare numbers";
                Console.WriteLine(file + ": " + format);
                Console.WriteLine("  ncols " + grid.Ncols + ", nrows " + grid.Nrows);
                Console.WriteLine("  lower-left (" + grid.Xllcorner + ", " + grid.Yllcorner + "), upper-right ("
                    + grid.Xrucorner + ", " + grid.Yrucorner + ")");
                Console.WriteLine("  cellsize " + grid.Cellsize + ", NODATA_value " + grid.NODATA_value);
                Console.WriteLine("  min " + grid.Min + ", max " + grid.Max);
                for (int row = 0; row < grid.Nrows; row++)
                {
                    // Datas is indexed column first, so each printed row is built by walking the
                    // columns at a fixed row.
                    Console.WriteLine("  " + string.Join(" ", Enumerable.Range(0, grid.Ncols).Select(col => grid.Datas[col, row])));
                }
            }
            return 0;
        }
    }
}
