/*
 * Animates a group of translucent two-coloured cubes that drift and bounce in the screen area
 * between the overlay bars, then draws a post-process quad over a background. Update advances the
 * shared spin angle, the count of visible cubes and every cube's position. Render reads those
 * values and draws each visible cube plus a shifted shadow copy inside the post-process COLOR
 * stage. It also reverses a cube's velocity when that cube's projected extent crosses a screen
 * edge. The constructor must run InitializeCube before the first Render, because Render binds the
 * buffers and declaration that InitializeCube creates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Demo360;

public class CGlenzScene : CScene 
{
	/// <summary>
	/// Fraction of each cube's velocity added to its position on every Update call, regardless of
	/// the elapsed time passed in.
	/// </summary>
	private const float CUBE_SPEED = 0.1f;
    /// <summary>
    /// Number of cubes Render draws and bounces; Update raises it from zero towards MAXCUBES.
    /// </summary>
    public int CUBES;
    private int num_updates; 
	
	/// <summary>
	/// Sizes the position and velocity arrays once in the constructor, so it must not be raised
	/// afterwards or Update and Render index past their ends.
	/// </summary>
	public int MAXCUBES = 15;

    // Camera class.
    private CCamera m_Camera;
	
	// Static mesh data
    private Matrix       mesh_mtx;
	
    private Texture2D    m_bgTex;
    private Texture2D    glenzTex;
    private VertexBuffer vertexBuffer;
    private Effect       PreGlenzEffect;
    private Effect       PostGlenzEffect;
    /// <summary>
    /// Accumulated elapsed time; drives the cube spin, the pulsing scale, the light position and
    /// movement.
    /// </summary>
    private float        m_fRotation;
    /// <summary>
    /// Set each Update to 0.05 * cos(m_fRotation), so it swings between -0.05 and 0.05, and passed
    /// to the post-process shader as x_fRotation.
    /// </summary>
    private float        movement = 0.0f;
    private VertexDeclaration postGlenzVtxDeclaration;
    private VertexDeclaration glenzEffectVertexDeclaration;
    /// <summary>
    /// Four corners of the quad that the post-process pass draws as a two-triangle strip; texture V
    /// runs from 0 at y = -1 to 1 at y = 1.
    /// </summary>
    private VertexPositionTexture[] postGlenzVertices;

    /// <summary>
    /// Sixty vertices: ten per face, made of the four corners and the face centre once in colour a
    /// and again in colour b, since a vertex carries a single colour.
    /// </summary>
    private VertexPositionColor[] cubeVertices;
    /// <summary>
    /// Positions start with X and Y in [0,1) and Z at 0, and velocities do too, so every cube first
    /// moves towards positive X and Y.
    /// </summary>
    Vector3[] m_glenzCubePosition;
    Vector3[] m_glenzCubeVelocity;
    private short[] cubeIndices;
    private IndexBuffer indexBuffer;

    public CGlenzScene()
    {
        m_Camera = new CCamera();

        // The camera sits six units back on -Z and looks at the origin, near where the cubes
        // start.
        m_Camera.Focus = new Vector3(0.0f, 0.0f, 0.0f);
        m_Camera.Position = new Vector3(0.0f, 0.0f, -6.0f);
        m_Camera.Rotation = new Vector3(0.0f, 0.0f, 0.0f);

        m_bgTex = m_ContentManager.Load<Texture2D>(CGfxHelper.RandomBackground);

        PreGlenzEffect = m_ContentManager.Load<Effect>("Media\\Shaders\\simpleShader");
        PostGlenzEffect = m_ContentManager.Load<Effect>("Media\\Shaders\\glenz");

        // Only grab a render target if we need it
        if (CUserSettings.SuperShaders)
        {
            // Without SuperShaders glenzTex stays null, and Render passes that null as g_Texture.
            glenzTex = CFramework.PostProcess.OriginalTarget.GetTexture();
        }

        postGlenzVtxDeclaration = new VertexDeclaration(CFramework.GraphicsDevice, VertexPositionTexture.VertexElements);
        postGlenzVertices = new VertexPositionTexture[] {
				new VertexPositionTexture( new Vector3(-1.2f, 1f, 0f), new Vector2(0f,1f)),
				new VertexPositionTexture( new Vector3(-1.2f, -1f, 0f), new Vector2(0,0)),
				new VertexPositionTexture( new Vector3(1.2f, 1f, 0f), new Vector2(1f,1f)),
				new VertexPositionTexture( new Vector3(1.2f, -1f, 0f), new Vector2(1f,0f))
		};

        m_glenzCubeVelocity = new Vector3[MAXCUBES];
        m_glenzCubePosition = new Vector3[MAXCUBES];
        for (int i = 0; i < MAXCUBES; ++i)
        {
            m_glenzCubePosition[i] = new Vector3((float)CFramework.Random.NextDouble(), (float)CFramework.Random.NextDouble(), 0.0f);
            m_glenzCubeVelocity[i] = new Vector3((float)CFramework.Random.NextDouble(), (float)CFramework.Random.NextDouble(), 0.0f);
        }

        InitializeCube();
    }

    /// <summary>
    /// Makes the overlay visible while this scene runs; Render keeps the cubes and background clear
    /// of its bar height.
    /// </summary>
    public override void Start()
    {
        base.Start();
        CFramework.Overlay.Visible = true;
    }

    private void InitializeCube()
    {
        glenzEffectVertexDeclaration = new VertexDeclaration(CFramework.GraphicsDevice, VertexPositionColor.VertexElements);

        cubeVertices = new VertexPositionColor[6 * 10];

        // The axis unit vectors double as face centres because the cube spans -1 to 1 on each
        // axis; ln_ names the corners on the z = 1 face and lf_ those on z = -1.
        Vector3 posZ = new Vector3(0.0f, 0.0f, 1.0f);
        Vector3 posY = new Vector3(0.0f, 1.0f, 0.0f);
        Vector3 negX = new Vector3(-1.0f, 0.0f, 0.0f);
        Vector3 posX = new Vector3(1.0f, 0.0f, 0.0f);
        Vector3 negY = new Vector3(0.0f, -1.0f, 0.0f);
        Vector3 negZ = new Vector3(0.0f, 0.0f, -1.0f);
        Vector3 ln_ltVtx = new Vector3(-1.0f, 1.0f, 1.0f);
        Vector3 ln_lbVtx = new Vector3(-1.0f, -1.0f, 1.0f);
        Vector3 ln_rtVtx = new Vector3(1.0f, 1.0f, 1.0f);
        Vector3 ln_rbVtx = new Vector3(1.0f, -1.0f, 1.0f);

        Vector3 lf_ltVtx = new Vector3(-1.0f, 1.0f, -1.0f);
        Vector3 lf_rtVtx = new Vector3(1.0f, 1.0f, -1.0f);
        Vector3 lf_lbVtx = new Vector3(-1.0f, -1.0f, -1.0f);
        Vector3 lf_rbVtx = new Vector3(1.0f, -1.0f, -1.0f);

        // Both colours have alpha 128, so with the source-alpha blending set in Render each
        // triangle is drawn about half transparent.
        Color a = new Color(255, 255, 255, 128);
        Color b = new Color(127, 255, 80, 128);

        // Front face (z = 1): slots 0-4 hold colour a, and slots 5-9 hold the same points in
        // colour b.
        cubeVertices[0] = new VertexPositionColor(ln_ltVtx, a);
        cubeVertices[1] = new VertexPositionColor(ln_lbVtx, a);
        cubeVertices[2] = new VertexPositionColor(ln_rtVtx, a);
        cubeVertices[3] = new VertexPositionColor(ln_rbVtx, a);
        cubeVertices[4] = new VertexPositionColor(posZ, a);

        cubeVertices[5] = new VertexPositionColor(ln_ltVtx, b);
        cubeVertices[6] = new VertexPositionColor(ln_lbVtx, b);
        cubeVertices[7] = new VertexPositionColor(ln_rtVtx, b);
        cubeVertices[8] = new VertexPositionColor(ln_rbVtx, b);
        cubeVertices[9] = new VertexPositionColor(posZ, b);

        cubeVertices[10] = new VertexPositionColor(lf_ltVtx, a);
        cubeVertices[11] = new VertexPositionColor(lf_rtVtx, a);
        cubeVertices[12] = new VertexPositionColor(lf_lbVtx, a);
        cubeVertices[13] = new VertexPositionColor(lf_rbVtx, a);
        cubeVertices[14] = new VertexPositionColor(negZ, a);

        cubeVertices[15] = new VertexPositionColor(lf_ltVtx, b);
        cubeVertices[16] = new VertexPositionColor(lf_rtVtx, b);
        cubeVertices[17] = new VertexPositionColor(lf_lbVtx, b);
        cubeVertices[18] = new VertexPositionColor(lf_rbVtx, b);
        cubeVertices[19] = new VertexPositionColor(negZ, b);

        cubeVertices[20] = new VertexPositionColor(ln_ltVtx, a);
        cubeVertices[21] = new VertexPositionColor(lf_rtVtx, a);
        cubeVertices[22] = new VertexPositionColor(lf_ltVtx, a);
        cubeVertices[23] = new VertexPositionColor(ln_rtVtx, a);
        cubeVertices[24] = new VertexPositionColor(posY, a);

        cubeVertices[25] = new VertexPositionColor(ln_ltVtx, b);
        cubeVertices[26] = new VertexPositionColor(lf_rtVtx, b);
        cubeVertices[27] = new VertexPositionColor(lf_ltVtx, b);
        cubeVertices[28] = new VertexPositionColor(ln_rtVtx, b);
        cubeVertices[29] = new VertexPositionColor(posY, b);

        cubeVertices[30] = new VertexPositionColor(ln_lbVtx, a);
        cubeVertices[31] = new VertexPositionColor(lf_lbVtx, a);
        cubeVertices[32] = new VertexPositionColor(lf_rbVtx, a);
        cubeVertices[33] = new VertexPositionColor(ln_rbVtx, a);
        cubeVertices[34] = new VertexPositionColor(negY, a);

        cubeVertices[35] = new VertexPositionColor(ln_lbVtx, b);
        cubeVertices[36] = new VertexPositionColor(lf_lbVtx, b);
        cubeVertices[37] = new VertexPositionColor(lf_rbVtx, b);
        cubeVertices[38] = new VertexPositionColor(ln_rbVtx, b);
        cubeVertices[39] = new VertexPositionColor(negY, b);

        // On the -X face colour b comes first, at 40-44, and colour a follows at 45-49, the
        // reverse of the other faces.
        cubeVertices[40] = new VertexPositionColor(ln_ltVtx, b);
        cubeVertices[41] = new VertexPositionColor(lf_lbVtx, b);
        cubeVertices[42] = new VertexPositionColor(ln_lbVtx, b);
        cubeVertices[43] = new VertexPositionColor(lf_ltVtx, b);
        cubeVertices[44] = new VertexPositionColor(negX, b);

        cubeVertices[45] = new VertexPositionColor(ln_ltVtx, a);
        cubeVertices[46] = new VertexPositionColor(lf_lbVtx, a);
        cubeVertices[47] = new VertexPositionColor(ln_lbVtx, a);
        cubeVertices[48] = new VertexPositionColor(lf_ltVtx, a);
        cubeVertices[49] = new VertexPositionColor(negX, a);

        cubeVertices[50] = new VertexPositionColor(ln_rtVtx, a);
        cubeVertices[51] = new VertexPositionColor(ln_rbVtx, a);
        cubeVertices[52] = new VertexPositionColor(lf_rbVtx, a);
        cubeVertices[53] = new VertexPositionColor(lf_rtVtx, a);
        cubeVertices[54] = new VertexPositionColor(posX, a);

        cubeVertices[55] = new VertexPositionColor(ln_rtVtx, b);
        cubeVertices[56] = new VertexPositionColor(ln_rbVtx, b);
        cubeVertices[57] = new VertexPositionColor(lf_rbVtx, b);
        cubeVertices[58] = new VertexPositionColor(lf_rtVtx, b);
        cubeVertices[59] = new VertexPositionColor(posX, b);

        // Four triangles per face are fanned around the centre vertex, giving 24 triangles and 72
        // indices. On the z = 1 face, 0,1,4 and 2,4,3 are the left and right triangles in colour
        // a, while 5,9,7 and 6,8,9 are the top and bottom in colour b, so opposite triangles share
        // a colour.
        cubeIndices = new short[] {
                0, 1, 4,  2, 4, 3,  5, 9, 7,  6, 8, 9,
                10, 11, 14,  12, 14, 13,  15, 19, 17,  16, 18, 19,
                20, 24, 22,  21, 24, 23,  25, 28, 29,  27, 29, 26,
                30, 31, 34,  32, 33, 34,  36, 37, 39,  35, 39, 38,
                40, 44, 42,  43, 41, 44,  45, 48, 49,  46, 47, 49,
                50, 51, 54,  53, 54, 52,  56, 57, 59,  55, 59, 58
            };

        // Sizes are in bytes: 60 vertices times the vertex stride here, and 72 shorts for the
        // 16-bit index buffer below.
        vertexBuffer = new VertexBuffer(CFramework.GraphicsDevice, cubeVertices.Length * VertexPositionColor.SizeInBytes,
             ResourceUsage.None, ResourceManagementMode.Manual);
        vertexBuffer.SetData<VertexPositionColor>(cubeVertices);

        indexBuffer = new IndexBuffer(CFramework.GraphicsDevice, sizeof(short) * cubeIndices.Length, ResourceUsage.None, ResourceManagementMode.Manual, IndexElementSize.SixteenBits);
        indexBuffer.SetData<short>(cubeIndices);
    }


    /// <summary>
    /// Releases the camera, both effects, both buffers and both vertex declarations when the scene
    /// object is finalized.
    /// </summary>
    ~CGlenzScene()
    {
        m_Camera.Dispose();
        m_Camera = null;
        PreGlenzEffect.Dispose();
        PreGlenzEffect = null;
        PostGlenzEffect.Dispose();
        PostGlenzEffect = null;
        vertexBuffer.Dispose();
        indexBuffer.Dispose();
        postGlenzVtxDeclaration.Dispose();
        glenzEffectVertexDeclaration.Dispose();
    }

    public override void Update(float time)
    {
        // The spin angle grows by exactly the frame time, so one unit of time adds one radian.
        m_fRotation += 1.0f * time;

        // num_updates counts Update calls. Shifting right by 4 adds one visible cube every 16
        // updates, so after 48 updates CUBES is 3.
        num_updates++;
        // The check runs before the assignment, so CUBES stops at MAXCUBES. Once it has reached
        // MAXCUBES it is never reassigned, while num_updates keeps counting.
        if (CUBES < MAXCUBES)
        {
            CUBES = num_updates >> 4;
        }

        // Every slot moves, hidden cubes included, but edge bounces happen only in Render for
        // drawn cubes. A cube that appears late can therefore start far outside the view before it
        // is turned back. For example, velocity X 0.5 over 240 updates moves it 0.1 * 0.5 * 240 =
        // 12 units.
        for(int i = 0 ; i < MAXCUBES; i++)
        {
            m_glenzCubePosition[i] += CUBE_SPEED * m_glenzCubeVelocity[i];
        }

        movement = 0.05f * (float)System.Math.Cos(m_fRotation);

        CCamera.ManualControl(m_Camera, 32, 64, time);

        base.Update(time);
    }

    public override void Render()
    {
        CCamera.SetCurrentCamera(m_Camera);

        // Cubes are drawn inside the post-process COLOR stage, which is cleared to fully
        // transparent black so pixels that no cube covers keep alpha 0.
        CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);

        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Color(0.0f, 0.0f, 0.0f, 0.0f), 1.0f, 0);

        // Culling is off so both windings of every triangle are drawn, while depth testing and
        // writing stay on.
        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;

        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
        CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

        CFramework.GraphicsDevice.VertexDeclaration = glenzEffectVertexDeclaration;
        CFramework.GraphicsDevice.Indices = indexBuffer;
        CFramework.GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, VertexPositionColor.SizeInBytes);
        
        PreGlenzEffect.CurrentTechnique = PreGlenzEffect.Techniques["TransformTechnique"];

        for (int i = 0; i < CUBES; i++)
        {
			// Offsets each cube's phase by 0.5 radians. For example, with m_fRotation 1, cube 0
			// uses 2.0 and cube 2 uses 3.0, whose sine is about 0.14, so cube 2 is drawn at
			// roughly a seventh of full size.
			float rotation = m_fRotation* 2.0f + 0.5f* i;
            // sin(rotation) scales the size: negative values mirror the cube, values near zero
            // collapse it.
            mesh_mtx = Matrix.CreateRotationX(rotation) *
                 		Matrix.CreateRotationY(rotation) *
                 		Matrix.CreateRotationZ(rotation) *
                		Matrix.CreateScale((float)Math.Sin(rotation)) * Matrix.CreateTranslation(m_glenzCubePosition[i]);


            // Projects points one unit above, below and beside the cube centre into screen
            // coordinates. Translation is applied last, so mesh_mtx.Translation equals
            // m_glenzCubePosition[i], and the probe size stays fixed whatever the pulsing scale.
            Vector2 up = m_Camera.GetScreenCoord(mesh_mtx.Translation + Vector3.Up);
            Vector2 down = m_Camera.GetScreenCoord(mesh_mtx.Translation - Vector3.Up);
            Vector2 left = m_Camera.GetScreenCoord(mesh_mtx.Translation + Vector3.Right);
            Vector2 right = m_Camera.GetScreenCoord(mesh_mtx.Translation - Vector3.Right);
            // Screen Y grows downward, and the vertical limits lie BAR_HEIGHT - 60 in from the top
            // and bottom. A velocity is flipped only while it still points past the edge, so a
            // cube already outside is not reversed again on the next frame.
            if (up.Y < COverlay.BAR_HEIGHT -60)
            {
                if (m_glenzCubeVelocity[i].Y > 0.0f)
                    m_glenzCubeVelocity[i].Y = -m_glenzCubeVelocity[i].Y;
            }
            else if (down.Y > CFramework.ScreenHeight - (COverlay.BAR_HEIGHT -60) && m_glenzCubeVelocity[i].Y < 0.0f)
            {
                m_glenzCubeVelocity[i].Y = -m_glenzCubeVelocity[i].Y;
            }

            // The +Right probe is tested against the left edge and the -Right probe against the
            // right edge, and positive X velocity is reversed at the left edge, so these checks
            // treat world +X as moving towards screen left.
            if (left.X < 0.0f)
            {
                if (m_glenzCubeVelocity[i].X > 0.0f)
                    m_glenzCubeVelocity[i].X = -m_glenzCubeVelocity[i].X;
            }
            else if (right.X > CFramework.ScreenWidth && m_glenzCubeVelocity[i].X < 0.0f)
            {
                m_glenzCubeVelocity[i].X = -m_glenzCubeVelocity[i].X;
				
            }

            // shadow = 0 draws the cube itself; CommitChanges pushes parameters changed after
            // Begin to the device before the passes draw.
            PreGlenzEffect.Begin();
            PreGlenzEffect.Parameters["shadow"].SetValue(0);
            PreGlenzEffect.Parameters["WorldViewProj"].SetValue(mesh_mtx * m_Camera.ViewMtx * m_Camera.ProjectionMtx);
            PreGlenzEffect.CommitChanges();

            foreach (EffectPass pass in PreGlenzEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Draws the whole cube: 60 vertices from vertex 0 and 24 triangles starting at
                // index 0.
                CFramework.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, cubeVertices.Length, 0, 6 * 4);

                pass.End();
            }

            // Applied after mesh_mtx, so it also scales the cube's position. For example, a cube
            // at (1,1,0) gets its shadow at (0.75,0.95,1.0), one unit farther from the camera at z
            // = -6.
            Matrix shadow = Matrix.CreateScale(0.8f) * Matrix.CreateTranslation(-0.05f, 0.15f, 1.0f);
            PreGlenzEffect.Parameters["shadow"].SetValue(1);
            PreGlenzEffect.Parameters["WorldViewProj"].SetValue(mesh_mtx * shadow * m_Camera.ViewMtx * m_Camera.ProjectionMtx);
            PreGlenzEffect.CommitChanges();
            foreach (EffectPass pass in PreGlenzEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                CFramework.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, cubeVertices.Length, 0, 6 * 4);

                pass.End();
            }
			
            PreGlenzEffect.End();

        }
        CFramework.PostProcess.EndRenderStage();

        // The back buffer is cleared and then covered by the background, drawn from y = BAR_HEIGHT
        // with height ScreenHeight - 2 * BAR_HEIGHT, the band between the bars.
        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

        CGfxHelper.DrawQuad(m_bgTex, new Vector2(0.0f, COverlay.BAR_HEIGHT),
               new Vector2((float)CFramework.ScreenWidth, (float)CFramework.ScreenHeight - (2.0f * COverlay.BAR_HEIGHT)), Color.White);

        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;
        PostGlenzEffect.CurrentTechnique = PostGlenzEffect.Techniques["Glenz"];
        // The light moves around (2,2,2): X and Y trace a unit circle with m_fRotation while Z
        // oscillates five times as fast.
        PostGlenzEffect.Parameters["xLightPos"].SetValue(new Vector4(2.0f + (float)System.Math.Sin(m_fRotation), 2.0f + (float)System.Math.Cos(m_fRotation), 2.0f + (float)System.Math.Sin(m_fRotation * 5.0f), 1.0f));
        PostGlenzEffect.Parameters["xLightPower"].SetValue(2.0f);
        PostGlenzEffect.Parameters["g_Texture"].SetValue(glenzTex);
        
		
        PostGlenzEffect.Parameters["x_fRotation"].SetValue(movement);
		
        // A quarter turn (pi/2) about X.
        PostGlenzEffect.Parameters["xRot"].SetValue(Matrix.CreateRotationX(MathHelper.Pi / 2.0f));
		
        PostGlenzEffect.CommitChanges();
        
        // Swaps in the position-texture layout for the quad and restores the previous declaration
        // afterwards, so later draws see the one set before.
        VertexDeclaration tempVD = CFramework.GraphicsDevice.VertexDeclaration;
        CFramework.GraphicsDevice.VertexDeclaration = postGlenzVtxDeclaration;
        PostGlenzEffect.Begin();
		foreach (EffectPass pass in PostGlenzEffect.CurrentTechnique.Passes)
        {
            pass.Begin();

            // Two triangles from the four-vertex strip.
            CFramework.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, postGlenzVertices, 0, 2);
            pass.End();
        }

        PostGlenzEffect.End();

        CFramework.GraphicsDevice.VertexDeclaration = tempVD;

        base.Render();
    }
}
