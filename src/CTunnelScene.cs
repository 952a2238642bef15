/*
 * Renders a tunnel made of a long chain of square rings, each one shifted and rotated a little
 * further. The rings are built once into vertex and index arrays and drawn as a textured, fogged
 * triangle list through a BasicEffect. The constructor loads the texture, sets up the effect,
 * builds the geometry and snaps the camera to the ring ahead. Update then eases the camera toward
 * the centre of the ring that the moving tunnel brings near the eye, and advances the translation
 * that Render applies. Render draws the tunnel four times at small depth offsets, optionally draws
 * a wobbling model, and, with post-processing on, captures the color stage and blurs it. The
 * vertex data and buffers are static, so all instances share them and each construction rebuilds
 * them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Demo360;

public class CTunnelScene : CScene
{
    /// <summary>
    /// 400 rings of 4 corners each; each corner edge is joined to the next ring by one side quad.
    /// </summary>
    public const int MAX_SLICES = 400;
    public const int NUM_SLICE_POINTS = 4;

    /// <summary>
    /// These flags are fixed at their initializers: use_object adds the model pass, use_postprocess
    /// adds the blur stage, and use_tunnel_tex picks the texture.
    /// </summary>
    bool use_object = false;
    Model m_AbstractMesh;
    Effect m_AbstractEffect;
    Texture2D m_AbstractTexture;
    float m_fTimer = 0;

    bool use_postprocess = true;
    bool use_tunnel_tex = true;

    int camera_slice;

    Vector3 meshposition;
    Matrix mesh_mtx;
    public static Texture2D m_tTex;

    CCamera m_Camera;

    static IndexBuffer indexBuffer;
    static VertexBuffer vertexBuffer;
    short[] m_IndexBuffer;

    static VertexDeclaration m_VertexDecl;
    static VertexPositionNormalTexture[] m_Verts;
    BasicEffect m_EffectTunnel;

    private float m_fRotation;

    /// <summary>
    /// A base angle of pi/200 radians, which InitializeTunnel scales by 5.4 and 3.6 to vary each
    /// ring's offset.
    /// </summary>
    double angle = (MathHelper.Pi / 100) * 0.5f;

    public CTunnelScene()
    {
        if (use_tunnel_tex)
            m_tTex = m_ContentManager.Load<Texture2D>(@"Media\Textures\tunnel_tex");
        else
            m_tTex = m_ContentManager.Load<Texture2D>(@"Media\Textures\test");

        if (use_object)
        {
            m_AbstractMesh = m_ContentManager.Load<Model>(@"Media\Models\Village\barrel");
            m_AbstractEffect = m_ContentManager.Load<Effect>(@"Media\Shaders\vert_wobble");
            m_AbstractTexture = m_ContentManager.Load<Texture2D>(@"Media\Textures\FireGrade");

            CGfxHelper.SetModelEffect(m_AbstractMesh, m_AbstractEffect);
        }
        m_Camera = new CCamera();
        m_Camera.Focus = new Vector3(0, 0, 0);
        m_Camera.Position = new Vector3(0, 0, 1.0f);
        m_Camera.Rotation = new Vector3(0, 0, 0);

        // Fog from 1 to 15 units fades the far rings into the black clear colour.
        m_EffectTunnel = new BasicEffect(CFramework.GraphicsDevice, null);
        m_EffectTunnel.Alpha = 1.0f;
        m_EffectTunnel.DiffuseColor = new Vector3(0.3f, 0.5f, 1.0f);
        m_EffectTunnel.SpecularColor = new Vector3(0.25f, 0.25f, 0.25f);
        m_EffectTunnel.SpecularPower = 5.0f;
        m_EffectTunnel.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
        m_EffectTunnel.FogColor = new Vector3(0.0f, 0.0f, 0.0f);
        m_EffectTunnel.FogEnabled = true;
        m_EffectTunnel.FogStart = 1.0f;
        m_EffectTunnel.FogEnd = 15.0f;
        m_EffectTunnel.Texture = m_tTex;
        m_EffectTunnel.TextureEnabled = true;

        InitializeTunnel();

        m_fRotation = 1;

        // Passing true snaps the camera into place instead of easing it.
        UpdateCamera(0, true);
    }
    void InitializeTunnel()
    {
        m_VertexDecl = new VertexDeclaration(CFramework.GraphicsDevice, VertexPositionNormalTexture.VertexElements);

        // Ring k occupies vertices 4k to 4k+3.
        m_Verts = new VertexPositionNormalTexture[MAX_SLICES * NUM_SLICE_POINTS * 8];
        m_IndexBuffer = new short[MAX_SLICES * (NUM_SLICE_POINTS * 3 * 2)];
        {
            float fThisX = 0;

            float texturStartP = 0; // texture scroll
            float dist = 0;
            float radi = 0;

            // i steps by 4, so ring k = i / 4 sits at z = -k and is rotated by i degrees, which is
            // 4 degrees per ring. Each corner of a 2 by 2 square is shifted by (radi, dist) and
            // then rotated with x' = x cos - y sin, y' = y cos + x sin.
            for (int i = 0; i <= MAX_SLICES * NUM_SLICE_POINTS; i += 4)
            {
                m_Verts[i].Position = new Vector3(
                  (-1 + radi) * (float)System.Math.Cos(MathHelper.ToRadians(i)) -
                  (1 + dist) * (float)System.Math.Sin(MathHelper.ToRadians(i)),
                  (1 + dist) * (float)System.Math.Cos(MathHelper.ToRadians(i)) +
                  (-1 + radi) * (float)System.Math.Sin(MathHelper.ToRadians(i)),
                  fThisX);

                m_Verts[i + 1].Position = new Vector3(
                  (-1 + radi) * (float)System.Math.Cos(MathHelper.ToRadians(i)) -
                  (-1 + dist) * (float)System.Math.Sin(MathHelper.ToRadians(i)),
                  (-1 + dist) * (float)System.Math.Cos(MathHelper.ToRadians(i)) +
                  (-1 + radi) * (float)System.Math.Sin(MathHelper.ToRadians(i)),
                  fThisX);

                m_Verts[i + 2].Position = new Vector3(
                  (1 + radi) * (float)System.Math.Cos(MathHelper.ToRadians(i)) -
                  (-1 + dist) * (float)System.Math.Sin(MathHelper.ToRadians(i)),
                  (-1 + dist) * (float)System.Math.Cos(MathHelper.ToRadians(i)) +
                  (1 + radi) * (float)System.Math.Sin(MathHelper.ToRadians(i)),
                  fThisX);

                m_Verts[i + 3].Position = new Vector3(
                  (1 + radi) * (float)System.Math.Cos(MathHelper.ToRadians(i)) -
                  (1 + dist) * (float)System.Math.Sin(MathHelper.ToRadians(i)),
                  (1 + dist) * (float)System.Math.Cos(MathHelper.ToRadians(i)) +
                  (1 + radi) * (float)System.Math.Sin(MathHelper.ToRadians(i)),
                  fThisX);

                // U alternates 0 and 1 around the ring and V alternates 0 and 1 between rings, so
                // the texture repeats once per ring segment.
                m_Verts[i + 0].TextureCoordinate = new Vector2(0.0f, texturStartP);
                m_Verts[i + 1].TextureCoordinate = new Vector2(1.0f, texturStartP);
                m_Verts[i + 2].TextureCoordinate = new Vector2(0.0f, texturStartP);
                m_Verts[i + 3].TextureCoordinate = new Vector2(1.0f, texturStartP);

                texturStartP += 1;
                // reset at 1.0
                texturStartP %= 2.0f;

                fThisX -= 1;

                // These values are computed after the ring is written, so they apply to the next
                // ring, and ring 0 stays centred on the origin. For i = 4, angle * 5.4 * 4 is
                // about 0.339, so ring 1 gets radi of about 1.5 + 0.333 = 1.833.
                radi = (1.5f + (float)System.Math.Round(System.Math.Sin(angle*5.4f*i),4));
                dist = (2.78f + (float)System.Math.Round(System.Math.Cos(angle*3.6f*i),4));
            }
        }
        //Index Buffer
        {
            // Rings 0 to 398 are each joined to the next ring: corner j's side quad uses corners j
            // and j+1 on this ring and on the next, split into two triangles, which gives 24
            // indices per ring.
            for (int iSlice = 0; iSlice < MAX_SLICES - 1; iSlice++)
            {
                for (int iSliceRec = 0; iSliceRec < NUM_SLICE_POINTS; iSliceRec++)
                {
                    int iVertex = (iSlice * NUM_SLICE_POINTS) + iSliceRec;

                    int iIndex = (6 * iSliceRec + iSlice * (6 * NUM_SLICE_POINTS));

                    // The last corner wraps back to corner 0 instead of running into the next
                    // ring; for ring 0, corner 3 yields triangles 3, 7, 0 and 7, 4, 0.
                    if (iSliceRec == NUM_SLICE_POINTS - 1)
                    {
                        m_IndexBuffer[iIndex + 0] = (short)iVertex;
                        m_IndexBuffer[iIndex + 1] = (short)(iVertex + NUM_SLICE_POINTS);
                        m_IndexBuffer[iIndex + 2] = (short)(iVertex + 1 - NUM_SLICE_POINTS);
                        m_IndexBuffer[iIndex + 3] = (short)(iVertex + NUM_SLICE_POINTS);
                        m_IndexBuffer[iIndex + 4] = (short)(iVertex + NUM_SLICE_POINTS + 1 - NUM_SLICE_POINTS);
                        m_IndexBuffer[iIndex + 5] = (short)(iVertex + 1 - NUM_SLICE_POINTS);
                    }
                    else
                    {
                        m_IndexBuffer[iIndex + 0] = (short)iVertex;
                        m_IndexBuffer[iIndex + 1] = (short)(iVertex + NUM_SLICE_POINTS);
                        m_IndexBuffer[iIndex + 2] = (short)(iVertex + 1);
                        m_IndexBuffer[iIndex + 3] = (short)(iVertex + NUM_SLICE_POINTS);
                        m_IndexBuffer[iIndex + 4] = (short)(iVertex + NUM_SLICE_POINTS + 1);
                        m_IndexBuffer[iIndex + 5] = (short)(iVertex + 1);
                    }
                }
            }
        }
        // The GPU buffers receive the arrays; the index buffer is sized at 2 bytes per entry to
        // match 16-bit indices.
        vertexBuffer = new VertexBuffer(CFramework.GraphicsDevice,
                                                     m_Verts.Length * VertexPositionNormalTexture.SizeInBytes, ResourceUsage.None, ResourceManagementMode.Automatic);
        vertexBuffer.SetData<VertexPositionNormalTexture>(m_Verts);

        // create index buffer
        indexBuffer = new IndexBuffer(CFramework.GraphicsDevice, 2 * m_IndexBuffer.Length,
                                                     ResourceUsage.None, ResourceManagementMode.Automatic, IndexElementSize.SixteenBits);
        indexBuffer.SetData<Int16>(m_IndexBuffer);
    }
    ~CTunnelScene()
    {
        // Runs as a .NET finalizer when the scene is collected; it disposes the camera and the
        // tunnel effect, and disposes the model effect only when use_object loaded it.
        m_Camera.Dispose();
        m_Camera = null;

        if (use_object)
        {
            m_AbstractEffect.Dispose();
            m_AbstractEffect = null;
        }

        m_EffectTunnel.Dispose();
        m_EffectTunnel = null;

        m_AbstractMesh = null;
    }
    public override void Render()
    {
        // Makes this scene's camera current before drawing; with post-processing on, drawing is
        // redirected into the colour stage.
        CCamera.SetCurrentCamera(m_Camera);

        if (use_postprocess)
        {
            CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);
        }

        // Clear the screen
        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

        // Tunnel Props
        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        // Blends InverseSourceColor against DestinationAlpha, and turns culling off so the walls
        // draw whichever way they face.
        CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.InverseSourceColor;
        CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.DestinationAlpha;
        CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;

        m_EffectTunnel.View = m_Camera.ViewMtx;
        m_EffectTunnel.Projection = m_Camera.ProjectionMtx;
        // The tunnel is pushed toward +z by 10 units per unit of m_fRotation, so as Update grows
        // m_fRotation the rings move past the camera at z 1.
        mesh_mtx =
            Matrix.CreateTranslation(new Vector3(0, 0, (10.0f * m_fRotation)));

        // Four overlapping draws: M43 gains 0, 0.1, 0.2 and 0.3 in turn, which puts the copies at
        // +0, +0.1, +0.3 and +0.6 from the base translation.
        for (int i = 0; i < 4; i++)
        {
            mesh_mtx.M43 = (mesh_mtx.M43 + (i * 0.1f));
            m_EffectTunnel.World = mesh_mtx;

            m_EffectTunnel.Begin();
            foreach (EffectPass pass in m_EffectTunnel.CurrentTechnique.Passes)
            {
                pass.Begin();
                DrawTriangleList();
                pass.End();
            }

            m_EffectTunnel.End();
        }

        if (use_object)
        {
            // Depth is cleared first so the tunnel cannot hide the model. The model is scaled to
            // 0.1 and placed 2 units along the view matrix's Forward vector from the camera
            // position.
            CFramework.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            CFramework.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            Matrix mtxModelspace = Matrix.CreateScale(0.1f)*
                Matrix.CreateTranslation(m_Camera.Position + 2.0f * m_Camera.ViewMtx.Forward);

            Matrix mtxModelViewProjection = mtxModelspace * m_Camera.ViewMtx * m_Camera.ProjectionMtx;

            foreach (ModelMesh mesh in m_AbstractMesh.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Each mesh effect gets the VertexWobble technique, the timer, the combined
                    // world-view-projection and the grade texture; CommitChanges applies them
                    // before the mesh draws.
                    effect.CurrentTechnique = effect.Techniques["VertexWobble"];
                    effect.Parameters["g_fTimer"].SetValue(m_fTimer);
                    effect.Parameters["g_mtxWorldViewProj"].SetValue(mtxModelViewProjection);
                    effect.Parameters["g_texGradeTex"].SetValue(m_AbstractTexture);
                    effect.CommitChanges();
                }
                mesh.Draw();
            }
        }
        if (use_postprocess)
        {
            CFramework.PostProcess.EndRenderStage();

            // Applies the COLOR_GBLUR_H and COLOR_GBLUR_V effects twice in alternation to the
            // captured colour stage.
            CFramework.PostProcess.Begin();
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_H);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_V);

            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_H);
            CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_V);
            CFramework.PostProcess.End();
        }

        base.Render();
    }
    public override void Update(float time)
    {
        // The camera follows the ring chosen from m_fRotation before this frame's increment;
        // m_fTimer drives the wobble shader at a quarter of elapsed time.
        UpdateCamera(time, false);

        m_fRotation += time;
        m_fTimer += 0.25f * time;

        base.Update(time);
    }
    void DrawTriangleList()
    {
        // Point filtering keeps the texels hard-edged when the texture is magnified or minified.
        CFramework.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Point;
        CFramework.GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Point;

        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDecl;
        CFramework.GraphicsDevice.Indices = indexBuffer;
        // The buffers are bound here, but the draw call below passes m_Verts and m_IndexBuffer
        // directly from memory.
        CFramework.GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0,
                                                         VertexPositionNormalTexture.SizeInBytes);

        // 3200 triangles are requested from the 9600 indices. Rings 0 to 398 fill 3192 of them,
        // and the last 24 indices stay zero, so the final 8 triangles collapse onto vertex 0.
        CFramework.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(
                PrimitiveType.TriangleList, m_Verts, 0, m_IndexBuffer.Length,
                m_IndexBuffer, 0, 3200);
    }
    void UpdateCamera(float elapsed_time, bool set)
    {
        // Rebuilt here with the same translation Render uses, so camera_slice follows the tunnel's
        // current offset.
        mesh_mtx =
            Matrix.CreateTranslation(new Vector3(0, 0, (10.0f * m_fRotation)));

        // Slice k sits at model z = -k and is shifted by M43, so slice M43+4 lands near world z =
        // -4. With m_fRotation 1, M43 is 10, camera_slice is 14, and vertices 56 to 59 are averaged.
        camera_slice = ((int)mesh_mtx.M43 + 4) % MAX_SLICES;

        float cenX = 0.0f;
        float cenY = 0.0f;
        for (int i = 0; i < NUM_SLICE_POINTS; i++)
        {
            // Only vertices 0 to 1603 are written; camera_slice wraps at MAX_SLICES, so it stays on the
            // written rings.
            cenX = (cenX + m_Verts[(camera_slice * NUM_SLICE_POINTS) + i].Position.X);
            cenY = (cenY + m_Verts[(camera_slice * NUM_SLICE_POINTS) + i].Position.Y);
        }
        // The mean of the four corners is the ring's centre.
        cenX = (cenX / NUM_SLICE_POINTS);
        cenY = (cenY / NUM_SLICE_POINTS);

        if (set)
        {
            // At construction the focus is pushed sideways by sines of the slice number and aimed
            // at z -4; with camera_slice 14, it is about (cenX + 0.64, cenY - 0.90, -4).
            m_Camera.Position = new Vector3(cenX, cenY, 1.0f);
            m_Camera.Focus = new Vector3(cenX + (float)System.Math.Sin(camera_slice * 0.05f) * 1.0f,
                            cenY - (float)System.Math.Sin(camera_slice * 0.08f) * 1.0f, -4.0f);
            return;
        }

        // Each frame the position and the focus ease toward the ring centre at rate 1.8, with the
        // focus at z 0, so the view relaxes toward looking straight down -z.
        m_Camera.Position = CMath.BlendTwoVariables(m_Camera.Position, new Vector3(cenX, cenY, 1.0f), 1.8f, elapsed_time);
        m_Camera.Focus = CMath.BlendTwoVariables(m_Camera.Focus,
            new Vector3(cenX, cenY, 0.0f), 1.8f, elapsed_time);
    }
}
