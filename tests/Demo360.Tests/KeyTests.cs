using System;
using System.Collections;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Demo360;
using Xunit;

/// <summary>
/// The keys the program reads each frame: T times, C shows the camera info, and the camera keys
/// and the camera-path editor move the active camera.
/// </summary>
public class KeyTests
{
    static long PrimitivesOfOneFrame(CFramework game)
    {
        long before = CFramework.GraphicsDevice.PrimitivesDrawn;
        game.Tick();
        return CFramework.GraphicsDevice.PrimitivesDrawn - before;
    }

    [Fact]
    public void TPrintsTheSecondsSinceThePreviousPressOncePerPress()
    {
        CFramework game = DemoHost.Start();
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            // held over five frames, then pressed again thirty frames after the first press
            GameTests.Run(game, 5, Keys.T);
            GameTests.Run(game, 25, null);
            GameTests.Run(game, 1, Keys.T);
        }
        finally
        {
            Console.SetOut(console);
        }

        string[] seconds = Array.FindAll(output.ToString().Split('\n'), line => float.TryParse(line, out _));
        Assert.Equal(2, seconds.Length);
        Assert.Equal(0.5f, float.Parse(seconds[1]), 3);
    }

    [Fact]
    public void CShowsTheCameraInfoUntilPressedAgain()
    {
        CFramework game = DemoHost.Start();
        SequenceTests.SkipTo<C3DLogoScene>(game);
        long hidden = PrimitivesOfOneFrame(game);

        // held over three frames, it toggles once
        GameTests.Run(game, 3, Keys.C);
        long shown = PrimitivesOfOneFrame(game);
        Assert.True(shown > hidden);

        GameTests.Run(game, 1, Keys.C);
        Assert.Equal(hidden, PrimitivesOfOneFrame(game));
    }

    [Fact]
    public void CameraKeysMoveTheActiveCameraAndTheLankyScenesPathIsEdited()
    {
        CFramework game = DemoHost.Start();
        SequenceTests.SkipTo<C3DLogoScene>(game);
        CCamera camera = CCamera.GetActiveCamera();
        Vector3 position = camera.Position;
        Vector3 forward = Vector3.Normalize(camera.Focus - position);
        float rotation = camera.Rotation.Y;

        // C3DLogoScene moves and turns by hand at 64 units or degrees a second, over its last second
        GameTests.Run(game, 15, Keys.W);
        Assert.Equal(0f, Vector3.Distance(position + forward * 16, camera.Position), 2);
        GameTests.Run(game, 15, Keys.Left);
        Assert.Equal(rotation + 16, camera.Rotation.Y, 2);

        CScene lanky = SequenceTests.SkipTo<CSmurfScene>(game);
        CCameraPath path = (CCameraPath)SequenceTests.Field(lanky, "m_CameraPath");
        Vector3[] knots = (Vector3[])SequenceTests.Field(lanky, "m_CameraPathData");
        ArrayList edited = (ArrayList)SequenceTests.Field(path, "m_CameraPath");
        camera = (CCamera)SequenceTests.Field(lanky, "m_Camera");

        GameTests.Run(game, 1, Keys.P);
        Assert.True(path.Editing);
        Assert.Equal(knots[0], camera.Position);
        GameTests.Run(game, 1, Keys.PageUp);
        Assert.Equal(knots[1], camera.Position);
        GameTests.Run(game, 1, Keys.I);
        Assert.Equal(knots.Length + 1, edited.Count);
        Assert.Equal(camera.Position, edited[edited.Count - 1]);
        GameTests.Run(game, 1, Keys.P);
        Assert.False(path.Editing);
    }
}
