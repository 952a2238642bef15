using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAExtras
{
    // Holds the information relative to a bitmap file (used to access the texture after).
    struct BitmapInfo
    {
        public String strFilename; // The filename
        /// <summary>
        /// Number of glyph cells across and down in the bitmap grid.
        /// </summary>
        public int    nX;          // The number of vertical bitmaps
        public int    nY;          // The number of horizontal bitmaps
    };

    // Holds the information relative to a font glyph contained in a bitmap texture.
    struct GlyphInfo
    {
        public int nBitmapID;       // The ID of the bitmap containing that glyph
        public int nOriginX;        // X coordinate of the char in the bitmap
        public int nOriginY;        // Y coordinate of the char in the bitmap
        public int nWidth;          // Width of the char in the bitmap
        public int nHeight;         // Height of the char in the bitmap
        /// <summary>
        /// Horizontal step to the next glyph and the offset before drawing this one.
        /// </summary>
        public int nAdvanceWidth;
        public int nLeftSideBearing;
    };

    // Holds the data concerning a char displayed by the scroller
    struct BitmapScrollChar
    {
        public int X;                       // Pos x in the screen
        public int Y;                       // Pos y in the screen
        /// <summary>
        /// A copy of the glyph info, as GlyphInfo is a struct.
        /// </summary>
        public GlyphInfo Glyph;  // The glyph in the bitmap that belongs to the char
    };

    // Holds the variable information for a scroller, containing the text itself, the current position,
    // the 'from' & 'to' position, the time to take to move between them. It also contains data for oscillations.
    struct ScrollerInfo
    {
        /// <summary>
        /// Start and end positions the scroller moves between.
        /// </summary>
        public int nFromX, nToX;
        public int nFromY, nToY;
        public Vector2 vecDirection;
        public String strText;
        public BitmapScrollChar[] DisplayedChars;
        public int nCurrentPos;
        public float fScale;
        /// <summary>
        /// How many characters fit on screen at once, sizing the displayed character array.
        /// </summary>
        public int nNbCharsPerScreen;
    };
}
