/*
 * Draws a scrolling, two-row grid of spinning 3D handhelds, blurs it through the post-process
 * chain, and then draws a large handheld that swings open toward the camera with a 2D game
 * rendered onto its lid screen. On later runs the game instead fills the screen inside a frame
 * texture. The constructor loads models and the shader into static fields. Start chooses the level
 * and builds the screen quad, Update builds the grid matrices and Render draws them. The nested
 * CBigGameboy draws the lid and base, calls Draw2DGame and fades the shared alpha while the scene
 * hands over to another one.
 */
using DataDrivenGameFW;
using Demo360;

#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

public class CGreetingsScene : CScene
{
    /// <summary>
    /// The grid holds 8 by 2 = 16 handhelds, one matrix each.
    /// </summary>
    const int NUM_GAMEBOY_X = 8;
    const int NUM_GAMEBOY_Y = 2;
    /// <summary>
    /// Degrees per second added to m_fRotation.
    /// </summary>
    float m_fRotationSpeed = 60f;
    /// <summary>
    /// Extra degrees of yaw per unit of X, so neighbours face different ways.
    /// </summary>
    float m_fRotationOffset = 1.5f;
    const float m_fScale = 0.3f;
    const float m_fSpacingX = 50f;
    const float m_fSpacingY = 50f;
    /// <summary>
    /// -200 is the left wrap edge and its negation, 200, the right one, which gives a 400-unit
    /// band: exactly 8 cells of 50.
    /// </summary>
    const float m_fXOffset = -200f;
    const float m_fYOffset = -25f;

    const float m_fTranslationSpeed = 50f;

    /// <summary>
    /// Filled by Update at index j + i * NUM_GAMEBOY_X and read by Render.
    /// </summary>
    Matrix[] m_GameboyMtx;
    CBigGameboy m_BigGameboy;
    Effect m_Effect;
    float m_fRotation, m_fTranslation;

    C2DGame m_2DGame;

    /// <summary>
    /// Static so that the static draw methods and the nested class can reach them; each new
    /// instance overwrites them.
    /// </summary>
    static Model m_GameboyMesh, m_GameboyTopMesh, m_GameboyBottomMesh;
    static Texture2D m_bgTex;
    public static CCamera m_Camera;

    /// <summary>
    /// Instance counter of Start calls; only the first call gets the windowed greetings level.
    /// </summary>
    int m_RunCount;
    public static bool m_bFullscreenGame;

    static BasicEffect m_GameEffect;
    static VertexDeclaration m_GameVertDecl;
    /// <summary>
    /// Four corners drawn as a triangle strip in the lid's local space, textured with the 2D game's
    /// render target.
    /// </summary>
    static VertexPosColorTex[] m_GameVerts;

    /// <summary>
    /// Fade state: seconds since the fade began, and the byte alpha shared by every handheld draw.
    /// </summary>
    public static float m_fAlphaTimer;
    public static byte m_GameBoyAlpha;
    /// <summary>
    /// The most recently built instance, compared against in the finalizer and during transitions.
    /// </summary>
    public static CScene m_GameboyScene;

    public CGreetingsScene()
    {
        m_GameboyScene  = this;

        m_2DGame        = new C2DGame();
        // The 2D game stays idle until Start enables it.
        m_2DGame.Enabled   = false;
        m_2DGame.Visible   = false;

        m_Camera = new CCamera();
        m_Camera.Focus = new Vector3(0, 0, 0);
        m_Camera.Position = new Vector3(0, 0, -250);
        m_Camera.Rotation = Vector3.Zero;

        m_GameboyMesh = m_ContentManager.Load<Model>("Media\\Models\\Greetings\\gameboy");
        m_GameboyTopMesh = m_ContentManager.Load<Model>("Media\\Models\\Greetings\\gameboy_top");
        m_GameboyBottomMesh = m_ContentManager.Load<Model>("Media\\Models\\Greetings\\gameboy_bottom");

        m_bgTex = m_ContentManager.Load<Texture2D>("Content\\Data\\monitor_frame");

        m_Effect = m_ContentManager.Load<Effect>("Media\\Shaders\\Mesh");
        // Gives all three models the Mesh shader, whose parameters DrawGameboy sets by name.
        CGfxHelper.SetModelEffect(m_GameboyMesh, m_Effect);
        CGfxHelper.SetModelEffect(m_GameboyTopMesh, m_Effect);
        CGfxHelper.SetModelEffect(m_GameboyBottomMesh, m_Effect);
    }

    public override void Start()
    {
        base.Start();

        // Each Start restores full opacity so a previous fade does not carry over.
        m_fAlphaTimer = 0;
        m_GameBoyAlpha = 255;

        // A fresh object starts at angle 90 and depth 1500, so the opening animation replays on
        // every Start.
        m_BigGameboy = new CBigGameboy();

        if (CFramework.Overlay != null)
        {
            // Puts the scene just under the overlay and the big handheld just above it.
            DrawOrder = CFramework.Overlay.DrawOrder - 1;
            m_BigGameboy.DrawOrder = CFramework.Overlay.DrawOrder + 1;
        }

        m_GameboyMtx = new Matrix[NUM_GAMEBOY_X * NUM_GAMEBOY_Y];

        string sLevelName;

        if (m_RunCount == 0)
        {
            m_bFullscreenGame = false;
            sLevelName = "Content/XML/Greetings.xml";
        }
        else
        {
            m_bFullscreenGame = true;
            sLevelName = "Content/XML/Level01.xml";
        }

        m_RunCount++;

        m_2DGame.Enabled    = true;
        m_2DGame.Visible    = true;

        m_2DGame.PlayLevel(sLevelName, true);

        // Recreated on every Start; Stop disposes them only when another scene follows.
        m_GameEffect = new BasicEffect(CFramework.GraphicsDevice, null);
        m_GameVertDecl = new VertexDeclaration(CFramework.GraphicsDevice, VertexPosColorTex.VertexElements);

        m_GameVerts = new VertexPosColorTex[4];
        // x spans ±92 and z runs from 50 to -105 at height 110, and the strip order gives two
        // triangles covering that rectangle.
        m_GameVerts[0] = new VertexPosColorTex(new Vector3( 92, 110,  50), new Vector4(1, 1, 1, 1), new Vector2(0, 1)); //tl
        m_GameVerts[1] = new VertexPosColorTex(new Vector3( 92, 110,-105), new Vector4(1, 1, 1, 1), new Vector2(0, 0)); //tr
        m_GameVerts[2] = new VertexPosColorTex(new Vector3(-92, 110,  50), new Vector4(1, 1, 1, 1), new Vector2(1, 1)); //bl
        m_GameVerts[3] = new VertexPosColorTex(new Vector3(-92, 110,-105), new Vector4(1, 1, 1, 1), new Vector2(1, 0)); //br
    }

    public override void Stop()
    {
        // The big handheld lives for a single Start/Stop cycle.
        m_BigGameboy.Dispose();
        m_BigGameboy = null;	

        // Start has already run again if this scene is also the next one.
        if (CFramework.SceneManager.NextActiveScene != this)
        {
            m_2DGame.Enabled    = false;
            m_2DGame.Visible    = false;
            m_GameEffect.Dispose();
            m_GameVertDecl.Dispose();
        }

        base.Stop();
    }

    ~CGreetingsScene()
    {
        // The camera is shared; a later scene has its own.
        if (m_GameboyScene == this)
        {
            m_Camera.Dispose();
            m_Camera = null;
        }

        // The 2D game is owned by this instance and is released no matter which instance owns the
        // camera.
        m_2DGame.Dispose();
        m_2DGame = null;

        m_GameboyMesh = null;
    }

    public override void Render()
    {
        // The one static camera serves both the grid and the big handheld.
        CCamera.SetCurrentCamera(m_Camera);

        // The grid goes into the colour stage so the blur passes below can process it.
        CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);
            CFramework.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, new Color(0,0,0,255), 1, 0);

            if (!m_bFullscreenGame)
            {
                for (int i = 0; i < NUM_GAMEBOY_X * NUM_GAMEBOY_Y; i++)
                {
                    DrawGameboy(m_GameboyMesh, m_GameboyMtx[i]);
                }
            }
            else
            {
                // Fullscreen mode skips the grid and hides the overlay bars.
                CFramework.Overlay.Visible = false;
            }
        CFramework.PostProcess.EndRenderStage();

        CFramework.PostProcess.Begin();

        CFramework.PostProcess.BlurAmount = 2;

        // A vertical pass followed by a horizontal one gives a two-dimensional blur.
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_V);
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_H);

        CFramework.PostProcess.End();

        if (!m_bFullscreenGame)
        {
            Color black = new Color(0, 0, 0, 255);
            Color green = new Color(197, 246, 100, 200);

            // Fills the area between the overlay bars: top at BAR_HEIGHT, height equal to the
            // screen minus both bars, with black and semi-transparent green on alternating
            // corners.
            CGfxHelper.DrawQuad(new Vector2(0, COverlay.BAR_HEIGHT), new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight - 2 * COverlay.BAR_HEIGHT), black, green, black, green);
        }

        base.Render();
    }

    public override void Update(float time)
    {
        base.Update(time);

        m_fRotation += time * m_fRotationSpeed;
        m_fTranslation += time * m_fTranslationSpeed;

        // Wraps the scroll into about [0, 200]; for example 210 becomes 10. A jump of 200 is four
        // 50-unit cells, and because the band is periodic every 50 units the grid shows no jump.
        if (m_fTranslation > -m_fXOffset)
        {
            m_fTranslation -= -m_fXOffset;
        }

        float fAngle = m_fRotation;
        float fSpacingX = m_fSpacingX;
        float fOffset = m_fTranslation;

        Matrix ScaleMtx = Matrix.CreateScale(m_fScale);
        Matrix TranslationMtx = Matrix.CreateTranslation(m_fXOffset + fOffset, m_fYOffset, 0);

        for (int i = 0; i < NUM_GAMEBOY_Y; ++i)
        {
            // Each row restarts at the left edge plus the scroll; Y and Z are kept, so the row
            // step at the end of the loop still holds.
            TranslationMtx.Translation = new Vector3(m_fXOffset + fOffset, TranslationMtx.Translation.Y, TranslationMtx.Translation.Z);

            for (int j = 0; j < NUM_GAMEBOY_X; ++j)
            {
                // Steps before placing, so the first cell sits at -200 + offset + 50.
                TranslationMtx.Translation += new Vector3(fSpacingX, 0, 0);

                // Wraps cells that leave the band by 400 units. With offset 180 and j = 4, X = 230
                // becomes -170. The second branch is for the mirrored row, whose X decreases.
                if (TranslationMtx.Translation.X > -m_fXOffset)
                {
                    TranslationMtx.Translation -= new Vector3(2 * -m_fXOffset, 0, 0);
                }
                else if (TranslationMtx.Translation.X < m_fXOffset)
                {
                    TranslationMtx.Translation -= new Vector3(-2 * -m_fXOffset, 0, 0);
                }

                // A fixed 60° tilt about X, then yaw equal to the spin plus X × 1.5; at X = 100
                // that adds 150°.
                Matrix RotationMtx = Matrix.CreateRotationX(MathHelper.ToRadians(60f)) * Matrix.CreateRotationY(MathHelper.ToRadians(fAngle + TranslationMtx.Translation.X * m_fRotationOffset));

                // XNA multiplies row vectors, so the order applies rotation first, then scale,
                // then translation.
                m_GameboyMtx[j + i * NUM_GAMEBOY_X] = RotationMtx * ScaleMtx * TranslationMtx;
            }

            TranslationMtx.Translation += new Vector3(0, m_fSpacingY, 0);

            // Negating these makes the second row spin and scroll the opposite way.
            fAngle = -fAngle;
            fSpacingX = -fSpacingX;
            fOffset = -fOffset;
        }
    }

    /// <summary>
    /// Sets culling and depth on every call, because other draws in between may change them.
    /// </summary>
    public static void DrawGameboy(Model model, Matrix mtx)
    {
        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;

        // Computed once per model and reused for each mesh part.
        Matrix camProj      = m_Camera.ProjectionMtx;
        Matrix modelView    = mtx * m_Camera.ViewMtx;
        Matrix modelViewProj    = mtx * m_Camera.ViewMtx * m_Camera.ProjectionMtx;

        foreach (ModelMesh mesh in model.Meshes)
        {
            foreach (Effect effect in mesh.Effects)
            {
                // The technique follows the current post-process stage, so the same call works
                // inside and outside the colour stage.
                effect.CurrentTechnique = effect.Techniques[CFramework.PostProcess.GetRenderStageTechnique()];

                effect.Parameters["g_bUseColor"].SetValue(false);

                effect.Parameters["g_mProj"].SetValue(camProj);
                effect.Parameters["g_mModel"].SetValue(mtx);
                effect.Parameters["g_mModelView"].SetValue(modelView);
                effect.Parameters["g_mModelViewProj"].SetValue(modelViewProj);

                // The fade alpha is carried in the ambient and diffuse colours.
                effect.Parameters["g_AmbientColor"].SetValue(CGfxHelper.RGBA(16, 16, 16, CGreetingsScene.m_GameBoyAlpha));
                effect.Parameters["g_DiffuseColor"].SetValue(CGfxHelper.RGBA(64, 64, 64, CGreetingsScene.m_GameBoyAlpha));

                effect.Parameters["g_PointLightRadius"].SetValue(0f);
    
                effect.Parameters["g_fSpecularStrength"].SetValue(16f);
                effect.Parameters["g_vSpecularColor"].SetValue(CGfxHelper.RGB(128, 128, 128));

                effect.Parameters["g_vLightDir"].SetValue(new Vector3(-0.5f, 0f, 0.5f));
                effect.Parameters["g_vLightColor"].SetValue(CGfxHelper.RGB(128, 128, 128));

                // Pushes the parameter values to the device before the mesh draws.
                effect.CommitChanges();
            }

            mesh.Draw();
        }
    }

    public static void Draw2DGame()
    {
        Texture2D gameTex   = C2DGame.Instance.m_RenderTarget.GetTexture();

        if (!m_bFullscreenGame)
        {
            // The lid screen shows only while fully opaque, so it disappears as soon as the fade
            // starts.
            if (m_GameBoyAlpha == 255)
            {
                CFramework.GraphicsDevice.RenderState.AlphaBlendEnable      = true;
                CFramework.GraphicsDevice.RenderState.SourceBlend           = Blend.SourceAlpha;
                CFramework.GraphicsDevice.RenderState.DestinationBlend      = Blend.InverseSourceAlpha;

                CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
                CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

                CFramework.GraphicsDevice.VertexDeclaration = m_GameVertDecl;

                // BasicEffect.Alpha is a 0-1 float, so the byte alpha is scaled down.
                m_GameEffect.Alpha = m_GameBoyAlpha / 255.0f;
                m_GameEffect.VertexColorEnabled     = true;
                m_GameEffect.View = m_Camera.ViewMtx;
                m_GameEffect.Projection = m_Camera.ProjectionMtx;
                // Uses the lid's matrix so the screen moves with the lid while it opens.
                m_GameEffect.World = CBigGameboy.m_TopMatrix;
                m_GameEffect.Texture                = gameTex;
                m_GameEffect.TextureEnabled         = true;
                m_GameEffect.Begin();
                foreach (EffectPass pass in m_GameEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    CFramework.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, m_GameVerts, 0, 2);

                    pass.End();
                }
                m_GameEffect.End();
            }
        }
        else
        {
            // A fixed 800×600 area, centred; on a 1280×720 screen it starts at (240, 60).
            float fGameWidth    = 800;
            float fGameHeight   = 600;
            float fGameX        = (CFramework.ScreenWidth - fGameWidth) * 0.5f;
            float fGameY        = (CFramework.ScreenHeight - fGameHeight) * 0.5f;

            // Clears depth only, keeping the colour drawn so far.
            CFramework.GraphicsDevice.Clear(ClearOptions.DepthBuffer, new Color(0,0,0,255), 1, 0);

            CFramework.GraphicsDevice.RenderState.AlphaBlendEnable      = true;
            CFramework.GraphicsDevice.RenderState.SourceBlend           = Blend.SourceAlpha;
            CFramework.GraphicsDevice.RenderState.DestinationBlend      = Blend.InverseSourceAlpha;
            CFramework.GraphicsDevice.RenderState.BlendFunction         = BlendFunction.Add;
            CFramework.GraphicsDevice.RenderState.AlphaDestinationBlend = Blend.InverseSourceAlpha;

            CGfxHelper.DrawQuad(gameTex, new Vector2(fGameX, fGameY), new Vector2(fGameWidth, fGameHeight), Color.White);
            // The frame is drawn after the game, over the whole screen.
            CGfxHelper.DrawQuad(m_bgTex, new Vector2(0, 0), new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), Color.White);
        }
    }

    /// <summary>
    /// The large handheld that opens toward the camera; Update moves it and Draw also drives the
    /// fade.
    /// </summary>
    class CBigGameboy : CObject
    {
        const float START_DEPTH     = 1500;
        const float END_DEPTH       = 250;

        const float OPEN_SPEED      = 1.8f;

        const float GAMEBOY_ANGLE   = 65;

        float m_fAngle              = 90;
        float m_fDepth              = START_DEPTH;

        Matrix m_BottomMatrix;
        public static Matrix m_TopMatrix;

        public override void  Update(float elapsed_time)
        {
 	         base.Update(elapsed_time);

             // Stops once the angle is within 0.4° of 65, after which both matrices stay fixed.
             if (m_fAngle > GAMEBOY_ANGLE + 0.4f)
             {
                // Angle and depth are blended toward their targets with the same speed and elapsed
                // time.
                m_fAngle = CMath.BlendTwoVariables(m_fAngle, 
                                                    GAMEBOY_ANGLE, 
                                                    OPEN_SPEED, 
                                                    elapsed_time);

                m_fDepth = CMath.BlendTwoVariables(m_fDepth, 
                                                    END_DEPTH, 
                                                    OPEN_SPEED, 
                                                    elapsed_time);

                 // t is 0 at depth 1500 and 1 at depth 250; at depth 875, t = 0.5.
                 float t = (m_fDepth - START_DEPTH) / (END_DEPTH - START_DEPTH);

                 m_BottomMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(m_fAngle)) * 
                                               Matrix.CreateTranslation(new Vector3(0, 0, m_fDepth));

                 // At the start (angle 90, t = 0) the lid turns 360° and sits 225 lower. At the
                 // end (angle 65, t = 1) it turns 425°, the same as 65°, so it lines up with the
                 // base at offset 0.
                 m_TopMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(m_fAngle + 270 + 90 * t));
                 m_TopMatrix.Translation = new Vector3(0, -225 * (1 - t), m_fDepth);
             }
        }

        public override void Draw(GameTime gameTime)
        {
            // Clears depth so the grid does not hide the big handheld.
            CFramework.GraphicsDevice.Clear(ClearOptions.DepthBuffer, new Color(0,0,0,255), 1, 0);

            if (!m_bFullscreenGame)
            {
                DrawGameboy(m_GameboyTopMesh, m_TopMatrix);
                DrawGameboy(m_GameboyBottomMesh, m_BottomMatrix);
            }

            CGreetingsScene.Draw2DGame();

            // Fades only while leaving for a different scene; restarting this same scene keeps
            // full opacity.
            if (CFramework.SceneManager.IsTransitioning()
             && CFramework.SceneManager.NextActiveScene != CGreetingsScene.m_GameboyScene
             && CGreetingsScene.m_GameBoyAlpha > 0)
            {
                CGreetingsScene.m_fAlphaTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Alpha falls to 0 over one second. After 0.25 s, 255 × 0.25 = 63.75, and the byte
                // cast of 191.25 gives 191.
                float fAlpha = 255 * CGreetingsScene.m_fAlphaTimer;

                if (fAlpha > 255)
                {
                    fAlpha = 255;
                }

                CGreetingsScene.m_GameBoyAlpha = (byte)(255 - fAlpha);
            }

            base.Draw(gameTime);
        }
    }
}
