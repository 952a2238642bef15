/*
 * Animates a scene of up to MAXBALLS spheres drawn as point clouds over a random background image.
 * Start builds one shared unit-sphere mesh and gives each ball a random position, velocity and
 * scale. Update advances time and positions and adds one visible ball every 16 updates. Render
 * bounces each visible ball off the playfield edges in screen space, then draws it with the shared
 * BasicEffect. Start must run before Update or Render, because the ball arrays, the effect and the
 * buffers are created there, and Stop disposes them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Demo360;
using MercuryParticleEngine;
using MercuryParticleEngine.Modifiers;

public class CDotBallScene : CScene
{
    /// <summary>
    /// The mesh grid size sets both the vertex count (9 × 9 = 81) and the index count (81 × 6 =
    /// 486), so every index fits in a short.
    /// </summary>
    public const int SPHERE_COLUMNS = 9;
    public const int SPHERE_ROWS = 9;

    const float    BALL_SPEED = 0.1f;     // Movement speed of the balls
    /// <summary>
    /// Number of balls drawn and bounced in Render; Update raises it from 0 up to MAXBALLS.
    /// </summary>
    public int      BALLS = 0;     // Current number of balls

    int             num_updates = 0; // Update counter
    /// <summary>
    /// Elapsed time summed over all updates; it drives ball spin and the point-size oscillation.
    /// </summary>
    float           m_fRotation;

    float movement = 0.0f;
    float angle = 0.0f;

    CCamera         m_Camera;    // System Camera

    // Sphere
    static private IndexBuffer                  indexBuffer;
    private Matrix                              mesh_mtx;          // Mesh tranformation
    // Balls

    public static Texture2D                     m_bgTex;
    Vector3[]                                  m_vecBallPosition;
    Vector3[]                                  m_vecBallVelocity;
    float[]                                    m_vecBallScale;

    Vector3 v;
    Vector3 v2;
    private static VertexBuffer                 vertexBuffer;
    short[]                                     m_IndexBuffer;
    static VertexDeclaration                    m_VertexDecl;
    static VertexPositionColor[]                m_Verts;
    static BasicEffect                          m_EffectDotBall;

    /// <summary>
    /// Read by Start when it sizes the ball arrays, so changing it after Start leaves the arrays at
    /// their old length.
    /// </summary>
    public int MAXBALLS = 5;

    public override void Start()
    {
        base.Start();
        
        #region world objects transformations
        m_Camera = new CCamera();

        m_Camera.Focus = new Vector3(0, 0, 0);
        m_Camera.Position = new Vector3(0, 2, -15);
        m_Camera.Rotation = new Vector3(0, 0, 0);
        mesh_mtx     = Matrix.Identity;

        m_EffectDotBall = new BasicEffect(Demo360.CFramework.GraphicsDevice, null);

        m_bgTex             = m_ContentManager.Load<Texture2D>(CGfxHelper.RandomBackground);

        DotBallEffect.View          = m_Camera.ViewMtx;
        DotBallEffect.Projection    = m_Camera.ProjectionMtx;
        DotBallEffect.World         = mesh_mtx;
        #endregion world objects transformations

        generateSphere(SPHERE_COLUMNS, SPHERE_ROWS);

        m_vecBallVelocity       = new Vector3[MAXBALLS];
        m_vecBallPosition       = new Vector3[MAXBALLS];
        m_vecBallScale          = new float[MAXBALLS];

        for (int i = 0; i < MAXBALLS; i++)
        {
            // Both coordinates lie in [0, 1), so every ball starts close to the origin at z = 0.
            m_vecBallPosition[i] = new Vector3((float)CFramework.Random.NextDouble(), (float)CFramework.Random.NextDouble(), 0);
            // Both components are non-negative, so every ball starts moving towards +X and +Y
            // until a bounce flips them.
            m_vecBallVelocity[i] = new Vector3((float)CFramework.Random.NextDouble(), (float)CFramework.Random.NextDouble(), 0);
            // Scales fall in [1.5, 2.5).
            m_vecBallScale[i]    = 1.5f + ((float)CFramework.Random.NextDouble());
        }
    }

    /// <summary>
    /// Builds a unit sphere: each vertex is (cos a1·cos a2, cos a1·sin a2, sin a1), whose length is
    /// always 1. For i = 0 the ring lies at z = 0 with radius 1. The arrays are sized from the
    /// constants rather than the parameters, so calling it with larger values would overrun them.
    /// </summary>
    private void generateSphere(int columns, int rows)
    {
        // Declaration of the vertex format.
        m_VertexDecl = new VertexDeclaration(CFramework.GraphicsDevice, VertexPositionColor.VertexElements);

        m_Verts         = new VertexPositionColor[CDotBallScene.SPHERE_COLUMNS * CDotBallScene.SPHERE_ROWS];
        
        m_IndexBuffer   = new short[CDotBallScene.SPHERE_COLUMNS * CDotBallScene.SPHERE_ROWS * 6];

        for (int i = 0; i < rows; i++)
        {
            float param_1 = (float)i / rows;                // value between 0 and 1
            float angle_1 = param_1 * (float)Math.PI * 2;   // calculates angle in rads from 0 to 2*pi
            v = new Vector3((float)Math.Cos(angle_1), (float)Math.Cos(angle_1), (float)Math.Sin(angle_1));

            for (int j = 0; j < columns; j++)
            {
                // The modulo wraps the last row and column back to the first. With 9 columns, j =
                // 8 gives j2 = 0, which closes the grid into a loop.
                int i2 = (i + 1) % rows;
                int j2 = (j + 1) % columns;
                
                float param_2 = (float)j / (float)columns;          // value between 0 and 1
                float angle_2 = param_2 * (float)Math.PI * 2;       // calculates angle in rads from 0 to 2*pi
                
                v2 = new Vector3(v.X * (float)Math.Cos(angle_2), v.Y * (float)Math.Sin(angle_2), v.Z);

                m_Verts[(j + (i * columns))].Position = v2;
                m_Verts[(j + (i * columns))].Color = Color.White;

                /*  1-----2
                 *  |   / |
                 *  |  /  |
                 *  | /   |
                 *  5-----6
                 */

                m_IndexBuffer[(j + (i * columns)) * 6]      = (short)(j + (i * columns));          // Top left corner
                // Every cell adds two triangles with six indices, so each vertex is listed six
                // times in total.
                m_IndexBuffer[1 + (j + (i * columns)) * 6]  = (short)(j2 + (i * columns));         // Top right corner
                m_IndexBuffer[2 + (j + (i * columns)) * 6]  = (short)(j + (i2 * columns));         // Bottom left corner

                m_IndexBuffer[3 + (j + (i * columns)) * 6]  = (short)(j2 + (i * columns));         // Top right corner
                m_IndexBuffer[4 + (j + (i * columns)) * 6]  = (short)(j2  + (i2 * columns));        // Bottom right corner
                m_IndexBuffer[5 + (j + (i * columns)) * 6]  = (short)(j + (i2 * columns));         // Bottom left corner
            }
        }

        // The vertex and index buffers are static, so all instances of the scene share them, and
        // Stop disposes them for all.
        vertexBuffer    = new VertexBuffer(CFramework.GraphicsDevice, m_Verts.Length * VertexPositionColor.SizeInBytes, ResourceUsage.None, ResourceManagementMode.Automatic);
        vertexBuffer.SetData<VertexPositionColor>(m_Verts);

        indexBuffer     = new IndexBuffer(CFramework.GraphicsDevice, m_IndexBuffer.Length * sizeof(short), ResourceUsage.None, ResourceManagementMode.Automatic, IndexElementSize.SixteenBits);
        indexBuffer.    SetData<short>(m_IndexBuffer);
    }

    public override void Stop()
    {
        m_Camera.Dispose();

        m_vecBallPosition = null;
        m_vecBallVelocity = null;

        m_EffectDotBall.Dispose();
        vertexBuffer.Dispose();
        indexBuffer.Dispose();
        m_VertexDecl.Dispose();

        base.Stop();
    }

    public override void Render()
    {
        // The camera is made current before anything is drawn, so drawing in this frame uses this
        // scene's view.
        CCamera.SetCurrentCamera(m_Camera);

        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);

        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable   = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable  = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
        CFramework.GraphicsDevice.RenderState.SourceBlend        = Blend.SourceAlpha;
        CFramework.GraphicsDevice.RenderState.DestinationBlend   = Blend.InverseSourceAlpha;

        // Culling
        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;

        // Draw Background
        CGfxHelper.DrawQuad(m_bgTex, new Vector2(0, COverlay.BAR_HEIGHT), new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight - 2 * COverlay.BAR_HEIGHT), Color.White);
        CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

        for (int i = 0; i < BALLS; i++)
        {
            // The size oscillates with angle times the ball index, so ball 0 always uses a point
            // size of 2.0 and higher indices pulse faster.
            CFramework.GraphicsDevice.RenderState.PointSize = 2.0f + (float)Math.Sin(angle * (i * 0.025f)) * 3.5f;

            // Ball 0 gets no Y spin because the Y rotation is multiplied by i. The Z rotation
            // divides by i + 1, so i = 0 never divides by zero.
            Matrix RotMatrix        = Matrix.CreateRotationX(m_fRotation) * Matrix.CreateRotationY(m_fRotation * i) * Matrix.CreateRotationZ(m_fRotation / (i + 1));
            Matrix TransMatrix      = Matrix.CreateTranslation(m_vecBallPosition[i]);
            mesh_mtx                = Matrix.CreateScale(m_vecBallScale[i]) * RotMatrix * TransMatrix;

            // Reflect vectors coming outside of window frame.
            Vector2 up = m_Camera.GetScreenCoord(mesh_mtx.Translation + Vector3.Up);
            Vector2 down = m_Camera.GetScreenCoord(mesh_mtx.Translation - Vector3.Up);

            // Screen Y grows downwards, so a point above the top bar means the ball is leaving at
            // the top. Velocity is flipped only while it still points outwards, so a ball that
            // stays past the edge for several frames isn't flipped back and forth.
            if (up.Y < COverlay.BAR_HEIGHT)
            {
                if (m_vecBallVelocity[i].Y > 0)
                {
                    m_vecBallVelocity[i].Y = -m_vecBallVelocity[i].Y;
                }
            }
            else if (down.Y > CFramework.ScreenHeight - COverlay.BAR_HEIGHT)
            {
                if (m_vecBallVelocity[i].Y < 0)
                {
                    m_vecBallVelocity[i].Y = -m_vecBallVelocity[i].Y;
                }
            }

            // The code treats the +X world offset as the left screen edge and the −X offset as the
            // right one.
            Vector2 left = m_Camera.GetScreenCoord(mesh_mtx.Translation + Vector3.Right);
            Vector2 right = m_Camera.GetScreenCoord(mesh_mtx.Translation - Vector3.Right);

            if (left.X < 0)
            {
                if (m_vecBallVelocity[i].X > 0)
                {
                    m_vecBallVelocity[i].X = -m_vecBallVelocity[i].X;
                }
            }
            else if (right.X > CFramework.ScreenWidth)
            {
                if (m_vecBallVelocity[i].X < 0)
                {
                    m_vecBallVelocity[i].X = -m_vecBallVelocity[i].X;
                }
            }

            // The world matrix is set per ball before Begin, so each ball uses its own transform
            // in every effect pass.
            DotBallEffect.View          = m_Camera.ViewMtx;
            DotBallEffect.Projection    = m_Camera.ProjectionMtx;
            DotBallEffect.World         = mesh_mtx;

            DotBallEffect.Begin();

            foreach (EffectPass effectpass in DotBallEffect.CurrentTechnique.Passes)
            {
                effectpass.Begin();
                {
                    DrawDotSphere();
                }
                effectpass.End();
            }

            DotBallEffect.End();
        }
        base.Render();
    }

    /// <summary>
    /// Draws the sphere as a point list straight from the user arrays, one point per index. That
    /// gives 486 points, so each vertex is drawn six times.
    /// </summary>
    private void DrawDotSphere()
    {
        CFramework.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Linear;
        CFramework.GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Linear;

        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDecl;
        CFramework.GraphicsDevice.Indices = indexBuffer;
        CFramework.GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, VertexPositionNormalTexture.SizeInBytes);
        CFramework.GraphicsDevice.DrawUserIndexedPrimitives(
          PrimitiveType.PointList,
          m_Verts, 0, CDotBallScene.SPHERE_ROWS * CDotBallScene.SPHERE_COLUMNS,
          m_IndexBuffer, 0, CDotBallScene.SPHERE_ROWS * CDotBallScene.SPHERE_COLUMNS * 6);

    }

    /// <summary>
    /// Balls that are not yet visible still move here, but they only bounce in Render once they are
    /// visible. They drift freely until they appear.
    /// </summary>
    public override void Update(float time)
    {
        base.Update(time);
        m_fRotation += time;
        movement = (float)Math.Cos(m_fRotation) * 0.5f;
        // angle grows by sin·cos of the running time, so its rate swings between positive and
        // negative.
        angle += (float)Math.Sin(m_fRotation) * (float)Math.Cos(m_fRotation) * 0.5f;

        num_updates++;

        // BALLS is num_updates / 16, so one ball is added every 16 updates. It reaches 5 at update
        // 80 and the check then stops further growth.
        if (BALLS < MAXBALLS)
            BALLS = num_updates >> 4;

        for (int i = 0; i < MAXBALLS; i++)
        {
            m_vecBallPosition[i] += BALL_SPEED * m_vecBallVelocity[i];
        }

        // The camera can be moved by hand on every update, with the two speed values passed
        // through to CCamera.ManualControl.
        CCamera.ManualControl(m_Camera, 32.0f, 64.0f, time);
    }

    /******************************
    *        GETTERS AND SETTERS  *
    *******************************/

    public static BasicEffect DotBallEffect
    {
        // Returns the static effect created in Start, so it is null before the first Start.
        get
        {
            return m_EffectDotBall;
        }
    }
}
