/// <summary>
/// The demo's user settings, read by the framework, the scenes and the 2D game.
/// </summary>
public class CUserSettings
{
    /// <summary>1280x720 when on, 1024x768 when off.</summary>
    public static bool WideScreen = true;
    /// <summary>Music and sound effects through XACT.</summary>
    public static bool Audio = true;
    /// <summary>Updates only after a frame was rendered.</summary>
    public static bool FixedUpdate = false;
    /// <summary>Saves every drawn frame as an image.</summary>
    public static bool TakeScreenshot = false;
    /// <summary>Enables the shader effects that need a fast card.</summary>
    public static bool SuperShaders = true;
}
