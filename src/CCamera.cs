/*
 * Keeps a perspective camera as a position, a focus point and pitch/yaw angles in degrees, and
 * rebuilds a look-at view matrix whenever Position, Focus or Rotation is set. Setting Focus
 * derives the angles from the direction to the focus, and setting Rotation derives the focus from
 * the angles, so the two stay in step. The projection is rebuilt only when FocalPlane is set. A
 * static slot holds one current camera, and ManualControl moves any camera from keyboard and pad
 * one input each time it is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using Demo360;

public class CCamera : CObject
{
    private Vector3 m_Pos;
    private Vector3 m_Focus;
    private float m_fFocalPlane;
    private float m_fViewWidth;
    private float m_fViewHeight;
    private Matrix m_ViewMtx;
    private Matrix m_ProjectionMtx;
    /// <summary>
    /// Pitch in X and yaw in Y, both in degrees; the look-direction code in this class never reads
    /// Z.
    /// </summary>
    private Vector3 m_Rotation;

    /// <summary>
    /// Shared by every instance; null until SetCurrentCamera is called.
    /// </summary>
    private static CCamera m_CurrentCamera = null;

    public CCamera()
    {
        m_ViewMtx = new Matrix();
        m_ProjectionMtx = new Matrix();
        m_Rotation = new Vector3(0.0f, 0.0f, 0.0f);
        m_ViewMtx = Matrix.Identity;
        m_fViewWidth = CFramework.ScreenWidth;
        m_fViewHeight = CFramework.ScreenHeight;
        // FocalPlane is set last because its setter builds the projection from AspectRatio, which
        // needs the view size assigned first.
        FocalPlane = 20000.0f;
    }

    public CCamera(float view_width, float view_height)
    {
        m_ViewMtx = new Matrix();
        m_ProjectionMtx = new Matrix();
        m_Rotation = new Vector3(0.0f, 0.0f, 0.0f);
        m_ViewMtx = Matrix.Identity;
        m_fViewWidth = view_width;
        m_fViewHeight = view_height;
        FocalPlane = 20000.0f;
    }

    public override void Update(GameTime elapsed_time)
    {
        base.Update(elapsed_time);
    }

    /// <summary>
    /// Called by every position and target setter, so ViewMtx always reflects the latest Position
    /// and Focus.
    /// </summary>
    private void UpdateLookat()
    {
        m_ViewMtx = Matrix.CreateLookAt(m_Pos, m_Focus, Vector3.Up);
    }

    public Vector3 Position
    {
        get { return m_Pos; }
        set
        {
            // Only the eye moves; the focus point stays where it was, so the view turns toward the
            // old focus.
            m_Pos = value;
            UpdateLookat();
        }
    }

    public Vector3 Focus
    {
        get { return m_Focus; }
        set
        {
            m_Focus = value;
            // Focus must differ from Position for the normalized direction and the angles below to
            // be meaningful.
            Vector3 diff = m_Focus - m_Pos;
            diff.Normalize();
            // Yaw is the direction's angle around Y measured from +Z; for example, a direction of
            // (1,0,0) gives 90.
            m_Rotation.Y = MathHelper.ToDegrees((float)Math.Atan2(diff.X, diff.Z));
            // Undoing the yaw leaves the direction in the YZ plane, so one atan2 reads the pitch.
            // The sign is negated because a positive X rotation turns +Z downward; a normalized
            // (0,-1,1) gives yaw 0 and pitch 45.
            diff = Vector3.TransformNormal(diff, Matrix.Invert(Matrix.CreateRotationY(MathHelper.ToRadians(m_Rotation.Y))));
            m_Rotation.X = -MathHelper.ToDegrees((float)Math.Atan2(diff.Y, diff.Z));
            UpdateLookat();
        }
    }

    public Vector3 Rotation
    {
        get { return m_Rotation; }
        set
        {
            m_Rotation = value;
            Matrix XRotation = Matrix.CreateRotationX(MathHelper.ToRadians(m_Rotation.X));
            Matrix YRotation = Matrix.CreateRotationY(MathHelper.ToRadians(m_Rotation.Y));
            // This inverts the Focus setter: +Z is pitched, then yawed, so Rotation (45,0,0) gives
            // about (0,-0.71,0.71), and the focus lands one unit from Position.
            Vector3 diff = Vector3.Transform(new Vector3(0.0f, 0.0f, 1.0f), XRotation);
            diff = Vector3.Transform(diff, YRotation);
            m_Focus = Position + diff;
            UpdateLookat();
        }
    }

    public Matrix ViewMtx { get { return m_ViewMtx; } }
    public Matrix ProjectionMtx { get { return m_ProjectionMtx; } }
    public float AspectRatio { get { return m_fViewWidth / m_fViewHeight; } }
    public float FocalPlane
    {
        get { return m_fFocalPlane; }
        set
        {
            m_fFocalPlane = value;
            // Field of view is fixed at 45 degrees and the near plane at 0.01, so only the far
            // plane and the aspect ratio at this moment vary.
            m_ProjectionMtx = Matrix.CreatePerspectiveFieldOfView((float)(Math.PI / 4.0f), AspectRatio, 0.01f, m_fFocalPlane);
        }
    }

    public static void SetCurrentCamera(CCamera camera)
    {
        m_CurrentCamera = camera;
    }

    public static CCamera GetActiveCamera()
    {
        return m_CurrentCamera;
    }

    public Vector2 GetScreenCoord(Vector3 pos)
    {
        // The world matrix is identity, so pos must be in world space; the projected depth is
        // dropped.
        Vector3 result = CFramework.GraphicsDevice.Viewport.Project(pos, ProjectionMtx, ViewMtx, Matrix.Identity);
        return new Vector2(result.X, result.Y);
    }

    public Vector3 GetWorldCoord(Vector2 pos)
    {
        // Unprojecting at depth 0 gives the point on the near plane under the screen pixel.
        return CFramework.GraphicsDevice.Viewport.Unproject(new Vector3(pos.X, pos.Y, 0.0f), ProjectionMtx, ViewMtx, Matrix.Identity);
    }

    public static void ManualControl(CCamera camera, float trans_speed, float rot_speed, float elapsed_time)
    {
        // Taken before any movement in this call, so every translation below uses the view axes
        // from the previous update.
        Matrix inv_view_mtx = Matrix.Invert(camera.ViewMtx);

        if (Keyboard.GetState().IsKeyDown(Keys.Up))
        {
            // Rotation keys write m_Rotation directly instead of using the Rotation setter; the
            // focus and view are rebuilt once at the end.
            camera.m_Rotation.X -= rot_speed * elapsed_time;
        }
        if (Keyboard.GetState().IsKeyDown(Keys.Down))
        {
            camera.m_Rotation.X += rot_speed * elapsed_time;
        }
        if (Keyboard.GetState().IsKeyDown(Keys.Left))
        {
            camera.m_Rotation.Y += rot_speed * elapsed_time;
        }
        if (Keyboard.GetState().IsKeyDown(Keys.Right))
        {
            camera.m_Rotation.Y -= rot_speed * elapsed_time;
        }

        bool player_speed_up = Keyboard.GetState().IsKeyDown(Keys.LeftShift) || GamePad.GetState(PlayerIndex.One).Triggers.Left > 0.0f;

        if (player_speed_up)
        {
            // Shift or any left-trigger pressure makes movement four times faster; rotation speed
            // is unchanged.
            trans_speed *= 4.0f;
        }

        if (Keyboard.GetState().IsKeyDown(Keys.W))
        {
            camera.Position = camera.Position + inv_view_mtx.Forward * trans_speed * elapsed_time;
        }
        if (Keyboard.GetState().IsKeyDown(Keys.S))
        {
            camera.Position = camera.Position - inv_view_mtx.Forward * trans_speed * elapsed_time;
        }
        if (Keyboard.GetState().IsKeyDown(Keys.A))
        {
            camera.Position = camera.Position - inv_view_mtx.Right * trans_speed * elapsed_time;
        }
        if (Keyboard.GetState().IsKeyDown(Keys.D))
        {
            camera.Position = camera.Position + inv_view_mtx.Right * trans_speed * elapsed_time;
        }
        if (Keyboard.GetState().IsKeyDown(Keys.E)
            || GamePad.GetState(PlayerIndex.One).Buttons.RightShoulder == ButtonState.Pressed
        )
        {
            camera.Position = camera.Position + inv_view_mtx.Up * trans_speed * elapsed_time;
        }

        if (Keyboard.GetState().IsKeyDown(Keys.Q)
            || GamePad.GetState(PlayerIndex.One).Buttons.LeftShoulder == ButtonState.Pressed
        )
        {
            camera.Position = camera.Position - inv_view_mtx.Up * trans_speed * elapsed_time;
        }

        GamePadState pad_state = GamePad.GetState(PlayerIndex.One);

        Vector2 thumb_Xlate = pad_state.ThumbSticks.Left;
        Vector2 thumb_Rot = pad_state.ThumbSticks.Right;

        // Stick input adds to key input, scaled by how far each stick is pushed.
        camera.m_Rotation.Y -= thumb_Rot.X * rot_speed * elapsed_time;
        camera.m_Rotation.X -= thumb_Rot.Y * rot_speed * elapsed_time;

        camera.Position = camera.Position + inv_view_mtx.Forward * trans_speed * thumb_Xlate.Y * elapsed_time;
        camera.Position = camera.Position + inv_view_mtx.Right * trans_speed * thumb_Xlate.X * elapsed_time;

        // Recompute the focus point based on the rotation.
        Matrix pitch_rotation = Matrix.CreateRotationX(MathHelper.ToRadians(camera.m_Rotation.X));
        Matrix yaw_rotation = Matrix.CreateRotationY(MathHelper.ToRadians(camera.m_Rotation.Y));
        Vector3 look_dir = Vector3.Transform(new Vector3(0.0f, 0.0f, 1.0f), pitch_rotation);
        look_dir = Vector3.Transform(look_dir, yaw_rotation);
        // Setting Focus also recomputes m_Rotation and rebuilds the view, so it comes after every
        // position change to keep the focus one unit ahead of the final position.
        camera.Focus = camera.Position + look_dir;
    }
}
