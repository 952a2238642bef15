using System.Collections;
using Microsoft.Xna.Framework;
using Demo360;
using Xunit;

/// <summary>
/// The camera, spline and math rules the scenes move and bounce their objects by.
/// </summary>
public class CameraTests
{
    [Fact]
    public void CameraAnglesFocusAndScreenCoordinatesAgree()
    {
        DemoHost.Start();
        CCamera camera = new CCamera();
        camera.Position = new Vector3(0, 0, 10);
        camera.Focus = new Vector3(10, 0, 10);
        Assert.Equal(90f, camera.Rotation.Y, 3);

        camera.Rotation = new Vector3(0, 180, 0);
        Assert.Equal(0f, Vector3.Distance(camera.Focus, new Vector3(0, 0, 9)), 3);

        // the focus lands in the middle of the screen, a point above it higher up the screen
        Vector2 centre = camera.GetScreenCoord(camera.Focus);
        Assert.Equal(CFramework.ScreenWidth / 2f, centre.X, 2);
        Assert.Equal(CFramework.ScreenHeight / 2f, centre.Y, 2);
        Assert.True(camera.GetScreenCoord(camera.Focus + Vector3.Up).Y < centre.Y);

        // the near-plane point under a pixel projects back onto that pixel
        Vector2 pixel = new Vector2(100, 600);
        Vector2 back = camera.GetScreenCoord(camera.GetWorldCoord(pixel));
        Assert.Equal(pixel.X, back.X, 1);
        Assert.Equal(pixel.Y, back.Y, 1);
    }

    [Fact]
    public void SplinePassesThroughItsKnotsAndClampsOutside()
    {
        ArrayList knots = new ArrayList { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 8, 0), new Vector3(0, 8, 2) };
        CSpline spline = new CSpline(knots);
        for (int i = 0; i < knots.Count; i++)
        {
            Assert.Equal(0f, Vector3.Distance((Vector3)knots[i], spline.GetPosition(i / 3f)), 3);
        }
        Assert.Equal((Vector3)knots[0], spline.GetPosition(-1));
        Assert.Equal((Vector3)knots[3], spline.GetPosition(2));
    }

    [Fact]
    public void MathRotatesAgainstTheUsualSenseAndTestsParallels()
    {
        Vector2 rotated = CMath.Rotate(new Vector2(1, 0), CMath.PI / 2);
        Assert.Equal(0f, rotated.X, 4);
        Assert.Equal(-1f, rotated.Y, 4);
        Assert.True(CMath.IsParallel(new Vector3(0, 2, 0), Vector3.Up));
        Vector3 perpendicular = CMath.Perpendicular(Vector3.Up);
        Assert.Equal(0f, perpendicular.Y, 4);
        Assert.Equal(1f, perpendicular.LengthSquared(), 4);
    }
}
