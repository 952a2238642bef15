using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DataDrivenGameFW
{
    /// <summary>
    /// A tile map with a solid layer and an object (goody) layer, built from a TileMap element:
    ///
    ///   &lt;TileMap Name="Level" Texture="tiles" TileSize="40,40"&gt;
    ///     &lt;Solid&gt;
    ///       1,0,0,1
    ///       1,1,1,1
    ///     &lt;/Solid&gt;
    ///     &lt;Objects&gt;
    ///       0,2,0,0
    ///       0,0,0,0
    ///     &lt;/Objects&gt;
    ///   &lt;/TileMap&gt;
    ///
    /// Name is what ObjectInstance RefName matches. Texture is a sprite (see SpriteCache) cut into
    /// TileSize cells, numbered from 1 left to right, then top to bottom. Each layer holds one line
    /// of comma-separated tile numbers per row, all rows as long as the first; 0 is an empty cell.
    /// Both layers are required and have the same size. Any non-zero Solid tile blocks; Objects
    /// tiles are the goodies' TilesNumber and are drawn over the solid layer.
    ///
    /// The view is scrolled by whole pixels and starts at the map's top left. Positions given to
    /// the checks are screen positions (the object's centre), so the map point is the position
    /// plus the scroll. Each side check looks at the pixel just beyond the point on that side and
    /// returns -1 when it is free, or the screen coordinate the point may go to next to the
    /// blocking tile (ClampToObject snaps to it), or -2 on the left and right when that pixel is
    /// before the world's start or past its end. An object moving more than a pixel a frame can
    /// end up inside a tile by the rest of its step.
    /// </summary>
    public class TileMapEngine : NamedDrawableGameComponent
    {
        #region Fields
        private string textureName;
        private SpriteCache.SpriteReference spriteReference;
        private int tileWidth;
        private int tileHeight;
        // Indexed [row, col].
        private int[,] solid;
        private int[,] objects;
        // The view's top left in map pixels.
        private int scrollX;
        private int scrollY;
        #endregion Fields

        #region Constructors
        public TileMapEngine(XmlElement element)
        {
            name = element.GetAttribute("Name");
            textureName = element.GetAttribute("Texture");
            Vector2 tileSize = Command.ParseVector2(element.GetAttribute("TileSize"));
            tileWidth = (int)tileSize.X;
            tileHeight = (int)tileSize.Y;
            solid = ParseLayer(element["Solid"].InnerText);
            objects = ParseLayer(element["Objects"].InnerText);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Map size in tiles.
        /// </summary>
        public int Width
        {
            get { return solid.GetLength(1); }
        }

        public int Height
        {
            get { return solid.GetLength(0); }
        }

        /// <summary>
        /// Tile size in pixels.
        /// </summary>
        public int TileWidth
        {
            get { return tileWidth; }
        }

        public int TileHeight
        {
            get { return tileHeight; }
        }
        #endregion Properties

        #region Methods
        private static int[,] ParseLayer(string text)
        {
            List<string> rows = new List<string>();
            foreach (string line in text.Split('\n'))
            {
                if (line.Trim().Length > 0)
                {
                    rows.Add(line);
                }
            }

            int[,] layer = new int[rows.Count, rows[0].Split(',').Length];
            for (int row = 0; row < rows.Count; row++)
            {
                string[] numbers = rows[row].Split(',');
                for (int col = 0; col < layer.GetLength(1); col++)
                {
                    layer[row, col] = int.Parse(numbers[col], CultureInfo.InvariantCulture);
                }
            }
            return layer;
        }

        /// <summary>
        /// Whether the map pixel (x, y) is on a solid tile. Outside the map nothing is solid.
        /// </summary>
        private bool IsSolid(float x, float y)
        {
            return !IsOutside(x, y) && solid[(int)(y / tileHeight), (int)(x / tileWidth)] != 0;
        }

        private bool IsOutside(float x, float y)
        {
            return x < 0 || y < 0 || x >= Width * tileWidth || y >= Height * tileHeight;
        }

        /// <summary>
        /// Returns the cell (column, row) under pos and sets tileNum to its object tile number, 0
        /// for none; tileNum is left as it is when pos is outside the map.
        /// </summary>
        public Vector2 CheckObjectCollision(Vector2 pos, ref int tileNum)
        {
            float x = pos.X + scrollX;
            float y = pos.Y + scrollY;
            Vector2 cell = new Vector2((float)Math.Floor(x / tileWidth), (float)Math.Floor(y / tileHeight));
            if (!IsOutside(x, y))
            {
                tileNum = objects[(int)cell.Y, (int)cell.X];
            }
            return cell;
        }

        /// <summary>
        /// Clears the object tile at the cell hitTile + rel; pos is not needed.
        /// </summary>
        public void RemoveObject(Vector2 pos, Vector2 hitTile, Vector2 rel)
        {
            Vector2 cell = hitTile + rel;
            objects[(int)cell.Y, (int)cell.X] = 0;
        }

        /// <summary>
        /// Ground under pos: the screen Y just above the tile, or -1.
        /// </summary>
        public int CheckBottomCollision(Vector2 pos)
        {
            float y = pos.Y + scrollY + 1;
            if (IsSolid(pos.X + scrollX, y))
            {
                return (int)(y / tileHeight) * tileHeight - 1 - scrollY;
            }
            return -1;
        }

        /// <summary>
        /// Ceiling over pos: the screen Y just below the tile, or -1.
        /// </summary>
        public int CheckTopCollision(Vector2 pos)
        {
            float y = pos.Y + scrollY - 1;
            if (IsSolid(pos.X + scrollX, y))
            {
                return ((int)(y / tileHeight) + 1) * tileHeight - scrollY;
            }
            return -1;
        }

        /// <summary>
        /// Wall left of pos: the screen X just right of the tile, -2 at the world's start, or -1.
        /// </summary>
        public int CheckLeftCollision(Vector2 pos)
        {
            float x = pos.X + scrollX - 1;
            if (x < 0)
            {
                return -2;
            }
            if (IsSolid(x, pos.Y + scrollY))
            {
                return ((int)(x / tileWidth) + 1) * tileWidth - scrollX;
            }
            return -1;
        }

        /// <summary>
        /// Wall right of pos: the screen X just left of the tile, -2 at the world's end, or -1.
        /// </summary>
        public int CheckRightCollision(Vector2 pos)
        {
            float x = pos.X + scrollX + 1;
            if (x >= Width * tileWidth)
            {
                return -2;
            }
            if (IsSolid(x, pos.Y + scrollY))
            {
                return (int)(x / tileWidth) * tileWidth - 1 - scrollX;
            }
            return -1;
        }

        public bool IsOutOfMap(Vector2 pos)
        {
            return IsOutside(pos.X + scrollX, pos.Y + scrollY);
        }

        /// <summary>
        /// The scroll in whole tiles, and the pixels past them.
        /// </summary>
        public int GetLeftPosition()
        {
            return scrollX / tileWidth;
        }

        public int GetLeftSubPosition()
        {
            return scrollX % tileWidth;
        }

        public int GetTopPosition()
        {
            return scrollY / tileHeight;
        }

        public int GetTopSubPosition()
        {
            return scrollY % tileHeight;
        }

        public void SetMapLocation(int left, int leftSub, int top, int topSub)
        {
            scrollX = left * tileWidth + leftSub;
            scrollY = top * tileHeight + topSub;
        }

        public void ScrollByPixels(int dx, int dy)
        {
            scrollX += dx;
            scrollY += dy;
        }

        protected override void LoadGraphicsContent(bool loadAllContent)
        {
            spriteReference = C2DGame.Instance.spriteCache.GetSpriteReference(textureName);
            base.LoadGraphicsContent(loadAllContent);
        }

        /// <summary>
        /// Draws inside C2DGame's Begin/End of the shared game sprite batch.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            DrawLayer(solid);
            DrawLayer(objects);
            base.Draw(gameTime);
        }

        private void DrawLayer(int[,] layer)
        {
            int tilesPerRow = spriteReference.Texture.Width / tileWidth;
            Rectangle source = new Rectangle(0, 0, tileWidth, tileHeight);
            Rectangle destination = new Rectangle(0, 0, tileWidth, tileHeight);
            for (int row = 0; row < layer.GetLength(0); row++)
            {
                for (int col = 0; col < layer.GetLength(1); col++)
                {
                    int tile = layer[row, col];
                    if (tile == 0)
                    {
                        continue;
                    }
                    source.X = (tile - 1) % tilesPerRow * tileWidth;
                    source.Y = (tile - 1) / tilesPerRow * tileHeight;
                    destination.X = col * tileWidth - scrollX;
                    destination.Y = row * tileHeight - scrollY;
                    C2DGame.gameSpriteBatch.Draw(spriteReference.Texture, destination, source, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
            }
        }
        #endregion Methods
    }
}
