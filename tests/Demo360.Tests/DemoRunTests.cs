using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Demo360;
using Xunit;

/// <summary>
/// The demo as Program.Main runs it, stepped frame by frame: the whole sequence, the music and
/// the quit paths.
/// </summary>
public class DemoRunTests
{
    /// <summary>
    /// Every entry of CFramework.Initialize in order: scene type, post filter and caption.
    /// </summary>
    private static readonly string[] s_Sequence =
    {
        "CDotLogoScene MAX_EFFECTS", "CLeafLogoScene MAX_EFFECTS", "CLogoScene MAX_EFFECTS", "CZoomTextScene MAX_EFFECTS",
        "CVineScene MAX_EFFECTS", "CVineScene COLOR_RADIALBLUR", "CVineScene MAX_EFFECTS", "C3DLogoScene MAX_EFFECTS",
        "CVineScene MAX_EFFECTS", "CSmurfScene COLOR_MONOCHROME_GREEN", "C3DLogoScene COLOR_RADIALBLUR", "CMetaBallsScene MAX_EFFECTS",
        "CSmurfScene COLOR_RADIALBLUR", "CVineScene COLOR_MONOCHROME", "C3DLogoScene COLOR_RADIALBLUR", "CVineScene MAX_EFFECTS",
        "CBugsScene MAX_EFFECTS", "CAmigaReset MAX_EFFECTS", "C3DLogoScene COLOR_RADIALBLUR",
        "RotoScene MAX_EFFECTS WE DEFINE OLDSCHOOL", "RotoScene COLOR_RADIALBLUR LETS GET BLURRY", "C3DLogoScene COLOR_RADIALBLUR",
        "CTestScene COLOR_RADIALBLUR WHO SAID THAT WE NEED A SINUS SCROLLER ...", "CTestScene MAX_EFFECTS OF COURSE SEEN BEFORE ON AMIGA",
        "CTestScene COLOR_RADIALBLUR", "C3DLogoScene COLOR_RADIALBLUR", "CDummyParticlesScene COLOR_RADIALBLUR RINGS OF FIRE",
        "C3DLogoScene COLOR_RADIALBLUR", "CDummyParticlesScene MAX_EFFECTS", "C3DLogoScene COLOR_RADIALBLUR",
        "CGlenzScene COLOR_RADIALBLUR YOU REMEMBER THESE ... ", "C3DLogoScene COLOR_RADIALBLUR",
        "CTunnelScene COLOR_RADIALBLUR INFLUENCED  BY SANITY SILENTS AND ANARCHY ...", "C3DLogoScene COLOR_RADIALBLUR",
        "CDragonBallScene MAX_EFFECTS DRAGONBALLS ... ", "C3DLogoScene COLOR_RADIALBLUR", "CPlasmaTORRIVANScene COLOR_LED CLASSICAL BUT NEEDED",
        "C3DLogoScene COLOR_RADIALBLUR", "CJellyCubeScene MAX_EFFECTS JELLY", "C3DLogoScene COLOR_RADIALBLUR",
        "CGreetingsScene MAX_EFFECTS", "CStarwarsScene MAX_EFFECTS", "CGreetingsScene MAX_EFFECTS", "CGreetingsScene MAX_EFFECTS",
    };

    private static int SceneIndex(CSceneManager manager)
    {
        return (int)typeof(CSceneManager).GetField("m_SceneIdx", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
    }

    [Fact]
    public void TheWholeSequencePlaysInOrderWithItsMusicAndQuitsAfterTheLastEntry()
    {
        CFramework game = DemoHost.Start();
        List<string> played = new List<string>();
        List<string> music = new List<string>();
        int index = -1;
        string track = null;
        float oldTrackVolume = -1;
        for (int frame = 0; frame < 60 * 430 && !game.ExitRequested; frame++)
        {
            CSceneManager manager = CFramework.SceneManager;
            if (SceneIndex(manager) != index && !manager.IsTransitioning())
            {
                index = SceneIndex(manager);
                played.Add(manager.ActiveScene.GetType().Name + " " + manager.Effect + (manager.SceneName.Length > 0 ? " " + manager.SceneName : ""));
            }
            if (CFramework.MusicTrackName != track)
            {
                if (track == "start")
                {
                    // one frame into "newskool" the old track fades out instead of being cut
                    game.Tick();
                    oldTrackVolume = CFramework.m_AudioEngine.GetCategory("start").Volume;
                }
                track = CFramework.MusicTrackName;
                music.Add(track + " " + CSceneManager.RunningTime.ToString("0.0"));
            }
            game.Tick();
        }

        Assert.Equal(s_Sequence, played.ToArray());
        Assert.Equal(new[] { "start 0.0", "newskool 60.5", "oldskool 190.5", "giana 303.5" }, music.ToArray());
        Assert.InRange(oldTrackVolume, 0.9f, 0.999f);
        Assert.True(game.ExitRequested);
        // the last entry follows the 423.5 s of the others after its one second crossfade
        Assert.InRange(CSceneManager.RunningTime, 424.5f, 424.6f);
    }

    [Fact]
    public void EscapeInTheBugsSceneQuitsCleanly()
    {
        CFramework game = DemoHost.Start();
        for (int skips = 0; skips < 6000 && !(CFramework.SceneManager.ActiveScene is CBugsScene && !CFramework.SceneManager.IsTransitioning()); skips++)
        {
            Keyboard.Press(Keys.N);
            game.Tick();
        }
        game.Tick();
        // the bugs scene has stopped the music: there is no track until the next one starts
        Assert.Null(typeof(CFramework).GetField("m_MusicTrack", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

        Keyboard.Press(Keys.Escape);
        game.Tick();
        Assert.True(game.ExitRequested);
        // Run ends at once on a requested exit and unloads the graphics content, as at the end of the program.
        game.Run();
    }
}
