/*
 * Start sets up a camera and loads shaders, textures and models, then each frame Render clears the
 * screen and draws every mesh of a barrel model with a vertex-wobble effect fed by m_fTimer.
 * Update advances that timer and hands m_Camera to manual camera control. Two further render paths
 * draw grids of a house model into the post-processing colour stage and chain screen effects over
 * the result. Stop disposes the camera, the cube map and two effects unless the scene manager is
 * about to make this same scene active again.
 */
#region Using Directives


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Demo360;

#endregion

public class CTestScene : CScene
{
    #region Member Variables

    private CCamera m_Camera;
    private Model m_Mesh;
    private Model m_SkyboxMesh;
    private Model m_DistortMesh;
    private Effect m_MeshEffect;
    private Effect m_DistortEffect;
    private Effect m_DispersionEffect;
    private Texture2D m_LogoTexture;
    private TextureCube m_CubeMapTexture;
    private Texture2D m_DistortTexture;

    private Vector4 m_EyePos;
    private Vector3 m_EtaValues;
    private Vector3 m_FresnelValues;

    /// <summary>
    /// Accumulated scene time, used both as a rotation angle in radians and as the wobble shader's
    /// g_fTimer.
    /// </summary>
    private float m_fTimer;

    #endregion

    #region Overriden CScene Members

    /// <summary>
    /// base.Start runs first, then the scene's m_ContentManager is used for every load below.
    /// </summary>
    public override void Start()
    {
        base.Start();

        m_Camera = new CCamera();
        m_Camera.Focus = new Vector3(0.0f, 0.0f, 0.0f);
        m_Camera.Position = new Vector3(-5.5f, 0.0f, 2.8f);
        m_Camera.Rotation = new Vector3(0.0f, 117.0f, 0.0f);
        
        // w is 1.0, so the vector acts as a position rather than a direction under a 4x4
        // transform.
        m_EyePos = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);

        // emperically determined good eta values for chromatic dispersion
        float eta = 1.1f;
        float eta_delta = -0.02f;
        // With eta 1.1 and a step of -0.02, the three channels get 1.1, 1.08 and 1.06.
        m_EtaValues = new Vector3(eta, eta + eta_delta, eta + eta_delta * 2);

        // emperically determined Fresnel values
        m_FresnelValues = new Vector3(2.0f, 2.0f, 0.1f);

        // Load resources
        m_CubeMapTexture = m_ContentManager.Load<TextureCube>("Media\\Textures\\Cubemaps\\LobbyCube");
        m_DistortTexture = m_ContentManager.Load<Texture2D>("Media\\Textures\\FireGrade");
        m_MeshEffect = m_ContentManager.Load<Effect>("Media\\Shaders\\mesh");
        m_DistortEffect = m_ContentManager.Load<Effect>("Media\\Shaders\\vert_wobble");
        m_DispersionEffect = m_ContentManager.Load<Effect>("Media\\Shaders\\dispersion");

        m_Mesh = m_ContentManager.Load<Model>("Media\\Models\\Village\\House01o");
        m_DistortMesh = m_ContentManager.Load<Model>("Media\\Models\\Village\\barrel");
        // The barrel gets the wobble effect once here, so RenderDistortTest only has to set the
        // technique and parameters each frame.
        CGfxHelper.SetModelEffect(m_DistortMesh, m_DistortEffect);
    }

    public override void Stop()
    {
        // As in CScene.Stop, a scene that follows itself keeps running with what it has.
        if (CFramework.SceneManager.NextActiveScene == this) return;
        // Each disposed reference is set to null after its Dispose call; m_Mesh is only dropped,
        // not disposed.
        m_Camera.Dispose();
        m_Camera = null;
        m_CubeMapTexture.Dispose();
        m_CubeMapTexture = null;
        m_MeshEffect.Dispose();
        m_MeshEffect = null;
        m_DispersionEffect.Dispose();
        m_DispersionEffect = null;
        m_Mesh = null;

        base.Stop();
    }

    public override void Render()
    {
        // Make the scene's camera the current one
        CCamera.SetCurrentCamera(m_Camera);

        RenderDistortTest();

        base.Render();
    }

    private void RenderDistortTest()
    {
        // XNA multiplies row vectors, so the order is world (a Y rotation of m_fTimer radians),
        // then view, then projection, and the barrel spins as the timer grows.
        Matrix worldViewProj = Matrix.CreateRotationY(m_fTimer) * m_Camera.ViewMtx * m_Camera.ProjectionMtx;
        // Clears colour to Wheat and depth to 1.0, the far value, before the barrel is drawn.
        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Wheat, 1.0f, 0);

        foreach (ModelMesh mesh in m_DistortMesh.Meshes)
        {
            foreach (Effect effect in mesh.Effects)
            {
                // The technique and each named parameter have to exist in the effect, because a
                // missing parameter name returns null and SetValue would then throw.
                effect.CurrentTechnique = effect.Techniques["VertexWobble"];
                effect.Parameters["g_fTimer"].SetValue(m_fTimer);
                effect.Parameters["g_mtxWorldViewProj"].SetValue(worldViewProj);
                effect.Parameters["g_texGradeTex"].SetValue(m_DistortTexture);
                effect.CommitChanges();
            }

            // Draw runs only after every effect of this mesh has been given the current timer,
            // matrix and texture.
            mesh.Draw();
        }
    }

    /// <summary>
    /// Renders a skybox and a grid of houses with the dispersion effect into the colour stage, then
    /// runs a bloom chain on the result. The house model is switched to the dispersion effect on
    /// every call, replacing whatever effect another path set on it.
    /// </summary>
    private void RenderDispersionTest()
    {
        CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);
        CGfxHelper.SetModelEffect(m_Mesh, m_DispersionEffect);
        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Vector4(0.0f, 0.0f, 0.0f, 1.0f), 1.0f, 0);

        // remove the translation component of the view matrix so the skybox can't be moved
        Matrix view = m_Camera.ViewMtx;
        view.Translation = Vector3.Zero;

        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;
        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
        // Depth testing stays on but writes are off, so the skybox leaves the cleared depth of 1.0
        // and every house drawn later passes over it; culling is off so the sky mesh's inward
        // faces are drawn.
        CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

        // draw skybox first so it is always at a max distance
        foreach (ModelMesh mesh in m_SkyboxMesh.Meshes)
        {
            foreach (BasicEffect effect in mesh.Effects)
            {
                effect.View = view;
                effect.Projection = m_Camera.ProjectionMtx;
                effect.World = Matrix.Identity;
            }

            mesh.Draw();
        }

        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
        // Standard alpha blending: result = source * sourceAlpha + destination * (1 -
        // sourceAlpha).
        CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

        // j and i run from -2 to 1, giving 16 houses at x and z of -700, -350, 0 and 350; each
        // angle is offset by i + j, so at m_fTimer = 0 the house at i = -2, j = 1 is turned by -1
        // radian.
        for (int j = -2; j < 2; ++j)
        {
            for (int i = -2; i < 2; ++i)
            {
                Matrix mtx_rx = Matrix.CreateRotationX(m_fTimer + i + j);
                Matrix mtx_ry = Matrix.CreateRotationY(m_fTimer + i + j);
                Matrix mtx_s = Matrix.CreateScale(1.0f);
                Matrix mtx_t = Matrix.CreateTranslation(new Vector3(i * 350.0f, 0.0f, j * 350.0f));

                // Row-vector order: rotate about Y, then X, then apply the unit scale, then move
                // to the grid position.
                DrawModel(m_Mesh, mtx_ry * mtx_rx * mtx_s * mtx_t);
            }
        }

        // actual post-processing, blurring, dof, tonemapping, et cetera
        CFramework.PostProcess.EndRenderStage();
        // The colour stage is ended before Begin, and the effects run in call order: two
        // COLOR_DOWN_FILTER4 passes, a bright pass, two horizontal and vertical bloom pairs, one
        // COLOR_UP_FILTER4 and COLOR_COMBINE4.
        CFramework.PostProcess.Begin();
        {
            for (int i = 0; i < 2; ++i)
                CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_DOWN_FILTER4);

            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BRIGHT_PASS);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_H);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_V);

            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_H);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_V);

            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_UP_FILTER4);

            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_COMBINE4);
        }
        CFramework.PostProcess.End();
    }

    /// <summary>
    /// Draws a 10 by 10 grid of houses with the mesh effect into the colour stage, shows it through
    /// CONVERT_TO_NORMALS, then adds one more effect chain for each held key or button.
    /// </summary>
    private void RenderPostProcessTest()
    {
        CGfxHelper.SetModelEffect(m_Mesh, m_MeshEffect);

        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

        CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);
        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Vector4(0.0f, 0.0f, 0.0f, 1.0f), 1.0f, 0);

        for (int j = -5; j < 5; ++j)
        {
            for (int i = -5; i < 5; ++i)
            {
                Matrix mtx = Matrix.CreateRotationY(m_fTimer + i + j);
                Vector3 pos = new Vector3(i * 350.0f, 0.0f, j * 350.0f);
                
                // Setting Translation replaces the fourth row of the rotation matrix, which equals
                // rotation times translation; x and z run from -1750 to 1400 in steps of 350.
                mtx.Translation = pos;

                DrawModel(m_Mesh, mtx);
            }
        }

        // actual post-processing, blurring, dof, tonemapping, et cetera
        CFramework.PostProcess.EndRenderStage();
        // BlurAmount is set before any chain in this method begins.
        CFramework.PostProcess.BlurAmount = 2.0f;
        CFramework.PostProcess.Begin();
        {
            CFramework.PostProcess.Render(CPostProcess.EFFECT.CONVERT_TO_NORMALS);
        }
        CFramework.PostProcess.End();

        // Each input is checked on its own, so several chains can run in one frame in the order 1,
        // 2, 3, 4; holding NumPad1 and NumPad2 runs the bloom chain and then the blur chain.
        if (Keyboard.GetState().IsKeyDown(Keys.NumPad1) || GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed)
        {
            CFramework.PostProcess.Begin();
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_DOWN_FILTER4);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_DOWN_FILTER4);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BRIGHT_PASS);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_H);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_V);

            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_H);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_V);

            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_UP_FILTER4);

            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_COMBINE4);
            CFramework.PostProcess.End();
        }

        if (Keyboard.GetState().IsKeyDown(Keys.NumPad2) || GamePad.GetState(PlayerIndex.One).Buttons.B == ButtonState.Pressed)
        {
            CFramework.PostProcess.Begin();
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_DOWN_FILTER4);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_H);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_V);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_H);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_V);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_UP_FILTER4);
            CFramework.PostProcess.End();
        }

        if (Keyboard.GetState().IsKeyDown(Keys.NumPad3) || GamePad.GetState(PlayerIndex.One).Buttons.Y == ButtonState.Pressed)
        {
            CFramework.PostProcess.Begin();
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_EDGE_DETECT);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_DOWN_FILTER4);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_H);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_V);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_COMBINE4);
            CFramework.PostProcess.End();
        }

        // Same blur sequence as the NumPad2 chain, followed by DOF_COMBINE.
        if (Keyboard.GetState().IsKeyDown(Keys.NumPad4) || GamePad.GetState(PlayerIndex.One).Buttons.X == ButtonState.Pressed)
        {
            CFramework.PostProcess.Begin();
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_DOWN_FILTER4);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_H);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_V);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_H);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_V);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_UP_FILTER4);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.DOF_COMBINE);
            CFramework.PostProcess.End();
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Draws every mesh of a model with the active camera: the model matrix is combined with the
    /// view into g_mModelView, while the projection is passed on its own as g_mProj.
    /// </summary>
    private void DrawModel(Model model, Matrix model_mtx)
    {
        CCamera cam = CCamera.GetActiveCamera();
        Matrix mtx_proj = cam.ProjectionMtx;
        Matrix mtx_mv = model_mtx * cam.ViewMtx;

        foreach (ModelMesh mesh in model.Meshes)
        {
            foreach (Effect effect in mesh.Effects)
            {
                // The technique name comes from the post-process render stage, so in both callers
                // DrawModel runs after BeginRenderStage has chosen the stage.
                effect.CurrentTechnique = effect.Techniques[CFramework.PostProcess.GetRenderStageTechnique()];
                effect.Parameters["g_mProj"].SetValue(mtx_proj);
                effect.Parameters["g_txScene"].SetValue(m_LogoTexture);
                effect.Parameters["g_mModelView"].SetValue(mtx_mv);
                // The active camera is fetched again here, and its focal plane goes to the shader
                // as g_fFocalPlaneLength.
                effect.Parameters["g_fFocalPlaneLength"].SetValue(CCamera.GetActiveCamera().FocalPlane);

                effect.CommitChanges();
            }

            mesh.Draw();
        }
    }

    #endregion

    #region Overriden CScene's Members

    /// <summary>
    /// Runs base Update first, then advances the timer and applies manual camera control for this
    /// frame.
    /// </summary>
    public override void Update(float time)
    {
        base.Update(time);

        // A time of 0.016 adds 0.004 to the timer, so a full turn of 2 pi radians needs about 25.1
        // units of accumulated time.
        m_fTimer += 0.25f * time;

        // The two 64.0 values are passed with m_Camera and the frame time to
        // CCamera.ManualControl.
        CCamera.ManualControl(m_Camera, 64.0f, 64.0f, time);
    }

    #endregion
}
