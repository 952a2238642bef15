/*
 * Renders six green spheres that tumble along elliptical paths around the origin, each carrying 25
 * small star models on its surface, and marks each sphere's centre and top point with screen-space
 * quads. Start builds the camera, the shared lit effect and a 48 by 48 unit-sphere grid, and loads
 * the star model; Render reuses that one grid for every ball. Update advances m_fRotation by
 * elapsed seconds, and Render derives every ball's spin, orbit position and the first light's
 * direction from it. A ball whose projected top or bottom reaches into an overlay bar is drawn at
 * half size, together with its stars.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Demo360;

/// <summary>
/// This class implements a scene of orbiting dot balls,
/// each one surrounded by a fixed set of stars.
/// </summary>

public class CDotScene : CScene
{
    /// <summary>
    /// Grid size of the sphere; DrawSphere's fixed counts 2304 and 4608 equal 48*48 and 48*48*2,
    /// and columns*rows must stay at most 32768 so every index fits in a short.
    /// </summary>
    public const int SPHERE_COLUMNS = 48;
    public const int SPHERE_ROWS = 48;
    /// <summary>
    /// Render draws BALLS + 1 spheres, so 6 with this value, and each of them gets STARS stars.
    /// </summary>
    public const int BALLS = 5;
    public const int STARS = 25;
    /// <summary>
    /// Accumulated game time in seconds; it drives ball orbits, spin and the animated light
    /// direction in Render.
    /// </summary>
    float m_fRotation;

    float movement, angle;


    CCamera m_Camera;

    // buffers
    static IndexBuffer indexBuffer;

    // sphere
    Matrix mesh_mtx;
    Vector3 v;
    Vector3 v2;
    /// <summary>
    /// Per-ball scale, reallocated in each Render with BALLS + 1 entries: 1 normally, 0.5 when the
    /// ball reaches an overlay bar.
    /// </summary>
    Vector3[] scaleval;
    Model m_StarMesh;

    public override void Start()
    {
        base.Start();

        // The camera starts 25 units back and 2.5 up, looking at the origin where every orbit is
        // centred.
        m_Camera = new CCamera();
        m_Camera.Focus = new Vector3(0.0f, 0.0f, 0.0f);
        m_Camera.Position = new Vector3(0f, 2.5f, -25f);
        m_Camera.Rotation = new Vector3(0.0f, 0.0f, 0.0f);

        mesh_mtx = Matrix.Identity;

        // The effect is static, so all scene instances share it and each Start replaces it;
        // DotBallEffect returns null until the first Start.
        m_EffectDotBall = new BasicEffect(CFramework.GraphicsDevice, null);

        DotBallEffect.Alpha = 1.0f;
        DotBallEffect.DiffuseColor = CGfxHelper.RGB(127, 255, 80); //kind of light green
        DotBallEffect.SpecularColor = new Vector3(0.25f, 0.25f, 0.25f);
        DotBallEffect.SpecularPower = 5;
        DotBallEffect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);

        DotBallEffect.DirectionalLight0.Enabled = true;
        DotBallEffect.DirectionalLight0.DiffuseColor = Vector3.One;
        // The direction set here for light 0 is overwritten every frame in Render; light 1 stays
        // fixed.
        DotBallEffect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(0.5f, 0.5f, -1));
        DotBallEffect.DirectionalLight0.SpecularColor = Vector3.One;


        DotBallEffect.DirectionalLight1.Enabled = true;
        DotBallEffect.DirectionalLight1.DiffuseColor = new Vector3(0.5f, 0.5f, 0.5f);
        DotBallEffect.DirectionalLight1.Direction = Vector3.Normalize(new Vector3(1, 1, 1));
        DotBallEffect.DirectionalLight1.SpecularColor = new Vector3(0.5f, 0.5f, 0.5f);

        DotBallEffect.LightingEnabled = true;
        DotBallEffect.View = m_Camera.ViewMtx;
        DotBallEffect.Projection = m_Camera.ProjectionMtx;
        DotBallEffect.World = mesh_mtx;


        // Must run before the first Render, because DrawSphere reads the arrays and buffers built
        // here.
        generateSphere(SPHERE_COLUMNS, SPHERE_ROWS);

        m_StarMesh = m_ContentManager.Load<Model>("Media\\Models\\dragon_ball_star");
    }

    static VertexBuffer vertexBuffer;
    short[] m_IndexBuffer;
    static VertexDeclaration m_VertexDecl;
    static VertexPositionNormalTexture[] m_Verts;


    /// <summary>
    /// We construct the sphere mesh for the foreground
    /// </summary>
    /// <param name="columns">How many mesh columns we need</param>
    /// <param name="rows">How many rows</param>
    void generateSphere(int columns, int rows)
    {
        m_VertexDecl = new VertexDeclaration(CFramework.GraphicsDevice, VertexPositionNormalTexture.VertexElements);
        m_Verts = new VertexPositionNormalTexture[columns * rows];
        m_IndexBuffer = new short[columns * rows * 6];

        // Builds a unit sphere on a rows by columns grid: the row angle a acts as latitude and the
        // column angle c as longitude, giving (cos a cos c, cos a sin c, sin a); the row angle
        // spans a full 2π, so the grid wraps in both directions.
        for (int i = 0; i < rows; ++i)
        {
            float s = (float)i / rows;
            float row_angle = s * (float)Math.PI * 2;
            // Only v.X and v.Y are multiplied by the column terms below; v.Z stays sin of the row
            // angle.
            v = new Vector3((float)Math.Cos(row_angle), (float)Math.Cos(row_angle), (float)Math.Sin(row_angle));
            
            for (int j = 0; j < columns; ++j)
            {
                // Neighbour indices wrap, so the last row and column join the first and the
                // surface closes; with 48 rows, i = 47 gives i2 = 0.
                int i2 = (i + 1) % rows;
                int j2 = (j + 1) % columns;

                float column_angle = (float)j / (float)columns * (float)Math.PI * 2;

                v2 = new Vector3(v.X * (float)Math.Cos(column_angle), v.Y * (float)Math.Sin(column_angle), v.Z);

                m_Verts[j + i * columns].Position = v2;
                // Every point has length 1, since cos²a(cos²c + sin²c) + sin²a = 1, so the
                // position doubles as the outward normal.
                m_Verts[j + i * columns].Normal = v2;

                // Each grid cell owns six indices forming two triangles, (j,i)-(j2,i)-(j,i2) and
                // (j2,i)-(j2,i2)-(j,i2); cell 0 of a 48-column grid gives 0,1,48 and 1,49,48.
                m_IndexBuffer[(j + i * columns) * 6 + 0] = (short)((j + i * columns));
                m_IndexBuffer[(j + i * columns) * 6 + 1] = (short)((j2 + i * columns));
                m_IndexBuffer[(j + i * columns) * 6 + 2] = (short)((j + i2 * columns));
                m_IndexBuffer[(j + i * columns) * 6 + 3] = (short)((j2 + i * columns));
                m_IndexBuffer[(j + i * columns) * 6 + 4] = (short)((j2 + i2 * columns));
                m_IndexBuffer[(j + i * columns) * 6 + 5] = (short)((j + i2 * columns));
                
            }
        }

        // Buffer sizes come from the arrays: 2304 vertices times the vertex size, and 13824
        // indices times 2 bytes.
        vertexBuffer = new VertexBuffer(CFramework.GraphicsDevice, m_Verts.Length * VertexPositionNormalTexture.SizeInBytes, ResourceUsage.None, ResourceManagementMode.Automatic);
        vertexBuffer.SetData(m_Verts);
        indexBuffer = new IndexBuffer(CFramework.GraphicsDevice, sizeof(short) * m_IndexBuffer.Length, ResourceUsage.None, ResourceManagementMode.Automatic, IndexElementSize.SixteenBits);
        indexBuffer.SetData(m_IndexBuffer);

    }


    public override void Stop()
    {
        base.Stop();
    }

    
    public override void Render()
    {
        // A fresh array each frame; both loops below run over BALLS + 1 = 6 balls.
        scaleval = new Vector3[BALLS + 1];

        CCamera.SetCurrentCamera(m_Camera);

        // Colour is cleared to black and depth to 1 before drawing; the alpha blending enabled
        // next is what makes the stars' Alpha of 0.5 translucent.
        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable =  true;
        CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
        CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        // Light 0 sweeps using three different rates of m_fRotation; at m_fRotation = 0 it points
        // along normalize(0, 1, 1).
        DotBallEffect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3((float)Math.Sin(m_fRotation * 3.5f), (float)Math.Cos(-m_fRotation * 1.5f), (float)Math.Cos(m_fRotation * 0.75f)));
               
        for (int i = 0; i < BALLS + 1; i++)
        {
            scaleval[i] = new Vector3(1.0f, 1.0f, 1.0f);
        }

        for (int i = 0; i < BALLS + 1; i++)
        {
            // Spin rates differ per ball (Y by m_fRotation * i, Z by m_fRotation / (i + 1)), and
            // the translation puts ball i on an ellipse whose Y and Z move together, phase-shifted
            // by i radians; for i = 0 at time 0 the ball sits at (8.27, 0, 0).
            mesh_mtx = Matrix.CreateRotationX(m_fRotation) *
                Matrix.CreateRotationY(m_fRotation * i) *
                Matrix.CreateRotationZ(m_fRotation / (i + 1)) *
                Matrix.CreateTranslation(new Vector3(
                8.27f * (float)Math.Cos(i - m_fRotation), 
                5.46f * (float)Math.Sin(i + m_fRotation),
                -9.50f * (float)Math.Sin(i + m_fRotation)));


            Color on_screen, off_screen;
            on_screen = Color.Blue;
            off_screen = Color.Purple;

            // Project project both up and down points in the current planet world position
            Vector2 coord_up = m_Camera.GetScreenCoord(mesh_mtx.Translation + Vector3.Up);
            // Points one unit above and below the centre span the unscaled unit sphere's height on
            // screen.
            Vector2 coord_down = m_Camera.GetScreenCoord(mesh_mtx.Translation - Vector3.Up);
            
            // We also draw the world points (not resized)
            CGfxHelper.DrawQuad(m_Camera.GetScreenCoord(mesh_mtx.Translation), new Vector2(8, 8), Color.OrangeRed);

            // Check if it's on the overlapping areas 
            if (coord_up.Y < COverlay.BAR_HEIGHT || coord_down.Y > CFramework.ScreenHeight - COverlay.BAR_HEIGHT)
            {
                // The top point above BAR_HEIGHT or the bottom point below ScreenHeight -
                // BAR_HEIGHT means the ball touches a bar, so it is halved and its top marker
                // turns purple instead of blue.
                scaleval[i] = new Vector3(0.5f, 0.5f, 0.5f);
                CGfxHelper.DrawQuad(m_Camera.GetScreenCoord(mesh_mtx.Translation + Vector3.Up), new Vector2(8, 8), off_screen);
            }
            else
            {
                scaleval[i] = new Vector3(1.0f, 1.0f, 1.0f);
                CGfxHelper.DrawQuad(m_Camera.GetScreenCoord(mesh_mtx.Translation + Vector3.Up), new Vector2(8, 8), on_screen);
            }
            

            //calculate the world projection of the rectangle bouding box of the mesh and 
            //scale it if needed so that it wont go outside of the screen
            /* From MSDN:
             * Individual effects cannot be reused between Models. A new effect instance must be created for each Model.
             * If the original Model was loaded from a .x file, the MeshEffects field indicates what effect is used by 
             * each part of the model. If you know that a part is using a BasicEffect then you can cast the effect to 
             * that type and set the required properties. Otherwise, create a new effect and overwrite the value in MeshParts.FX. 
             * The new effect does not have to be the same type as the old.
             */
            Matrix modif_mtx = Matrix.CreateScale(scaleval[i]) * mesh_mtx;
            

            DotBallEffect.View = m_Camera.ViewMtx;
            DotBallEffect.Projection = m_Camera.ProjectionMtx;
            // modif_mtx applies the scale before rotation and translation, so the ball shrinks
            // about its own centre and keeps its orbit position.
            DotBallEffect.World = modif_mtx;

            // Every pass of the current technique draws the same sphere grid.
            DotBallEffect.Begin();
            foreach (EffectPass pass in DotBallEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                DrawSphere();
                pass.End();
            }
            
            DotBallEffect.End();


            // 25 Stars per each ball
            for (int j = 0; j < STARS; j++)
            {
                // Scaling matrix
                Matrix scale = Matrix.CreateScale(0.01f);

                // Orbital surface
                Matrix surface_x = Matrix.CreateRotationX(j * (MathHelper.TwoPi / 5));
                // Star j is oriented j * 72 degrees about X, then j * 36 degrees about Y; j = 1
                // gives 72 and 36.
                Matrix surface_y = Matrix.CreateRotationY(j * (MathHelper.Pi / 5));

                // Offset
                Vector3 star_translate = Vector3.TransformNormal(Vector3.Forward * 0.95f, surface_x * surface_y);

                // Complete calculation
                Matrix star_inner_world_mtx = scale * surface_x * surface_y;
                // scale * rotation carries no translation, so assigning Translation places the
                // star 0.95 along the rotated forward axis, just inside the unit radius.
                star_inner_world_mtx.Translation = star_translate;

                // Relative to
                star_inner_world_mtx = star_inner_world_mtx * modif_mtx;

                // Each star writes its own world matrix into every effect of the model and draws
                // at once, so one loaded model serves all stars.
                foreach (ModelMesh mesh in m_StarMesh.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.Alpha = 0.5f;
                        effect.View = m_Camera.ViewMtx;
                        effect.Projection = m_Camera.ProjectionMtx;
                        effect.World = star_inner_world_mtx;
                        effect.DiffuseColor = CGfxHelper.RGB(Color.Red);
                        effect.EmissiveColor = CGfxHelper.RGB(Color.LightBlue);

                    }

                    mesh.Draw();
                }
                
            }
        }

        // The base scene renders after this scene's spheres and stars.
        base.Render();
    }

    void DrawSphere()
    {
        // Point filtering on sampler 0 is set before each sphere draw.
        CFramework.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Point;
        CFramework.GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Point;
        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDecl;
        CFramework.GraphicsDevice.Indices = indexBuffer;
        CFramework.GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, VertexPositionNormalTexture.SizeInBytes);
        // Draws straight from the m_Verts and m_IndexBuffer arrays, using the vertex and triangle
        // counts of the 48 by 48 grid.
        CFramework.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, m_Verts, 0, 2304, m_IndexBuffer, 0, 4608);
    }


    public override void Update(GameTime time)
    {
        base.Update(time);
      
 	    float fElapsedTime;
        fElapsedTime = (float)time.ElapsedGameTime.TotalSeconds;
        // Adds elapsed seconds, the same value as fElapsedTime, so m_fRotation counts seconds of
        // game time.
        m_fRotation += ((float)time.ElapsedGameTime.TotalMilliseconds / 1000.0f);
        
        movement = (float)Math.Cos(m_fRotation) * 0.5f;
        angle += (float)Math.Sin(m_fRotation) * (float)Math.Cos(m_fRotation) * 0.5f;
        
        

        //camera position updates
        CCamera.ManualControl(m_Camera, 32, 64, (float)time.ElapsedGameTime.TotalSeconds);

        // Accumulates the same elapsed seconds as m_fRotation.
        m_BallRotation += fElapsedTime;

          
    }

    float m_BallRotation;

    static BasicEffect m_EffectDotBall;
    /// <summary>
    /// Static accessor to the shared sphere effect created in Start.
    /// </summary>
    public static BasicEffect DotBallEffect
    {
        get { return m_EffectDotBall; }
    }
}
