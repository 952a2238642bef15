using System.Collections.Generic;
using Demo360;

/// <summary>
/// Starts the demo as Program.Main does and runs its first frame. Every demo started is kept to
/// the end of the test run, as the program keeps its scenes until it exits: the scenes' finalizers
/// share static cameras and the 2D game's instance, so none may run while a later demo plays.
/// </summary>
static class DemoHost
{
    private static readonly List<CFramework> s_Started = new List<CFramework>();

    public static CFramework Start()
    {
        CFramework game = new CFramework();
        s_Started.Add(game);
        game.Tick();
        return game;
    }
}
