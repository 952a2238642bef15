/*
 * Draws six translucent spheres, each dotted with small star models, bouncing within the screen
 * area between the overlay bars over a background texture. The constructor builds one sphere mesh
 * into static vertex, index and effect fields, loads the star model and background, and seeds each
 * ball's position and velocity. Update advances the spin and wobble phases, moves each ball by its
 * velocity and fades each ball's wobble amplitude toward zero. Render projects points around each
 * ball to the screen; when one crosses an edge it reverses the velocity and restarts the wobble,
 * then draws the sphere and its stars with the same world matrix. Velocity changes made in Render
 * take effect on the next Update.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Demo360
{
    public class CDragonBallScene : CScene
    {
        /// <summary>
        /// Grid size for generateSphere: 32 by 32 gives 1024 vertices and 6144 indices, well within
        /// the 16-bit index range.
        /// </summary>
        public const int SPHERE_COLUMNS = 32;
        public const int SPHERE_ROWS = 32;
        public const int BALLS = 6;
        public const int STARS = 25;

        /// <summary>
        /// Multiplies each ball's velocity once per Update call; the step is not scaled by elapsed
        /// time.
        /// </summary>
        private const float BALL_SPEED = 0.1f;
        /// <summary>
        /// Radians per second added to the wobble phase; at 32, one sine cycle of the squash takes
        /// about 0.2 seconds.
        /// </summary>
        private const float WOBBLE_SPEED = 32.0f;
        private const float WOBBLE_FADE_SPEED = 1.2f;

        /// <summary>
        /// Sum of elapsed time, used directly as the spin angle in radians.
        /// </summary>
        private float m_fRotation = 0.0f;

        private float movement = 0.0f;
        private float angle = 0.0f;

        public static Texture2D m_bgTex;

        private CCamera m_Camera;

        private static IndexBuffer indexBuffer;

        // Reusable temp vectors
        private Vector3 v, v2;
        private Model m_StarMesh;

        private float m_BallRotation;

        /// <summary>
        /// Single wobble phase shared by all balls; only the amplitude in m_fWobbleScale differs
        /// per ball.
        /// </summary>
        private float m_fWobble;
        /// <summary>
        /// Per-ball wobble amplitude: set to 1 in Render when a ball touches an edge, faded toward
        /// 0 in Update, and 0 means no deformation.
        /// </summary>
        private float[] m_fWobbleScale;

        private Vector3[] m_vecBallPosition;
        /// <summary>
        /// Components start in [0, 1) and only change sign, when Render's edge tests reverse them.
        /// </summary>
        private Vector3[] m_vecBallVelocity;

        private static BasicEffect m_EffectDotBall;

        private static VertexBuffer vertexBuffer;
        private short[] m_IndexBuffer;

        private static VertexDeclaration m_VertexDecl;
        /// <summary>
        /// Kept in a static field because DrawSphere passes this array straight to the draw call.
        /// </summary>
        private static VertexPositionNormalTexture[] m_Verts;

        public CDragonBallScene()
        {
            m_Camera = new CCamera();
            m_Camera.Focus = new Vector3(0.0f, 0.0f, 0.0f);
            // The camera sits 10 units back and 2.5 up, aimed at the origin where the balls start.
            m_Camera.Position = new Vector3(0.0f, 2.5f, -10.0f);
            m_Camera.Rotation = new Vector3(0.0f, 0.0f, 0.0f);

            // The effect is stored statically, so constructing another scene replaces the one that
            // DotBallEffect returns.
            m_EffectDotBall = new BasicEffect(CFramework.GraphicsDevice, null);

            DotBallEffect.Alpha = 0.5f;
            DotBallEffect.DiffuseColor = CGfxHelper.RGB(209, 229, 166);
            DotBallEffect.SpecularColor = new Vector3(0.25f, 0.25f, 0.25f);
            DotBallEffect.SpecularPower = 5.0f;
            DotBallEffect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);

            DotBallEffect.DirectionalLight0.Enabled = true;
            DotBallEffect.DirectionalLight0.DiffuseColor = Vector3.One;
            DotBallEffect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(0.5f, 0.5f, -1.0f));
            DotBallEffect.DirectionalLight0.SpecularColor = Vector3.One;

            DotBallEffect.DirectionalLight1.Enabled = true;
            DotBallEffect.DirectionalLight1.DiffuseColor = new Vector3(0.5f, 0.5f, 0.5f);
            DotBallEffect.DirectionalLight1.Direction = Vector3.Normalize(new Vector3(1.0f, 1.0f, 1.0f));
            DotBallEffect.DirectionalLight1.SpecularColor = new Vector3(0.50f, 0.50f, 0.50f);

            DotBallEffect.LightingEnabled = false;

            DotBallEffect.View = m_Camera.ViewMtx;
            DotBallEffect.Projection = m_Camera.ProjectionMtx;

            // Fills the static mesh fields that DrawSphere needs, so it must run before any
            // Render.
            generateSphere(SPHERE_COLUMNS, SPHERE_ROWS);

            m_StarMesh = m_ContentManager.Load<Model>("Media\\Models\\dragon_ball_star");
            
            m_bgTex = m_ContentManager.Load<Texture2D>(CGfxHelper.RandomBackground);

            m_fWobble = 0.0f;
            m_fWobbleScale = new float[BALLS];
            for (int i = 0; i < BALLS; i++)
            {
                m_fWobbleScale[i] = 0.0f;
            }

            m_vecBallVelocity = new Vector3[BALLS];
            m_vecBallPosition = new Vector3[BALLS];
            for (int i = 0; i < BALLS; i++)
            {
                // Each ball starts within [0, 0.25) in X and Y on the z = 0 plane, close to the
                // camera's focus.
                m_vecBallPosition[i] = new Vector3(
                    (float)CFramework.Random.NextDouble() * 0.25f, 
                    (float)CFramework.Random.NextDouble() * 0.25f,
                    0.0f
                    );
                // Both components are non-negative, so every ball first heads toward +X and +Y
                // until an edge reverses it.
                m_vecBallVelocity[i] = new Vector3((float)CFramework.Random.NextDouble(), (float)CFramework.Random.NextDouble(), 0.0f);
            }
        }

        /// <summary>
        /// Row i sets angle1 = i/rows·2π, column j sets angle2 = j/columns·2π, and each vertex is
        /// (cos angle1·cos angle2, cos angle1·sin angle2, sin angle1), of length 1, with the normal
        /// equal to the position.
        /// </summary>
        private void generateSphere(int columns, int rows)
        {
            m_VertexDecl = new VertexDeclaration(
                CFramework.GraphicsDevice,
                VertexPositionNormalTexture.VertexElements
            );

            // One vertex per grid point; six indices per point describe the quad to its next
            // column and row.
            m_Verts = new VertexPositionNormalTexture[rows * columns];
            m_IndexBuffer = new short[rows * columns * 6];
           
            for( int i=0; i < rows; ++i )
            {
                float fRing = (float)i / (float)rows;
                float angle1 = fRing * MathHelper.TwoPi;

                v = new Vector3();
                v.X = (float)Math.Cos( angle1 );
                v.Y = (float)Math.Cos( angle1 );
                v.Z = (float)Math.Sin( angle1 );

                for( int j=0; j < columns; ++j )
                {
                    // Modulo wraps the last row and column back to 0; with 32 columns, j = 31
                    // gives j1 = 0, closing the seam without duplicate vertices.
                    int i1 = (i + 1) % rows;
                    int j1 = (j + 1) % columns;

                    float angle2 = (float)j / (float)columns * MathHelper.TwoPi;

                    v2 = new Vector3();
                    v2.X = v.X * (float)Math.Cos( angle2 );
                    v2.Y = v.Y * (float)Math.Sin( angle2 );
                    v2.Z = v.Z;

                    m_Verts[j + i * columns].Position = v2;
                    m_Verts[j + i * columns].Normal = v2;

                    // The two triangles are (j,i),(j+1,i),(j,i+1) and (j+1,i),(j+1,i+1),(j,i+1);
                    // for i = 0, j = 0 they are 0,1,32 and 1,33,32.
                    m_IndexBuffer[(j + i * columns) * 6] = (short)(j + i * columns);
                    m_IndexBuffer[(j + i * columns) * 6 + 1] = (short)(j1 + i * columns);
                    m_IndexBuffer[(j + i * columns) * 6 + 2] = (short)(j + i1 * columns);

                    m_IndexBuffer[(j + i * columns) * 6 + 3] = (short)(j1 + i * columns);
                    m_IndexBuffer[(j + i * columns) * 6 + 4] = (short)(j1 + i1 * columns);
                    m_IndexBuffer[(j + i * columns) * 6 + 5] = (short)(j + i1 * columns);
                }
            }

            vertexBuffer = new VertexBuffer(CFramework.GraphicsDevice, m_Verts.Length * VertexPositionNormalTexture.SizeInBytes, ResourceUsage.None, ResourceManagementMode.Automatic);
            vertexBuffer.SetData(m_Verts);

            // Size is in bytes: two per index because of SixteenBits.
            indexBuffer = new IndexBuffer(CFramework.GraphicsDevice, 2 * m_IndexBuffer.Length, ResourceUsage.None, ResourceManagementMode.Automatic, IndexElementSize.SixteenBits);
            indexBuffer.SetData(m_IndexBuffer);
        }

        public override void Render()
        {
            CCamera.SetCurrentCamera(m_Camera);

            CFramework.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Black, 1.0f, 0);

            // setup background texture
            CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            // With depth testing and writing off, the background quad leaves the depth buffer at
            // the cleared 1.0.
            CFramework.GraphicsDevice.RenderState.DepthBufferEnable = false;
            CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            CFramework.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            // The quad starts under the top bar and is ScreenHeight − 2·BAR_HEIGHT tall, ending at
            // the bottom bar.
            CGfxHelper.DrawQuad(
                m_bgTex, new Vector2(0, COverlay.BAR_HEIGHT),
                new Vector2(
                    CFramework.ScreenWidth,
                    CFramework.ScreenHeight - 2 * COverlay.BAR_HEIGHT
                ),

                Color.White
            );

            // Depth writes are turned back on for the balls and stars.
            CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

            for( int i=0; i < BALLS; ++i )
            {
                // Ranges from 0 to 0.18 times the amplitude; at amplitude 1 and sine 1 it is 0.18,
                // giving Y scale 0.82 and X and Z scale 1.18.
                float fWobbleAdjustment = ((float)Math.Sin( m_fWobble ) + 1.0f) * 0.09f * m_fWobbleScale[i];

                float fScale = 1.0f - fWobbleAdjustment;
                float fInvertScale = 1.0f + fWobbleAdjustment;

                
                Matrix matScale = new Matrix(
                    fInvertScale, 0.0f, 0.0f, 0.0f,
                    0.0f, fScale, 0.0f, 0.0f,
                    0.0f, 0.0f, fInvertScale, 0.0f,
                    0.0f, 0.0f, 0.0f, 1.0f
                );
                
                // Each ball spins differently: ball 0 has no Y spin, and the Z rate is divided by
                // i + 1.
                Matrix matRotation = Matrix.CreateRotationX( m_fRotation ) * Matrix.CreateRotationY( m_fRotation * (float)i ) * Matrix.CreateRotationZ( m_fRotation / (float)(i + 1) );
                Matrix matTranslate = Matrix.CreateTranslation( m_vecBallPosition[i] );

                // XNA multiplies row vectors left to right: rotate first, then scale along world
                // axes so the squash stays vertical whatever the spin, then translate.
                Matrix matWorld = matRotation * matScale * matTranslate;

                // The mesh has radius 1, so points one unit along world up and right from the
                // centre mark the ball's edges on screen.
                Vector2 v1 = m_Camera.GetScreenCoord(matWorld.Translation + Vector3.Up);
                Vector2 v2 = m_Camera.GetScreenCoord(matWorld.Translation - Vector3.Up);
                Vector2 v3 = m_Camera.GetScreenCoord(matWorld.Translation + Vector3.Right);
                Vector2 v4 = m_Camera.GetScreenCoord(matWorld.Translation - Vector3.Right);

                // Velocity is reversed only while it still points outward, so a ball that stays
                // past an edge for several frames is not flipped back and forth.
                if( v1.Y < COverlay.BAR_HEIGHT )
                {
                    m_fWobbleScale[i] = 1.0f;
                    if( m_vecBallVelocity[i].Y > 0.0f )
                    {
                        m_vecBallVelocity[i].Y = -m_vecBallVelocity[i].Y;
                    }
                }
                else if( v2.Y > CFramework.ScreenHeight - COverlay.BAR_HEIGHT )
                {
                    m_fWobbleScale[i] = 1.0f;
                    if( m_vecBallVelocity[i].Y < 0.0f )
                    {
                        m_vecBallVelocity[i].Y = -m_vecBallVelocity[i].Y;
                    }
                }

                // The test treats the point along world +X passing screen x = 0 as the left edge,
                // so there a positive X velocity is reversed.
                if( v3.X < 0 )
                {
                    m_fWobbleScale[i] = 1.0f;
                    if (m_vecBallVelocity[i].X > 0.0f)
                    {
                        m_vecBallVelocity[i].X = -m_vecBallVelocity[i].X;
                    }
                }
                else if( v4.X > CFramework.ScreenWidth )
                {
                    m_fWobbleScale[i] = 1.0f;
                    if (m_vecBallVelocity[i].X < 0.0f)
                    {
                        m_vecBallVelocity[i].X = -m_vecBallVelocity[i].X;
                    }
                }

                DotBallEffect.View = m_Camera.ViewMtx;
                DotBallEffect.Projection = m_Camera.ProjectionMtx;
                // Set per ball, since each ball has its own world matrix.
                DotBallEffect.World = matWorld;
                DotBallEffect.Begin();

                foreach( EffectPass pass in DotBallEffect.CurrentTechnique.Passes )
                {
                    pass.Begin();
                    DrawSphere();
                    pass.End();
                }

                DotBallEffect.End();

                for( int j=0; j < STARS; ++j )
                {
                    // Star angles step by 72° about X and 36° about Y per index.
                    Matrix matScale2 = Matrix.CreateScale( 0.01f );

                    Matrix matRotate = Matrix.CreateRotationX((float)j * MathHelper.TwoPi / 5.0f);
                    Matrix matRotate2 = Matrix.CreateRotationY((float)j * MathHelper.TwoPi / 10.0f);

                    // Rotates the forward vector of length 0.95 to place the star just inside the
                    // unit sphere's surface.
                    Vector3 vecTranslation = Vector3.TransformNormal(Vector3.Forward * 0.95f, matRotate * matRotate2);

                    Matrix matStarTranslate = matScale2 * matRotate * matRotate2;
                    // Replaces the translation of the scale and rotation product with the surface
                    // point.
                    matStarTranslate.Translation = vecTranslation;

                    // Multiplying by the ball's world matrix makes the stars follow its spin,
                    // wobble and position.
                    matStarTranslate *= matWorld;

                    foreach( ModelMesh mesh in m_StarMesh.Meshes )
                    {
                        foreach( BasicEffect effect in mesh.Effects )
                        {
                            // The model's effects are reused by every star and ball, so their
                            // settings are rewritten before each mesh.Draw.
                            effect.Alpha = 0.5f;
                            effect.View = m_Camera.ViewMtx;
                            effect.Projection = m_Camera.ProjectionMtx;
                            effect.World = matStarTranslate;
                            effect.DiffuseColor = CGfxHelper.RGB(Color.Red);
                            effect.EmissiveColor = CGfxHelper.RGB(Color.LightBlue);
                        }
                        mesh.Draw();
                    }
                }
            }

            base.Render();
        }

        private void DrawSphere()
        {
            CFramework.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Point;
            CFramework.GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Point;

            CFramework.GraphicsDevice.VertexDeclaration = m_VertexDecl;
            CFramework.GraphicsDevice.Indices = indexBuffer;
            CFramework.GraphicsDevice.Vertices[0].SetSource( vertexBuffer, 0, VertexPositionNormalTexture.SizeInBytes );
            // Draws from the arrays directly; m_IndexBuffer.Length / 3 gives 2048 triangles for
            // the 32 by 32 grid.
            CFramework.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>( PrimitiveType.TriangleList, m_Verts, 0, m_Verts.Length, m_IndexBuffer, 0, m_IndexBuffer.Length / 3 );
        }

        public override void Update(float time)
        {
            base.Update(time);

            m_fRotation += time;

            // These two values are computed each call but not read in this class.
            movement = (float)Math.Cos(m_fRotation) * 0.5f;
            angle += (float)Math.Sin(m_fRotation) * (float)Math.Cos(m_fRotation) * 0.5f;

            CCamera.ManualControl(m_Camera, WOBBLE_SPEED, 64, time);

            m_BallRotation += time;

            m_fWobble += WOBBLE_SPEED * time;

            for (int i = 0; i < BALLS; i++)
            {
                m_vecBallPosition[i] += BALL_SPEED * m_vecBallVelocity[i];
                // Pulls the amplitude toward 0 at WOBBLE_FADE_SPEED, so a bounce's wobble dies out
                // over time.
                m_fWobbleScale[i] = CMath.BlendTwoVariables(m_fWobbleScale[i], 0.0f, WOBBLE_FADE_SPEED, time);
            }
        }

        /// <summary>
        /// Static accessor for the effect that the constructor configures and Render uses for every
        /// sphere.
        /// </summary>
        public static BasicEffect DotBallEffect { get { return m_EffectDotBall; } }
    }
}
