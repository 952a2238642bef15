/*
 * Animates two 256x256 dynamic textures each frame and composites them into the scene. Update
 * drives one nested effect instance through a palette-mapped cosine-sum plasma. It drives another
 * through a text scroller: each call shifts a pixel buffer one column left, feeds in one column of
 * a font strip, warps the result with a selectable mode and uploads it with SetData. Each effect
 * instance keeps its own buffers and counters, so the plasma and the scroller don't disturb each
 * other. Start must run before Update or Render, since it creates the textures and effect
 * instances they use.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Demo360;

/// <summary>
/// Scene that runs a plasma and scrolls the text from Update across 256x256 textures through the
/// nested effect class, then draws the scroller over the plasma and a blurred colour gradient.
/// </summary>
public class CPlasmaTORRIVANScene : CScene
{

    /// <summary>
    /// Side length of the square buffers and of the textures created in Start; the pixel loops and
    /// flat buffer sizes are built on it.
    /// </summary>
    const int SIZE = 256;

    //  -----------------------------------------------
     //  Plasma
   // ---------------------
    private uint[] screen = new uint[ SIZE * SIZE ];
    public UInt32[] palette = new UInt32[256];
    private System.Random rr = new System.Random( Environment.TickCount);
    uint offset;
    private uint cos1;
    private uint cos2;
    uint cos3;
    char col;
    private int[,] scrolling_buffer = new int[SIZE, SIZE];
    private int[,] effect_buffer = new int[SIZE, SIZE];
    private int[] data_buffer = new int[SIZE * SIZE];

    //  -----------------------------------------------
     //  Scrolling
   // ---------------------
    private int[,] fnt_buffer = new int[ 640, 24];
    private int a = 1;
    private int[] sinc = new int[1800];
    private int[] rnd_gcolor = new int[65536];
    private uint[] cosinus = new uint[641];
    private int[] pcolor = new int[256];


    public GraphicsDevice device;
    int text_idx, h, b, e, f, glyph, sx, sy;

    /// <summary>
    /// Separate instances, each with its own buffers and counters; Update runs the plasma on the
    /// second and the scroller on the first, and the third is only cleared in Start.
    /// </summary>
    private TORRIVAN_2DEffect m_TORRIVAN_2DEffect1;
    private TORRIVAN_2DEffect m_TORRIVAN_2DEffect2;
    private TORRIVAN_2DEffect m_TORRIVAN_2DEffect3;
    private Texture2D m_renderTexture1;
    private Texture2D m_renderTexture2;
    private Texture2D m_renderTexture3;

    // initialisation tableau
    void init_cosinus()
    {
        for (int i = 0; i < 640; i++)
        {
            // The cast wraps only Math.Cos, so the factor and offset are applied after truncation:
            // wherever the cosine lies strictly between -1 and 1 the entry becomes 32.
            cosinus[i] = (uint)(Math.Cos(MathHelper.TwoPi * i / 320f)) * 32 + 32;
        }
    }

    public void Plasma(ref Texture2D p_oTex)
    {
    }

    public void TORRIVAN_Scrolling(long tps, ref Texture2D p_oTex, int p_nMode, string p_sText, uint w, uint h)
    {
        offset++;
        offset %= w;
        if (offset == 0)
        {
            text_idx++;
            text_idx %= p_sText.Length;
            glyph = p_sText[text_idx];
            glyph -= 97;

            if (glyph >= 0)
            {
                sy = 0;
                sx = (int)(glyph * w);
            }
            else
            {
                sy = 0;
                sx = (int)(37 * w);
            }

            if (p_sText[text_idx] == '.') sx = (int)(36 * w);
            if (p_sText[text_idx] == '\'') sx = (int)(39 * w);


        }
        for (int x = 0; x < (SIZE - 1); x++)
            for (int y = 0; y < SIZE; y++)
                scrolling_buffer[x, y] = scrolling_buffer[x + 1, y];

        int decH = (int)(SIZE/2 - h / 2);

        
        for (int yf = 0; yf < (int)h; yf++)
            scrolling_buffer[SIZE-1, yf + decH] = fnt_buffer[offset + sx, yf];

        // Squizz buffer
        TORRIVAN_SquizzBuffer(tps, p_nMode);

        // display result
        // The array.SetData fonction capricious on Texture2D, then needs this :(
        Affiche(ref p_oTex);
        
    }

    private void PreSin()
    {
        for (int i = 0; i < 1800; i++) sinc[i] = (int)(Math.Sin(3.1416 * i / 180) * 1024.0);
    }

    public void Plot(int x, int y, int color)
    {
        effect_buffer[x, y] = color;
    }

    public void Affiche(ref Texture2D p_oTex)
    {
        int c = 0;
        for (int i = 0; i < SIZE; i++)
            for (int j = 0; j < SIZE; j++)
            {
                data_buffer[c] = effect_buffer[j, i];
                c++;
            }
        p_oTex.SetData(data_buffer);
    }

    public void Clear(ref Texture2D p_oTex)
    {
        int c = 0;
        for (int i = 0; i < SIZE; i++)
            for (int j = 0; j < SIZE; j++)
            {
                data_buffer[c] = 0;
                effect_buffer[j, i] = 0;
                c++;
            }
        p_oTex.SetData(data_buffer);
    }

    public void TORRIVAN_TVSnow(long tps, ref Texture2D p_oTex)
    {
        Affiche(ref p_oTex);
    }

    public void TORRIVAN_Plasma(long tps, ref Texture2D p_oTex, uint a1, uint a2, uint a3)
    {
        offset = 0;

        for (int i = 0; i < SIZE; i++)
            for (int j = 0; j < SIZE; j++)
            {
                cos1 += a1;
                if (cos1 >= 256) cos1 = 0;
                cos2 += a2;
                if (cos2 >= 256) cos2 = 0;
                cos3 += a3;
                if (cos3 >= 256) cos3 = 0;

                int c = pcolor[cosinus[j + cos2] + cosinus[j + i] + cosinus[i + cos1] + cosinus[i + cos3]];
                Plot(j, i, c);
            }
        Affiche(ref p_oTex);
    }

    public void TORRIVAN_SquizzBuffer(long tps, int tp)
    {
        int a = 15;
        if (1 == tp)
        {
            for (int i = 0; i < SIZE; i++)
                for (int j = 0; j < SIZE; j++)
                    effect_buffer[j, i] = scrolling_buffer[j, i];
        }

        if (2 == tp)
        {
            double ampH = 5;
            for (int i = 0; i < SIZE; i++)
                for (double j = 0; j < SIZE; j++)
                {
                    int truc = (int)(j + Math.Sin(i * Math.PI * 2 / SIZE) * ampH);
                    if (truc < 0) truc = SIZE + truc;
                    scrolling_buffer[i, (int)j] = scrolling_buffer[i, truc % SIZE];
                }
        }

        if (4 == tp)
        {
            double air = 0;
            for (double angle = 6.28; angle > 0; angle -= (6.28 / 254))
            {
                air++;
                double decal = 64 + Math.Cos(angle) * 50;
                double decar = Math.Sin(angle);

                for (int i = 0; i < SIZE; i++)
                    effect_buffer[(int)decal, i] = scrolling_buffer[(int)air, i];
            }
        }

        if (8 == tp)
        {
            int anim = 0;
            a = 20;
            for (double angle = 6.28; angle > 0; angle -= (6.28 / 254))
            {
                double dxa = tps / 10000;
                double air = a + Math.Sin(angle + dxa) * a;

                for (int i = 0; i < SIZE; i++)
                    effect_buffer[anim, (int)((i + air) % SIZE)] = scrolling_buffer[anim, i];

                anim++;
            }
        }

        if (16 == tp)
        {
            double air = 0;
            for (double angle = 6.28; angle > 0; angle -= (6.28 / 254))
            {
                air++;
                double decal = 64 + Math.Cos(angle) * 50;
                double decar = a + Math.Sin(angle) * a;

                for (int i = 0; i < SIZE; i++)
                    effect_buffer[(int)decal, (int)((i + decar) % SIZE)] = scrolling_buffer[(int)air, i];
            }
        }
    }

    /// <summary>
    /// Creates three 256x256 dynamic colour textures and three effect instances, then zeroes each
    /// effect's output buffer and texture so the first frames start from zeroed pixels.
    /// </summary>
    public override void Start()
    {
        base.Start();
        CFramework.Overlay.Visible = true;

        // Plasma
        m_renderTexture1 = new Texture2D(CFramework.GraphicsDevice, SIZE, SIZE, 6, ResourceUsage.Dynamic, SurfaceFormat.Color, ResourceManagementMode.Manual);
        // Effect 1
        m_renderTexture2 = new Texture2D(CFramework.GraphicsDevice, SIZE, SIZE, 6, ResourceUsage.Dynamic, SurfaceFormat.Color, ResourceManagementMode.Manual);
        // Scene et snowing
        m_renderTexture3 = new Texture2D(CFramework.GraphicsDevice, SIZE, SIZE, 6, ResourceUsage.Dynamic, SurfaceFormat.Color, ResourceManagementMode.Manual);

        m_TORRIVAN_2DEffect1 = new TORRIVAN_2DEffect(CFramework.Graphics.GraphicsDevice, CGfxHelper.ContentManager);
        m_TORRIVAN_2DEffect2 = new TORRIVAN_2DEffect(CFramework.GraphicsDevice, CGfxHelper.ContentManager);
        m_TORRIVAN_2DEffect3 = new TORRIVAN_2DEffect(CFramework.GraphicsDevice, CGfxHelper.ContentManager);

        m_TORRIVAN_2DEffect1.Clear(ref m_renderTexture1);
        m_TORRIVAN_2DEffect2.Clear(ref m_renderTexture2);
        m_TORRIVAN_2DEffect3.Clear(ref m_renderTexture3);

        // Sets DrawOrder to one less than the overlay's, tying this scene's draw position to it.
        if(null != CFramework.Overlay)
            DrawOrder = CFramework.Overlay.DrawOrder - 1;
    }

    /// <summary>
    /// Drops the effect instances; Update must not run again until Start recreates them, since it
    /// calls into them.
    /// </summary>
    public override void Stop()
    {
        base.Stop();
        m_TORRIVAN_2DEffect1 = null;
        m_TORRIVAN_2DEffect2 = null;
        m_TORRIVAN_2DEffect3 = null;
    }

    /// <summary>
    /// Clears the colour stage to opaque black and runs a vertical then a horizontal blur pass over
    /// it. It then draws three quads in order: the plasma texture and the gradient over the area
    /// between the bars, and the scroller texture stretched across a full-width band from y = 400
    /// to y = 600.
    /// </summary>
    public override void Render()
    {
        CFramework.Overlay.Visible = true;
        CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);
        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Color(0, 0, 0, 255), 1.0f, 0);
        CFramework.PostProcess.EndRenderStage();
        CFramework.PostProcess.Begin();
        CFramework.PostProcess.BlurAmount = 2;
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_V);
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_H);
        CFramework.PostProcess.End();

        // The plasma fills the space between the bars, under the gradient and the scroller.
        CGfxHelper.DrawQuad(m_renderTexture2, new Vector2(0, COverlay.BAR_HEIGHT), new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight - 2 * COverlay.BAR_HEIGHT), Color.White);
        Color color0 = new Color(0, 0, 0, 255);
        Color color1 = new Color(197, 246, 100, 200);
        CGfxHelper.DrawQuad(new Vector2(0, COverlay.BAR_HEIGHT), new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight - 2 * COverlay.BAR_HEIGHT), color0, color1, color0, color1);
        CGfxHelper.DrawQuad(m_renderTexture1, new Vector2(0, 400), new Vector2(CFramework.ScreenWidth, 200), Color.White);

        base.Render();
    }

    public override void Update(float time)
    {
        // Regenerates the plasma first with per-pixel phase steps 3, 4 and 5, then advances the
        // scroller one column using mode 16, glyphs 16 pixels wide and 24 high; mode 16 doesn't
        // read the time value.
        m_TORRIVAN_2DEffect2.TORRIVAN_Plasma((long)(time), ref m_renderTexture2, 3, 4, 5);
        // Only lowercase letters, '.', the apostrophe and characters below 'a' map to columns
        // inside the 640-wide font strip: with w = 16 the largest glyph start is 39 * 16 = 624,
        // and offset adds at most 15, giving 639.
        m_TORRIVAN_2DEffect1.TORRIVAN_Scrolling((long)(time), ref m_renderTexture1, 16, " a little scrolltext to add on top of the plasma stuff,, the colors can be changed just look at the code....... let's wrap....", 16, 24);

        base.Update(time);
    }



    #region TORRIVAN_2DEffect
    /// <summary>
    /// Keeps a CPU copy of a texture's pixels indexed as [x, y], so font pixels can be read without
    /// reading the texture again.
    /// </summary>
    private class TORRIVAN_2dTexture
    {
        private Texture2D m_tex;
        int[,] array;
        int[] array_alpha;

        public Texture2D texture
        {
            get { return m_tex; }
            // Assigning reads all pixels once with GetData and transposes the row-major data into
            // array[x, y]; later changes to the texture are not seen until it is assigned again.
            set
            {
                m_tex = value;
                array = new int[m_tex.Width, m_tex.Height];
                array_alpha = new int[m_tex.Width * m_tex.Height];
                m_tex.GetData<int>(array_alpha);
                uint c = 0;
                for (uint i = 0; i < m_tex.Height; i++)
                    for (uint j = 0; j < m_tex.Width; j++)
                    {
                        array[j, i] = array_alpha[c];
                        c++;
                    }
            }
        }

        /// <summary>
        /// x must be below the texture width and y below its height, or the array index throws.
        /// </summary>
        public int GetPixel(int x, int y)
        {
            return array[x,y];
        }
    }

    /// <summary>
    /// Owns the CPU pixel buffers for one animated 256x256 texture; TORRIVAN_Scrolling,
    /// TORRIVAN_TVSnow and TORRIVAN_Plasma fill effect_buffer and end with Affiche, which uploads
    /// it.
    /// </summary>
    private class TORRIVAN_2DEffect
    {
        const int SIZE = 256;
        public ContentManager content;
        public GraphicsDevice device;
        Texture2D tt;

        int text_idx, h, b, e, f, glyph, sx, sy;
        /// <summary>
        /// Column within the current glyph for the scroller; both plasma methods also reset it to
        /// 0, so one instance should not run a plasma and the scroller together.
        /// </summary>
        uint offset;
        /// <summary>
        /// Phase counters kept between calls, so the plasma pattern moves from frame to frame.
        /// </summary>
        private uint cos1, cos2, cos3;
        char col;
        public uint[] palette = new uint[256];
        private System.Random rr = new System.Random(Environment.TickCount);
        private TORRIVAN_2dTexture bmp;
        private TORRIVAN_2dTexture bmp_img;
        private int[,] scrolling_buffer = new int[SIZE, SIZE];
        private int[,] effect_buffer = new int[SIZE, SIZE];
        private int[] data_buffer = new int[SIZE * SIZE];

        /// <summary>
        /// A 640x24 strip of font pixels copied from the font texture; glyph n starts at column n *
        /// w.
        /// </summary>
        private int[,] fnt_buffer = new int[640, 24];
        private int a = 1;
        private int[] sinc = new int[1800];
        /// <summary>
        /// Random grey levels 0..254 used by TORRIVAN_TVSnow.
        /// </summary>
        private int[] rnd_gcolor = new int[65536];
        /// <summary>
        /// Values 0..64; the 641 entries let sums of two coordinates or phases up to 640 index it.
        /// </summary>
        private uint[] cosinus = new uint[641];
        private int[] pcolor = new int[256];
        private uint[] screen = new uint[SIZE * SIZE];


        /// <summary>
        /// Loads the font texture through the content manager and copies its top-left 640x24 pixels
        /// into fnt_buffer, so the asset must exist and be at least that large; also fills the
        /// lookup tables.
        /// </summary>
        public TORRIVAN_2DEffect(GraphicsDevice p_oDevice, ContentManager p_oContent)
        {

            content = p_oContent;
            bmp = new TORRIVAN_2dTexture();
            bmp_img = new TORRIVAN_2dTexture();

            device = p_oDevice;
            bmp.texture = new Texture2D(device, SIZE, SIZE, 6, ResourceUsage.Dynamic, SurfaceFormat.Color, ResourceManagementMode.Manual);
            bmp_img.texture = content.Load<Texture2D>("Content\\textures\\FNT2");

            // init_cosinus fills the table first, then the loop below overwrites every entry
            // up to 640 with the 256-period table that the plasma actually reads.
            init_plasma_pal();
            // Initialisation
            init_cosinus();

            cos1 = cos2 = cos3 = 0;
            PreSin();

            int i;
            // rr is seeded from Environment.TickCount, so instances created within the same tick
            // get the same noise table.
            for (i = 0; i < 65536; i++) { rnd_gcolor[i] = rr.Next(255); }
            // Period 256 with values 0..64: i = 0 gives 64 and i = 128 gives 0.
            for (i = 0; i <= 640; i++) { cosinus[i] = (uint)(Math.Cos(6.28 * i / 256.0) * 32.0 + 32.0); }

            // tableau de couleurs init
            for (i = 0; i < 64; ++i) pcolor[i] = RGB(i, 0, 0);
            // The bands are red 0..63, green 64..127, blue 128..195, then green 196..255 with blue
            // 0..59, so every channel stays within one byte.
            for (; i < 128; ++i) pcolor[i] = RGB(0, i, 0);
            for (; i < 196; ++i) pcolor[i] = RGB(0, 0, i);
            for (; i < 256; ++i) pcolor[i] = RGB(0, i, i - 196);


            // fonte
            int j;
            // Reads through GetPixel in [x, y] order so fnt_buffer[x, y] matches the font image.
            for (i = 0; i < 24; i++)
                for (j = 0; j < 640; j++)
                    fnt_buffer[j, i] = bmp_img.GetPixel(j, i);

            for (int k = 0; k < SIZE; k++)
                for (int l = 0; l < SIZE; l++)
                    scrolling_buffer[l, k] = 0;
        }



        // en attendant mieux, on se serre la ceinture - SDL - RGB2HEX
        private int RGB(int R, int G, int B)
        {
            // Packs R into the low byte, G into the next and B into the third, leaving the top
            // byte 0; inputs above 255 would spill into the next channel. Example: RGB(1, 2, 3) =
            // 3 * 65536 + 2 * 256 + 1 = 197121.
            return B * 256 * 256 + G * 256 + R;
        }

        // init des couleurs du plasma
        void init_plasma_pal()
        {
            // Same four bands as pcolor, except the last band keeps green at 0 and ramps blue
            // 0..59.
            int i = 0;
            for (i = 0; i < 64; i++) { palette[i] = (uint)RGB(i, 0, 0); }
            for (i = 64; i < 128; i++) { palette[i] = (uint)RGB(0, i, 0); }
            for (i = 128; i < 196; i++) { palette[i] = (uint)RGB(0, 0, i); }
            for (i = 196; i < 256; i++) { palette[i] = (uint)RGB(0, 0, i - 196); }
        }

        // initialisation tableau
        void init_cosinus()
        {
            for (int i = 0; i < 640; i++)
            {
                // The cast wraps only Math.Cos, so entries where the cosine lies strictly between
                // -1 and 1 become 32 before the constructor overwrites the table.
                cosinus[i] = (uint)(Math.Cos(MathHelper.TwoPi * i / 320f)) * 32 + 32;
            }
        }

        /// <summary>
        /// Advances each phase once per call by 3, 4 and 5, resetting at the texture width, and
        /// writes the raw four-term sums straight to the texture without pcolor or effect_buffer.
        /// Because j + cos2 can reach 2 * width - 2, the texture side must be at most 321 to stay
        /// within the table.
        /// </summary>
        public void Plasma(ref Texture2D p_oTex)
        {

            uint[] _c = new uint[p_oTex.Width * p_oTex.Height];

            Random _rnd = new Random();
            int nb = 0;

            for (int i = 0; i < p_oTex.Height; i++)
                for (int j = 0; j < p_oTex.Width; j++)
                {
                    int c = _rnd.Next() % 255;
                    _c[nb] = (uint)RGB(c, c, c);
                    nb++;
                }

            float a = (float)p_oTex.Width;
            offset = 0;

            cos1 += 3;
            if (cos1 >= (uint)a) cos1 = 0;
            cos2 += 4;
            if (cos2 >= (uint)a) cos2 = 0;
            cos3 += 5;
            if (cos3 >= (uint)a) cos3 = 0;

            for (int i = 0; i < p_oTex.Height; i++)
                for (int j = 0; j < p_oTex.Width; j++)
                    _c[offset++] = cosinus[j + cos2] + cosinus[j + i] + cosinus[(i + cos1)] + cosinus[i + cos3];

            p_oTex.SetData<uint>(_c);
        
        
        }
        /// <summary>
        /// Advances the scroller one pixel column per call; when offset wraps to 0 the next
        /// character is chosen. The first wrap moves text_idx from 0 to 1, so index 0 is reached
        /// only after a full pass, and until then sx = 0 feeds glyph 0.
        /// </summary>
        public void TORRIVAN_Scrolling(long tps, ref Texture2D p_oTex, int p_nMode, string p_sText, uint w, uint h)
        {
            offset++;
            offset %= w;
            if (offset == 0)
            {
                text_idx++;
                // An empty p_sText throws DivideByZeroException here.
                text_idx %= p_sText.Length;
                glyph = p_sText[text_idx];
                // The glyph index comes from the distance to 'a'; with w = 16, 'c' gives glyph = 2 and
                // sx = 32. Anything below 'a', such as a space, uses glyph 37.
                glyph -= 97;

                if (glyph >= 0)
                {
                    sy = 0;
                    sx = (int)(glyph * w);
                }
                else
                {
                    sy = 0;
                    sx = (int)(37 * w);
                }

                // These override the range rule: '.' uses glyph 36 and the apostrophe glyph 39,
                // though both are below 'a' and would otherwise get 37.
                if (p_sText[text_idx] == '.') sx = (int)(36 * w);
                if (p_sText[text_idx] == '\'') sx = (int)(39 * w);


            }
            // Ascending x reads each x + 1 before it is overwritten, so every row moves one column
            // left and column 255 is left to be refilled.
            for (int x = 0; x < (SIZE-1); x++)
                for (int y = 0; y < SIZE; y++)
                    scrolling_buffer[x, y] = scrolling_buffer[x + 1, y];

            // With h = 24, decH = 128 - 12 = 116, so rows 116..139 receive the font column; h must
            // not exceed the 24-row font strip.
            int decH = (int)(SIZE/2 - h / 2);

            for (int yf = 0; yf < (int)h; yf++)
                scrolling_buffer[SIZE-1, yf + decH] = fnt_buffer[offset + sx, yf];

            // Squizz buffer
            TORRIVAN_SquizzBuffer(tps, p_nMode);

            // display result
            // The array.SetData fonction capricious on Texture2D, then needs this :(
            for (int i = 0; i < SIZE; i++)
                for (int j = 0; j < SIZE; j++) Plot(j, i, effect_buffer[j, i]);

            // Uploads after the warp, so the texture shows effect_buffer as the selected mode left
            // it.
            Affiche(ref p_oTex);
        }

        private void PreSin()
        {
            // Sines of whole degrees 0..1799, five full turns, scaled to -1024..1024.
            for (int i = 0; i < 1800; i++) sinc[i] = (int)(Math.Sin(3.1416 * i / 180) * 1024.0);
        }

        public void Plot(int x, int y, int color)
        {
            effect_buffer[x, y] = color;
        }

        /// <summary>
        /// Flattens effect_buffer[x, y] row by row (y outer, x inner) to match SetData's row-major
        /// layout; c runs 0..65535.
        /// </summary>
        public void Affiche(ref Texture2D p_oTex)
        {
            int c = 0;
            for (int i = 0; i < SIZE; i++)
                for (int j = 0; j < SIZE; j++)
                {
                    data_buffer[c] = effect_buffer[j, i];
                    c++;
                }
            p_oTex.SetData(data_buffer);
        }

        /// <summary>
        /// Zeroes effect_buffer and data_buffer together and uploads the zeros, so a later warp
        /// that writes only some columns leaves the rest at 0.
        /// </summary>
        public void Clear(ref Texture2D p_oTex)
        {
            int c = 0;
            for (int i = 0; i < SIZE; i++)
                for (int j = 0; j < SIZE; j++)
                {
                    data_buffer[c] = 0;
                    effect_buffer[j, i] = 0;
                    c++;
                }
            p_oTex.SetData(data_buffer);
        }

        /// <summary>
        /// The field a steps once per pixel, by +1 when tps is even and by -3 when odd. Casting a
        /// negative a to uint adds 2^32, a multiple of 65536, so for non-negative tps the index
        /// equals (tps + a) mod 65536.
        /// </summary>
        public void TORRIVAN_TVSnow(long tps, ref Texture2D p_oTex)
        {
            for (int i = 0; i < SIZE; i++)
                for (int j = 0; j < SIZE;  j++)
                {
                    if ((tps % 2) == 0) a++;
                    else a -= 3;

                    int color = rnd_gcolor[(int)((tps + (uint)a) % 65536)];
                    Plot(j, i, (RGB(color, color, color)));
                }
            Affiche(ref p_oTex);
        }

        /// <summary>
        /// The phases step once per pixel and reset to 0 when they reach 256. With a1 = 3, cos1
        /// cycles through 86 values and 65536 mod 86 = 4, so each frame starts four steps further
        /// on. With a2 = 4 the cycle is 64 values and 65536 mod 64 = 0, so cos2 restarts at the
        /// same phase every frame.
        /// </summary>
        public void TORRIVAN_Plasma(long tps, ref Texture2D p_oTex, uint a1, uint a2, uint a3)
        {
            offset = 0;

            for (int i = 0; i < SIZE; i++)
                for (int j = 0; j < SIZE; j++)
                {
                    cos1 += a1;
                    if (cos1 >= 256) cos1 = 0;
                    cos2 += a2;
                    if (cos2 >= 256) cos2 = 0;
                    cos3 += a3;
                    if (cos3 >= 256) cos3 = 0;

                    // Four table values of 0..64 add up to 0..256 and are used as the colour
                    // index; a sum of 256 takes the last entry.
                    int c = pcolor[Math.Min(cosinus[j + cos2] + cosinus[j + i] + cosinus[i + cos1] + cosinus[i + cos3], 255u)];
                    Plot(j, i, c);
                }
            Affiche(ref p_oTex);
        }

        /// <summary>
        /// tp is tested for the exact values 1, 2, 4, 8 and 16, so any other value, including 3,
        /// leaves both buffers unchanged. The local a = 15 hides the field, so mode 16 uses 15 and
        /// mode 8 changes only the local copy.
        /// </summary>
        public void TORRIVAN_SquizzBuffer(long tps, int tp)
        {
            int a = 15;
            if (1 == tp)
            {
                for (int i = 0; i < SIZE; i++)
                    for (int j = 0; j < SIZE; j++)
                        effect_buffer[j, i] = scrolling_buffer[j, i];
            }

            // Shifts each column of scrolling_buffer vertically in place by up to 5 rows, the
            // amount following one sine period across the 256 columns and wrapping at 256. Nothing
            // is written to effect_buffer, so the upload shows what it already held.
            if (2 == tp)
            {
                double ampH = 5;
                for (int i = 0; i < SIZE; i++)
                    for (double j = 0; j < SIZE; j++)
                    {
                        int truc = (int)(j + Math.Sin(i * Math.PI * 2 / SIZE) * ampH);
                        if (truc < 0) truc = SIZE + truc;
                        scrolling_buffer[i, (int)j] = scrolling_buffer[i, truc % SIZE];
                    }
            }

            // Maps about 254 source columns, one per angle step from 3.14 towards 0, onto target
            // columns 64 + 50 cos(angle), which run from 14 to 114. Several sources land on one
            // target and the last written wins, compressing the text.
            if (4 == tp)
            {
                double air = 0;
                double inc = 3.14;
                for (double angle = inc; angle > 0; angle -= (inc / 254))
                {
                    air++;
                    double decal = 64 + Math.Cos(angle) * 50;
                    double decar = Math.Sin(angle);

                    for (int i = 0; i < SIZE; i++)
                        effect_buffer[(int)decal, i] = scrolling_buffer[(int)air, i];
                }
            }

            // Keeps each column in place but rotates it down by 20 + 20 sin(angle + dxa) rows,
            // between 0 and 40, wrapping at 256. tps / 10000 is integer division before the
            // conversion to double, so dxa changes only every 10000 units; tps = 25000 gives dxa =
            // 2.
            if (8 == tp)
            {
                int anim = 0;
                a = 20;
                double inc = 3.14;
                for (double angle = inc; angle > 0; angle -= (inc / 254))
                {
                    double dxa = tps / 10000;
                    double air = a + Math.Sin(angle + dxa) * a;

                    for (int i = 0; i < SIZE; i++)
                        effect_buffer[anim, (int)((i + air) % SIZE)] = scrolling_buffer[anim, i];

                    anim++;
                }
            }

            // Combines mode 4's column mapping with a downward rotation of 15 + 15 sin(angle)
            // rows. With angle in (0, 3.14] that is 15..30 rows, largest for target columns near
            // 64.
            if (16 == tp)
            {
                double air = 0;
                double inc = 3.14;
                for (double angle = inc; angle > 0; angle -= (inc / 254))
                {
                    air++;
                    double decal = 64 + Math.Cos(angle) * 50;
                    double decar = a + Math.Sin(angle) * a;

                    for (int i = 0; i < SIZE; i++)
                        effect_buffer[(int)decal, (int)((i + decar) % SIZE)] = scrolling_buffer[(int)air, i];
                }
            }
        }
    }

    #endregion
}
