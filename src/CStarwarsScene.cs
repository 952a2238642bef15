/*
 * Renders a scrolling text crawl: each frame the next line of a fixed text table is printed into
 * an offscreen strip, and that strip is mapped onto a tilted quad drawn over a background image.
 * Two render targets are swapped every frame, and the previous frame's strip is copied into the
 * current one, so earlier lines persist while one new row is written. Update advances a scroll
 * distance from elapsed time and derives from it both the current line index and the texture
 * offset that slides the strip along the quad. The constructor creates and clears both targets,
 * the effect and the vertex data that Render relies on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Demo360;



public class CStarwarsScene : CScene
{
    /// <summary>
    /// Printed one entry per font row, in order; entries made of spaces leave blank rows, and once
    /// the index passes the last entry no further text is written.
    /// </summary>
    private string[] m_TextLines =
    {
        "YOU HAVE BEEN WATCHING","   ","   ","   ",
        "BLOODY MEMORIES 2.01","   ","   ","   ",
        "A GALMEVAN PRODUCTION","   ",
        "FIRST SHOWN AT THE","   ","BREAKPOINT 2007 IN","   ","BINGEN - GERMANY","   ",
        "CREDITS:","   ",
        "CODE:"," ",
        "CODER ONE",
        "CODER TWO",
        "CODER THREE",
        "CODER FOUR"," ",
        "VISUALS: "," ",
        "ARTIST ONE",
        "ARTIST TWO",
        "ARTIST THREE"," ",
        "SFX:"," ",
        "MUSICIAN ONE"," "," "," ",
        "IF YOU ARE INTERESSTED",
        "IN PARTICIPATING IN",
        "OUR TEAM DROP US A LINE",
        "AT CONTACT AT DEMOGROUP DOT EXAMPLE"," ",
        "BEAR IN MIND THAT YOU",
        "NEED TO BE RELAXED AND",
        "IN IT FOR THE FUN OF IT"," ",
        "WE ARE ALL IN THE SCENE",
        "SINCE MORE THAN 15 YEARS",
        "AND THERE IS NO PLACE FOR",
        "STRESS OR SERIOUSNESS IN",
        "GALMEVAN"," ",
        "AND NOW ON WITH SOME",
        "STAR WARS BABBLE",
        "   ",
        
        "YOU ARE RESPONSIBLE",
        "FOR DESIGNING MY",
        "THRONE ROOM, YES?",
        "DO NOT DOUBT IT.",
        "I CAN SEE THE TRUTH",
        "INSIDE YOU.",
        "IT BURNS WITH A TWISTED",
        "BLACKNESS THAT CANNOT",
        "BE DENIED.",
        "I ASK YOU THIS",
        "WHY IS THERE A CHASM",
        "IN MY ROOM?",
        "WAS IT REALLY NECESSARY?",
        "WHAT PURPOSE DOES IT SERVE?",
        "NOTHING USEFUL HAS EVER",
        "COME OF IT.",
        "IN FACT, SOMETIMES",
        "WHEN I AWAKE IN THE MIDDLE",
        "OF THE NIGHT AND STUMBLE",
        "IN THE DARKNESS WHILE",
        "MAKING MY WAY TO THE",
        "IMPERIAL RESTROOM, I MISTAKENLY",
        "WOBBLE ALONG THE SHAFT'S EDGE.",
        "I ALSO BUMP MY KNEE ON THE",
        "IMPERIAL COFFEE TABLE, BUT",
        "THAT IS ANOTHER MATTER.",
         
        "INSIDE YOU.",
        "IT BURNS WITH A TWISTED",
        "BLACKNESS THAT CANNOT",
        "BE DENIED.",
        "I ASK YOU THIS",
        "WHY IS THERE A CHASM",
        "IN MY ROOM?",
        "WAS IT REALLY NECESSARY?",
        "WHAT PURPOSE DOES IT SERVE?",
        "NOTHING USEFUL HAS EVER",
        "COME OF IT.",
        "IN FACT, SOMETIMES",
        "WHEN I AWAKE IN THE MIDDLE",
        "OF THE NIGHT AND STUMBLE",
        "IN THE DARKNESS WHILE",
        "MAKING MY WAY TO THE",
        "IMPERIAL RESTROOM, I MISTAKENLY",
        "WOBBLE ALONG THE SHAFT'S EDGE.",

        "   ",
        "   ",
        "   ",

        "--- TEXT RESTARTS ---"
    };


    /// <summary>
    /// Scroll speed in pixels of text per second; with a font 32 pixels tall, a new line starts
    /// every half second.
    /// </summary>
    private const float TEXT_SPEED = 64f;



    CCamera m_Camera;

    RenderTarget m_OldTarget;

    /// <summary>
    /// Two strips, each 32 font rows tall; index 0 is drawn into during this frame and index 1
    /// holds the previous frame's result.
    /// </summary>
    RenderTarget2D[] m_ScrollTarget;

    Texture2D m_bgTex;

    BasicEffect StarwarsEffect;

    /// <summary>
    /// Total scrolled distance in pixels; it grows without bound and drives both the line index and
    /// the texture offset.
    /// </summary>
    float m_fYScroll;
    /// <summary>
    /// Rises by 0.3 per second and is clamped at 1, so it reaches 1 after about 3.3 seconds.
    /// </summary>
    float m_fFadeValue;
    int m_LineNumber;

    VertexDeclaration StarWarsVtxDeclaration;
    VertexPositionTexture[] StarWarsVertices;

    public CStarwarsScene ()
    {
        m_Camera             = new CCamera();
        m_Camera.Position    = new Vector3(    0.000f, 0.000f, -4.900f);
        m_Camera.Rotation    = new Vector3(    5.300f, 7.600f,  0.000f);
        m_Camera.Focus       = new Vector3(    0.100f, 0.000f, -3.900f);

        m_bgTex = m_ContentManager.Load<Texture2D>( "Media\\Textures\\360_galmevan_logo_indian" );


        m_ScrollTarget = new RenderTarget2D[2];
        m_ScrollTarget[0] = new RenderTarget2D(CFramework.GraphicsDevice, CFramework.ScreenWidth, 32 * CGfxHelper.LargeFont.Height, 1, SurfaceFormat.Color, CFramework.GraphicsDevice.PresentationParameters.MultiSampleType, CFramework.GraphicsDevice.PresentationParameters.MultiSampleQuality);
        m_ScrollTarget[1] = new RenderTarget2D(CFramework.GraphicsDevice, CFramework.ScreenWidth, 32 * CGfxHelper.LargeFont.Height, 1, SurfaceFormat.Color, CFramework.GraphicsDevice.PresentationParameters.MultiSampleType, CFramework.GraphicsDevice.PresentationParameters.MultiSampleQuality);


        // The current target is saved so the clearing loop below can switch away from it and
        // restore it.
        m_OldTarget = CFramework.GraphicsDevice.GetRenderTarget(0);


        for (int i = 0; i < 2; i++)
        {
            CFramework.GraphicsDevice.SetRenderTarget(0, m_ScrollTarget[i]);
            // Both strips start as transparent black, so the first frame's copy from index 1
            // brings in no stray pixels.
            CFramework.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Vector4.Zero, 1.0f, 0);
            CFramework.GraphicsDevice.ResolveRenderTarget(0);
        }
        CFramework.GraphicsDevice.SetRenderTarget(0, m_OldTarget as RenderTarget2D);




        StarwarsEffect = new BasicEffect(CFramework.GraphicsDevice, null);


        StarWarsVtxDeclaration = new VertexDeclaration(CFramework.GraphicsDevice, VertexPositionTexture.VertexElements);

        // Triangle strip for one quad whose top edge lies at z 0 and bottom edge at z -5, so it
        // slopes into the depth; U runs from 1 at x -1.2 to 0 at x 1.2, and Update rewrites the V
        // coordinates every frame.
        StarWarsVertices = new VertexPositionTexture[] 
        { 
            new VertexPositionTexture(new Vector3(-1.2f, 1.2f, 0), new Vector2(1, 0)), 
            new VertexPositionTexture(new Vector3(-1.2f, -1.2f, -5), new Vector2(1, 1)), 
            new VertexPositionTexture(new Vector3(1.2f, 1.2f, 0), new Vector2(0, 0)), 
            new VertexPositionTexture(new Vector3(1.2f, -1.2f, -5), new Vector2(0, 1)) 
        };

        
    }


    public override void Start()
    {
        base.Start();
        CFramework.Overlay.Visible      = true;
        CFramework.SceneManager.MusicSync = false;
    }


    /// <summary>
    /// Finalizer that releases the camera, the effect, both strips and the vertex declaration when
    /// the scene is collected.
    /// </summary>
    ~CStarwarsScene()
    {
        m_Camera.Dispose();
        m_Camera = null;

        StarwarsEffect.Dispose();
        StarwarsEffect = null;
        m_ScrollTarget[0].Dispose();
        m_ScrollTarget[1].Dispose();
        StarWarsVtxDeclaration.Dispose();
    }


    public override void Update(float time)
    {
        
        CCamera.ManualControl(m_Camera, TEXT_SPEED/2, TEXT_SPEED, time);

        m_fFadeValue += 0.3f * time;
        if (m_fFadeValue>1.0f)
        {
            m_fFadeValue = 1.0f;
        }

        m_fYScroll += TEXT_SPEED*time;
        // Integer division by the font height: with a height of 32 and a scroll of 100, the line
        // index is 3.
        m_LineNumber = (int)(m_fYScroll / CGfxHelper.LargeFont.Height);

        // The offset rises by one texture unit for each screen height scrolled; on a 720-pixel
        // screen with a scroll of 360 it is 1.6.
        float texoffset = 1.1f + (1.0f / CFramework.ScreenHeight)*m_fYScroll;

        // Top and bottom V values differ by exactly one, so the whole strip spans the quad once,
        // shifted by the offset.
        StarWarsVertices[0].TextureCoordinate.Y = 0.0f + texoffset;
        StarWarsVertices[1].TextureCoordinate.Y = 1.0f + texoffset;

        StarWarsVertices[2].TextureCoordinate.Y = 0.0f + texoffset;
        StarWarsVertices[3].TextureCoordinate.Y = 1.0f + texoffset;

       
        base.Update(time);

    }


    public override void Render()
    {
        CCamera.SetCurrentCamera(m_Camera);

        // Read again here so that whatever target is bound when Render is called is restored
        // afterwards.
        m_OldTarget = CFramework.GraphicsDevice.GetRenderTarget(0);
        CFramework.GraphicsDevice.SetRenderTarget(0, m_ScrollTarget[0]);
      
        {
        

            CFont font = CGfxHelper.LargeFont;

            int row_y = m_LineNumber * font.Height;
            row_y %= m_ScrollTarget[0].Height;
           
            // X is the screen centre; further down, the text is shifted left by half its width.
            Vector2 pos = new Vector2(CFramework.ScreenWidth * 0.5f,row_y);

            // Blending is off for the copy and for the band below, so both replace the strip's
            // pixels instead of mixing with them.
            CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            CFramework.GraphicsDevice.RenderState.AlphaTestEnable = false;

            // Transfer in old buffer with a slight move

            CGfxHelper.DrawQuad( m_ScrollTarget[1].GetTexture() , new Vector2(-0.5f, -0.5f), new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), Color.White);


            // Hack to get some proper background on the
            // first scroll out line. :/

            float rescale = (float)CFramework.ScreenHeight / (32 * CGfxHelper.LargeFont.Height);       

            // A transparent black band is written over the current row before printing, wiping any
            // line left there from the previous wrap; its position and height are scaled by screen
            // height over strip height, so a 720-pixel screen and a 30-pixel font give a 960-pixel
            // strip and a ratio of 0.75.
            CGfxHelper.DrawQuad(new Vector2(0, pos.Y * rescale) , new Vector2(CFramework.ScreenWidth, font.Height * rescale), new Color(0,0,0,0));

            // Blending is turned back on so the font's glyphs mix with the cleared band.
            CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            CFramework.GraphicsDevice.RenderState.AlphaTestEnable = false;


            // Past the end of the table no line is printed, but the strip is still copied and
            // scrolled each frame.
            if (m_LineNumber < m_TextLines.Length)
            {
                int len = m_TextLines[m_LineNumber].Length;
                float half_dis = font.StringWidth(m_TextLines[m_LineNumber]) * 0.5f;
                
                Vector2 text_pos = pos - new Vector2(half_dis, 0);

                font.Print(text_pos, m_TextLines[m_LineNumber], len, Color.White);
            }

            // The strip is resolved here, before the effect reads its texture later in this
            // method.
            CFramework.GraphicsDevice.ResolveRenderTarget(0);

            
        }

        // Back on the saved target, the screen is cleared and the background image is drawn at
        // native size, starting at the overlay bar height.
        CFramework.GraphicsDevice.SetRenderTarget(0, m_OldTarget as RenderTarget2D);
        CFramework.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Vector4.Zero, 1.0f, 0);

        CGfxHelper.DrawQuad(
            m_bgTex,
            new Vector2(0, COverlay.BAR_HEIGHT),
            new Vector2( m_bgTex.Width, m_bgTex.Height),
            Color.White);

        CFramework.GraphicsDevice.RenderState.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.CullClockwiseFace;

        Matrix viewProjection = m_Camera.ViewMtx * m_Camera.ProjectionMtx;
        // Culling is disabled so the quad shows whichever way its triangles wind as seen from the
        // camera.
        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;


        // White diffuse colour with alpha 1 leaves the strip's texel colours unchanged.
        StarwarsEffect.Alpha = 1.0f;
        StarwarsEffect.DiffuseColor = CGfxHelper.RGB(255,255,255);
        StarwarsEffect.SpecularColor = CGfxHelper.RGB(255,255,255);
        StarwarsEffect.SpecularPower = 5.0f;
        StarwarsEffect.AmbientLightColor = CGfxHelper.RGB(255,255,255);

        StarwarsEffect.View     = m_Camera.ViewMtx;
        StarwarsEffect.Projection = m_Camera.ProjectionMtx;

        StarwarsEffect.World    = Matrix.Identity;

        // Index 0 now holds this frame's resolved strip.
        StarwarsEffect.Texture  = m_ScrollTarget[0].GetTexture();
        StarwarsEffect.TextureEnabled = true;
        StarwarsEffect.CommitChanges();

        // Set before DrawUserPrimitives so the device reads a position and a texture coordinate
        // from each vertex.
        CFramework.GraphicsDevice.VertexDeclaration = StarWarsVtxDeclaration;


        StarwarsEffect.Begin();
        foreach(EffectPass pass in StarwarsEffect.CurrentTechnique.Passes)
        {
            pass.Begin();

            // Draws two triangles from the four strip vertices.
            CFramework.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip,
                                                  StarWarsVertices, 0, 2);

     
            pass.End();
        }
        StarwarsEffect.End();

        // The same quad is drawn three more times, shifted by a thousandth of a unit in x, then in
        // x and y, then in y, laying slightly offset copies over the first.
        StarwarsEffect.World = Matrix.CreateTranslation(0.001f,0,0);
        StarwarsEffect.Begin();
        foreach (EffectPass pass in StarwarsEffect.CurrentTechnique.Passes)
        {
            pass.Begin();

            CFramework.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip,
                                                  StarWarsVertices, 0, 2);


            pass.End();
        }
        StarwarsEffect.End();

        StarwarsEffect.World = Matrix.CreateTranslation(0.001f, 0.001f, 0);
        StarwarsEffect.Begin();
        foreach (EffectPass pass in StarwarsEffect.CurrentTechnique.Passes)
        {
            pass.Begin();

            CFramework.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip,
                                                  StarWarsVertices, 0, 2);


            pass.End();
        }
        StarwarsEffect.End();

        StarwarsEffect.World = Matrix.CreateTranslation(0, 0.001f, 0);
        StarwarsEffect.Begin();
        foreach (EffectPass pass in StarwarsEffect.CurrentTechnique.Passes)
        {
            pass.Begin();

            CFramework.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip,
                                                  StarWarsVertices, 0, 2);


            pass.End();
        }
        StarwarsEffect.End();
        // Swapping makes this frame's strip the source that is copied in next frame, and the old
        // source becomes the target to overwrite.
        RenderTarget2D tmp = m_ScrollTarget[0];
        m_ScrollTarget[0] = m_ScrollTarget[1];
        m_ScrollTarget[1] = tmp;

        base.Render();

    }

}
