/*
 * Declares three vertex layouts and a scene in which sprite bugs wander over a white screen
 * beneath a logo and a countdown digit. Each vertex struct stores its colour as a Vector4 and
 * converts it through CGfxHelper.RGBA. The VertexElements offsets in each struct follow its field
 * order: position, then colour, then normal and/or texture coordinate. CBugsScene loads its
 * textures in the constructor and creates a fresh bug list in Start. Update spawns bugs at a
 * shrinking interval up to MAX_BUGS and moves each bug; Render draws the bugs first, then the logo
 * and the counter. Bugs use the scene's static list and texture to steer and to size themselves.
 */
using System;
using Demo360;
using MercuryParticleEngine;
using MercuryParticleEngine.Modifiers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DataDrivenGameFW;

/// <summary>
/// Position, colour and normal. The field order must match the VertexElements offsets 0, 12 and 28
/// bytes, which give a 40-byte stride.
/// </summary>
[Serializable()]
public struct VertexPosColorNormal
{
    public VertexPosColorNormal(Vector3 position, Vector4 color, Vector3 normal)
    {
        m_Pos = position;
        m_Color = color;
        m_Normal = normal;
    }

    public static bool operator !=(VertexPosColorNormal left, VertexPosColorNormal right)
    {
        return !(left == right);
    }

    public static bool operator ==(VertexPosColorNormal left, VertexPosColorNormal right)
    {
        // Compares the stored Vector4 colour directly, not the Color produced by the property.
        return left.m_Pos == right.m_Pos && left.m_Color == right.m_Color && left.m_Normal == right.m_Normal;
    }

    public override bool Equals(object obj)
    {
        return this == (VertexPosColorNormal)obj;
    }

    public Vector3 Position
    {
        get { return m_Pos; }
        set { m_Pos = value; }
    }

    public Color Color
    {
        // Converted by CGfxHelper.RGBA on every get and set, since the field holds a Vector4.
        get { return CGfxHelper.RGBA(m_Color); }
        set { m_Color = CGfxHelper.RGBA(value); }
    }

    public Vector3 Normal
    {
        get {return m_Normal;}
        set {m_Normal = value;}
    }

    private Vector3 m_Pos;
    private Vector4 m_Color;
    private Vector3 m_Normal;

    /// <summary>
    /// 3 + 4 + 3 floats = 40 bytes, the size of one vertex; it must agree with the last offset in
    /// VertexElements plus that element's size.
    /// </summary>
    public static int SizeInBytes
    { get { return sizeof(float) * 3 + sizeof(float) * 4 + sizeof(float) * 3; } }
    public static  readonly VertexElement[] VertexElements =
        new VertexElement[]{
                new VertexElement( 0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0 ),
                new VertexElement( 0, sizeof(float)*3, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Color, 0 ),
                new VertexElement( 0, sizeof(float)*3 + sizeof(float)*4, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0 ),};

    public override int GetHashCode()
    {
        return m_Pos.GetHashCode() | m_Normal.GetHashCode() | m_Color.GetHashCode();
    }

    public override string ToString()
    {
        // Prints only the position, not the colour or the normal.
        return string.Format("{0},{1},{2}", m_Pos.X, m_Pos.Y, m_Pos.Z);
    }
}


/// <summary>
/// Position, colour and a two-float texture coordinate at offset 28, for 36 bytes per vertex. Its
/// fields are public, so code can write the Vector4 colour directly and skip the RGBA conversion.
/// </summary>
[Serializable()]
public struct VertexPosColorTex
{
    public VertexPosColorTex(Vector3 position, Vector4 color, Vector2 tex)
    {
        m_Pos=position;
        m_Color=color;
        m_Tex = tex;
    }

    public static bool operator !=(VertexPosColorTex left, VertexPosColorTex right)
    {
        return !(left == right);
    }

    public static bool operator ==(VertexPosColorTex left, VertexPosColorTex right)
    {
        return left.m_Pos == right.m_Pos && left.m_Color == right.m_Color && left.m_Tex == right.m_Tex;
    }

    public override bool Equals(object obj)
    {
        return this == (VertexPosColorTex)obj;
    }

    public Vector3 Position
    {
        get {return m_Pos;}
        set {m_Pos=value;}
    }

    public Color Color
    {
        get {return CGfxHelper.RGBA(m_Color);}
        set { m_Color = CGfxHelper.RGBA(value);}
    }

    public Vector2 Tex
    {
        get {return m_Tex;}
        set {m_Tex=value;}
    }

    public Vector3 m_Pos;
    public Vector4 m_Color;
    public Vector2 m_Tex;

    public static int SizeInBytes
    { get { return sizeof(float) * 3 + sizeof(float) * 4  + sizeof(float) * 2; } }
    public static  readonly VertexElement[] VertexElements =
        new VertexElement[]{
                new VertexElement( 0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0 ),
                new VertexElement( 0, sizeof(float)*3, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Color, 0 ),
                new VertexElement( 0, sizeof(float)*3 + sizeof(float)*4, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0 ), };

    public override int GetHashCode()
    {
        return m_Pos.GetHashCode() | m_Tex.GetHashCode() | m_Color.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("{0},{1},{2}", m_Pos.X, m_Pos.Y, m_Pos.Z);
    }
}


/// <summary>
/// Adds a texture coordinate after the normal at offset 40, for 48 bytes per vertex.
/// </summary>
[Serializable()]
public struct VertexPosColorNormalTex
{
    public VertexPosColorNormalTex(Vector3 position, Vector4 color, Vector3 normal, Vector2 tex)
    {
        m_Pos = position;
        m_Color = color;
        m_Normal = normal;
        m_Tex = tex;
    }

    public static bool operator !=(VertexPosColorNormalTex left, VertexPosColorNormalTex right)
    {
        return !(left.GetHashCode() == right.GetHashCode());
    }

    public static bool operator ==(VertexPosColorNormalTex left, VertexPosColorNormalTex right)
    {
        return left.GetHashCode() == right.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        return this == (VertexPosColorNormalTex)obj;
    }

    public Vector3 Position
    {
        get { return m_Pos; }
        set { m_Pos = value; }
    }

    public Color Color
    {
        get { return CGfxHelper.RGBA(m_Color); }
        set { m_Color = CGfxHelper.RGBA(value); }
    }

    public Vector3 Normal
    {
        get { return m_Normal; }
        set { m_Normal = value; }
    }

    public Vector2 UV
    {
        get { return m_Tex; }
        set { m_Tex = value; }
    }

    private Vector3 m_Pos;
    private Vector4 m_Color;
    private Vector3 m_Normal;
    private Vector2 m_Tex;

    public static int SizeInBytes
    { get { return sizeof(float) * 3 + sizeof(float) * 4 + sizeof(float) * 3 + sizeof(float) * 2; } }
    public static  readonly VertexElement[] VertexElements =
        new VertexElement[]{
                new VertexElement( 0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0 ),
                new VertexElement( 0, sizeof(float)*3, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Color, 0 ),
                new VertexElement( 0, sizeof(float)*3 + sizeof(float)*4, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0 ),
                new VertexElement( 0, sizeof(float)*3 + sizeof(float)*4 + sizeof(float)*3, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0 ),};

    public override int GetHashCode()
    {
        return m_Pos.GetHashCode() | m_Normal.GetHashCode() | m_Color.GetHashCode() | m_Tex.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("{0},{1},{2}", m_Pos.X, m_Pos.Y, m_Pos.Z);
    }
}


/// <summary>
/// Bugs fade in, crawl across the screen and steer away from each other and from a fixed point,
/// while a digit counts down from 5 to 0.
/// </summary>
public class CBugsScene : CScene
{
  /// <summary>
  /// Spawning stops once the list holds this many bugs. The shown code never removes a bug; one
  /// that leaves the screen is teleported instead, so the count stays at 16.
  /// </summary>
  public const int MAX_BUGS = 16;
  /// <summary>
  /// Scaled by each bug's size when moving, so larger bugs travel faster.
  /// </summary>
  public const float BUG_SPEED = 1;
  /// <summary>
  /// Both the alpha gained per second and the fade-in threshold, so a bug takes about one second to
  /// fade in before it starts steering.
  /// </summary>
  public const float BUG_ALPHA_SPEED = 128;

  Texture2D m_LogoTexture;
  Texture2D m_RebootTexture;
  Texture2D[] m_Numbers;
  /// <summary>
  /// Seconds counted only while no scene transition is running; Render turns it into the digit
  /// shown.
  /// </summary>
  float m_fCountDown;

  float m_fSpawnTime;
  /// <summary>
  /// Starts at 0.5 s and shrinks by 0.03 s after each spawn while it is still above 0.1 s.
  /// </summary>
  float m_fTimeBetweenSpawn;

  /// <summary>
  /// Static so that every Bug can scan all the others for collisions; each Start replaces it with
  /// an empty list.
  /// </summary>
  public static System.Collections.ArrayList m_BugList;
  public static Texture2D m_BugTexture;
  /// <summary>
  /// The scene that loaded m_BugTexture last; only it releases it.
  /// </summary>
  static CBugsScene m_BugTextureOwner;

  /// <summary>
  /// Digit textures are loaded from files named 0 to 5 into matching indices, so m_Numbers[n] shows
  /// n.
  /// </summary>
  public CBugsScene()
  {
    m_BugTexture = m_ContentManager.Load<Texture2D>(@"media\textures\bug_scene\bug");
    m_BugTextureOwner = this;
    m_LogoTexture = m_ContentManager.Load<Texture2D>(@"media\textures\bug_scene\logo");
    m_RebootTexture = m_ContentManager.Load<Texture2D>(@"media\textures\bug_scene\reboot");
    m_Numbers = new Texture2D[6];
    for (int i = 0; i < 6; i++)
    {
        m_Numbers[i] = m_ContentManager.Load<Texture2D>(@"media\textures\bug_scene\" + i);
    }
  }

  ~CBugsScene()
  {
    // Ensure textures are freed before content manager are freed
    if (m_BugTextureOwner == this)
    {
        m_BugTexture.Dispose();
    }
    m_LogoTexture.Dispose();
    m_RebootTexture.Dispose();
  }

  public override void Start()
  {
    base.Start();
    m_BugList = new System.Collections.ArrayList();
    m_fCountDown = 0.0f;
    m_fSpawnTime = 0.0f;
    m_fTimeBetweenSpawn = 0.5f;
    CFramework.SceneManager.MusicSync = false;
  }

  public override void Stop()
  {
    base.Stop();
  }

  public override void Render()
  {
  // Runs on every frame while this scene is active, which keeps the music stopped and the overlay
  // hidden.
  if (CFramework.SceneManager.ActiveScene == this)
    {
      CFramework.StopMusic();
      CFramework.Overlay.Visible = false;
    }
    // Clear
    CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Color(255,255,255,255), 1.0f, 0);
    CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
    CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
    CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

    // Start drawing
    DrawBugs();

    // bug war logo
    CGfxHelper.DrawQuad(m_LogoTexture, new Vector2(0.5f*(CFramework.ScreenWidth - m_LogoTexture.Width), 100.0f), new Vector2(m_LogoTexture.Width, m_LogoTexture.Height), Color.White);

    // reboot and number
    Vector2 RebootPos = new Vector2(0.5f*(CFramework.ScreenWidth - 2.0f*m_RebootTexture.Width), CFramework.ScreenHeight - 150);
    CGfxHelper.DrawQuad(m_RebootTexture, new Vector2(0.5f*(CFramework.ScreenWidth - m_RebootTexture.Width*2.0f), CFramework.ScreenHeight - 150), new Vector2(m_RebootTexture.Width*2.0f, m_RebootTexture.Height*2.0f), Color.White);
    // Clamps the elapsed seconds to 5, then subtracts from 5 to count down. Example: 0.4 s gives
    // index 5, 2.7 s gives 5-2 = 3, and anything from 5 s onward gives index 0.
    int num = (int)m_fCountDown;
    if (num>5)
    {
        num = 5;
    }
    num = 5-num;
    // Positioned relative to the reboot image, which is drawn at double size: 60% across its width
    // plus 17 pixels, and 24 pixels down.
    CGfxHelper.DrawQuad(m_Numbers[num], RebootPos + new Vector2(m_RebootTexture.Width*2.0f * 0.6f + 17, 24.0f), new Vector2(m_Numbers[num].Width, m_Numbers[num].Height), Color.White);
    base.Render();
  }

  private void DrawBugs()
  {
      CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;
      foreach (Bug bug in m_BugList)
      {
          bug.Render();
      }
  }
    public override void Update(float time)
    {
        if (!CFramework.SceneManager.IsTransitioning())
        {
            m_fCountDown += time;
        }
        m_fSpawnTime += time;

        // At most one spawn per Update, and only when the list is below MAX_BUGS and the spawn
        // timer has passed the interval. The timer keeps running even once the cap is reached.
        if (m_BugList.Count < MAX_BUGS)
        {
            if (m_fSpawnTime > m_fTimeBetweenSpawn)
            {
                m_BugList.Add(new Bug());
                m_fSpawnTime = 0;
                if (m_fTimeBetweenSpawn > 0.1f)
                {
                        m_fTimeBetweenSpawn = m_fTimeBetweenSpawn - 0.03f;
                }
            }
        }

        UpdateBugs(time);
        base.Update(time);
    }

    private void UpdateBugs(float time)
    {
        foreach (Bug bug in m_BugList)
        {
            bug.Update(time);
        }
    }

    /// <summary>
    /// One sprite with its own position, heading, size and alpha; it reads the static list and
    /// texture of CBugsScene.
    /// </summary>
    class Bug
    {
        static int m_BugNum = 0;
        float m_fSize;
        float m_fAlpha;
        float m_fAngle;
        Vector2 m_Pos;
        int m_DoCollision;

        public Bug()
        {
            Teleport();
            m_BugNum++;
            m_DoCollision = m_BugNum;
        }

        public void Render()
        {
            // Alpha is truncated to a byte. It stops rising once it reaches 128, so a fully
            // faded-in bug draws at roughly half opacity.
            CGfxHelper.DrawQuad(m_BugTexture, m_Pos, new Vector2(m_fSize, m_fSize), m_fAngle, new Color(255, 255, 255, (byte)m_fAlpha));
        }

        public void Update(float time)
        {
            // Moves along Vector2.UnitY rotated by the heading, scaled by size and elapsed time.
            m_Pos += BUG_SPEED * m_fSize * CMath.Rotate(Vector2.UnitY, m_fAngle) * time;

            // While fading in, a bug only moves straight ahead; steering starts once alpha reaches
            // 128.
            if (m_fAlpha < BUG_ALPHA_SPEED)
            {
                m_fAlpha += BUG_ALPHA_SPEED * time;
            }
            else
            {
                m_DoCollision+=1;
                // test for collision
                foreach (Bug otherBug in CBugsScene.m_BugList)
                {
                    // Reference comparison, since Bug defines no equality operators.
                    if (otherBug != this)
                    {
                        Vector2 dir = m_Pos - otherBug.m_Pos;
                        float distance = dir.Length();
                        // Two bugs overlap when their centres are closer than the sum of their
                        // sizes. dir points away from the other bug, and the heading is blended
                        // toward that direction with weight 0.5.
                        if (distance < m_fSize + otherBug.m_fSize)
                        {
                            dir = Vector2.Normalize(dir);
                            float angle = (float)System.Math.Atan2(dir.X, dir.Y);
                            m_fAngle = CMath.BlendTwoAngles(m_fAngle, angle, 0.5f, time);
                        }
                    }
                }
                // Offset from the fixed point (half the width, 30% of the height). Within 250
                // pixels of it, the bug turns away from it in the same way as from another bug.
                Vector2 center = m_Pos - new Vector2(CFramework.ScreenWidth*0.5f, CFramework.ScreenHeight*0.3f);
                float center_distance = center.Length();
                if (center_distance<250.0f)
                {
                    center = Vector2.Normalize(center);
                    float angle = (float)System.Math.Atan2(center.X, center.Y);
                    m_fAngle = CMath.BlendTwoAngles(m_fAngle, angle, 0.5f, time);
                }
                
            }
            // Once a bug is farther off screen than its own size, Teleport respawns it, which also
            // resets alpha so it fades in again.
            if (m_Pos.X < -m_fSize || m_Pos.X > CFramework.ScreenWidth + m_fSize ||
                m_Pos.Y < -m_fSize || m_Pos.Y > CFramework.ScreenHeight + m_fSize)
            {
                Teleport();
            }
        }

        public void Teleport()
        {
            int margin_x = CFramework.ScreenWidth / 4;
            int margin_y = CFramework.ScreenHeight / 4;

            m_fAlpha = 0.0f;
            m_fAngle = (float)CFramework.Random.NextDouble() * CMath.PI * 2;
            // Size is 0.5 to 1.5 times the bug texture's width.
            m_fSize = (0.5f + (float)CFramework.Random.NextDouble()) * CBugsScene.m_BugTexture.Width;
            // x lies between a quarter and three quarters of the width, and y is 0.2*height plus a
            // value between height/4 and 3*height/4. Example for 1280x720: x from 320 up to 960,
            // and y from 144+180 = 324 up to 144+540 = 684.
            m_Pos =  new Vector2((float)CFramework.Random.Next(margin_x, CFramework.ScreenWidth - margin_x),
                (float)CFramework.ScreenHeight*0.2f + (float)CFramework.Random.Next(margin_y, CFramework.ScreenHeight - margin_y)
                );
        }
    }
}
