/*
 * Holds one goody definition read from an XML element: its name, points, update state, cue and a
 * rows-by-cols grid of tile numbers. The constructor reads the attributes and ParseTable turns the
 * comma-separated TilesNumber list into that grid row by row. IsGoody and GetFirstTilePosition
 * then scan the grid for a given tile number.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DataDrivenGameFW
{
    public class Goody
    {
        public string name;

        public int rows;
        public int cols;
        /// <summary>
        /// Indexed [row, col] and filled row by row from TilesNumber.
        /// </summary>
        public int[,] tiles;
        public int points;
        public string updateState;
        public string cue;

        public Goody(XmlElement element)
        {
            name = element.GetAttribute("Name");

            // Int32.Parse throws if Cols, Rows or Points is missing (an empty string) or is not an
            // integer. cols and rows must be set before ParseTable uses them.
            cols = Int32.Parse(element.GetAttribute("Cols"));
            rows = Int32.Parse(element.GetAttribute("Rows"));
            points = Int32.Parse(element.GetAttribute("Points"));
            tiles = ParseTable(element.GetAttribute("TilesNumber"), cols, rows);
            updateState = element.GetAttribute("UpdateState");
            cue = element.GetAttribute("Cue");
        }

      /// <summary>
      /// Scans every cell and returns true on the first one equal to tileNb.
      /// </summary>
      public bool IsGoody(int tileNb)
      {
        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                if (tiles[row, col] == tileNb)
                {
                    return true;
                }
            }
        }

        return false;
      }

      /// <summary>
      /// Returns the negated column and row of the first match in a row-major scan. It returns (0,0)
      /// both when there is no match and when the match is at (0,0).
      /// </summary>
      public Vector2 GetFirstTilePosition(int tileNb)
      {
          Vector2 retour = new Vector2();
          Vector2 posTemp = new Vector2();

          for (int row = 0; row < rows; row++)
          {
              for (int col = 0; col < cols; col++)
              {
                  if (tiles[row, col] == tileNb)
                  {
                      posTemp.X = col;
                      posTemp.Y = row;
                      return -posTemp;
                  }
              }
          }
          retour.X = -posTemp.X;
          retour.Y = -posTemp.Y;
          return retour;
      }
      /// <summary>
      /// Width of the grid in tiles.
      /// </summary>
      public int GetLength()
      {
        return cols;
      }

      public int GetHeight()
      {
        return rows;
      }

        private int[,] ParseTable(String table, int cols, int rows)
        {
            int[,] retour = new int[rows, cols];

            String[] numbers = table.Split(',');
            // The number of values must equal cols*rows exactly; more or fewer throws. Example:
            // Cols=3 and Rows=2 need six values, and "1,2,3,4,5,6" gives row 0 = 1,2,3 and row 1 =
            // 4,5,6.
            if (numbers.Length != cols * rows) throw new ArgumentException(String.Format("{0} doesn't have enough values {1} instead of {2} ",table,numbers.Length,rows*cols));;

            int n = 0;
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    // Uses the invariant culture so the machine's locale does not affect parsing;
                    // a blank or non-numeric entry throws.
                    retour[row, col] = Int32.Parse(numbers[n++],
                                System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            return retour;
        }
    }


}
