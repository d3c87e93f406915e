/*
 * Loads a text raster into a two-dimensional double array, recognising an ESRI ASCII header, a
 * GRASS ASCII header, or no header at all. ReadFile drives the flow. It tries the ESRI header
 * parser first and falls back to the GRASS parser only when that fails, then parses the remaining
 * lines as numbers while tracking the minimum and maximum. Both header parsers write into the same
 * instance, and on failure each one sets Ncols and Nrows from the line where it stopped, so
 * headerless files still get dimensions. All tokenising goes through split, and any exception
 * while reading makes ReadFile return null instead of a Grid.
 */
using System.Globalization;
using System.Linq;

namespace IxleLio.Classes
{
    // GRASS: north, south, east, west, rows, cols
    // ESRI: ncols, nrows, xllcorner, yllcorner, cellsize, NODATA_value
    /// <summary>
    /// ASCIIファイルまたはその同類（GRASS、ESRIなど）を扱うクラス
    /// </summary>
    public class Grid
    {
        /// <summary>
        /// 列数
        /// </summary>
        public int Ncols { get; private set; }

        /// <summary>
        /// 行数
        /// </summary>
        public int Nrows { get; private set; }

        /// <summary>
        /// 左下の座標
        /// </summary>
        public double Xllcorner { get; private set; }

        /// <summary>
        /// 左下の座標
        /// </summary>
        public double Yllcorner { get; private set; }

        /// <summary>
        /// 右上の座標
        /// </summary>
        public double Xrucorner { get; private set; }

        /// <summary>
        /// 右上の座標
        /// </summary>
        public double Yrucorner { get; private set; }

        /// <summary>
        /// セルサイズ
        /// </summary>
        public double Cellsize { get; private set; }

        /// <summary>
        /// データなし値
        /// </summary>
        public double NODATA_value { get; private set; }

        /// <summary>
        /// データ
        /// </summary>
        public double[,] Datas { get; private set; }

        /// <summary>
        /// ESRIグリッドファイルならtrue
        /// </summary>
        public bool IsEsriGrid { get; private set; }

        /// <summary>
        /// GRASSグリッドファイルならtrue
        /// </summary>
        public bool IsGrassGrid { get; private set; }

        /// <summary>
        /// ファイルのパス
        /// </summary>
        public string FilePath = "";

        /// <summary>
        /// グリッドの最大値
        /// </summary>
        public double Max { get; private set; }

        /// <summary>
        /// グリッドの最小値
        /// </summary>
        public double Min { get; private set; }

        /// <summary>
        /// 表示領域における最大値
        /// </summary>
        public double DisplayMax = 0;

        /// <summary>
        /// 表示領域における最小値
        /// </summary>
        public double DisplayMin = 0;

        /// <summary>
        /// ヘッダの行数
        /// </summary>
        private int headerLines = 6;

        /// <summary>
        /// コンスタラクタ
        /// </summary>
        public Grid()
        {
            // These defaults stay in effect when a header does not set them: GRASS headers never
            // set Cellsize, and an ESRI header without NODATA_value keeps -9999.
            Cellsize = 1;
            NODATA_value = -9999;
            this.Datas = new double[0, 0];
        }


        /// <summary>
        /// ファイルを読み込むスタティックメソッド
        /// </summary>
        /// <param name="file">ファイル</param>
        /// <returns>失敗ならnullが、成功ならGridクラスの値が返る</returns>
        public static Grid ReadFile(string file)
        {
            // Every failure ends in the catch and returns null: a missing file, fewer than six
            // lines, a token that does not parse, a row longer than Ncols, more rows than Nrows,
            // or no counted values.
            try
            {
                Grid grid = new Grid();
                string[] lines = System.IO.File.ReadAllLines(file);
                grid.FilePath = file;
                // Order matters here because GRASS is tried only when ESRI fails, and its failure
                // branch overwrites the Ncols and Nrows that the ESRI failure branch guessed.
                grid.IsEsriGrid = grid.readEsriHeader(lines);
                if (!grid.IsEsriGrid)
                {
                    grid.IsGrassGrid = grid.readGrassHeader(lines);
                }

                // GRASS headers take six lines and ESRI headers six, or five without NODATA_value,
                // so data starts after them, or at line 0 for bare numbers.
                int i = 0;
                if (grid.IsEsriGrid || grid.IsGrassGrid)
                    i = grid.headerLines;

                // The array is indexed [column, row], so callers read Datas[x, y], where y = 0 is
                // the first non-blank data line in the file.
                grid.Datas = new double[grid.Ncols, grid.Nrows];

                double? max = null;
                double? min = null;

                // Blank lines are skipped, so data rows are counted apart from line numbers.
                int dataRow = 0;
                for (int row = i; row < lines.Length; row++)
                {
                    if (lines[row].Trim() == "") continue; // 空行
                    string[] datas = grid.split(lines[row]);
                    for (int col = 0; col < datas.Length; col++)
                    {
                        // InvariantCulture makes a decimal point parse the same way on every
                        // machine locale.
                        double v = double.Parse(datas[col], CultureInfo.InvariantCulture);
                        grid.Datas[col, dataRow] = v;
                        // This is an exact equality test, and only ESRI grids skip NODATA_value,
                        // so -9999 cells in a GRASS grid still count toward Min and Max.
                        if (grid.IsEsriGrid && grid.NODATA_value == v)
                        {
                            // データなし
                        }
                        else
                        {
                            // The first accepted value sets both bounds. For example, values 3,
                            // -9999 and 7 in an ESRI grid with the default NODATA give Min 3 and
                            // Max 7.
                            if (!max.HasValue || (max.HasValue && max.Value < v)) max = v;
                            if (!min.HasValue || (min.HasValue && min.Value > v)) min = v;
                        }
                    }
                    dataRow++;
                }

                // If there were no data lines or every value was NODATA, max is still null, so
                // .Value throws and ReadFile returns null.
                grid.Max = max.Value;
                grid.Min = min.Value;
                // The display range starts as the full data range.
                grid.DisplayMax = grid.Max;
                grid.DisplayMin = grid.Min;

                return grid;
            }
            catch
            {
                // どうしようもないのでnullを返す
                return null;
            }
        }


        /// <summary>
        /// Matches the first six lines against the ESRI keywords in a fixed order, ignoring case,
        /// and stores each value. It returns true once the first five match, even if the sixth does
        /// not.
        /// </summary>
        private bool readEsriHeader(string[] lines)
        {
            string[] heads = new string[] {
                "ncols",
                "nrows",
                "xllcorner",
                "yllcorner",
                "cellsize",
                "NODATA_value",
            };

            for (int i = 0; i < heads.Length; i++)
            {
                string[] datas = split(lines[i]);
                if (datas[0].ToUpper() != heads[i].ToUpper())
                {
                    // NODATA_value is optional: without it the header ends here and the default
                    // -9999 stays.
                    if (i == 5)
                    {
                        // The header is then five lines long, and the sixth line is read as data.
                        this.headerLines = 5;
                        break;
                    }
                    // When the file is not ESRI, dimensions for a headerless file are guessed from
                    // the token count of the failing line and the number of non-blank lines. For
                    // bare numbers the failing line is the first line.
                    this.Ncols = datas.Length;
                    this.Nrows = lines.Where(p => p.Trim() != "").Count();
                    return false;
                }
                switch (i)
                {
                    case 0:
                        this.Ncols = int.Parse(datas[1]);
                        break;
                    case 1:
                        this.Nrows = int.Parse(datas[1]);
                        break;
                    case 2:
                        this.Xllcorner = double.Parse(datas[1], CultureInfo.InvariantCulture);
                        break;
                    case 3:
                        this.Yllcorner = double.Parse(datas[1], CultureInfo.InvariantCulture);
                        break;
                    case 4:
                        this.Cellsize = double.Parse(datas[1], CultureInfo.InvariantCulture);
                        break;
                    case 5:
                        this.NODATA_value = double.Parse(datas[1], CultureInfo.InvariantCulture);
                        break;
                    default: break;
                }
            }
            // The right and upper edges are derived from the cell counts. For example, xllcorner
            // 100, cellsize 10 and ncols 5 give Xrucorner 150.
            this.Xrucorner = this.Xllcorner + this.Cellsize * this.Ncols;
            this.Yrucorner = this.Yllcorner + this.Cellsize * this.Nrows;

            return true;
        }


        /// <summary>
        /// The GRASS keywords must all appear in this order, none omitted. All six lines are
        /// header, so headerLines keeps its value of 6.
        /// </summary>
        private bool readGrassHeader(string[] lines)
        {
            string[] heads = new string[] {
                "north",
                "south",
                "east",
                "west",
                "rows",
                "cols",
            };

            for (int i = 0; i < heads.Length; i++)
            {
                string[] dats = split(lines[i]);
                if (dats[0].ToUpper() != heads[i].ToUpper())
                {
                    // This is the same fallback as in the ESRI parser, so for a bare file it
                    // reproduces the same guess.
                    this.Ncols = dats.Length;
                    this.Nrows = lines.Where(p => p.Trim() != "").Count();
                    return false;
                }

                switch (i)
                {
                    case 0:
                        // GRASS gives the corners directly, so no cell size is derived and
                        // Cellsize stays 1.
                        this.Yrucorner = double.Parse(dats[1], CultureInfo.InvariantCulture);
                        break;
                    case 1:
                        this.Yllcorner = double.Parse(dats[1], CultureInfo.InvariantCulture);
                        break;
                    case 2:
                        this.Xrucorner = double.Parse(dats[1], CultureInfo.InvariantCulture);
                        break;
                    case 3:
                        this.Xllcorner = double.Parse(dats[1], CultureInfo.InvariantCulture);
                        break;
                    case 4:
                        this.Nrows = int.Parse(dats[1]);
                        break;
                    case 5:
                        this.Ncols = int.Parse(dats[1]);
                        break;
                }
            }

            return true;
        }


        /// <summary>
        /// Colons, commas and tabs become spaces, and runs of spaces collapse to one. For example,
        /// "ncols:\t 5" yields ["ncols", "5"], while a blank line yields a single empty token.
        /// </summary>
        private string[] split(string str)
        {
            // セパレータはスペースかタブかコロンかコンマのいずれか
            str = str.Replace(":", " ");
            str = str.Replace(",", " ");
            str = str.Replace("\t", " ");
            str = str.Trim();
            while (str.Contains("  "))
            {
                // "  "を" "に置き換えを繰り返して、１つのスペースに収める
                str = str.Replace("  ", " ");
            }
            return str.Split(' ');
        }
    }
}
