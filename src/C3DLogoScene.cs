/*
 * Draws a loaded 3D model spinning about the vertical axis into the post-process color stage, then
 * runs a down filter, an up filter and a combine pass over that image. The constructor loads the
 * model and the mesh shader and binds the shader to the model. Start resets the spin timer and
 * flips the spin direction, so each showing of the same instance turns the opposite way from the
 * one before. Update advances the timer, and Render makes this scene's camera current before any
 * drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo360;

public class C3DLogoScene : CScene
{
    CCamera m_Camera = null;
    Model m_Mesh = null;
    Effect m_MeshEffect = null;
    /// <summary>
    /// Update time added up since the last Start. It is used directly as the Y rotation angle in
    /// radians, so one unit of time turns the model by one radian.
    /// </summary>
    float m_fTimer = 0;
    /// <summary>
    /// Starts false and is toggled in every Start, so the first showing has it true.
    /// </summary>
    bool m_bPingPong = false;

    public C3DLogoScene()
    {
        m_Camera = new CCamera();
        m_Camera.Focus = new Vector3( 0, 0, 0 );
        m_Camera.Position = new Vector3( 0, 60, 600.8f );
        m_Camera.Rotation = new Vector3( 0, 180, 0 );

        m_bPingPong = false;
        m_Mesh = m_ContentManager.Load<Model>("Media\\Models\\3dlogo" );
        m_MeshEffect = m_ContentManager.Load<Effect>("Media\\Shaders\\mesh");
        // RenderPostProcessTest relies on every effect of the model having the
        // RenderSceneColorPass technique and each of the g_ parameters it sets, so the model must
        // carry the mesh shader bound here.
        CGfxHelper.SetModelEffect( m_Mesh, m_MeshEffect );
    }

    public override void Start()
    {
        base.Start();
        m_fTimer = 0;
        // The toggle is in Start rather than the constructor because the sequence reuses one
        // instance of this scene many times.
        m_bPingPong = !m_bPingPong;
    }

    ~C3DLogoScene()
    {
        m_Camera.Dispose();
        m_Camera = null;
        m_MeshEffect.Dispose();
        m_MeshEffect = null;
        m_Mesh = null;
    }

    public override void Render()
    {
        // This runs before RenderPostProcessTest and before base.Render, so every draw in this
        // frame sees this scene's camera as current.
        CCamera.SetCurrentCamera(m_Camera);
        RenderPostProcessTest();
        base.Render();
    }

    void RenderPostProcessTest()
    {
        // The render states are set before the color stage begins: blending on, depth test and
        // depth write on, and counter-clockwise faces culled.
        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

        // The clear and the mesh draws sit between BeginRenderStage(COLOR) and EndRenderStage, so
        // they form the color stage that the Begin/Render/End passes at the end then process.
        CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);

        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Vector4(0, 0, 0, 1), 1.0f, 0);

        // The model is first tipped 90 degrees about X, and then turned about Y by an angle that
        // depends on the timer.
        Matrix worldmat = Matrix.CreateRotationX(MathHelper.ToRadians(90));
        if (m_bPingPong)
        {
            // With the timer at 0 the Y angle is -70 degrees (about -1.22 rad); after about 1.22
            // time units it reaches 0, and it keeps increasing.
            worldmat *= Matrix.CreateRotationY(m_fTimer - MathHelper.ToRadians(70));
        }
        else
        {
            // This mirrors the other branch: the angle starts at +70 degrees and decreases as the
            // timer grows.
            worldmat *= Matrix.CreateRotationY(-m_fTimer + MathHelper.ToRadians(70));
        }

        // XNA matrices compose left to right, so world is applied first, then view, then
        // projection.
        Matrix modelviewmat = worldmat * m_Camera.ViewMtx;
        Matrix modelviewprojmat = worldmat * m_Camera.ViewMtx * m_Camera.ProjectionMtx;

        foreach (ModelMesh m in m_Mesh.Meshes)
        {
            foreach (Effect e in m.Effects)
            {
                // All effects of all meshes get the same technique and values each frame, and
                // CommitChanges is called once per effect after every value is set and before the
                // mesh is drawn.
                e.CurrentTechnique = e.Techniques["RenderSceneColorPass"];
                e.Parameters["g_bUseColor"].SetValue(false);
                e.Parameters["g_mProj"].SetValue(m_Camera.ProjectionMtx);
                e.Parameters["g_mModel"].SetValue(worldmat);
                e.Parameters["g_mModelView"].SetValue(modelviewmat);
                e.Parameters["g_mModelViewProj"].SetValue(modelviewprojmat);

                e.Parameters["g_fFocalPlaneLength"].SetValue(m_Camera.FocalPlane);

                e.Parameters["g_vLightColor"].SetValue(CGfxHelper.RGB(64, 64, 64));
                e.Parameters["g_PointLightRadius"].SetValue(200.0f);
                e.Parameters["g_vPointLightPos"].SetValue(new Vector3(0, 50, 0));
                e.Parameters["g_vPointLightColor"].SetValue(CGfxHelper.RGB(208, 247, 130));
                e.Parameters["g_AmbientColor"].SetValue(CGfxHelper.RGBA(16, 16, 16, 255));
                e.Parameters["g_DiffuseColor"].SetValue(CGfxHelper.RGBA(48, 48, 48, 255));
                e.Parameters["g_fSpecularStrength"].SetValue(16.0f);
                e.Parameters["g_vSpecularColor"].SetValue(CGfxHelper.RGB(64, 64, 64));
                e.CommitChanges();
            }
            m.Draw();
        }
        CFramework.PostProcess.EndRenderStage();

        // The captured color stage goes through three passes in this order: down filter, up
        // filter, combine.
        CFramework.PostProcess.Begin();
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_DOWN_FILTER4);
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_UP_FILTER4);
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_COMBINE);
        CFramework.PostProcess.End();
    }

    public override void Update(float time)
    {
        base.Update(time);
        m_fTimer += time;
        CCamera.ManualControl(m_Camera, 64.0f, 64, time);
    }
}
