/*
 * Checks the demo's core graphics, text, script and screenshot paths on a started demo, reading
 * what they did through the stub device's counters, the current render target and effect
 * parameters. Private static fields of CGfxHelper and CFramework are reached by reflection, to
 * copy the last quad's vertices or redirect the screenshot folder. Tests that change shared static
 * state (Console.Out, the screenshot path, CUserSettings.TakeScreenshot) put it back in a finally
 * block, because later tests run on the same statics.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DataDrivenGameFW;
using Demo360;
using Xunit;

/// <summary>
/// The core classes: the post-process chain, the bitmap fonts, the log and the screenshots.
/// </summary>
public class CoreTests
{
    [Fact]
    public void PostProcessChainPingPongsAndEndDrawsIntoTheTargetSetAtBegin()
    {
        CFramework game = DemoHost.Start();
        CPostProcess post = CFramework.PostProcess;
        GraphicsDevice device = CFramework.GraphicsDevice;
        // Kept before any stage runs, so the end of the test can check that a full frame leaves
        // the same object as the original target.
        RenderTarget2D original = post.OriginalTarget;
        RenderTarget2D scene = new RenderTarget2D(device, CFramework.ScreenWidth, CFramework.ScreenHeight, 1, SurfaceFormat.Color);
        // The scene target is current before BeginRenderStage, so the assertions show that
        // EndRenderStage puts back whatever target was current at the stage's start.
        device.SetRenderTarget(0, scene);

        // Beginning a stage makes OriginalTarget the current target.
        post.BeginRenderStage(CPostProcess.RenderStage.COLOR);
        Assert.Same(original, device.GetRenderTarget(0));
        post.EndRenderStage();
        Assert.Same(scene, device.GetRenderTarget(0));

        // the chain starts on the original; a blur amount set after Begin goes with the pass
        Effect effect = CGfxHelper.ContentManager.Load<Effect>("Media\\Shaders\\postprocess");
        post.Begin();
        post.BlurAmount = 3.0f;
        post.Render(CPostProcess.EFFECT.COLOR_GBLUR_H);
        Assert.Same(original.GetTexture(), effect.Parameters["g_Texture"].GetValueTexture2D());
        Assert.Equal(3.0f, effect.Parameters["g_fBlurAmount"].GetValueSingle());
        // Kept to check the ping-pong: each Render writes into a target other than the one it
        // read, so after the vertical pass ReadTarget has changed again.
        RenderTarget2D first = post.ReadTarget;
        post.Render(CPostProcess.EFFECT.COLOR_GBLUR_V);
        Assert.NotSame(original, first);
        Assert.NotSame(first, post.ReadTarget);
        // a down filter quarters the size; a combine blends with the original at full size
        post.Render(CPostProcess.EFFECT.COLOR_DOWN_FILTER4);
        // The width is ScreenWidth divided by 4 in integer arithmetic, so for example a width of
        // 1280 would give 320.
        Assert.Equal(CFramework.ScreenWidth / 4, post.ReadTarget.Width);
        post.Render(CPostProcess.EFFECT.COLOR_COMBINE4);
        Assert.Equal(CFramework.ScreenWidth, post.ReadTarget.Width);
        RenderTarget2D result = post.ReadTarget;
        // End is expected to draw exactly two primitives to bring the chain's result into the
        // scene target.
        long drawn = device.PrimitivesDrawn;
        post.End();
        Assert.Same(scene, device.GetRenderTarget(0));
        Assert.Equal(drawn + 2, device.PrimitivesDrawn);
        Assert.Same(result, post.ReadTarget);

        game.Tick();
        Assert.Same(original, post.OriginalTarget);
    }

    static VertexPosColorTex[] QuadVertices()
    {
        // The vertex array is private and reused by each DrawQuad call. Cloning it keeps a copy,
        // because otherwise plain would be the same array as the later read and the comparisons
        // could not fail.
        return (VertexPosColorTex[])((VertexPosColorTex[])typeof(CGfxHelper).GetField("m_VertsPosColTex", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clone();
    }

    [Fact]
    public void RotatedQuadsUnturnedLieAsThePlainQuad()
    {
        DemoHost.Start();
        Texture2D texture = CGfxHelper.ContentManager.Load<Texture2D>("Media\\Textures\\test");
        // Top-left (40, 35) with size (20, 10) has its centre at (40 + 20/2, 35 + 10/2) = (50,
        // 40), which is the point passed to the rotated overloads below.
        CGfxHelper.DrawQuad(texture, new Vector2(40, 35), new Vector2(20, 10), Color.White);
        VertexPosColorTex[] plain = QuadVertices();

        // the rotated overloads are placed by the centre
        CGfxHelper.DrawQuad(texture, new Vector2(50, 40), new Vector2(20, 10), 0.0f, Color.White);
        Assert.Equal(plain, QuadVertices());
        // With the two extra factors at 1.0 and all four corner colours white, this overload too
        // must give the plain quad's vertices.
        CGfxHelper.DrawQuad(texture, new Vector2(50, 40), new Vector2(20, 10), 0.0f, 1.0f, 1.0f, Color.White, Color.White, Color.White, Color.White);
        Assert.Equal(plain, QuadVertices());
    }

    [Fact]
    public void FontsLookUpGlyphsUpperCasedAndSkipUnknownCharacters()
    {
        CFramework game = DemoHost.Start();
        GraphicsDevice device = CFramework.GraphicsDevice;

        // the small font has no punctuation: '?' draws nothing but still takes its place
        long before = device.PrimitivesDrawn;
        CGfxHelper.SmallFont.Print(Vector2.Zero, "ab?1", Color.White);
        // "ab?1" has four characters, and '?' has no glyph, so three glyphs are drawn at two
        // primitives each, 6 in all. The width still counts all four 16 px cells, 64.
        Assert.Equal(before + 3 * 2, device.PrimitivesDrawn);
        Assert.Equal(4 * 16, CGfxHelper.SmallFont.StringWidth("ab?1"));

        // the large font has '?'; only the first length characters are printed
        before = device.PrimitivesDrawn;
        CGfxHelper.LargeFont.Print(Vector2.Zero, "x?y", 2, Color.White);
        // A length of 2 prints "x?", two glyphs at two primitives each, 4 in all. StringWidth
        // ignores that limit and counts all three 18 px cells, 54.
        Assert.Equal(before + 2 * 2, device.PrimitivesDrawn);
        Assert.Equal(3 * 18, CGfxHelper.LargeFont.StringWidth("x?y"));
    }

    [Fact]
    public void ScriptMessagesAndScriptErrorsReachTheConsole()
    {
        CFramework game = DemoHost.Start();
        XmlDocument script = new XmlDocument();
        script.LoadXml("<Script><OnHit><PrintMessage Message=\"GAME OVER\" /></OnHit><OnMiss><PrintMessage /></OnMiss></Script>");
        Function message = new Function((XmlElement)script.DocumentElement.ChildNodes[0]);
        // The second function's PrintMessage has no Message attribute, and executing it is
        // expected to write a failure naming the element, OnMiss.
        Function broken = new Function((XmlElement)script.DocumentElement.ChildNodes[1]);

        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Console output is captured in a StringWriter. The finally block restores the real writer
        // even if Execute throws, so later tests do not write into this buffer.
        Console.SetOut(output);
        try
        {
            message.Execute(CFramework.GameTime, null, null);
            broken.Execute(CFramework.GameTime, null, null);
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains("GAME OVER", output.ToString());
        Assert.Contains("Failed to execute function \"OnMiss\"", output.ToString());
    }

    [Fact]
    public void ScreenshotIsSavedForEachDrawnFrameWithTheSettingOn()
    {
        CFramework game = DemoHost.Start();
        // The shots go into a temp folder instead of the working folder's Screenshots.
        FieldInfo path = typeof(CFramework).GetField("m_ScreenshotPath", BindingFlags.NonPublic | BindingFlags.Static);
        // The program's own path is kept so that the finally block can restore it for later tests.
        object program_path = path.GetValue(null);
        // Creates a new uniquely named folder in the temp directory, so files left over from
        // earlier runs cannot be counted.
        string folder = Directory.CreateTempSubdirectory("Demo360Shots").FullName;
        path.SetValue(null, folder);
        CUserSettings.TakeScreenshot = true;
        try
        {
            game.Tick();
            game.Tick();
            // Two ticks with the setting on give two bitmaps, one for each drawn frame.
            Assert.Equal(2, Directory.GetFiles(folder, "*.bmp").Length);
        }
        finally
        {
            // The setting is turned off before the path is restored, so no later frame saves a
            // shot into the deleted folder or the working folder.
            CUserSettings.TakeScreenshot = false;
            path.SetValue(null, program_path);
            Directory.Delete(folder, true);
        }
    }
}
