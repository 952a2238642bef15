/*
 * Plays a transition that cuts the screen into a grid of cubes, each showing a slice of the old
 * scene on its front face and the matching slice of the new scene on its back. Start builds a
 * camera, an effect and one shared eight-vertex cube with three index lists. Render sets render
 * states and calls DrawCubes three times: once for the lit plain sides and once for each textured
 * face. As the time fraction runs from 0 to 1, every cube half-turns about X and full-turns about
 * Z, so the new scene ends up facing the camera. Stop disposes what Start created, so Start must
 * run before Render.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using Demo360;

public class CCubeTransition : CTransition
{
    private CCamera m_Camera;
    private BasicEffect m_Effect;

    /// <summary>
    /// Sides only (top, left, right, bottom); the front and back faces have their own lists so each
    /// can take a different texture.
    /// </summary>
    private short[] m_CubeIndexBuffer;
    private short[] m_BackFaceIndexBuffer;
    private short[] m_FrontFaceIndexBuffer;

    private VertexDeclaration m_VertexDeclaration;

    private VertexPositionNormalTexture[] m_Verts;
    private float CUBE_SIZE = 120.0f;

    /// <summary>
    /// Stretches the grid width by this factor and shrinks its height by the same factor.
    /// </summary>
    private static float aspect_ratio = 1.155f;

    public CCubeTransition(float run_time)
        : base(run_time)
    {
    }

    public override void Start()
    {
        base.Start();

        m_Camera = new CCamera();
        m_Camera.Focus = new Vector3(0.0f, 0.0f, 0.0f);
        m_Camera.Position = new Vector3(-9.5f, -10.5f, 637.0f);
        // Setting Rotation last overrides the earlier Focus: yaw 180 turns +Z into -Z, so the
        // camera at z=637 looks back toward the grid at the origin.
        m_Camera.Rotation = new Vector3(0.0f, 180.0f, 0.0f);
        m_Effect = new BasicEffect(CFramework.GraphicsDevice, null);

        float half = 0.5f * CUBE_SIZE;

        // These vertices serve both the front face (z=+half) and the back face (z=-half);
        // DrawCubes rewrites their texture coordinates for every cube.
        m_Verts = new VertexPositionNormalTexture[]
        {
            new VertexPositionNormalTexture(new Vector3(-half, half, -half), new Vector3(-1, 1, -1), new Vector2(0.0f, 1.0f)),
            new VertexPositionNormalTexture(new Vector3(half, half, -half), new Vector3(1, 1, -1), new Vector2(1.0f, 1.0f)),
            new VertexPositionNormalTexture(new Vector3(-half, -half, -half), new Vector3(-1, -1, -1), new Vector2(0.0f, 0.0f)),
            new VertexPositionNormalTexture(new Vector3(half, -half, -half), new Vector3(1, -1, -1), new Vector2(1.0f, 0.0f)),
            new VertexPositionNormalTexture(new Vector3(-half, half, half), new Vector3(-1, 1, 1), new Vector2(0.0f, 1.0f)),
            new VertexPositionNormalTexture(new Vector3(half, half, half), new Vector3(1, 1, 1), new Vector2(1.0f, 1.0f)),
            new VertexPositionNormalTexture(new Vector3(-half, -half, half), new Vector3(-1, -1, 1), new Vector2(0.0f, 0.0f)),
            new VertexPositionNormalTexture(new Vector3(half, -half, half), new Vector3(1, -1, 1), new Vector2(1.0f, 0.0f))
        };

        m_CubeIndexBuffer = new Int16[]
        {
            0, 1, 4, 1, 5, 4,		// top
            0, 4, 2, 2, 4, 6,		// left
            1, 7, 5, 1, 3, 7,		// right
            2, 6, 3, 3, 6, 7,		// bottom
        };

        m_BackFaceIndexBuffer = new Int16[]
        {
            0, 3, 1, 0, 2, 3,
        };

        m_FrontFaceIndexBuffer = new Int16[]
        {
            4, 5, 6, 5, 7, 6,
        };

        m_VertexDeclaration = new VertexDeclaration(CFramework.GraphicsDevice, VertexPositionNormalTexture.VertexElements);
    }

    public override void Stop()
    {
        base.Stop();
        m_Camera.Dispose();
        m_Camera = null;
        m_Effect.Dispose();
        m_Effect = null;
        m_Verts = null;
        m_VertexDeclaration.Dispose();
        m_VertexDeclaration = null;
    }

    private void DrawCubes(Int16[] index_buffer)
    {
        // angle runs from 0 to 180 over the transition. The X turn reaches 180 and the Z turn 360,
        // so at the end only the half-turn about X shows.
        float angle = 180 * GetTimeAsFraction();
        float buff_width = CFramework.ScreenWidth * aspect_ratio;
        float buff_height = CFramework.ScreenHeight * (1.0f / aspect_ratio);
        float half_width = 0.5f * buff_width;
        float half_height = 0.5f * buff_height;
        Vector2 inv_buff_size = new Vector2(1.0f / buff_width, 1.0f / buff_height);

        Matrix rx = Matrix.CreateRotationX(MathHelper.ToRadians(1 * angle));
        Matrix rz = Matrix.CreateRotationZ(MathHelper.ToRadians(2 * angle));
        // Scale is 1 at the start and end and dips to 0.5 halfway, where sin(90) is 1.
        Matrix scale = Matrix.CreateScale(1.0f - (float)(Math.Sin(MathHelper.ToRadians(angle)) * 0.5f));

        m_Effect.Begin();
        foreach (EffectPass pass in m_Effect.CurrentTechnique.Passes)
        {
            pass.Begin();

            // Cells step by CUBE_SIZE until they pass the grid size; a 1280x720 screen gives a
            // grid of about 1478x623, so 13 columns and 6 rows.
            for (float y = 0.0f; y < buff_height; y += CUBE_SIZE)
            {
                for (float x = 0.0f; x < buff_width; x += CUBE_SIZE)
                {
                    Matrix xlate = Matrix.CreateTranslation(new Vector3(x - half_width, y - half_height, 0));
                    // In row-vector order, each cube spins about its own centre, is scaled, then
                    // moves to its cell, offset so the grid is centred on the origin.
                    m_Effect.World = rz * rx * scale * xlate;
                    m_Effect.CommitChanges();
                    // Each face maps to its cell's slice of the screen texture, with V flipped
                    // because world y grows upward. The back face's V runs opposite to the
                    // front's, so the new scene reads upright after the 180 turn about X.
                    m_Verts[2].TextureCoordinate.X = m_Verts[4].TextureCoordinate.X = (x + 0.0f) * inv_buff_size.X;
                    m_Verts[2].TextureCoordinate.Y = m_Verts[4].TextureCoordinate.Y = 1.0f - (y + CUBE_SIZE) * inv_buff_size.Y;
                    m_Verts[3].TextureCoordinate.X = m_Verts[5].TextureCoordinate.X = (x + CUBE_SIZE) * inv_buff_size.X;
                    m_Verts[3].TextureCoordinate.Y = m_Verts[5].TextureCoordinate.Y = 1.0f - (y + CUBE_SIZE) * inv_buff_size.Y;
                    m_Verts[0].TextureCoordinate.X = m_Verts[6].TextureCoordinate.X = (x + 0.0f) * inv_buff_size.X;
                    m_Verts[0].TextureCoordinate.Y = m_Verts[6].TextureCoordinate.Y = 1.0f - (y + 0.0f) * inv_buff_size.Y;
                    m_Verts[1].TextureCoordinate.X = m_Verts[7].TextureCoordinate.X = (x + CUBE_SIZE) * inv_buff_size.X;
                    m_Verts[1].TextureCoordinate.Y = m_Verts[7].TextureCoordinate.Y = 1.0f - (y + 0.0f) * inv_buff_size.Y;
                    // The vertex array is passed on every draw, so the coordinates just written
                    // apply to this cube only; n indices draw n/3 triangles.
                    CFramework.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList, m_Verts, 0, m_Verts.Length, index_buffer, 0, index_buffer.Length / 3);
                }
            }
            pass.End();
        }
        m_Effect.End();
    }

    public override void Render(RenderTarget2D old_scene, RenderTarget2D new_scene)
    {
        base.Render(old_scene, new_scene);

        // While button A on pad one is held, the old scene is drawn flat over the whole screen and
        // the cubes are skipped.
        if (GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed)
        {
            CGfxHelper.DrawQuad(old_scene.GetTexture(), new Vector2(0.0f, 0.0f), new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), Color.White);
            return;
        }

        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclaration;
        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        // Depth testing and writing let nearer faces of the turning cubes hide farther ones
        // whatever the draw order.
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

        m_Effect.View = m_Camera.ViewMtx;
        m_Effect.Projection = m_Camera.ProjectionMtx;
        m_Effect.World = Matrix.Identity;
        // The sides are drawn lit and untextured; the face draws below turn lighting off so the
        // scene images keep their colours.
        m_Effect.LightingEnabled = true;
        m_Effect.DirectionalLight0.Enabled = true;
        m_Effect.DirectionalLight0.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
        m_Effect.DirectionalLight0.Direction = new Vector3(0.0f, 0.5f, -0.5f);
        m_Effect.TextureEnabled = false;
        DrawCubes(m_CubeIndexBuffer);

        m_Effect.TextureEnabled = true;
        m_Effect.LightingEnabled = false;
        m_Effect.Texture = old_scene.GetTexture();
        DrawCubes(m_FrontFaceIndexBuffer);

        // The texture is switched between calls because each DrawCubes call uses one texture for
        // every cube.
        m_Effect.Texture = new_scene.GetTexture();
        DrawCubes(m_BackFaceIndexBuffer);
    }
}
