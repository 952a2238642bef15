/*
 * Renders an animated, textured 50 by 50 grid that ripples in depth, rocks about the view axis and
 * slides its texture coordinates, all drawn into the scene's render target. The constructor builds
 * the camera matrices, loads the resources for the branch picked by the shader field, and fills
 * the vertex and index buffers once. Update rewrites the depth, normals and texture coordinates of
 * the inner vertices each frame and re-uploads the whole vertex array. Render sets device states
 * and draws the indexed triangle list through the chosen effect before CScene.Render resolves the
 * target. The grid buffers, matrices and UV effect are static, so every instance shares them.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Demo360;
#endregion
namespace Demo360
{
    public class RotoScene : CScene
    {
        #region consts
        /// <summary>
        /// Vertices per row and per column, so the grid has 50*50 = 2500 vertices and 49*49 quads,
        /// and every index stays well below the 32767 limit of the 16-bit indices.
        /// </summary>
        private static int xGrid = 50;
        private static int yGrid = 50;
        #endregion
        #region member variables
        /// <summary>
        /// wobb is the phase of the depth ripple and cosi the signed span of texture coordinates
        /// across the grid; Update recomputes both from m_fRotation.
        /// </summary>
        float cosi, sini, wobb;
        /// <summary>
        /// Selects the branch in the constructor, Update and Render: 1 uses the loaded cube_test
        /// effect with a bump texture, and 3 uses a lit BasicEffect. Any other value loads nothing
        /// and draws only the clear.
        /// </summary>
        int shader = 3;

        /// <summary>
        /// Static, so a later RotoScene constructor replaces the textures that earlier instances
        /// use.
        /// </summary>
        public static Texture2D m_pTex;
        public static Texture2D m_BumpTexture;
        
        // for UV shader
        static BasicEffect m_EffectUV;

        // For shader 1
        Effect m_CubeEffect;

        // for Vertex buffers
        static VertexPositionNormalTexture[] m_VertsPosTex;
        /// <summary>
        /// Created by each constructor and reused every frame; the vertex buffer mirrors the whole
        /// m_VertsPosTex array and Update refills it.
        /// </summary>
        static VertexDeclaration m_VertexDeclPosTex;
        static IndexBuffer triangleListIndexBuffer;
        static VertexBuffer vertexBuffer;

        /// <summary>
        /// The camera sits 10.5 units out along +Z and looks at the grid's centre.
        /// </summary>
        static Matrix viewMatrix;
        static Matrix projectionMatrix;

        /// <summary>
        /// Drives every animation and grows by 0.25 per second of update time.
        /// </summary>
        float m_fRotation;
        /// <summary>
        /// Read only by shader 1, where it is passed as the tiles parameter.
        /// </summary>
        float m_zoomfactor = 0;

        float ucoord = 0;
        /// <summary>
        /// Each component stays in 0..1 through 0.5*(1+sin); for example, sin = -1 gives 0.
        /// </summary>
        Vector3 m_Color;
        #endregion 
        /// <summary>
        /// Null unless the constructor ran the shader 3 branch.
        /// </summary>
        public static BasicEffect UVEffect
        {
            get { return m_EffectUV; }
        }

        #region Constructor/Destructor
        public RotoScene()
        {
            viewMatrix = Matrix.CreateLookAt(new Vector3(0, 0, 10.5f), Vector3.Zero, Vector3.Up);
            // Uses a 25-degree vertical field of view with the viewport's aspect ratio. At 10.5
            // units away the visible height is about 2*10.5*tan(12.5°) ≈ 4.7 units, less than the
            // 10-unit grid, so the grid overfills the view.
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(25.00f),
                                                            (float)CFramework.GraphicsDevice.Viewport.Width /
                                                            (float)CFramework.GraphicsDevice.Viewport.Height, 1, 100);
            m_VertexDeclPosTex = new VertexDeclaration(CFramework.GraphicsDevice, VertexPositionNormalTexture.VertexElements);
            switch (shader)
            {
                case 1:
                    m_pTex = m_ContentManager.Load<Texture2D>("Media\\Textures\\rotTex");
                    m_BumpTexture = m_ContentManager.Load<Texture2D>("Media\\Textures\\XB360");
                    m_CubeEffect = m_ContentManager.Load<Effect>("Media\\Shaders\\cube_test");
                    break;
                case 3:
                    m_pTex = m_ContentManager.Load<Texture2D>("Media\\Textures\\rotTex");
                    // Sets up a lit, textured BasicEffect with material colours, two enabled
                    // directional lights and the matrices above; Update replaces View every frame.
                    m_EffectUV = new BasicEffect(CFramework.GraphicsDevice, null);
                    UVEffect.Alpha = 1.0f; UVEffect.DiffuseColor = CGfxHelper.RGB(127, 255, 80); UVEffect.SpecularColor = CGfxHelper.RGB(255, 255, 255); UVEffect.SpecularPower = 30.0f; UVEffect.AmbientLightColor = CGfxHelper.RGB(192, 192, 192);
                    UVEffect.DirectionalLight0.Enabled = true; UVEffect.DirectionalLight0.DiffuseColor = CGfxHelper.RGB(255, 255, 255); UVEffect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(0.5f, 0.5f, -1.0f));
                    UVEffect.DirectionalLight0.SpecularColor = CGfxHelper.RGB(255, 255, 255); UVEffect.DirectionalLight1.Enabled = true; UVEffect.DirectionalLight1.DiffuseColor = CGfxHelper.RGB(127, 127, 127);
                    UVEffect.DirectionalLight1.Direction = Vector3.Normalize(new Vector3(1.0f, 1.0f, 1.0f)); UVEffect.DirectionalLight1.SpecularColor = CGfxHelper.RGB(127, 127, 127); UVEffect.LightingEnabled = true;
                    UVEffect.Texture = m_pTex; UVEffect.TextureEnabled = true; UVEffect.View = viewMatrix; UVEffect.Projection = projectionMatrix;
                    break;
            }
            // Vertices are built before the indices that refer to them. Both buffers are made once
            // here and never resized.
            InitializePointList();
            InitializeTriangleList();
        }
        #endregion
        #region CScene Overrides
        ///
        /// Start the scene
        ///
        public override void Start()
        {
            // base.Start creates the render target only while the scene is disabled, but the
            // overlay and music flags are set on every call.
            base.Start();
            CFramework.Overlay.Visible = true;
            CFramework.SceneManager.MusicSync = true;
        }
        #endregion
        #region Grid setups
        // create Grid vertices
        private void InitializePointList()
        {
            m_VertexDeclPosTex = new VertexDeclaration(CFramework.GraphicsDevice, VertexPositionNormalTexture.VertexElements);
            // The loops fill entries x + y * xGrid, from 0 to 2499, in row-major order.
            m_VertsPosTex = new VertexPositionNormalTexture[xGrid * yGrid + 1];
            float xval = -5.0f, yval = -5.0f;
            float uval = 1, vval = 1;
            // Positions run from -5 in steps of 10/50 = 0.2, so the last column sits at -5 +
            // 49*0.2 = 4.8. Texture u and v start at 1 and drop by 1/49, so they reach exactly 0
            // on the last column and row.
            float xstep = 10.0f / xGrid;
            float ystep = 10.0f / yGrid;
            float uinc = 1.0f / (xGrid-1);
            float vinc = 1.0f / (yGrid-1);
            for (int y = 0; y < yGrid; y++)
            {
                for (int x = 0; x < xGrid; x++)
                {
                    // Border vertices keep this Vector3.Forward normal and z = 0 for good, because
                    // Update rewrites only the inner vertices.
                    m_VertsPosTex[x + y * xGrid] = new VertexPositionNormalTexture(
                        new Vector3(xval, yval, 0),
                        Vector3.Forward,
                        new Vector2(uval, vval));
                    xval += xstep;
                    uval -= uinc;
                }
                yval += ystep;
                vval -= vinc;
                uval = 1;
                xval = -5.0f;
            }
           // Sized as one vertex's byte size times the array length, so SetData can copy the whole
           // array.
           vertexBuffer = new VertexBuffer(CFramework.GraphicsDevice, VertexPositionNormalTexture.SizeInBytes * m_VertsPosTex.Length, ResourceUsage.None, ResourceManagementMode.Automatic);
           vertexBuffer.SetData(m_VertsPosTex);
        }
        // create the index
        private void InitializeTriangleList()
        {
            // Allocates six indices per vertex, but DrawTriangleList's primitive count covers only
            // the first 49*49 quads.
            short[] indices =
                new short[(xGrid ) * (yGrid ) * 6];
            int x = 0;
            int tPrim = 0;
            for (int i = 0; i < (xGrid) * (yGrid); i++)
            {
                // A last-column vertex has no right neighbour, so it starts no quad. x resets and
                // tPrim does not advance, which keeps the triangles packed; for example, i = 49 is
                // skipped and i = 50 starts row 1 with x = 0.
                if (x == xGrid - 1)
                {
                    x = 0;
                    continue;
                }
                // Two triangles per quad. For example, i = 0 gives (50, 0, 51) and (51, 0, 1),
                // covering the square of vertices 0, 1, 50 and 51. Winding does not matter because
                // Render disables culling.
                indices[tPrim * 3] = (short)(i + xGrid);
                indices[tPrim * 3 + 1] = (short)(i);
                indices[tPrim * 3 + 2] = (short)(i + xGrid + 1);

                indices[(tPrim + 1) * 3] = (short)(i + xGrid + 1);
                indices[(tPrim + 1) * 3 + 1] = (short)(i);
                indices[(tPrim + 1) * 3 + 2] = (short)(i + 1);


                x++;
                tPrim+=2;
            }

            // Create an index buffer, and copy the index data to it:
            triangleListIndexBuffer = new IndexBuffer(CFramework.GraphicsDevice,
                sizeof(short) * indices.Length, ResourceUsage.None, ResourceManagementMode.Automatic, IndexElementSize.SixteenBits);
            triangleListIndexBuffer.SetData(indices, 0, indices.Length);
        }
        #endregion
        ///
        /// Update the object
        ///
        ///
        /// The time taken since the last update
        public override void Update(float time)
        {
            m_fRotation += 0.25f * time;
            ucoord = (float)Math.Sin(20.0f * MathHelper.ToRadians(m_fRotation)) + 
                    (float)Math.Sin(30.0f * MathHelper.ToRadians(m_fRotation * 2.0f)) +
                    (float)Math.Sin(40.0f * MathHelper.ToRadians(m_fRotation / 2.0f));

            switch (shader)
            {
                    //
                    // Shader 01
                    //
                case 1:
                    m_CubeEffect.Parameters["g_mModelView"].SetValue(viewMatrix* Matrix.CreateRotationZ((float)Math.Sin(m_fRotation)*3.0f));
                    break;
                    //
                    // UV shader
                    //
                case 3:
                    // Rotates the view about Z by sin(m_fRotation)*3 radians, which swings between
                    // -3 and +3, so the picture rocks back and forth rather than turning steadily.
                    UVEffect.View = viewMatrix * Matrix.CreateRotationZ((float)Math.Sin(m_fRotation) * 3.0f);
                    break;
            }
            wobb = 10.0f * m_fRotation;
            // cosi swings between -3.7 and 3.7 and sets how often the wrapped texture repeats
            // across the grid; a negative value reverses the direction of u and v.
            cosi = (float)Math.Sin(2.9f * m_fRotation)*3.7f;
            m_zoomfactor = (float) Math.Sin(m_fRotation) * 300;
            float xval = cosi, yval = cosi;
            float xinc = xval / (xGrid-1);
            float yinc = yval / (yGrid-1);
            // Only inner vertices 1 to 48 are touched, so the x±1 and y±1 neighbours always lie
            // inside the grid.
            for (int y = 1; y < yGrid-1; y++)
            {
                for (int x = 1; x < xGrid-1; x++)
                {
                    // A diagonal depth ripple with amplitude 4.2 that travels as wobb grows by 10
                    // per unit of m_fRotation.
                    m_VertsPosTex[x + y * xGrid].Position.Z = (float)Math.Sin(x * 0.1f + y * 0.2f + wobb) * 4.2f;
                    // The normal is built from half the depth differences to the left/right and
                    // upper/lower neighbours, each paired with z = 1 and then summed. On a flat
                    // patch both differences are 0, giving (0, 0, 2), which normalises to +Z.
                    Vector3 v1 = new Vector3((m_VertsPosTex[x - 1 + y * xGrid].Position.Z - m_VertsPosTex[x + 1 + y * xGrid].Position.Z) / 2.0f, 0.0f, 1.0f);
                    Vector3 v2 = new Vector3(0.0f, (m_VertsPosTex[x + (y-1) * xGrid].Position.Z - m_VertsPosTex[x + (y+1) * xGrid].Position.Z) / 2.0f, 1.0f);
                    m_VertsPosTex[x + y * xGrid].Normal = v1 + v2;
                    // Normalize changes the stored normal in place because an array element is a
                    // variable, not a copy of the struct.
                    m_VertsPosTex[x + y * xGrid].Normal.Normalize();

                    // u starts at cosi on column 1 and falls by cosi/49 per column; for example,
                    // cosi = 3.7 runs from 3.7 down to about 0.15 on column 48. v falls the same
                    // way per row.
                    m_VertsPosTex[x + y * xGrid].TextureCoordinate = new Vector2(xval, yval);
                    xval -= xinc;
                }
                yval -= yinc;
                xval = cosi;
            }
 
            sini += 0.01f;
            // Re-uploads the whole array, borders included, every frame.
            vertexBuffer.SetData(m_VertsPosTex);
            m_Color.X = 0.5f*(1+(float)Math.Sin(19*MathHelper.ToRadians(m_fRotation)));
            m_Color.Y = 0.5f * (1 + (float)Math.Sin(-27 * MathHelper.ToRadians(m_fRotation)));
            m_Color.Z = 0.5f * (1 + (float)Math.Sin(13 * MathHelper.ToRadians(m_fRotation)));

            base.Update(time);
        }
        ///
        /// Render the scene. Remember this IS 100% scene
        /// 
        public override void Render()
        {
            // Clears the scene's render target, which CScene.Draw made current before calling
            // Render.
            CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
            CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            // With depth testing off and culling disabled, both faces of the grid show whatever
            // the spin, and overlapping folds are drawn in index order.
            CFramework.GraphicsDevice.RenderState.DepthBufferEnable = false;
            CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;
            CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclPosTex;
            // Wrap addressing lets texture coordinates beyond 0..1 tile the texture.
            CFramework.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            CFramework.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            switch (shader)
            {
                case 1:
                    // Shader 1 passes projection, rotation, both textures, a light offset from (2,
                    // 2, 2) by sines and a cosine, and m_zoomfactor as tiles. The loaded effect
                    // must contain these parameters and a Simple technique.
                    m_CubeEffect.Parameters["g_mProj"].SetValue(projectionMatrix);
                    m_CubeEffect.Parameters["xfRotation"].SetValue(m_fRotation);
                    m_CubeEffect.Parameters["g_Texture"].SetValue(m_pTex);
                    m_CubeEffect.Parameters["xLightPos"].SetValue(new Vector4(2+(float)Math.Sin(m_fRotation), 2+(float)Math.Cos(m_fRotation), 2+(float)Math.Sin(m_fRotation*5),1.0f));
                    m_CubeEffect.Parameters["xLightPower"].SetValue(2.0f);
                    m_CubeEffect.Parameters["g_BTexture"].SetValue(m_BumpTexture);
                    m_CubeEffect.Parameters["tiles"].SetValue(m_zoomfactor);
                    m_CubeEffect.Parameters["xRot"].SetValue(Matrix.CreateRotationX(MathHelper.PiOver2));
            
                    m_CubeEffect.CurrentTechnique = m_CubeEffect.Techniques["Simple"];
                    m_CubeEffect.Begin();
                    foreach (EffectPass pass in m_CubeEffect.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        DrawTriangleList();
                        pass.End();
                    }
                    m_CubeEffect.End();
                    break;
                case 3:
                    // UV shader
                    UVEffect.Begin();
                    foreach (EffectPass pass in UVEffect.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        DrawTriangleList();
                        pass.End();
                    }
                    UVEffect.End();
                    break;
            }
            
            // Must come last: CScene.Render resolves the target so its texture holds this frame,
            // then restores the previous target.
            base.Render();
        }
        ///
        /// Draw the grid as a triangle list
        ///
        private void DrawTriangleList()
        {
            // The stride is one VertexPositionNormalTexture. All 2500 vertices are addressable,
            // and (50-1)*(50-1)*2 = 4802 triangles are drawn from the start of the index buffer.
            CFramework.GraphicsDevice.Vertices[0].SetSource(vertexBuffer,0, VertexPositionNormalTexture.SizeInBytes);
            CFramework.GraphicsDevice.Indices = triangleListIndexBuffer;
            CFramework.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, xGrid * yGrid, 0, (xGrid - 1) * (yGrid - 1) * 2);

        }
    }
}
