/*
 * Tests that drive the data-driven 2D game through the demo host. StartGame builds, enables and
 * shows a C2DGame and loads a level, and Run ticks the shared framework frame by frame, optionally
 * pressing a key before each tick; the assertions then read instances, positions, score, tiles and
 * captured console output. Two tests write their own level XML to a temporary file, which is
 * always deleted in a finally block, and one redirects the console to capture the log. Run is
 * internal because the key tests reuse it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using DataDrivenGameFW;
using Demo360;
using Xunit;

/// <summary>
/// The greetings scene's 2D game, driven as CGreetingsScene does: a new C2DGame, enabled and made
/// visible, plays a level file, and the program's frames run it.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Returns the game after PlayLevel has loaded the file; every test here passes true as the
    /// second argument.
    /// </summary>
    private static C2DGame StartGame(string levelFile)
    {
        C2DGame play = new C2DGame();
        play.Enabled = true;
        play.Visible = true;
        play.PlayLevel(levelFile, true);
        return play;
    }

    /// <summary>
    /// The key is pressed again before every tick, so holding a key for n frames means n presses;
    /// with null, frames are ticked with no key. A frames value of zero or less runs nothing.
    /// </summary>
    internal static void Run(CFramework game, int frames, Keys? key)
    {
        for (int i = 0; i < frames; i++)
        {
            if (key != null)
            {
                Keyboard.Press(key.Value);
            }
            game.Tick();
        }
    }

    [Fact]
    public void ShippedLevelsPlay_PlayerLandsOnTheFloorWalksToTheWallAndPicksUpGoodies()
    {
        CFramework game = DemoHost.Start();
        C2DGame play = StartGame("Content/XML/Greetings.xml");
        Run(game, 5, null);
        // The greetings level, ticked for five frames, yields no object instances.
        Assert.Empty(play.objectInstances);

        // Reloading on the same C2DGame replaces the level, and Single then requires exactly one
        // Player instance.
        play.PlayLevel("Content/XML/Level01.xml", true);
        ObjectInstance player = play.objectInstances.Single(o => o.TypeName == "Player");
        TileMapEngine map = (TileMapEngine)play.GetDrawableComponent("TileMap", "Level");

        // falls from (400,300) onto the floor row 14 (y 560) and stays there with no key down
        Run(game, 90, null);
        // 559 is one pixel above the floor row's top edge (14 × 40 = 560).
        Assert.Equal(new Vector2(400, 559), player.Position);
        // Ten further frames leave the position unchanged, which shows the player rests rather
        // than still falling.
        Run(game, 10, null);
        Assert.Equal(new Vector2(400, 559), player.Position);

        // Right walks 1 px a frame, over the goodies in columns 13 and 16, up to the wall at x 760
        Run(game, 380, Keys.Right);
        // From x 400, 380 frames at 1 px would reach 780, so a position of about 759 shows the
        // walk stopped just short of the wall at 760.
        Assert.InRange(player.Position.X, 759f, 759.01f);
        Assert.Equal(559, player.Position.Y);
        // The two goodies passed on the way bring the score to 200.
        Assert.Equal(200, play.score);
        int tile = -1;
        // Column 13's centre is 13 × 40 + 20 = 540; the collision check writes the tile found
        // there into tile by ref, and it now reads 0.
        map.CheckObjectCollision(new Vector2(13 * 40 + 20, 559), ref tile);
        Assert.Equal(0, tile);
        // Column 9's centre, x 380, still reports tile 2.
        map.CheckObjectCollision(new Vector2(9 * 40 + 20, 559), ref tile);
        Assert.Equal(2, tile);
    }

    [Fact]
    public void OwnGame_ScriptsRunAndAFailingCommandIsLoggedAndDisablesItsFunction()
    {
        CFramework game = DemoHost.Start();
        string file = Path.GetTempFileName();
        File.WriteAllText(file,
            "<DataDrivenGameFW><Screen Dimensions=\"800,600\"/>" +
            "<ScrollText Value=\"HI \" FontDescriptor=\"Content/Data/fontsAmiga.xml\" Direction=\"-1,0\" Position=\"0,0\"/>" +
            "<Object TypeName=\"Helper\"><Parameters><Vector Name=\"Shift\" Initial=\"10,20\"/></Parameters>" +
            "<Update><Live><ConvertWorldToScreen WorldOffset=\"Shift\"/></Live></Update>" +
            "<Messages><Ping><IncrementScore Value=\"10\"/></Ping></Messages></Object>" +
            "<Object TypeName=\"Player\"><Parameters><Object Name=\"Buddy\"/></Parameters>" +
            "<Control><Fire><PrintMessage Message=\"HELLO\"/><SendMessage To=\"Buddy\" Message=\"Ping\"/><Explode/></Fire></Control></Object>" +
            "<ObjectInstance TypeName=\"Helper\" Name=\"H1\" WorldPosition=\"110,220\"/>" +
            "<ObjectInstance TypeName=\"Player\" Name=\"P1\"><Object Name=\"H1\"/></ObjectInstance>" +
            "</DataDrivenGameFW>");

        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        C2DGame play;
        try
        {
            // the Object parameter Buddy takes the instance H1, so the level loads
            play = StartGame(file);
            // LeftControl is held for two frames, which is the Fire control.
            Run(game, 2, Keys.LeftControl);
        }
        finally
        {
            // Restored in finally, so a failed load cannot leave the console redirected or the
            // temporary file behind.
            Console.SetOut(console);
            File.Delete(file);
        }

        ObjectInstance helper = play.objectInstances.Single(o => o.TypeName == "Helper");
        // WorldPosition 110,220 minus the Shift vector 10,20 gives the screen position 100,200.
        Assert.Equal(new Vector2(100, 200), helper.Position);
        // Fire ran once up to the unknown command, which was logged and disabled Fire
        string log = output.ToString();
        // Splitting on HELLO gives one more piece than there are occurrences, so Skip(1) leaves
        // one piece per print; a single piece means the message printed once, though Fire was
        // pressed on two frames.
        Assert.Single(log.Split("HELLO").Skip(1));
        // The Ping sent to Buddy ran IncrementScore once, adding 10.
        Assert.Equal(10, play.score);
        // The log names the owner as its type name, then " : ", then its instance name.
        Assert.Contains("Failed to execute function \"Fire\" on owner \"Player : P1\"", log);
    }

    [Fact]
    public void OwnGame_EachInstanceTakesTheObjectsNamedInItsOwnElement()
    {
        DemoHost.Start();
        string file = Path.GetTempFileName();
        File.WriteAllText(file,
            "<DataDrivenGameFW><Screen Dimensions=\"800,600\"/>" +
            "<ScrollText Value=\"HI \" FontDescriptor=\"Content/Data/fontsAmiga.xml\" Direction=\"-1,0\" Position=\"0,0\"/>" +
            "<Object TypeName=\"Helper\"/>" +
            "<Object TypeName=\"Player\"><Parameters><Object Name=\"Buddy\"/></Parameters></Object>" +
            "<ObjectInstance TypeName=\"Helper\" Name=\"H1\"/><ObjectInstance TypeName=\"Helper\" Name=\"H2\"/>" +
            "<ObjectInstance TypeName=\"Player\" Name=\"P1\"><Object Name=\"H1\"/></ObjectInstance>" +
            "<ObjectInstance TypeName=\"Player\" Name=\"P2\"><Object Name=\"H2\"/></ObjectInstance>" +
            "</DataDrivenGameFW>");
        C2DGame play;
        try
        {
            play = StartGame(file);
        }
        finally
        {
            File.Delete(file);
        }

        // The indices follow declaration order H1, H2, P1, P2, so P1 must hold H1 and P2 must hold
        // H2.
        ObjectInstance[] o = play.objectInstances.ToArray();
        Assert.Same(o[0], o[2].GetParameter("Buddy"));
        Assert.Same(o[1], o[3].GetParameter("Buddy"));
    }

    /// <summary>
    /// Makes a game and lets go of it, so that only the collector can reach it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void MakeAndDropAGame()
    {
        // The new game is only passed to Remove, so nothing in this frame refers to it once the
        // method returns.
        CFramework.Instance.Components.Remove(new C2DGame());
    }

    [Fact]
    public void AnEarlierGameCollectedOrDisposedLeavesTheNewerGameAsTheInstance()
    {
        CFramework game = DemoHost.Start();
        // Created before the dropped game and before play, so it is the earliest of the three.
        C2DGame disposed = new C2DGame();
        MakeAndDropAGame();
        C2DGame play = StartGame("Content/XML/Level01.xml");

        // Forces a collection and waits for finalizers, so that any finalizer of the dropped game
        // has run before Instance is checked.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Assert.Same(play, C2DGame.Instance);
        disposed.Dispose();
        Assert.Same(play, C2DGame.Instance);
        // Frames still run after the collection and the disposal.
        Run(game, 2, null);
    }
}
