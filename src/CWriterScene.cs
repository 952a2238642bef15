/*
 * Draws a small two-tone translucent cube that spins while drifting leftward near the top of the
 * screen, and a line of bitmap-font text that appears one letter at a time, with each letter
 * fading from black to white. Start loads the font sheet, places the camera, then builds the
 * effect and the cube's vertex and index buffers. Update advances the shared state: the cube's
 * angle, its x offset and the letter counter. Render reads that state each frame: it draws the
 * cube with a flattened, aspect-corrected projection, then draws the revealed letters with a
 * SpriteBatch. Start must run before Render, because Render uses the buffers, the effect and the
 * camera created there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using Demo360;

public class CWriterScene : CScene
{
    /// <summary>
    /// Grows by the elapsed time in Update and is wrapped into the range 0 to 2π there.
    /// </summary>
    private float RotationAngle;

    /// <summary>
    /// Angle in radians applied about all three axes of the cube; Update adds elapsed time to it
    /// without wrapping.
    /// </summary>
    float m_fRotation = 0.0f;

    /// <summary>
    /// Number of characters Render draws. Update derives it from n_letter and stops changing it
    /// once it reaches the text length, which keeps Render's text[i] inside bounds.
    /// </summary>
    int NUMLETTERS;
    /// <summary>
    /// Counts Update calls; shifted right by four, it gives the number of revealed letters.
    /// </summary>
    int n_letter;
    SpriteBatch Letters;
    /// <summary>
    /// Render reads this as one row of 16-pixel cells: A–Z in cells 0–25, digits in cells 26–35 and
    /// space in cell 36.
    /// </summary>
    public static Texture2D m_fontTex;

    /// <summary>
    /// Render maps only uppercase letters, digits and spaces to font cells, and spritecol bounds
    /// this text to 50 characters.
    /// </summary>
    private string text = "THIS IS A 0123456789 WRITTEN TEXT TEST";

    /// <summary>
    /// Per-letter tint. Entries start as default colors with zero RGB, and Render brightens each
    /// drawn entry by 5 per channel per frame.
    /// </summary>
    Color[] spritecol = new Color[50];

    static BasicEffect WriterEffect;

    VertexBuffer vertexBuffer;

    Matrix ProjectMat;

    /// <summary>
    /// Array of custom vertices making up a cube.
    /// </summary>
    VertexDeclaration glenzEffectVertexDeclaration;
    VertexPositionColor[] cubeVertices;

    /// <summary>
    /// Array of indices specifying a list of triangles making up a cube.
    /// </summary>
    short[] cubeIndices;

    /// <summary>
    /// Buffers to hold vertex and index information on the graphics device.
    /// </summary>
    IndexBuffer indexBuffer;

    CCamera m_Camera;
    /// <summary>
    /// The cube's x offset, applied before the 0.03 scale. It starts at 45 and drops by 0.09 on
    /// each Update call, so the cube drifts left at a rate tied to the update count rather than to
    /// time.
    /// </summary>
    float move_X;
    Matrix mesh_mtx;

    public override void Start()
    {
        base.Start();

        Letters = new SpriteBatch(CFramework.GraphicsDevice);
        m_fontTex = m_ContentManager.Load<Texture2D>("Media\\Textures\\Fonts\\small_font");

        m_Camera = new CCamera();
        m_Camera.Focus = new Vector3(0.0f, 0.0f, 0.0f);
        m_Camera.Position = new Vector3(0, 0, 6.0f);
        m_Camera.Rotation = new Vector3(0.0f, 0.0f, 0.0f);
        move_X = 45;

        // InitializeEffect reads m_Camera's view and projection matrices, so the camera must be
        // set up before it runs.
        InitializeEffect();
        InitializeCube();
    }

    /// <summary>
    /// Initiliase glenz effect
    /// </summary>
    private void InitializeEffect()
    {
        WriterEffect = new BasicEffect(CFramework.GraphicsDevice, null);
        WriterEffect.Alpha = 1.0f;
        WriterEffect.VertexColorEnabled = true;
        WriterEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
        WriterEffect.SpecularColor = new Vector3(0.25f, 0.25f, 0.25f);
        WriterEffect.SpecularPower = 5.0f;
        WriterEffect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
        WriterEffect.DirectionalLight0.Enabled = true;
        WriterEffect.DirectionalLight0.DiffuseColor = Vector3.One;
        WriterEffect.DirectionalLight0.Direction =
            Vector3.Normalize(new Vector3(1, -1, -1));
        WriterEffect.DirectionalLight0.SpecularColor = Vector3.One;

        WriterEffect.DirectionalLight1.Enabled = true;
        WriterEffect.DirectionalLight1.DiffuseColor =
            new Vector3(0.5f, 0.5f, 0.5f);
        WriterEffect.DirectionalLight1.Direction =
            Vector3.Normalize(new Vector3(-1, -1, 1));
        WriterEffect.DirectionalLight1.SpecularColor =
            new Vector3(0.5f, 0.5f, 0.5f);
        // With lighting off, the light settings above have no visible effect and the cube shows
        // its raw vertex colors.
        WriterEffect.LightingEnabled = false;
        WriterEffect.World = Matrix.Identity;
        WriterEffect.View = m_Camera.ViewMtx;
        WriterEffect.Projection = m_Camera.ProjectionMtx;
    }

    /// <summary>
    /// Initialise cube for glenz effect
    /// </summary>
    private void InitializeCube()
    {
        glenzEffectVertexDeclaration = new VertexDeclaration(
                        CFramework.GraphicsDevice, VertexPositionColor.VertexElements);
        // Each face stores five points (four corners plus the face center) twice, once in each
        // color: 6 faces × 2 copies × 5 points = 60 vertices.
        cubeVertices = new VertexPositionColor[60];
        Vector3 frontPoint = new Vector3(0, 0, 1);
        Vector3 topPoint = new Vector3(0, 1, 0);
        Vector3 leftPoint = new Vector3(-1, 0, 0);
        Vector3 rightPoint = new Vector3(1, 0, 0);
        Vector3 bottomPoint = new Vector3(0, -1, 0);
        Vector3 backPoint = new Vector3(0, 0, -1);
                                
        Vector3 topLeftFront = new Vector3(-1, 1, 1);
        Vector3 bottomLeftFront = new Vector3(-1, -1, 1);
        Vector3 topRightFront = new Vector3(1, 1, 1);
        Vector3 bottomRightFront = new Vector3(1, -1, 1);
        Vector3 topLeftBack = new Vector3(-1, 1, -1);
        Vector3 topRightBack = new Vector3(1, 1, -1);
        Vector3 bottomLeftBack = new Vector3(-1, -1, -1);
        Vector3 bottomRightBack = new Vector3(1, -1, -1);
        // Both colors have alpha 128, so with blending turned on in Render each triangle covers
        // about half of what lies behind it.
        Color[] color = { new Color(255, 255, 255, 128), new Color(0, 0, 255, 128) };
        int colorIndex;
        colorIndex = 0;
        // Front face.
        cubeVertices[0] = new VertexPositionColor(topLeftFront, color[colorIndex]);
        cubeVertices[1] = new VertexPositionColor(bottomLeftFront, color[colorIndex]);
        cubeVertices[2] = new VertexPositionColor(topRightFront, color[colorIndex]);
        cubeVertices[3] = new VertexPositionColor(bottomRightFront, color[colorIndex]);
        cubeVertices[4] = new VertexPositionColor(frontPoint, color[colorIndex]);

        // This second copy of the same five points carries the other color. The index list takes
        // two of each face's four center triangles from each copy, so the triangles around a
        // face's center alternate colors.
        cubeVertices[5] = new VertexPositionColor(topLeftFront, color[1 - colorIndex]);
        cubeVertices[6] = new VertexPositionColor(bottomLeftFront, color[1 - colorIndex]);
        cubeVertices[7] = new VertexPositionColor(topRightFront, color[1 - colorIndex]);
        cubeVertices[8] = new VertexPositionColor(bottomRightFront, color[1 - colorIndex]);
        cubeVertices[9] = new VertexPositionColor(frontPoint, color[1 - colorIndex]);

        // Back face.
        cubeVertices[10] = new VertexPositionColor(topLeftBack, color[colorIndex]);
        cubeVertices[11] = new VertexPositionColor(topRightBack, color[colorIndex]);
        cubeVertices[12] = new VertexPositionColor(bottomLeftBack, color[colorIndex]);
        cubeVertices[13] = new VertexPositionColor(bottomRightBack, color[colorIndex]);
        cubeVertices[14] = new VertexPositionColor(backPoint, color[colorIndex]);

        cubeVertices[15] = new VertexPositionColor(topLeftBack, color[1 - colorIndex]);
        cubeVertices[16] = new VertexPositionColor(topRightBack, color[1 - colorIndex]);
        cubeVertices[17] = new VertexPositionColor(bottomLeftBack, color[1 - colorIndex]);
        cubeVertices[18] = new VertexPositionColor(bottomRightBack, color[1 - colorIndex]);
        cubeVertices[19] = new VertexPositionColor(backPoint, color[1 - colorIndex]);

        // Top face.
        cubeVertices[20] = new VertexPositionColor(topLeftFront, color[colorIndex]);
        cubeVertices[21] = new VertexPositionColor(topRightBack, color[colorIndex]);
        cubeVertices[22] = new VertexPositionColor(topLeftBack, color[colorIndex]);
        cubeVertices[23] = new VertexPositionColor(topRightFront, color[colorIndex]);
        cubeVertices[24] = new VertexPositionColor(topPoint, color[colorIndex]);

        cubeVertices[25] = new VertexPositionColor(topLeftFront, color[1 - colorIndex]);
        cubeVertices[26] = new VertexPositionColor(topRightBack, color[1 - colorIndex]);
        cubeVertices[27] = new VertexPositionColor(topLeftBack, color[1 - colorIndex]);
        cubeVertices[28] = new VertexPositionColor(topRightFront, color[1 - colorIndex]);
        cubeVertices[29] = new VertexPositionColor(topPoint, color[1 - colorIndex]);

        // Bottom face.
        cubeVertices[30] = new VertexPositionColor(bottomLeftFront, color[colorIndex]);
        cubeVertices[31] = new VertexPositionColor(bottomLeftBack, color[colorIndex]);
        cubeVertices[32] = new VertexPositionColor(bottomRightBack, color[colorIndex]);
        cubeVertices[33] = new VertexPositionColor(bottomRightFront, color[colorIndex]);
        cubeVertices[34] = new VertexPositionColor(bottomPoint, color[colorIndex]);

        cubeVertices[35] = new VertexPositionColor(bottomLeftFront, color[1 - colorIndex]);
        cubeVertices[36] = new VertexPositionColor(bottomLeftBack, color[1 - colorIndex]);
        cubeVertices[37] = new VertexPositionColor(bottomRightBack, color[1 - colorIndex]);
        cubeVertices[38] = new VertexPositionColor(bottomRightFront, color[1 - colorIndex]);
        cubeVertices[39] = new VertexPositionColor(bottomPoint, color[1 - colorIndex]);

        // Left face.
        cubeVertices[40] = new VertexPositionColor(topLeftFront, color[1 - colorIndex]);
        cubeVertices[41] = new VertexPositionColor(bottomLeftBack, color[1 - colorIndex]);
        cubeVertices[42] = new VertexPositionColor(bottomLeftFront, color[1 - colorIndex]);
        cubeVertices[43] = new VertexPositionColor(topLeftBack, color[1 - colorIndex]);
        cubeVertices[44] = new VertexPositionColor(leftPoint, color[1 - colorIndex]);

        // On this face the copy order is reversed compared with the other faces, so the color of
        // each triangle position around the center is swapped.
        cubeVertices[45] = new VertexPositionColor(topLeftFront, color[colorIndex]);
        cubeVertices[46] = new VertexPositionColor(bottomLeftBack, color[colorIndex]);
        cubeVertices[47] = new VertexPositionColor(bottomLeftFront, color[colorIndex]);
        cubeVertices[48] = new VertexPositionColor(topLeftBack, color[colorIndex]);
        cubeVertices[49] = new VertexPositionColor(leftPoint, color[colorIndex]);

        // Right face.
        cubeVertices[50] = new VertexPositionColor(topRightFront, color[colorIndex]);
        cubeVertices[51] = new VertexPositionColor(bottomRightFront, color[colorIndex]);
        cubeVertices[52] = new VertexPositionColor(bottomRightBack, color[colorIndex]);
        cubeVertices[53] = new VertexPositionColor(topRightBack, color[colorIndex]);
        cubeVertices[54] = new VertexPositionColor(rightPoint, color[colorIndex]);

        cubeVertices[55] = new VertexPositionColor(topRightFront, color[1 - colorIndex]);
        cubeVertices[56] = new VertexPositionColor(bottomRightFront, color[1 - colorIndex]);
        cubeVertices[57] = new VertexPositionColor(bottomRightBack, color[1 - colorIndex]);
        cubeVertices[58] = new VertexPositionColor(topRightBack, color[1 - colorIndex]);
        cubeVertices[59] = new VertexPositionColor(rightPoint, color[1 - colorIndex]);
        // Each triangle joins two corners of a face to that face's center, so every face is split
        // into four triangles. That gives 24 triangles in all, matching the primitive count passed
        // to DrawIndexedPrimitives in Render.
        cubeIndices = new short[] { 
                0, 1, 4, // Triangle 0
	            2, 4, 3, // Triangle 1

	            5, 9, 7, // Triangle 2
	            6, 8, 9, // Triangle 3

	            10, 11, 14, // Triangle 4 
	            12, 14, 13, // Triangle 5

	            15, 19, 17, // Triangle 6
	            16, 18, 19, // Triangle 7

	            20, 24, 22, // Triangle 8
	            21, 24, 23, // Triangle 9

	            25, 28, 29, // Triangle 10
	            27, 29, 26, // Triangle 11

	            30, 31, 34, // Triangle 12
	            32, 33, 34, // Triangle 13

	            36, 37, 39, // Triangle 14
	            35, 39, 38, // Triangle 15

	            40, 44, 42, // Triangle 16
	            43, 41, 44, // Triangle 17

	            45, 48, 49, // Triangle 18
	            46, 47, 49, // Triangle 19

	            50, 51, 54, // Triangle 20
	            53, 54, 52, // Triangle 21 

	            56, 57, 59, // Triangle 22
	            55, 59, 58, // Triangle 23
        };
        // The size is in bytes: 60 vertices times the byte size of one vertex.
        vertexBuffer = new VertexBuffer(CFramework.GraphicsDevice, cubeVertices.Length * VertexPositionColor.SizeInBytes, ResourceUsage.None, ResourceManagementMode.Automatic);
        vertexBuffer.SetData<VertexPositionColor>(cubeVertices);
        // Each 16-bit index takes two bytes, so the 72 indices need 144 bytes.
        indexBuffer = new IndexBuffer(CFramework.GraphicsDevice, 2 * cubeIndices.Length, ResourceUsage.None, ResourceManagementMode.Automatic, IndexElementSize.SixteenBits);
        indexBuffer.SetData<short>(cubeIndices);
    }


    /// <summary>
    /// Builds a flat projection that keeps the shorter screen side spanning -1..1 and shrinks the
    /// longer side by the aspect ratio, so the cube keeps its proportions. Render calls this every
    /// frame, so a changed viewport is picked up.
    /// </summary>
    public void Create2DProjectionMatrix()
    {
        float lfScaleX, lfScaleY;
        Viewport viewport;
        float w;
        float h;
        viewport = CFramework.GraphicsDevice.Viewport;
        w = viewport.Width;
        h = CFramework.GraphicsDevice.Viewport.Height;
        // Example: a 1280×720 viewport gives lfScaleX = 720 / 1280 = 0.5625 and lfScaleY = 1.
        if (w > h)
        {
            lfScaleX = h / w;
            lfScaleY = 1.0f;
        }
        else
        {
            lfScaleX = 1.0f;
            lfScaleY = w / h;
        }
        // A z scale of 0 discards every vertex's depth, and M43 then sets each depth to 0.5. This
        // lies inside the 0..1 clip range, so no part of the cube is cut off by the near or far
        // planes.
        ProjectMat = Matrix.CreateScale(lfScaleX, lfScaleY, 0.0f);
        ProjectMat.M43 = 0.5f;
        WriterEffect.Projection = ProjectMat;
    }

    public override void Render()
    {
        Vector2 pos = new Vector2(50, 50);
        float rot = 0.0f;
        // Source rectangle of one 16×16 font cell; only X changes from letter to letter.
        Rectangle dim = new Rectangle(0, 0, 16, 16);
        // Used as the sprite origin, so each letter is drawn centered on pos.
        Vector2 spritecenter = new Vector2(dim.Width / 2, dim.Height / 2);

        CCamera.SetCurrentCamera(m_Camera);

        CFramework.GraphicsDevice.Clear(ClearOptions.Target | 
                                             ClearOptions.DepthBuffer, 
                                            Color.Black, 1.0f, 0);

        //default
        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
        
        //eneabled ALPHA BLEND
        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        // Blending gives source × srcAlpha + destination × (1 − srcAlpha), so the half-alpha cube
        // colors mix with whatever is behind them.
        CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
        CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        /// Draw the glenz cube.
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable = false;
        // With depth testing off, the triangles left after culling are blended in index order and
        // none is hidden by a nearer one.
        CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
     
        CFramework.GraphicsDevice.VertexDeclaration = glenzEffectVertexDeclaration;
        CFramework.GraphicsDevice.Indices = indexBuffer;
        // The stride tells the device how far apart consecutive vertices are in the buffer.
        CFramework.GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, VertexPositionColor.SizeInBytes);

        /// Calculate the world matrix.
        mesh_mtx  = Matrix.CreateRotationX(m_fRotation) *
                                   Matrix.CreateRotationY(m_fRotation) *
                                   Matrix.CreateRotationZ(m_fRotation) *
                                   Matrix.CreateTranslation(move_X, 29, 0) *
                                   Matrix.CreateScale(0.03f, 0.03f, 0.03f);

        /// Set the world matrix for rendering the glenz cube.
        WriterEffect.View = m_Camera.ViewMtx;
        // Replaces the camera projection that InitializeEffect set with the flat one, so the cube
        // is drawn without perspective.
        Create2DProjectionMatrix();
        // mesh_mtx applies the same angle about X, Y and Z, then the offset, then the scale.
        // Because the scale comes last, it also shrinks the offset: the 2-unit cube becomes 0.06
        // units across, x = 45 becomes 1.35 and y = 29 becomes 0.87.
        WriterEffect.World = mesh_mtx; 

        /// Cube effect.
        WriterEffect.Begin();

        foreach (EffectPass pass in WriterEffect.CurrentTechnique.Passes)
        {
            pass.Begin();
            // Sends the effect's current World, View and Projection to the device before the draw.
            WriterEffect.CommitChanges();

            // Draws 24 triangles using vertices 0 to 59, starting at the first index.
            CFramework.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,0, 0, cubeVertices.Length, 0, 24);

            pass.End();
        }

        WriterEffect.End();

        // SpriteBatch positions are in screen pixels and do not depend on the effect's matrices.
        Letters.Begin();

        for (int i = 0; i < NUMLETTERS; i++)
        {

            dim.Y = 0;

            // Characters below 'A' are treated as digits. For example, '5' (53) gives cell 26 + 5
            // = 31, so X = 496, while 'T' (84) takes the other branch, giving cell 19 and X = 304.
            if (text[i] < 'A')
            {
                dim.X = (26 + (text[i] - 48)) * dim.Width;

            }
            else
            {
                dim.X = (text[i] - 65) * dim.Width;
            }

            // A space (32) went through the digit branch and got cell 26 + (32 − 48) = 10; this
            // step moves it to cell 36, X = 576.
            if (text[i] == ' ')
            {
                dim.Y = 0;
                dim.X = 36 * dim.Width;

            }

            // Starting from 0, the channels step 0, 5, …, 255 over 51 frames and then stop. Alpha
            // is forced to 255, so a letter is opaque from its first drawn frame, and letters
            // revealed later begin their fade later.
            if (spritecol[i].R < 255)
            {
                spritecol[i] = new Color((byte)(spritecol[i].R + 5), (byte)(spritecol[i].G + 5), (byte)(spritecol[i].B + 5), 255);
            }


            Letters.Draw(m_fontTex, pos, dim, spritecol[i], rot, spritecenter, 1.0f, SpriteEffects.None, 1.0f);
            // Letters sit 16 pixels apart on one line, starting at x = 50.
            pos.X = pos.X + dim.Width;
        }

        Letters.End();

        base.Render();
    }

    public override void Update(float time)
    {
        // Adding elapsed time makes the spin rate independent of the frame rate, unlike move_X.
        m_fRotation += time;
        move_X -= 0.09f;        
        
        RotationAngle += time;

        RotationAngle %= MathHelper.TwoPi;

        n_letter++;

        // n_letter >> 4 divides by 16, so a new letter appears every 16 updates; n_letter = 48
        // gives 3 letters. All 38 characters show at n_letter = 608, after which this check stops
        // NUMLETTERS from growing.
        if (NUMLETTERS < (this.text.Length))
        {

            NUMLETTERS = n_letter >> 4;

        }

        CCamera.ManualControl(m_Camera, 32, 64, time);

        base.Update(time);
    }

    /// <summary>
    /// Construction does no setup; all resources are created in Start.
    /// </summary>
    public CWriterScene()
    {

    }



}
