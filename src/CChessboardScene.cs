/*
 * Draws a stack of textured, alpha-blended quads that spin about the view axis, each one 2%
 * smaller than the one before, and can pass the result through a bloom post-process chain. Start
 * builds the camera, the shared BasicEffect and the quad vertices, so it must run before Render.
 * Update only adds up elapsed time, and Render turns that into a new rotation each frame before
 * shrinking it per board. DrawBoard rewrites the shared vertex array's positions and texture
 * coordinates on every call and draws one two-triangle strip.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Demo360;

public class CChessboardScene : CScene
{
    public const int NUM_MATRIX = 8;

    private bool    use_postprocess = true;
    private float   uscale = 5.0f;
    private float   vscale = 5.0f;
    /// <summary>
    /// Number of quads drawn per frame, so it is the loop bound in Render.
    /// </summary>
    private static  int boards = 10;

    public override void Start()
    {
        Demo360.CFramework.Overlay.Visible = true;
        base.Start();

        // The camera sits one unit back on -Z and looks at the origin, where the quads lie at z =
        // 0.
        m_Camera = new CCamera();
        m_Camera.Focus = new Vector3(0.0f, 0.0f, 0.0f);
        m_Camera.Position = new Vector3(0.0f, 0.0f, -1.0f);
        m_Camera.Rotation = new Vector3(0.0f, 0.0f, 0.0f);

        mesh_mtx = Matrix.Identity;

        // The effect is static, so every instance shares it and each call to Start replaces it.
        m_EffectChessboard = new BasicEffect(Demo360.CFramework.GraphicsDevice, null);
        m_Tex = m_ContentManager.Load<Texture2D>(@"Media\Textures\tunnel_tex");

        ChessEffect.Alpha = 1.0f;
        ChessEffect.DiffuseColor = CGfxHelper.RGB(209, 229, 166);
        ChessEffect.SpecularColor = CGfxHelper.RGB(255, 255, 255);
        ChessEffect.SpecularPower = 5.0f;
        ChessEffect.AmbientLightColor = CGfxHelper.RGB(159, 164, 167);
        ChessEffect.View = m_Camera.ViewMtx;
        ChessEffect.Projection = m_Camera.ProjectionMtx;
        ChessEffect.World = mesh_mtx;
        ChessEffect.Texture = m_Tex;
        ChessEffect.TextureEnabled = true;

        InitializeQuad();
    }

    private void InitializeQuad()
    {
        // Positions are left at zero here because DrawBoard fills them on every draw, and it also
        // overwrites these texture coordinates.
        m_VertexDeclPosTex = new VertexDeclaration(Demo360.CFramework.GraphicsDevice, VertexPositionNormalTexture.VertexElements);
        // Set the quad verts.
        m_VertsPosTex = new VertexPositionNormalTexture[4];
        m_VertsPosTex[0] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), Vector3.Forward, new Vector2(0, 1));
        m_VertsPosTex[1] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), Vector3.Forward, new Vector2(0, 0));
        m_VertsPosTex[2] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), Vector3.Forward, new Vector2(1, 1));
        m_VertsPosTex[3] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), Vector3.Forward, new Vector2(1, 0));
    }

    public override void Update(float time)
    {
        // The value keeps growing, and Render reads it as degrees.
        m_fRotation += time;

        base.Update(time);
    }

    public override void Render()
    {
        CCamera.SetCurrentCamera(m_Camera);

        // With post-processing on, the boards are drawn into the color stage, and the bloom block
        // below uses that stage.
        if(use_postprocess)
        {
            // Enter the color pipeline
            Demo360.CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);
        }
        Demo360.CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Graphics.Color.Black, 1.0f, 0);

        Demo360.CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        Demo360.CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
        Demo360.CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        Demo360.CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
        Demo360.CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        // Culling is off, so the quad is visible whatever its winding turns out to be after
        // rotation.
        Demo360.CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;
        ChessEffect.View = m_Camera.ViewMtx;
        ChessEffect.Projection = m_Camera.ProjectionMtx;


        // Only the last sine term is multiplied by m_fRotation * 5.75, so the spin keeps speeding
        // up while the first two terms add a wobble. At m_fRotation = 0 the angle is 0 + 1 + 0 = 1
        // radian.
        mesh_mtx = Matrix.CreateRotationZ((float)Math.Sin(20 * MathHelper.ToRadians(m_fRotation)) + (float)Math.Cos(30 * MathHelper.ToRadians(m_fRotation * 2)) + (float)Math.Sin(40 * MathHelper.ToRadians(m_fRotation / 2)) * ( m_fRotation * 5.75f));
        ChessEffect.World = mesh_mtx;
        Demo360.CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclPosTex;

        // Loop through the amount of boards
        for (int boardCounter = 0; boardCounter < boards; boardCounter++)
        {
            // Matrix that transforms the mesh from the model to world space
            mesh_mtx *= Matrix.CreateScale(0.98f);
            // The scale above compounds, so board k (counting from 0) is drawn at 0.98^(k+1),
            // which makes the tenth about 0.817 of full size. mesh_mtx is rebuilt from the
            // rotation every frame, so the shrinking does not carry over between frames.
            ChessEffect.World = mesh_mtx;

            ChessEffect.Begin();
            foreach (Microsoft.Xna.Framework.Graphics.EffectPass pass in ChessEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                DrawBoard(new Vector2(Demo360.CFramework.ScreenWidth * 0.5f, Demo360.CFramework.ScreenHeight * 0.5f), new Vector2(Demo360.CFramework.ScreenWidth, Demo360.CFramework.ScreenWidth), uscale, vscale);
                pass.End();
            }
            ChessEffect.End();
        }

        if (use_postprocess)
        {
            // Finish the color pipeline
            Demo360.CFramework.PostProcess.EndRenderStage();

            // Bloom post effect.
            {
                // The blur amount is set before Begin so that the chain below uses it.
                Demo360.CFramework.PostProcess.BlurAmount = 2.0f;
                Demo360.CFramework.PostProcess.Begin();
                {
                    // The five effects run in this order on the captured color stage, with the
                    // horizontal bloom before the vertical one and the combine step last.
                    Demo360.CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_DOWN_FILTER4);
                    Demo360.CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BRIGHT_PASS);
                    Demo360.CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_H);
                    Demo360.CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_V);
                    Demo360.CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_COMBINE4);
                }
                Demo360.CFramework.PostProcess.End();
            }
        }

        base.Render();
    }

    //covers the whole screen, padded by one pixel beyond each edge.
    private void DrawBoard(Vector2 pos, Vector2 size, float uscale, float vscale)
    {
        // For example, with ScreenWidth 1280 the edges are x1 = 1.00078 and x2 = -1.00078, and the
        // height is handled the same way below.
        float pad_size = 1.0f / Demo360.CFramework.ScreenWidth;
        float x1 = 1.0f + pad_size;
        float x2 = -1.0f - pad_size;

        pad_size = 1.0f / Demo360.CFramework.ScreenHeight;
        float y1 = 1.0f + pad_size;
        float y2 = -1.0f - pad_size;

        // In strip order, vertices 0,1,2 and 1,2,3 form the two triangles that cover the
        // rectangle.
        m_VertsPosTex[0].Position = new Vector3(x1, y1, 0.0f);
        m_VertsPosTex[1].Position = new Vector3(x1, y2, 0.0f);
        m_VertsPosTex[2].Position = new Vector3(x2, y1, 0.0f);
        m_VertsPosTex[3].Position = new Vector3(x2, y2, 0.0f);

        // U runs from 0 to uscale and V from 0 to vscale, so with 5 the texture repeats five times
        // each way under wrap addressing.
        m_VertsPosTex[0].TextureCoordinate = new Vector2(0.0f, vscale);
        m_VertsPosTex[1].TextureCoordinate = new Vector2(0.0f, 0.0f);
        m_VertsPosTex[2].TextureCoordinate = new Vector2(uscale, vscale);
        m_VertsPosTex[3].TextureCoordinate = new Vector2(uscale, 0.0f);

        // The shared array is passed on each call, so the edits above take effect for this draw.
        Demo360.CFramework.GraphicsDevice.DrawUserPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleStrip, m_VertsPosTex, 0, 2);
    }

    /// <summary>
    /// Static accessor that stays null until Start has run.
    /// </summary>
    public static BasicEffect ChessEffect { get { return m_EffectChessboard; } }

    private CCamera m_Camera;
    private Matrix  mesh_mtx;

    static BasicEffect m_EffectChessboard;

    /// <summary>
    /// Shared by all instances and rewritten by every DrawBoard call.
    /// </summary>
    static VertexPositionNormalTexture[] m_VertsPosTex;
    static VertexDeclaration m_VertexDeclPosTex;
    public static Texture2D m_Tex;

    float m_fRotation = 0.0f;
}
