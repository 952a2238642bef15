/*
 * Draws a textured mesh through a noise shader and spins it about the Y axis with elapsed time,
 * while the camera can be steered by hand. The constructor loads the model, texture and effect and
 * binds the effect to the model. Update advances the timer and moves the camera. Render makes that
 * camera current, then RenderMesh clears the screen, sets each mesh effect's parameters and draws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo360;


public class CCubeScene : CScene
{
    private CCamera m_Camera;
    private Texture2D m_Texture;
    private Model m_Mesh;
    private Effect m_MeshEffect;

    /// <summary>
    /// Sum of the time values passed to Update since Start; it is fed to CreateRotationY, so it
    /// acts as an angle in radians.
    /// </summary>
    private float m_fTimer;


    public CCubeScene()
    {
        // Initialize camera
        m_Camera = new CCamera();
        m_Camera.Focus = new Vector3(0, 0, 0);
        m_Camera.Position = new Vector3(0, 0, 4);
        m_Camera.Rotation = new Vector3(0, 180, 0);

        // Load mesh
        m_Mesh = m_ContentManager.Load<Model>(@"Media\Models\teapot");
        m_Texture = m_ContentManager.Load<Texture2D>(@"Media\Textures\bumpmap");
        m_MeshEffect = m_ContentManager.Load<Effect>(@"Media\Shaders\noise");
        // RenderMesh expects every mesh effect to have the "Noise" technique and the
        // g_txScene, g_mProj and g_mModelView parameters.
        CGfxHelper.SetModelEffect(m_Mesh, m_MeshEffect);
    }

    public override void Start()
    {
        base.Start();
        Demo360.CFramework.Overlay.Visible = false;
        // Resetting here makes each Start begin the spin at -70 degrees again.
        m_fTimer = 0;
    }

    ~CCubeScene()
    {
        m_Camera.Dispose();
        m_Camera = null;

        m_MeshEffect.Dispose();
        m_MeshEffect = null;
        m_Mesh = null;
    }

    public override void Render()
    {
        // Set camera as current
        CCamera.SetCurrentCamera(m_Camera);

        RenderMesh();
        base.Render();
    }

    private void RenderMesh()
    {
        // Setup render constants...
        Demo360.CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        Demo360.CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
        Demo360.CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        Demo360.CFramework.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

        // Clear screen
        Demo360.CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer,
            new Vector4(0, 0, 0, 1), 1.0f, 0);

        // Create some rotation ;-)
        Matrix RotMatrix = Matrix.CreateRotationY(m_fTimer - MathHelper.ToRadians(70f));

        // Calculate transformations
        Matrix mViewWorld = RotMatrix * m_Camera.ViewMtx;
        Matrix m_WVPMatrix = RotMatrix * m_Camera.ViewMtx * m_Camera.ProjectionMtx;

        // Go through all meshes, and set their techniques etc.
        foreach (ModelMesh mesh in m_Mesh.Meshes)
        {
            foreach (Effect effect in mesh.Effects)
            {
                effect.CurrentTechnique = effect.Techniques["Noise"];
                effect.Parameters["g_txScene"].SetValue(m_Texture);
                effect.Parameters["g_mProj"].SetValue(m_Camera.ProjectionMtx);
                // Model-view is the Y rotation followed by the camera view. At a timer of 0 the
                // angle is -70 degrees, about -1.22 radians, and it reaches zero once the timer
                // passes about 1.22.
                effect.Parameters["g_mModelView"].SetValue(mViewWorld);
                effect.CommitChanges();
            }

            // Finally render the mesh
            mesh.Draw();
        }
    }

    public override void Update(float time)
    {
        base.Update(time);
        // The same time value also scales the manual camera movement below.
        m_fTimer += time;

        // Update camera
        CCamera.ManualControl(m_Camera, 64, 64, time);
    }
}
