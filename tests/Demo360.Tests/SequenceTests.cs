using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Demo360;
using Xunit;

/// <summary>
/// The scenes joined into the sequence and the plasma transition, run through the whole program as
/// CSceneManager drives them; N skips to the next entry instead of waiting for its start time.
/// </summary>
public class SequenceTests
{
    static void Run(CFramework game, int ticks)
    {
        for (int i = 0; i < ticks; i++)
        {
            game.Tick();
        }
    }

    /// <summary>
    /// Presses N for one frame, then ticks until the transition it started has finished.
    /// </summary>
    static void Skip(CFramework game)
    {
        Keyboard.Press(Keys.N);
        game.Tick();
        while (CFramework.SceneManager.IsTransitioning())
        {
            game.Tick();
        }
    }

    internal static CScene SkipTo<T>(CFramework game) where T : CScene
    {
        while (!(CFramework.SceneManager.ActiveScene is T))
        {
            Skip(game);
        }
        return CFramework.SceneManager.ActiveScene;
    }

    internal static object Field(object o, string name)
    {
        return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    static Vector3 BlobPosition(CScene metaballs, int blob)
    {
        object point = ((Array)Field(metaballs, "m_BlobPoints")).GetValue(blob);
        return (Vector3)point.GetType().GetField("m_Pos").GetValue(point);
    }

    static void AssertRunning(CScene scene)
    {
        Assert.Same(scene, CFramework.SceneManager.ActiveScene);
        Assert.True(scene.Enabled && scene.Visible);
        Assert.NotNull(scene.RenderTarget);
    }

    static void AssertStopped(CScene scene)
    {
        Assert.NotSame(scene, CFramework.SceneManager.ActiveScene);
        Assert.False(scene.Enabled || scene.Visible);
        Assert.Null(scene.RenderTarget);
    }

    [Fact]
    public void IntroBarRisesFromBlackToWhiteAsTheLogoDotsArrive()
    {
        CFramework game = DemoHost.Start();
        CDotLogoScene intro = Assert.IsType<CDotLogoScene>(CFramework.SceneManager.ActiveScene);
        Color first = CDotLogoScene.GetColor();

        // The stand-in's placeholder textures are 1024 square; a 256 square logo, as the scene's
        // comments have it, is filled with dots in about 8 of the intro's 14 seconds.
        intro.m_bgTex = new Texture2D(CFramework.GraphicsDevice, 256, 256, 1, ResourceUsage.None, SurfaceFormat.Color, ResourceManagementMode.Automatic);
        Color previous = first;
        while (CFramework.SceneManager.ActiveScene is CDotLogoScene && CDotLogoScene.GetColor().R < 255)
        {
            game.Tick();
            Color bar = CDotLogoScene.GetColor();
            Assert.True(bar.R >= previous.R && bar.R == bar.G && bar.G == bar.B);
            previous = bar;
        }

        Assert.Equal(0, first.R);
        Assert.Equal(Color.White, CDotLogoScene.GetColor());
        Assert.Same(intro, CFramework.SceneManager.ActiveScene);
    }

    [Fact]
    public void PlasmaTransitionEndsAtItsRunTimeWithEveryTileGone()
    {
        CFramework game = DemoHost.Start();
        SkipTo<CLeafLogoScene>(game);

        // The leaf logo leaves through the 4 s plasma transition.
        Keyboard.Press(Keys.N);
        game.Tick();
        object plasma = Field(CFramework.SceneManager, "m_Transition");
        Assert.IsType<CPlasmaTransition>(plasma);
        byte[] tiles = (byte[])Field(plasma, "m_TileAlpha");

        int ticks = 0;
        bool partly = false;
        while (CFramework.SceneManager.IsTransitioning())
        {
            game.Tick();
            ++ticks;
            partly |= Array.IndexOf(tiles, (byte)0) >= 0 && Array.IndexOf(tiles, (byte)255) >= 0;
        }

        Assert.InRange(ticks, 240, 241);
        Assert.True(partly);
        Assert.All(tiles, alpha => Assert.Equal(0, alpha));
        Assert.IsType<CLogoScene>(CFramework.SceneManager.ActiveScene);
    }

    [Fact]
    public void CaptionTypedOverALongFrameStopsAtItsLastLetter()
    {
        CFramework game = DemoHost.Start();
        SkipTo<RotoScene>(game);
        game.Tick();

        // one 5 s frame types more letters than the caption has
        CFramework.Overlay.Update(5.0f);
        game.Tick();
        Assert.Equal("       WE DEFINE OLDSCHOOL       ".Length, Field(CFramework.Overlay, "NUMLETTERS"));
    }

    [Fact]
    public void JoinedScenesStartRunAndStopInTheirSlots()
    {
        CFramework game = DemoHost.Start();
        CScene intro = CFramework.SceneManager.ActiveScene;
        AssertRunning(intro);
        Skip(game);
        AssertStopped(intro);

        // Abstract: the blobs move with the scene's running time, blob 3 mirrors blob 1 onto X.
        CScene metaballs = SkipTo<CMetaBallsScene>(game);
        Run(game, 30);
        Vector3 blob1 = BlobPosition(metaballs, 1);
        Run(game, 30);
        AssertRunning(metaballs);
        Assert.NotEqual(blob1.Y, BlobPosition(metaballs, 1).Y);
        Assert.Equal(new Vector3(BlobPosition(metaballs, 1).Y, 0, 0), BlobPosition(metaballs, 3));
        Skip(game);
        AssertStopped(metaballs);

        // Deform: three entries in a row, so it follows itself twice before it stops.
        CScene deform = SkipTo<CTestScene>(game);
        for (int entry = 0; entry < 2; entry++)
        {
            Run(game, 10);
            Skip(game);
            AssertRunning(deform);
        }
        Run(game, 10);
        Skip(game);
        AssertStopped(deform);

        CScene rings = SkipTo<CDummyParticlesScene>(game);
        Run(game, 30);
        AssertRunning(rings);
        Skip(game);
        AssertStopped(rings);

        // Plasma: Update runs the plasma into its own texture.
        CScene plasma = SkipTo<CPlasmaTORRIVANScene>(game);
        Run(game, 10);
        AssertRunning(plasma);
        Texture2D texture = (Texture2D)Field(plasma, "m_renderTexture2");
        int[] pixels = new int[texture.Width * texture.Height];
        texture.GetData(pixels);
        Assert.Contains(pixels, pixel => pixel != 0);
        Skip(game);
        AssertStopped(plasma);

        // Greetings: its 2D game stops with it.
        CScene greetings = SkipTo<CGreetingsScene>(game);
        Run(game, 10);
        AssertRunning(greetings);
        DrawableGameComponent play = (DrawableGameComponent)Field(greetings, "m_2DGame");
        Assert.True(play.Enabled && play.Visible);
        Skip(game);
        AssertStopped(greetings);
        Assert.False(play.Enabled || play.Visible);
    }
}
