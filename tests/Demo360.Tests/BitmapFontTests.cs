using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo360;
using XNAExtras;
using Xunit;

/// <summary>
/// The bitmap font as C2DGame uses it: built from a descriptor, Reset with the program's device and
/// content manager, then measured and drawn for the HUD, and set up and drawn as the scroll text.
/// </summary>
public class BitmapFontTests
{
    private static BitmapFont LoadFont(string descriptor)
    {
        CFramework game = DemoHost.Start();
        BitmapFont font = new BitmapFont(descriptor);
        font.Reset(CFramework.GraphicsDevice, CGfxHelper.ContentManager);
        return font;
    }

    private static long SpritesOf(Action draw)
    {
        long before = CFramework.GraphicsDevice.SpritesDrawn;
        draw();
        return CFramework.GraphicsDevice.SpritesDrawn - before;
    }

    [Fact]
    public void ShippedFont_HasAGlyphForEveryPrintableAsciiAndMeasuresAndDrawsTheHud()
    {
        BitmapFont font = LoadFont("Content/Data/fontsAmiga.xml");

        string ascii = "";
        for (char c = ' '; c <= '~'; c++)
        {
            ascii += c;
        }
        // 16 px cells; a character without a glyph adds nothing
        Assert.Equal(95 * 16, font.MeasureString(ascii));
        Assert.Equal(8 * 16, font.MeasureString("SCORE 10"));
        Assert.Equal(0, font.MeasureString("\u00e9"));

        Assert.Equal(7, SpritesOf(() => font.DrawString(new Vector2(10, 20), Color.Black, 1.0f, "LIFES 3")));
    }

    [Theory]
    [InlineData(-1.0f)]
    [InlineData(1.0f)]
    public void Scroller_AdvancesTakesInTheNextCharactersDropsThoseOutAndWraps(float directionX)
    {
        // A is 15 px wide, B 45 px; the area is 60 px wide, so "AB" fills it once.
        string descriptor = Path.Combine(Path.GetTempPath(), "BitmapFontTests.xml");
        File.WriteAllText(descriptor,
            "<BitmapFont><Bitmap File=\"font\" Cols=\"2\" Rows=\"1\"/>" +
            "<Glyph Char=\"A\" Bitmap=\"0\" X=\"0\" Y=\"0\" Width=\"15\" Height=\"16\" Advance=\"15\" Lsb=\"0\"/>" +
            "<Glyph Char=\"B\" Bitmap=\"0\" X=\"15\" Y=\"0\" Width=\"45\" Height=\"16\" Advance=\"45\" Lsb=\"0\"/>" +
            "</BitmapFont>");
        BitmapFont font = LoadFont(descriptor);
        font.SetScroller(0, 60, 300, 600, "AB", 1.0f, new Vector2(directionX, 0));

        // Direction 1 moves 60 px a second, so each quarter second moves 15 px.
        // px moved:                0  15  30  45  60  75  90 105 120
        long[] expected =         { 1,  2,  2,  2,  3,  3,  3,  3,  3 };
        // A enters at 0; B once A is in (15); A again (wrap) once B is in (60); the first A has left
        // at 75 as the next B comes in, and so on: never more than 3 on screen.
        for (int i = 0; i < expected.Length; i++)
        {
            TimeSpan elapsed = TimeSpan.FromSeconds(i == 0 ? 0 : 0.25);
            GameTime time = new GameTime(TimeSpan.FromSeconds(0.25 * i), elapsed);
            Assert.Equal(expected[i], SpritesOf(() => font.DrawScroller(time)));
        }
    }
}
