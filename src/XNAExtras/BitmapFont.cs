using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XNAExtras
{
    /// <summary>
    /// A font whose glyphs are cells of one or more bitmaps, read from an XML descriptor. It draws
    /// strings and one horizontal scroller, each with its own SpriteBatch.
    /// </summary>
    public class BitmapFont
    {
        // Descriptor format (paths relative to the working directory):
        //
        //   <BitmapFont>
        //     <Bitmap File="Content\Data\fontsAmiga" Cols="16" Rows="6"/>
        //     <Glyph Char="A" Bitmap="0" X="16" Y="32" Width="16" Height="16" Advance="16" Lsb="0"/>
        //     ...
        //   </BitmapFont>
        //
        // Bitmap fills a BitmapInfo: File is the asset name given to the ContentManager, Cols and
        // Rows the number of glyph cells across and down. Bitmaps are numbered 0, 1, ... in order.
        // Glyph fills a GlyphInfo: Char is the character (XML escapes for " & <), Bitmap the number of
        // its bitmap, X, Y, Width and Height its cell in pixels, Advance the step to the next glyph
        // and Lsb the offset before drawing this one, both in pixels at scale 1.

        /// <summary>
        /// Scroller speed in pixels per second for a direction of length 1, so the direction's X is
        /// in pixels per 60th of a second.
        /// </summary>
        private const float SCROLL_SPEED = 60.0f;

        private BitmapInfo[] m_Bitmaps;
        private Dictionary<char, GlyphInfo> m_Glyphs = new Dictionary<char, GlyphInfo>();
        private Texture2D[] m_Textures;
        private SpriteBatch m_SpriteBatch;

        private ScrollerInfo m_Scroller;
        /// <summary>
        /// Number of used entries of m_Scroller.DisplayedChars, oldest (first to leave) first.
        /// </summary>
        private int m_nNbDisplayedChars;
        /// <summary>
        /// Fraction of a pixel moved but not yet applied to the integer character positions.
        /// </summary>
        private float m_fScrollRemainder;

        public BitmapFont(string descriptorPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(descriptorPath);

            XmlNodeList bitmaps = doc.SelectNodes("BitmapFont/Bitmap");
            m_Bitmaps = new BitmapInfo[bitmaps.Count];
            for (int i = 0; i < bitmaps.Count; i++)
            {
                XmlElement bitmap = (XmlElement)bitmaps[i];
                m_Bitmaps[i].strFilename = bitmap.GetAttribute("File");
                m_Bitmaps[i].nX = int.Parse(bitmap.GetAttribute("Cols"));
                m_Bitmaps[i].nY = int.Parse(bitmap.GetAttribute("Rows"));
            }

            foreach (XmlElement glyph in doc.SelectNodes("BitmapFont/Glyph"))
            {
                GlyphInfo info;
                info.nBitmapID = int.Parse(glyph.GetAttribute("Bitmap"));
                info.nOriginX = int.Parse(glyph.GetAttribute("X"));
                info.nOriginY = int.Parse(glyph.GetAttribute("Y"));
                info.nWidth = int.Parse(glyph.GetAttribute("Width"));
                info.nHeight = int.Parse(glyph.GetAttribute("Height"));
                info.nAdvanceWidth = int.Parse(glyph.GetAttribute("Advance"));
                info.nLeftSideBearing = int.Parse(glyph.GetAttribute("Lsb"));
                m_Glyphs[glyph.GetAttribute("Char")[0]] = info;
            }
        }

        /// <summary>
        /// Loads the bitmaps through the content manager and creates the font's own SpriteBatch.
        /// </summary>
        public void Reset(GraphicsDevice device, ContentManager content)
        {
            m_Textures = new Texture2D[m_Bitmaps.Length];
            for (int i = 0; i < m_Bitmaps.Length; i++)
            {
                m_Textures[i] = content.Load<Texture2D>(m_Bitmaps[i].strFilename);
            }
            m_SpriteBatch = new SpriteBatch(device);
        }

        /// <summary>
        /// Width of the text in pixels at scale 1: the sum of its glyphs' advances. Characters
        /// without a glyph are skipped, here and when drawing.
        /// </summary>
        public int MeasureString(string text)
        {
            int nWidth = 0;
            GlyphInfo glyph;
            foreach (char c in text)
            {
                if (m_Glyphs.TryGetValue(c, out glyph))
                {
                    nWidth += glyph.nAdvanceWidth;
                }
            }
            return nWidth;
        }

        /// <summary>
        /// Draws the text with its top left corner at pos. It begins and ends its own batch.
        /// </summary>
        public void DrawString(Vector2 pos, Color colour, float scale, string text)
        {
            m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            GlyphInfo glyph;
            foreach (char c in text)
            {
                if (m_Glyphs.TryGetValue(c, out glyph))
                {
                    DrawGlyph(glyph, new Vector2(pos.X + glyph.nLeftSideBearing * scale, pos.Y), colour, scale);
                    pos.X += glyph.nAdvanceWidth * scale;
                }
            }
            m_SpriteBatch.End();
        }

        /// <summary>
        /// Sets the scroller up, with no character on screen yet. The text runs along the line
        /// fromY between fromX and toX; direction's X is its speed (see SCROLL_SPEED) and sense,
        /// its Y is not used. toY is kept but not used.
        /// </summary>
        public void SetScroller(int fromX, int toX, int fromY, int toY, string text, float scale, Vector2 direction)
        {
            m_Scroller.nFromX = fromX;
            m_Scroller.nToX = toX;
            m_Scroller.nFromY = fromY;
            m_Scroller.nToY = toY;
            m_Scroller.strText = text;
            m_Scroller.fScale = scale;
            m_Scroller.vecDirection = direction;
            m_Scroller.nCurrentPos = 0;

            // Enough room for the narrowest glyphs across the area, plus one partly out at each edge.
            int nMinAdvance = int.MaxValue;
            foreach (GlyphInfo glyph in m_Glyphs.Values)
            {
                nMinAdvance = Math.Min(nMinAdvance, ScaledAdvance(glyph));
            }
            m_Scroller.nNbCharsPerScreen = (toX - fromX) / nMinAdvance + 2;
            m_Scroller.DisplayedChars = new BitmapScrollChar[m_Scroller.nNbCharsPerScreen];
            m_nNbDisplayedChars = 0;
            m_fScrollRemainder = 0;
        }

        /// <summary>
        /// Moves the scroller's characters by the elapsed time, drops those that have left the area,
        /// feeds the next characters of the text in at the entry edge (toX when moving left, fromX
        /// when moving right) as room opens, wrapping to the text's start, and draws them in white
        /// so the bitmap keeps its own colours.
        /// </summary>
        public void DrawScroller(GameTime gameTime)
        {
            bool bLeft = m_Scroller.vecDirection.X <= 0;
            BitmapScrollChar[] chars = m_Scroller.DisplayedChars;

            m_fScrollRemainder += m_Scroller.vecDirection.X * SCROLL_SPEED * (float)gameTime.ElapsedGameTime.TotalSeconds;
            int nMove = (int)m_fScrollRemainder;
            m_fScrollRemainder -= nMove;
            for (int i = 0; i < m_nNbDisplayedChars; i++)
            {
                chars[i].X += nMove;
            }

            while (m_nNbDisplayedChars > 0 && (bLeft ? chars[0].X + ScaledAdvance(chars[0].Glyph) <= m_Scroller.nFromX
                                                     : chars[0].X >= m_Scroller.nToX))
            {
                m_nNbDisplayedChars--;
                Array.Copy(chars, 1, chars, 0, m_nNbDisplayedChars);
            }

            while (m_nNbDisplayedChars < m_Scroller.nNbCharsPerScreen)
            {
                BitmapScrollChar last = chars[Math.Max(m_nNbDisplayedChars - 1, 0)];
                if (m_nNbDisplayedChars > 0 && (bLeft ? last.X + ScaledAdvance(last.Glyph) > m_Scroller.nToX
                                                      : last.X < m_Scroller.nFromX))
                {
                    break;
                }

                char c = m_Scroller.strText[m_Scroller.nCurrentPos];
                m_Scroller.nCurrentPos = (m_Scroller.nCurrentPos + 1) % m_Scroller.strText.Length;
                BitmapScrollChar next;
                if (!m_Glyphs.TryGetValue(c, out next.Glyph))
                {
                    continue;
                }
                if (bLeft)
                {
                    next.X = m_nNbDisplayedChars > 0 ? last.X + ScaledAdvance(last.Glyph) : m_Scroller.nToX;
                }
                else
                {
                    next.X = (m_nNbDisplayedChars > 0 ? last.X : m_Scroller.nFromX) - ScaledAdvance(next.Glyph);
                }
                next.Y = m_Scroller.nFromY;
                chars[m_nNbDisplayedChars++] = next;
            }

            m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            for (int i = 0; i < m_nNbDisplayedChars; i++)
            {
                GlyphInfo glyph = chars[i].Glyph;
                DrawGlyph(glyph, new Vector2(chars[i].X + glyph.nLeftSideBearing * m_Scroller.fScale, chars[i].Y), Color.White, m_Scroller.fScale);
            }
            m_SpriteBatch.End();
        }

        private int ScaledAdvance(GlyphInfo glyph)
        {
            return (int)(glyph.nAdvanceWidth * m_Scroller.fScale);
        }

        private void DrawGlyph(GlyphInfo glyph, Vector2 pos, Color colour, float scale)
        {
            Rectangle source = new Rectangle(glyph.nOriginX, glyph.nOriginY, glyph.nWidth, glyph.nHeight);
            m_SpriteBatch.Draw(m_Textures[glyph.nBitmapID], pos, source, colour, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
        }
    }
}
