using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo360;

/// <summary>
/// Builds the texture as a picture made of point dots. One vertex per pixel starts on the bottom
/// edge of the screen and moves to that pixel's place. Dots are revealed over time, and the texture
/// itself is drawn over the rows whose dots have had time to arrive.
/// </summary>
public class CDotLogoScene : CScene
{
    /// <summary>
    /// Upper bound on points drawn per call; only the most recently revealed dots, up to this
    /// count, are drawn.
    /// </summary>
    private const int MAX_DOTS = 20000;
    /// <summary>
    /// Dots revealed per unit of accumulated Update time; after 0.5 of it, 8096 * 0.5 = 4048 dots
    /// are visible.
    /// </summary>
    private const float DOT_APPEAR_SPEED = 8096;


    // Textures
    public Texture2D m_bgTex;

    // Stuffs
    private VertexDeclaration m_VertexDecl;
	VertexPositionColor[]		m_Verts;
    Vector3[]	m_Destination;

    Effect                      m_OldskoolEffect;
    /// <summary>
    /// Static, so every construction of this scene overwrites the one shared matrix.
    /// </summary>
    static Matrix               m_OrthographicMtx;
    SpriteBatch                 m_SpriteBatch;

    private float m_fTimer;
    private int m_NumVisibleDots;
    /// <summary>
    /// Share of the logo's dots revealed so far, 0 to 1; static so the framework can read it
    /// through GetColor.
    /// </summary>
    static float m_fDotsRevealed;

    public CDotLogoScene()
    {
        m_bgTex = m_ContentManager.Load<Texture2D>(@"Media\Textures\oldskool");
        m_OldskoolEffect = m_ContentManager.Load<Effect>(@"Media\Shaders\2d");
        m_NumVisibleDots = 0;

        // Create static orthographic matrix
        m_OrthographicMtx = Matrix.CreateOrthographicOffCenter(0, Demo360.CFramework.ScreenWidth,
            Demo360.CFramework.ScreenHeight, 0, 0, 1000);

        // Set static Orthographic matrix in shader
        m_OldskoolEffect.Parameters["g_OrthogonalMatrix"].SetValue(m_OrthographicMtx);

        m_SpriteBatch = new SpriteBatch(Demo360.CFramework.GraphicsDevice);

        m_VertexDecl = new VertexDeclaration(Demo360.CFramework.GraphicsDevice, VertexPositionColor.VertexElements);

        // Cache data from bitmap to our vertex buffer
        m_Verts = new VertexPositionColor[m_bgTex.Width * m_bgTex.Height];
        // Indexed like m_Verts, with pixel (x, y) at x + y * width, so dot i always pairs with
        // destination i.
        m_Destination = new Vector3[m_bgTex.Width * m_bgTex.Height];
        Color[] bgData = new Color[m_bgTex.Width * m_bgTex.Height];
        m_bgTex.GetData<Color>(bgData);

        // Fill some values to our vertex buffer using a sine formula
        float time = 0;
        // Centres the texture on screen: a 1280-wide screen and a 256-wide texture give an x
        // offset of 512.
        Vector3 Offset = new Vector3(
            (Demo360.CFramework.ScreenWidth - m_bgTex.Width) * 0.5f, (Demo360.CFramework.ScreenHeight - m_bgTex.Height) * 0.5f, 0);
        // Rows are walked in a zigzag so that time, which grows by 0.001 per visited pixel,
        // carries on without a jump from one row end to the next. The start spread of the dots
        // follows this visiting order, not the array index.
        for (int y = 0; y < m_bgTex.Height; y++)
        {
            if ((y & 1) == 0) // Even = left to right
            {
                for (int x = 0; x < m_bgTex.Width; x++)
                {
                    float xVal1 = 0.5f * m_bgTex.Width * (float)(Math.Sin(time));

                    m_Verts[x + y * m_bgTex.Width].Color = bgData[x + y * m_bgTex.Width];
                    m_Destination[x + y * m_bgTex.Width] = new Vector3(x, y, 0) + Offset;

                    // Even and odd columns start mirrored about the screen centre, xVal1 to the
                    // right or to the left, at most half the texture width away.
                    if ((x & 1) == 0)
                    {
                        m_Verts[x + y * m_bgTex.Width].Position = new Vector3(
                            Demo360.CFramework.ScreenWidth * 0.5f + xVal1, Demo360.CFramework.ScreenHeight, 0);
                    }
                    else
                    {
                        m_Verts[x + y * m_bgTex.Width].Position = new Vector3(
                            Demo360.CFramework.ScreenWidth * 0.5f - xVal1, Demo360.CFramework.ScreenHeight, 0);
                    }

                    time += 0.001f;
                }
            }
            else // Odd = right to left
            {
                for (int x = m_bgTex.Width - 1; x >= 0; x--)
                {
                    float xVal1 = 0.5f * m_bgTex.Width * (float)(Math.Sin(time));

                    m_Verts[x + y * m_bgTex.Width].Color = bgData[x + y * m_bgTex.Width];
                    m_Destination[x + y * m_bgTex.Width] = new Vector3(x, y, 0) + Offset;

                    if ((x & 1) == 0)
                    {
                        m_Verts[x + y * m_bgTex.Width].Position = new Vector3(
                            Demo360.CFramework.ScreenWidth * 0.5f + xVal1, Demo360.CFramework.ScreenHeight, 0);
                    }
                    else
                    {
                        m_Verts[x + y * m_bgTex.Width].Position = new Vector3(
                            Demo360.CFramework.ScreenWidth * 0.5f - xVal1, Demo360.CFramework.ScreenHeight, 0);
                    }

                    time += 0.001f;
                }
            }
        }
    }

    ~CDotLogoScene()
    {
        m_OldskoolEffect.Dispose();
        m_OldskoolEffect = null;
        m_SpriteBatch.Dispose();
        m_SpriteBatch = null;
        m_VertexDecl.Dispose();
        m_VertexDecl = null;
    }

    public override void Render()
    {
        // Clear color buffer
        Demo360.CFramework.GraphicsDevice.Clear(
            ClearOptions.DepthBuffer | ClearOptions.Target,
            Color.White, 1.0f, 0);

        // Set all the render-states...
        Demo360.CFramework.GraphicsDevice.RenderState.PointSpriteEnable = false;
        Demo360.CFramework.GraphicsDevice.RenderState.PointSize = 1.5f;
        Demo360.CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        Demo360.CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
        Demo360.CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        Demo360.CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.InverseSourceColor;
        Demo360.CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.DestinationAlpha;
        Demo360.CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;

        // Set vertex format
        Demo360.CFramework.GraphicsDevice.VertexDeclaration = m_VertexDecl;

        // Render dots
        m_OldskoolEffect.CurrentTechnique = m_OldskoolEffect.Techniques["PosCol2D"];
        m_OldskoolEffect.Parameters["g_fBrightness"].SetValue(0f);

        m_OldskoolEffect.Begin();		// Start using shader
        foreach (EffectPass pass in m_OldskoolEffect.CurrentTechnique.Passes)
        {
            pass.Begin();		// Pass rendering state to GPU in preparation for rendering
            if (m_NumVisibleDots > 0)
            {
                // Draws the window of the newest dots: with 30000 visible, firstDot = 10000 and
                // dotCount = 20000, so points 10000 to 29999 are drawn. Update keeps m_NumVisibleDots at
                // most width * height, so the window stays inside m_Verts.
                int firstDot = m_NumVisibleDots - MAX_DOTS;
                if (firstDot < 0)
                {
                    firstDot = 0;
                }
                int dotCount = m_NumVisibleDots;
                if (dotCount > MAX_DOTS)
                {
                    dotCount = MAX_DOTS;
                }
                Demo360.CFramework.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>
                (
                    PrimitiveType.PointList,	// Type
                    m_Verts,		// Vertex Array
                    firstDot,			// Base Offset
                    dotCount 	// Primitive Count
                    );
            }
            pass.End();
        }
        m_OldskoolEffect.End();

        // Did we reach the bottom?
        int MaxRow = m_NumVisibleDots / m_bgTex.Width;
        Vector2 Offset = new Vector2(
            (Demo360.CFramework.ScreenWidth - m_bgTex.Width) * 0.5f, (Demo360.CFramework.ScreenHeight - m_bgTex.Height) * 0.5f);
        // The solid texture trails the dot front by 48 rows: at MaxRow 100, only its top 52 rows
        // are drawn.
        if (MaxRow > 48)
        {
            Rectangle Source = new Rectangle(0, 0, m_bgTex.Width, MaxRow - 48);
            m_SpriteBatch.Begin();
            m_SpriteBatch.Draw(m_bgTex, Offset, Source, Color.White);
            m_SpriteBatch.End();
        }
        base.Render();
    }

    public override void Update(float time)
    {
        base.Update(time);
        m_fTimer += time;
        m_NumVisibleDots = (int)(DOT_APPEAR_SPEED * m_fTimer);
        // The clamp keeps the draw window and the update loop inside the arrays once every dot is
        // revealed.
        if (m_NumVisibleDots > m_bgTex.Width * m_bgTex.Height)
        {
            m_NumVisibleDots = m_bgTex.Width * m_bgTex.Height;
        }
        m_fDotsRevealed = (float)m_NumVisibleDots / (m_bgTex.Width * m_bgTex.Height);

        // Update each dot position
        for (int i = 0; i < m_NumVisibleDots; i++)
        {
            m_Verts[i].Position = CMath.BlendTwoVariables(m_Verts[i].Position, m_Destination[i], 2.4f, time);
        }
    }

    /// <summary>
    /// Colour of the framework's top bar while the intro shows: black at the start, rising to white
    /// as the logo's dots arrive.
    /// </summary>
    public static Color GetColor()
    {
        byte level = (byte)(255 * m_fDotsRevealed);
        return new Color(level, level, level);
    }
}
