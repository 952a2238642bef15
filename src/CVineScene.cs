/*
 * Plays a timed 3D sequence in three phases. First, a two-part ball model shrinks, spins and
 * slides to the origin. Next, the grey background darkens. Then nineteen tube-shaped vines grow
 * along a fixed route while the camera follows them, and the camera finally eases onto a fixed
 * pose. Update runs the phases in order, each held back by the previous phase's timer, and writes
 * matrices, colours and positions that Render only reads. CVineScene computes a target point per
 * vine in m_VinePosition, and each CVine lays a ring of vertices behind its point once it has
 * moved far enough. The vines read the static m_Random and m_IndexBuffer, so the scene constructor
 * sets both before any CVine is built or drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Demo360;


/// <summary>
/// Holds the camera, the ball models, the vine shader and all per-frame state; m_Random,
/// m_IndexBuffer and m_IndexOwner are static and so shared with CVine and with any other instance.
/// </summary>
public class CVineScene : CScene
{
    /// <summary>
    /// The vines start 360/19 degrees apart on a unit circle, and the camera focus averages over
    /// all of them.
    /// </summary>
    public const int NUM_VINES = 19;

    /// <summary>
    /// UpdateCamera pushes the camera out along its viewing axis by CAMERA_LOOK_AHEAD, the focus by
    /// CAMERA_FOCUS_LOOK_AHEAD, and offsets it sideways by CAMERA_SIDE_VIEW; CAMERA_ROTATE_SPEED is
    /// degrees per second of orbit about that axis.
    /// </summary>
    float CAMERA_SIDE_VIEW = 20.0f;
    float CAMERA_LOOK_AHEAD = 10.0f;
    float CAMERA_FOCUS_LOOK_AHEAD = 1.0f;
    float CAMERA_ROTATE_SPEED = 12f;
    /// <summary>
    /// Units per second that m_WantedFocus travels along the path; the first segment, about 250
    /// path units, is about 10 units after m_LogoMatrix scales it, so it takes about two seconds.
    /// </summary>
    const float FOCUS_SPEED = 5.0f;
    const float MIN_CHANGE_TIME = 4.0f;
    const float MAX_CHANGE_TIME = 8.0f;
    const float VINE_SPEED = 8f;
    /// <summary>
    /// Vine points closer than this push each other apart in UpdateVinePositions; the push strength
    /// ramps in over the first VINE_COLLISION_ON_TIME seconds of growth.
    /// </summary>
    const float VINE_COLLISION_RADIUS = 2.0f;
    const float VINE_COLLISION_ON_TIME = 2.0f;
    /// <summary>
    /// UpdateStartSequence interpolates each START/END pair by m_fBallTimer from 0 to 1; the ball's
    /// Y position is always 0.75 of its X.
    /// </summary>
    const float BALL_POSITION_START = -30.0f;
    const float BALL_POSITION_END = 0.0f;
    const float BALL_ROTATION_START = 60.0f;
    const float BALL_ROTATION_END = -360.0f;
    const float BALL_SCALE_START = 0.36f;
    const float BALL_SCALE_END = 0.0525f;
    /// <summary>
    /// Seconds of growth before the ball begins to fade, and also the length of that fade.
    /// </summary>
    const float LOGO_FADE_OUT_TIME = 20.0f;

    CCamera m_Camera;
    CVine[] m_Vine;
    Effect m_Effect;
    Effect m_MeshShader;
    VertexDeclaration m_VertexDecl;
    /// <summary>
    /// Triangle indices shared by every CVine: 255 bands between consecutive rings, each band 8
    /// quads of two triangles, over a vertex array of 256 rings of 8 points.
    /// </summary>
    public static short[] m_IndexBuffer;
    /// <summary>
    /// The scene that built m_IndexBuffer last; only it drops it.
    /// </summary>
    static CVineScene m_IndexOwner;

    /// <summary>
    /// The fixed seed set in the constructor gives each vine the same radius on every run.
    /// </summary>
    public static System.Random m_Random;

    /// <summary>
    /// Seconds since vine growth began; drives the per-vine sine offsets and the collision ramp.
    /// </summary>
    float m_fTotalSceneTime;

    /// <summary>
    /// Unit direction of the current path segment in scene space, recomputed every growth frame.
    /// </summary>
    Vector3 m_Velocity;
    /// <summary>
    /// Trails m_WantedFocus; the vines swirl around this point.
    /// </summary>
    Vector3 m_Focus;
    /// <summary>
    /// Leading point that moves along the path at FOCUS_SPEED and decides when m_PathIndex
    /// advances.
    /// </summary>
    Vector3 m_WantedFocus;
    /// <summary>
    /// Target point for each vine, handed to the vines through SetPosition.
    /// </summary>
    Vector3[] m_VinePosition;

    /// <summary>
    /// Degrees the camera's side offset has turned about the viewing axis.
    /// </summary>
    float m_CameraRotation = 0.0f;
    /// <summary>
    /// Eased camera targets that UpdateCamera turns into m_Camera's focus and position.
    /// </summary>
    Vector3 m_CameraFocus = new Vector3(0.0f, 0.0f, 0.0f);
    Vector3 m_CameraPosition = new Vector3(0.0f, 0.0f, 0.0f);

    /// <summary>
    /// Route for the vines on the XZ plane, in path units; m_LogoMatrix maps it into scene space
    /// with the first point at the origin. The last point only sets the direction of the final
    /// segment, since m_PathIndex stops at Length - 2, which is 33.
    /// </summary>
    Vector3[] m_vecVinePath = new Vector3[]{
        new Vector3(-937.053f, 0f, 392.892f),
        new Vector3(-693.459f, 0f, 447.896f),
        new Vector3(-526.48f, 0f, 398.783f),
        new Vector3(-463.617f, 0f, 178.761f),
        new Vector3(-481.298f, 0f, -37.332f),

        new Vector3(-548.091f, 0f, -239.674f),
        new Vector3(-438.081f, 0f, -115.913f),
        new Vector3(-406.65f, 0f, 60.886f),
        new Vector3(-394.864f, 0f, 275.012f),
        new Vector3(-430.226f, 0f, 438.063f),

        new Vector3(-225.921f, 0f, 457.706f),
        new Vector3(-84.479f, 0f, 383.055f),
        new Vector3(-22.797f, 0f, 252.732f),
        new Vector3(-124.361f, 0f, 106.849f),
        new Vector3(-264.704f, 0f, 82.843f),

        new Vector3(-166.835f, 0f, -50.114f),
        new Vector3(1.205f, 0f, -175.684f),
        new Vector3(178.478f, 0f, -175.684f),
        new Vector3(318.821f, 0f, -168.298f),
        new Vector3(431.463f, 0f, -46.423f),

        new Vector3(440.696f, 0f, 88.379f),
        new Vector3(315.126f, 0f, 136.39f),
        new Vector3(128.618f, 0f, 193.634f),
        new Vector3(87.992f, 0f, 335.822f),
        new Vector3(156.316f, 0f, 431.844f),

        new Vector3(278.191f, 0f, 424.457f),
        new Vector3(448.078f, 0f, 424.457f),
        new Vector3(658.591f, 0f, 426.304f),
        new Vector3(762f, 0f, 306.274f),
        new Vector3(769.387f, 0f, 189.939f),

        new Vector3(767.54f, 0f, 55.136f),
        new Vector3(763.845f, 0f, -81.513f),
        new Vector3(769.384f, 0f, -249.555f),
        new Vector3(769.384f, 0f, -349.555f),
        new Vector3(769.384f, 0f, -449.555f),
    };

    /// <summary>
    /// Resting camera pose for the end; the focus sits about one unit from the position, almost
    /// straight along +Y.
    /// </summary>
    Vector3 m_FinalCameraPos = new Vector3(-9.933967f, -85.90569f, 41.28253f);
    Vector3 m_FinalCameraFocus = new Vector3(-9.709928f, -84.93227f, 41.235f);

    Model m_XboxBall;
    Model m_XboxBallInner;
    /// <summary>
    /// Progress of the ball intro from 0 to 1; the intro counts as finished above 0.999.
    /// </summary>
    float m_fBallTimer = 0.0f;
    Matrix m_BallMtx;
    /// <summary>
    /// Progress of the background darkening from 0 to 1; any value above 0 also turns on the bloom
    /// chain in Render.
    /// </summary>
    float m_fLightTimer = 0.0f;
    /// <summary>
    /// Grey level that falls from 200 to 0; it sets the clear colour, the outer ball's lighting and
    /// the overlay alpha.
    /// </summary>
    Byte m_BackColor;
    /// <summary>
    /// Seconds of growth; after LOGO_FADE_OUT_TIME the ball starts to fade.
    /// </summary>
    float m_fGrowTime = 0.0f;
    Matrix m_LogoMatrix;
    /// <summary>
    /// Start index of the current path segment, from 0 to 33; at 33 the camera switches to its
    /// final move and vine geometry stops changing.
    /// </summary>
    int m_PathIndex;

    /// <summary>
    /// Camera position on the last tracked frame; the final move measures its progress against
    /// this.
    /// </summary>
    Vector3 m_CameraStartPos;

    public CVineScene()
    {   
        // Must be set before the CVine constructors below read it.
        m_Random = new System.Random(0x7edacb54);

        m_Camera = new CCamera();
        m_Camera.Focus = new Vector3(0.0f, 0.0f, 0.0f);
        m_Camera.Position = new Vector3(0.0f, 0.0f, 60.0f);
        m_Camera.Rotation = new Vector3(0.0f, 180.0f, 0.0f);

        m_CameraRotation = 0.0f;
        m_CameraFocus = new Vector3(0.0f, 0.0f, 0.0f);
        m_CameraPosition = new Vector3(0.0f, 0.0f, 0.0f);

        m_fBallTimer = 0.0f;
        m_fLightTimer = 0.0f;
        m_fGrowTime = 0.0f;

        m_Focus = new Vector3(0.0f, 0.0f, 0.0f);
        m_WantedFocus = new Vector3(0.0f, 0.0f, 0.0f);
        m_Velocity = new Vector3(0.0f, 0.1f, 0.9f);
        m_VinePosition = new Vector3[NUM_VINES];

        m_fTotalSceneTime = 0.0f;

        m_BackColor = 200;

        // Render puts this declaration on the device before drawing the vines from user arrays.
        m_VertexDecl = new VertexDeclaration(CFramework.GraphicsDevice, VertexPosColorNormal.VertexElements);

        // 12288 is 256 rings times 8 points times 6 indices; the loop fills 255 rings' worth,
        // 12240, because the last ring has no ring after it to join. The newest scene replaces the
        // static array and becomes its owner.
        m_IndexBuffer = new short[12288];
        m_IndexOwner = this;

        // For ring s and point p, with i = s*8 + p, the quad between points p and p+1 on rings s
        // and s+1 becomes the triangles (i, i+8, i+1) and (i+8, i+9, i+1).
        for (int slice = 0; slice < 255; slice++)
        {
            for (int p = 0; p < 8; p++)
            {
                int i = slice * 8 + p;
                int off = 6 * p + slice * 6 * 8;

                // Point 7 wraps back to point 0 of the same ring; for ring 0 this gives (7, 15, 0)
                // and (15, 8, 0). The largest index written is 2047, the last vertex of ring 255.
                if (p == 7)
                {
                    m_IndexBuffer[off + 0] = (short)(i + 0);
                    m_IndexBuffer[off + 1] = (short)(i + 8);
                    m_IndexBuffer[off + 2] = (short)(i + 1 - 8);

                    m_IndexBuffer[off + 3] = (short)(i + 8);
                    m_IndexBuffer[off + 4] = (short)(i + 8 + 1 - 8);
                    m_IndexBuffer[off + 5] = (short)(i + 1 - 8);
                }
                else
                {
                    m_IndexBuffer[off + 0] = (short)(i + 0);
                    m_IndexBuffer[off + 1] = (short)(i + 8);
                    m_IndexBuffer[off + 2] = (short)(i + 1);

                    m_IndexBuffer[off + 3] = (short)(i + 8);
                    m_IndexBuffer[off + 4] = (short)(i + 8 + 1);
                    m_IndexBuffer[off + 5] = (short)(i + 1);
                }
            }
        }

        m_Effect = m_ContentManager.Load<Effect>("Media\\Shaders\\vine");

        m_Vine = new CVine[NUM_VINES];

        for ( int i = 0; i < NUM_VINES; ++i )
        {
            // Vine i starts on the unit circle in the XZ plane, at i times 360/19 degrees.
            Matrix rot_mat = Matrix.CreateRotationY( i * MathHelper.ToRadians( ( 360.0f / NUM_VINES ) ) );
            m_VinePosition[ i ] = Vector3.Transform( 1.0f * Vector3.Right, rot_mat );
            m_Vine[ i ] = new CVine( m_VinePosition[ i ], i );
        }

        // Applied left to right to row vectors: move the first path point to the origin, turn -90
        // degrees about Y, then scale by 0.04. The X rotation is zero.
        m_LogoMatrix = Matrix.Identity;
        m_LogoMatrix *= Matrix.CreateTranslation( -m_vecVinePath[ 0 ] );
        m_LogoMatrix *= Matrix.CreateRotationX( MathHelper.ToRadians( 0.0f ) );
        m_LogoMatrix *= Matrix.CreateRotationY( MathHelper.ToRadians( -90.0f ) );
        m_LogoMatrix *= Matrix.CreateScale( 0.04f );
        
        m_XboxBall = m_ContentManager.Load<Model>("Media\\Models\\xboxball");
        m_XboxBallInner = m_ContentManager.Load<Model>("Media\\Models\\xboxball_inner");
        
        m_MeshShader = m_ContentManager.Load<Effect>("Media\\Shaders\\mesh");
        
        // Both models use the mesh shader, so Render can set the same parameters on every mesh
        // effect.
        CGfxHelper.SetModelEffect(m_XboxBall, m_MeshShader);
        CGfxHelper.SetModelEffect(m_XboxBallInner, m_MeshShader);
    }

    public override void Start()
    {
        base.Start();

        CFramework.Overlay.Visible = true;

        CFramework.SceneManager.MusicSync = true;
    }

    public override void Stop()
    {
        base.Stop();
    }

    /// <summary>
    /// Finalizer that releases the camera and shaders and drops references. The shared index array
    /// is dropped only if this instance built it last, so an older scene finalized later leaves a
    /// newer scene's array in place.
    /// </summary>
    ~CVineScene()
    {
        m_Camera.Dispose();

        if (m_IndexOwner == this)
        {
            m_IndexBuffer = null;
        }

        m_VinePosition = null;

        m_MeshShader.Dispose();
        m_MeshShader = null;

        m_Effect.Dispose();
        m_Effect = null;

        for ( int i = 0; i < NUM_VINES; ++i )
        {
            m_Vine[ i ] = null;
        }

        m_Vine = null;
    }

    public override void Render()
    {
        CFramework.PostProcess.BeginRenderStage( CPostProcess.RenderStage.COLOR );
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;

        // color_ratio runs from 1 at m_BackColor 200 down to 0 and becomes the overlay alpha. The
        // clear grey is m_BackColor + 16, at most 216, so the byte cast stays in range.
        float color_ratio = m_BackColor / 200.0f;
        byte color = (byte)( m_BackColor + 16 );

        CFramework.GraphicsDevice.Clear( ClearOptions.Target | ClearOptions.DepthBuffer, new Color( color, color, color, 255) , 1.0f, 0 );

        CCamera.SetCurrentCamera( m_Camera );

        // After LOGO_FADE_OUT_TIME seconds of growth the ball fades linearly over the same span.
        // At 30 s, fLightTime = 1 - 10/20 = 0.5 and alpha is 127; from 40 s alpha is 0 and the
        // ball is not drawn.
        byte alpha = 255;
        if (m_fGrowTime > LOGO_FADE_OUT_TIME)
        {
            float fLightTime = 1.0f - (m_fGrowTime - LOGO_FADE_OUT_TIME) / LOGO_FADE_OUT_TIME;
            if (fLightTime < 0.0f)
            {
                fLightTime = 0.0f;
            }
            alpha = (byte)(fLightTime * 255);
        }

        // Row-vector order: model, then view, then projection.
        Matrix mtxModelView = m_BallMtx * m_Camera.ViewMtx;
        Matrix mtxModelViewProj = m_BallMtx * m_Camera.ViewMtx * m_Camera.ProjectionMtx;

        if (alpha > 0)
        {
            foreach (ModelMesh mesh in m_XboxBall.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques["RenderSceneColorPass"];
                
                    effect.Parameters["g_bUseColor"].SetValue(false);
                
                    effect.Parameters["g_mProj"].SetValue(m_Camera.ProjectionMtx);
                    effect.Parameters["g_mModel"].SetValue(m_BallMtx);
                    effect.Parameters["g_mModelView"].SetValue(mtxModelView);
                    effect.Parameters["g_mModelViewProj"].SetValue(mtxModelViewProj);
                    effect.Parameters["g_fFocalPlaneLength"].SetValue(m_Camera.FocalPlane);
                
                    // The outer shell is lit with the background grey, so it darkens along with
                    // the background.
                    effect.Parameters["g_vLightColor"].SetValue(CGfxHelper.RGB(m_BackColor, m_BackColor, m_BackColor));
                    effect.Parameters["g_PointLightRadius"].SetValue(0.0f);
                
                    effect.Parameters["g_AmbientColor"].SetValue(CGfxHelper.RGBA(16, 16, 16, alpha));
                    effect.Parameters["g_DiffuseColor"].SetValue(CGfxHelper.RGBA(m_BackColor, m_BackColor, m_BackColor, alpha));
                    effect.Parameters["g_fSpecularStrength"].SetValue(16.0f);
                    effect.Parameters["g_vSpecularColor"].SetValue(CGfxHelper.RGB(m_BackColor, m_BackColor, m_BackColor));
                
                    effect.CommitChanges();
                }
            
                mesh.Draw();
            }

            // The inner mesh does not follow the background level: it has no directional light, a
            // fixed green point light of radius 24 at Vector3.Zero, and a fixed green ambient.
            foreach (ModelMesh mesh in m_XboxBallInner.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques["RenderSceneColorPass"];
                
                    effect.Parameters["g_bUseColor"].SetValue(false);
                
                    effect.Parameters["g_mProj"].SetValue(m_Camera.ProjectionMtx);
                    effect.Parameters["g_mModel"].SetValue(m_BallMtx);
                    effect.Parameters["g_mModelView"].SetValue(mtxModelView);
                    effect.Parameters["g_mModelViewProj"].SetValue(mtxModelViewProj);
                    effect.Parameters["g_fFocalPlaneLength"].SetValue(m_Camera.FocalPlane);
                
                    effect.Parameters["g_vLightColor"].SetValue(CGfxHelper.RGB(0, 0, 0));
                    effect.Parameters["g_PointLightRadius"].SetValue(24.0f);
                    effect.Parameters["g_vPointLightPos"].SetValue(Vector3.Zero);
                    effect.Parameters["g_vPointLightColor"].SetValue(CGfxHelper.RGB(208, 247, 130));
                
                    effect.Parameters["g_AmbientColor"].SetValue(CGfxHelper.RGBA(104, 123, 65, 255));
                    effect.Parameters["g_DiffuseColor"].SetValue(CGfxHelper.RGBA(0, 0, 0, 0));
                    effect.Parameters["g_fSpecularStrength"].SetValue(16.0f);
                    effect.Parameters["g_vSpecularColor"].SetValue(CGfxHelper.RGB(0, 0, 0));
                
                    effect.CommitChanges();
                }
            
                mesh.Draw();
            }
        }
        
        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDecl;

        // Vine vertices are already in scene space, so the view matrix serves as model-view.
        m_Effect.CurrentTechnique = m_Effect.Techniques["RenderVine"];

        m_Effect.Parameters["g_mProj"].SetValue(m_Camera.ProjectionMtx);
        m_Effect.Parameters["g_mModelView"].SetValue(m_Camera.ViewMtx);
        m_Effect.Parameters["g_fFocalPlaneLength"].SetValue(m_Camera.FocalPlane);

        m_Effect.Begin();

        foreach (EffectPass pass in m_Effect.CurrentTechnique.Passes)
        {
            pass.Begin();

            for (int i = 0; i < NUM_VINES; ++i)
            {
                m_Vine[i].Render();
            }

            pass.End();
        }
        
        m_Effect.End();

        CFramework.PostProcess.EndRenderStage();

        // post processing
        if (m_fLightTimer > 0.0f)
        {
            // Runs only after the light transition has started, because m_fLightTimer stays 0
            // through the ball intro. The order is two down-filters, a bright pass, two horizontal
            // and vertical bloom rounds, an up-filter and a combine.
            CFramework.PostProcess.Begin();
            CFramework.PostProcess.Render( CPostProcess.EFFECT.COLOR_DOWN_FILTER4 );
            CFramework.PostProcess.Render( CPostProcess.EFFECT.COLOR_DOWN_FILTER4 );

            CFramework.PostProcess.Render( CPostProcess.EFFECT.COLOR_BRIGHT_PASS );
            CFramework.PostProcess.Render( CPostProcess.EFFECT.COLOR_BLOOM_H );
            CFramework.PostProcess.Render( CPostProcess.EFFECT.COLOR_BLOOM_V );
            CFramework.PostProcess.Render( CPostProcess.EFFECT.COLOR_BLOOM_H );
            CFramework.PostProcess.Render( CPostProcess.EFFECT.COLOR_BLOOM_V );

            CFramework.PostProcess.Render( CPostProcess.EFFECT.COLOR_UP_FILTER4 );
            
            CFramework.PostProcess.Render( CPostProcess.EFFECT.COLOR_COMBINE4 );
            CFramework.PostProcess.End();
        }

        if (m_BackColor > 0)
        {
            // Draws the original target over the screen with alpha from color_ratio; for example,
            // m_BackColor 100 gives alpha 127. Once the background is fully dark, this draw is
            // skipped.
            CGfxHelper.DrawQuad(CFramework.PostProcess.OriginalTarget.GetTexture(), Vector2.Zero , new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), 
                new Color( 255, 255, 255, (byte)(255.0f * color_ratio)));
        }

        base.Render();
    }
    
    public override void Update(float time)
    {
        base.Update(time);

        // The && short-circuits, so the light transition waits for the ball intro to finish.
        // Growth then waits until m_fLightTimer passes 0.4.
        if ( UpdateStartSequence( time ) && UpdateLightTransition( time ) )
        {
            m_fGrowTime += time;

            RandomVineGrowth(time);
            // While segments remain, the camera tracks the vines. UpdateLightTransition may
            // already have called UpdateCamera this frame while m_fLightTimer is under 0.98.
            if (m_PathIndex != m_vecVinePath.Length - 2)
            {
                UpdateCamera(time, true);

                m_CameraStartPos = m_Camera.Position;
            }
            else
            {
                // dist_ratio is 1 at the last tracked position and 0 at the final pose, so the
                // focus blend rate 1.5 * (1 - ratio) rises from 0. Halfway there the rate is 0.75,
                // so the focus holds at first and catches up as the camera arrives.
                float dist_ratio = Vector3.Distance(m_FinalCameraPos, m_Camera.Position) / Vector3.Distance(m_FinalCameraPos, m_CameraStartPos);

                m_Camera.Focus = CMath.BlendTwoVariables(m_Camera.Focus, m_FinalCameraFocus, 1.5f * (1.0f - dist_ratio), time);
                m_Camera.Position = CMath.BlendTwoVariables(m_Camera.Position, m_FinalCameraPos, 1.5f, time);
            }
            
            // Runs after the steering step, so separation works on this frame's targets.
            UpdateVinePositions(time);
        }
    }

    /// <summary>
    /// Moves the leading point along the current segment and advances to the next segment within
    /// one unit of its end. It then gives each vine a target offset from the trailing focus by
    /// three sine waves, in a frame built from the travel direction.
    /// </summary>
    void RandomVineGrowth( float time )
    {
        Vector3 posA = Vector3.Transform( m_vecVinePath[ m_PathIndex ], m_LogoMatrix );
        Vector3 posB = Vector3.Transform( m_vecVinePath[ m_PathIndex + 1 ], m_LogoMatrix );

        m_Velocity = posB - posA;
        m_Velocity.Normalize();

        // Advancing stops at index 33; after that m_WantedFocus keeps moving in the last segment's
        // direction.
        if ( Vector3.Distance( m_WantedFocus, posB ) < 1.0f && m_PathIndex < m_vecVinePath.Length - 2 )
        {
            m_PathIndex++;
        }
        
        m_WantedFocus += FOCUS_SPEED * m_Velocity * time;
        m_Focus = CMath.BlendTwoVariables( m_Focus, m_WantedFocus, 0.9f, time );

        // By the cross product, side and up are both perpendicular to the travel direction and to
        // each other. After normalizing, they span the plane across the path.
        Vector3 side = Vector3.Cross( CMath.Perpendicular( m_Velocity ), m_Velocity );
        Vector3 up = Vector3.Cross( m_Velocity, side );

        side = Vector3.Normalize( side );
        up = Vector3.Normalize( up );

        Vector3 focus_pos;

        for ( int i = 0; i < NUM_VINES; ++i )
        {
            focus_pos = m_Focus;
            // Offsets scale by the vine's radius over VINE_RADIUS, 0.5 to 1 for radii 0.1 to 0.2.
            // Angles are in degrees: 18 * (time + 29i) along the path with amplitude about 1, and
            // 79 * (time + offset) across it with amplitude about 5. The time here is the previous
            // frame's, since UpdateVinePositions advances it afterwards.
            focus_pos += ( ( m_Vine[ i ].m_fRadius / CVine.VINE_RADIUS ) * 1.01f ) * ( m_Velocity * (float)Math.Sin( 18.0f * MathHelper.ToRadians( m_fTotalSceneTime + 29.0f * i ) ) );
            focus_pos += ( ( m_Vine[ i ].m_fRadius / CVine.VINE_RADIUS ) * 5.04f ) * ( side * (float)Math.Sin( 79.0f * MathHelper.ToRadians( m_fTotalSceneTime + 17.0f * i ) ) );
            focus_pos += ( ( m_Vine[ i ].m_fRadius / CVine.VINE_RADIUS ) * 5.03f ) * ( up * (float)Math.Cos( 79.0f * MathHelper.ToRadians( m_fTotalSceneTime + 39.0f * i ) ) );

            // Easing toward the target makes each vine lag behind its swirl.
            m_VinePosition[ i ] = CMath.BlendTwoVariables( m_VinePosition[ i ], focus_pos, 1.3f, time );
        }
    }

    /// <summary>
    /// Pushes the vine points apart pairwise, then hands them to the vines while path segments
    /// remain.
    /// </summary>
    void UpdateVinePositions( float time )
    {
        float dist_scale = 1.0f;

        m_fTotalSceneTime += time;

        // dist_scale ramps from 0 to 1 over the first 2 seconds, for example 0.5 at 1 s. The vines
        // start on a unit circle, so every pair begins within the collision radius and separates
        // gently.
        if (m_fTotalSceneTime < VINE_COLLISION_ON_TIME)
        {
            dist_scale = m_fTotalSceneTime / VINE_COLLISION_ON_TIME;
        }

        for ( int i = 0; i < NUM_VINES; ++i )
        {
            for ( int j = NUM_VINES - 1; j >= 0; --j )
            {
                if ( j == i )
                {
                    continue;
                }

                Vector3 dir = m_VinePosition[i] - m_VinePosition[j];
                float dist = (float)Math.Sqrt(dir.LengthSquared());
                
                // The push grows with the square of the overlap: at dist 1 and full scale, the
                // point moves 1 unit. Points move in place, so later pairs in the same pass see
                // moved positions, and each pair is handled from both sides.
                if ( dist < VINE_COLLISION_RADIUS )
                {
                    float ratio = VINE_COLLISION_RADIUS - dist;
                    dir = Vector3.Normalize( dir ) * dist_scale;
                    m_VinePosition[i] += dir * (ratio * ratio);
                }
            }
        }

        // At index 33 the vines stop receiving positions and adding rings, so their geometry
        // freezes during the final camera move.
        if ( m_PathIndex < m_vecVinePath.Length - 2 )
        {
            for ( int i = 0; i < NUM_VINES; ++i )
            {
                m_Vine[i].SetPosition(m_VinePosition[i]);
                m_Vine[i].Update(time);
            }
        }
    }

    /// <summary>
    /// Places m_Camera on the line from m_CameraFocus to m_CameraPosition, pushed out along it and
    /// offset sideways by CAMERA_SIDE_VIEW, with the offset turned m_CameraRotation degrees about
    /// the line. When track is set, it first advances the rotation. It also eases the focus toward
    /// the vines' average and the position toward the leading point.
    /// </summary>
    void UpdateCamera(float elapsed_time, bool track)
    {
        Vector3 average_position = Vector3.Zero;

        if (track)
        {
            m_CameraRotation += CAMERA_ROTATE_SPEED * elapsed_time;

            for (int i = 0; i < NUM_VINES; i++)
            {
                average_position += m_VinePosition[i];
            }

            m_CameraFocus = CMath.BlendTwoVariables(m_CameraFocus, average_position / NUM_VINES, 1.7f, elapsed_time);
            m_CameraPosition = CMath.BlendTwoVariables(m_CameraPosition, m_WantedFocus, 0.6f, elapsed_time);
        }
        // camera_dir points from the focus to the position. In the intro, focus (0,0,0) and
        // position (0,0,60) give (0,0,1), which places the camera at (0,0,70) plus the side
        // offset.
        Vector3 camera_dir = Vector3.Normalize(m_CameraPosition - m_CameraFocus);

        Matrix rot_mtx = Matrix.CreateFromAxisAngle(camera_dir, MathHelper.ToRadians(m_CameraRotation));

        Vector3 camera_side = CMath.Perpendicular(camera_dir) * CAMERA_SIDE_VIEW;

        m_Camera.Focus = m_CameraFocus + camera_dir * CAMERA_FOCUS_LOOK_AHEAD;
        m_Camera.Position = m_CameraPosition + camera_dir * CAMERA_LOOK_AHEAD;
        m_Camera.Position += Vector3.TransformNormal(camera_side, rot_mtx);
    }

    /// <summary>
    /// Returns whether m_fBallTimer had already passed 0.999 before this call. Until then, each
    /// call rebuilds the ball matrix, steps the timer toward 1 and pins the camera.
    /// </summary>
    bool UpdateStartSequence(float time)
    {
        bool bFinish = m_fBallTimer > 0.999f;

        if (false == bFinish)
        {
            // At timer 0 the ball has scale 0.36, sits at (-30, -22.5, 0) and is turned -60
            // degrees about Y. At timer 1 it has scale 0.0525, sits at the origin and is turned
            // -480 degrees.
            float current_ball_scale = BALL_SCALE_START + (BALL_SCALE_END - BALL_SCALE_START) * m_fBallTimer;
            float current_ball_position_x = BALL_POSITION_START + (BALL_POSITION_END - BALL_POSITION_START) * m_fBallTimer;
            float current_ball_position_y = current_ball_position_x * 0.75f;
            float current_ball_rotation = BALL_ROTATION_START + (BALL_ROTATION_END - BALL_ROTATION_START) * m_fBallTimer;

            // Row-vector order: tilt about Z and X, spin about Y, scale, then translate.
            m_BallMtx =
                Matrix.CreateRotationZ(MathHelper.ToRadians(20.0f)) *
                Matrix.CreateRotationX(MathHelper.ToRadians(5.0f)) *
                Matrix.CreateRotationY(MathHelper.ToRadians(-120 + current_ball_rotation)) *
                Matrix.CreateScale(current_ball_scale) *
                Matrix.CreateTranslation(new Vector3(current_ball_position_x, current_ball_position_y, 0.0f));

            // Below 0.2 the timer eases at a fixed rate of 0.25. Above it, the rate is 5 times the
            // timer, 2.5 at 0.5, so the intro speeds up toward its end.
            if (m_fBallTimer < 0.2f)
            {
                m_fBallTimer = CMath.BlendTwoVariables(m_fBallTimer, 1.0f, 0.25f, time);
            }
            else
            {
                m_fBallTimer = CMath.BlendTwoVariables(m_fBallTimer, 1.0f, 5.0f * m_fBallTimer, time);
            }

            // Re-pins the camera targets every intro frame so UpdateCamera without tracking keeps
            // a fixed view.
            m_Camera.Focus = m_CameraFocus = new Vector3(0.0f, 0.0f, 0.0f);
            m_Camera.Position = m_CameraPosition = new Vector3(0.0f, 0.0f, 60.0f);

            UpdateCamera(time, false);
        }

        return bFinish;
    }

    /// <summary>
    /// Steps m_fLightTimer toward 1 at rate 0.6 and maps it to the grey level; 0.5 gives
    /// m_BackColor 100. From 0.98 the level is forced to 0 and the camera is no longer updated
    /// here. Returns true once the timer passes 0.4, so growth starts while the background is still
    /// fading.
    /// </summary>
    bool UpdateLightTransition(float time)
    {
        m_fLightTimer = CMath.BlendTwoVariables(m_fLightTimer, 1.0f, 0.6f, time);

        if (m_fLightTimer < 0.98f)
        {
            m_BackColor = (byte)(200.0f * (1.0f - m_fLightTimer));

            UpdateCamera(time, true);
        }
        else
        {
            m_BackColor = 0;
        }

        return m_fLightTimer > 0.4f;
    }

    /// <summary>
    /// One growing tube. It records a ring of eight vertices whenever its target has moved more
    /// than VINE_STEPS, widens each ring from 0 to its own radius, and draws the rings with the
    /// scene's shared indices. Rings fill eight buffers of 256 in turn, and the oldest buffer is
    /// reused once all eight are full.
    /// </summary>
    private class CVine
    {
        /// <summary>
        /// One ring: its current radius, its centre, and eight unit directions from the centre to
        /// its points.
        /// </summary>
        private class SliceInfo
        {
            public float m_fRadius;
            public Vector3 m_Origin;
            public Vector3[] m_Position;
        }

        /// <summary>
        /// m_VineLength rings in use; ring k's vertices sit at m_Verts[k*8] to m_Verts[k*8+7],
        /// matching the layout of m_IndexBuffer.
        /// </summary>
        private class BufferInfo
        {
            public int m_VineLength = 0;    
            public VertexPosColorNormal[] m_Verts;
            public SliceInfo[] m_SliceInfo;
        }

        public const int NUM_BUFFERS = 8;
        public const int MAX_SLICES = 256;
        /// <summary>
        /// Minimum distance between consecutive ring centres.
        /// </summary>
        public const float VINE_STEPS = 0.1f;

        public const float VINE_RADIUS = 0.2f;
        /// <summary>
        /// Radius growth per second; a ring reaches 0.2 in 2 seconds.
        /// </summary>
        public const float VINE_RADIUS_SPEED = 0.1f;

        public const int NUM_SLICE_POINTS = 8;

        /// <summary>
        /// Index of the buffer that receives new rings.
        /// </summary>
        int m_WorkBuffer = 0;
        BufferInfo[] m_Buffer;

        /// <summary>
        /// Final radius for every ring; the scene also reads it to scale this vine's swirl.
        /// </summary>
        public float m_fRadius;

        Vector3 m_Position;
        Vector3 m_LastSlicePosition;

        public CVine(Vector3 start_pos, int vine_num)
        {
            // Radius lies in [0.1, 0.2).
            m_fRadius = 0.1f + (float)CVineScene.m_Random.NextDouble() * VINE_RADIUS * 0.5f;

            m_Position = start_pos;
            m_LastSlicePosition = start_pos;

            m_WorkBuffer = 0;
            m_Buffer = new BufferInfo[NUM_BUFFERS];

            // Colour dims with vine number: vine 0 gets ratio 1.0, vine 18 about 0.53. Every
            // vertex of every buffer gets this colour here, and it is not changed later.
            float ratio = 0.5f + (CVineScene.NUM_VINES - vine_num) / 38.0f;
            Color c = new Color((byte)(158 * ratio), (byte)(197 * ratio), (byte)(80 * ratio));

            for (int b = 0; b < NUM_BUFFERS; b++)
            {                
                m_Buffer[b] = new BufferInfo();
                m_Buffer[b].m_VineLength = 0;

                m_Buffer[b].m_SliceInfo = new SliceInfo[MAX_SLICES];
                m_Buffer[b].m_Verts = new VertexPosColorNormal[MAX_SLICES * NUM_SLICE_POINTS];

                for (int i = 0; i < MAX_SLICES; i++)
                {
                    m_Buffer[b].m_SliceInfo[i] = new SliceInfo();

                    m_Buffer[b].m_SliceInfo[i].m_Position = new Vector3[NUM_SLICE_POINTS];

                    for (int j = 0; j < NUM_SLICE_POINTS; j++)
                    {
                        m_Buffer[b].m_Verts[j + i * NUM_SLICE_POINTS].Color = c;
                    }
                }
            }
        }

        ~CVine()
        {
            for (int b = 0; b < NUM_BUFFERS; b++)
            {
                for (int i = 0; i < MAX_SLICES; i++)
                {
                    m_Buffer[b].m_SliceInfo[i].m_Position = null;
                    m_Buffer[b].m_SliceInfo[i] = null;
                }
                m_Buffer[b].m_SliceInfo = null;
                m_Buffer[b].m_Verts = null;
                m_Buffer[b] = null;
            }
            m_Buffer = null;
        }

        /// <summary>
        /// Adds a ring when the target is more than 0.1 from the last ring, oriented along the
        /// movement since then. It then grows every ring below m_fRadius by 0.1 per second, clamped
        /// to m_fRadius, and rebuilds its vertices as centre plus radius times direction. A ring
        /// added in this call starts at radius 0, so its full-width positions from AddSlice are
        /// replaced in the same call.
        /// </summary>
        public void Update(float time)
        {
            if (Vector3.DistanceSquared(m_Position, m_LastSlicePosition) > (VINE_STEPS * VINE_STEPS))
            {
                AddSlice(m_Position, m_Position - m_LastSlicePosition);

                m_LastSlicePosition = m_Position;
            }

            for (int b = 0; b < NUM_BUFFERS; b++)
            {
                BufferInfo buffer = m_Buffer[b];

                for (int slice = 0; slice < buffer.m_VineLength; slice++)
                {
                    if (buffer.m_SliceInfo[slice].m_fRadius < m_fRadius)
                    {
                        buffer.m_SliceInfo[slice].m_fRadius += VINE_RADIUS_SPEED * time;

                        if (buffer.m_SliceInfo[slice].m_fRadius > m_fRadius)
                        {
                            buffer.m_SliceInfo[slice].m_fRadius = m_fRadius;
                        }

                        float radius = buffer.m_SliceInfo[slice].m_fRadius;
                        Vector3 center = buffer.m_SliceInfo[slice].m_Origin;

                        for (int i = 0; i < NUM_SLICE_POINTS; i++)
                        {
                            buffer.m_Verts[i + (slice * NUM_SLICE_POINTS)].Position = center + (radius * buffer.m_SliceInfo[slice].m_Position[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws each buffer with at least two rings; k rings give (k-1)*16 triangles. A full
        /// buffer of 256 rings gives 4080 triangles, using the 12240 filled indices. The caller
        /// must have begun an effect pass and set the vertex declaration.
        /// </summary>
        public void Render()
        {
            for (int i = 0; i < NUM_BUFFERS; i++)
            {
                if (m_Buffer[i].m_VineLength > 1)
                {
                    CFramework.GraphicsDevice.DrawUserIndexedPrimitives( PrimitiveType.TriangleList,
                        m_Buffer[i].m_Verts, 0, MAX_SLICES * NUM_SLICE_POINTS, CVineScene.m_IndexBuffer, 0, (m_Buffer[i].m_VineLength - 1) * (2 * NUM_SLICE_POINTS) );
                }
            }
        }

        public void SetPosition(Vector3 position)
        {
            m_Position = position;
        }

        /// <summary>
        /// Writes a new ring into the work buffer's next slot. It builds an axis frame with Up
        /// along direction and places eight points at 45-degree steps on a circle of VINE_RADIUS
        /// across it. It also stores their unit directions for Update to rescale. Update calls this
        /// only after a move longer than VINE_STEPS, so direction is never zero there.
        /// </summary>
        public void AddSlice(Vector3 slice_pos, Vector3 direction)
        {
            // When the buffer is full, the last ring is carried over into slot 0 of the next
            // buffer so the tube has no gap: its vertices, origin, radius and directions all come
            // from the previous buffer's last slot.
            if (m_Buffer[m_WorkBuffer].m_VineLength > (MAX_SLICES-1))
            {
                int prev_buffer = m_WorkBuffer;
                // Buffers cycle through all eight; setting the length to 1 discards whatever a
                // reused buffer held.
                m_WorkBuffer = ((m_WorkBuffer+1) % NUM_BUFFERS);
                m_Buffer[m_WorkBuffer].m_VineLength = 1;
                
                BufferInfo prev = m_Buffer[prev_buffer];
                BufferInfo current = m_Buffer[m_WorkBuffer];

                int i = prev.m_VineLength - 1;
                current.m_SliceInfo[0].m_Origin = prev.m_SliceInfo[i].m_Origin;
                current.m_SliceInfo[0].m_fRadius = prev.m_SliceInfo[i].m_fRadius;

                for (int j = 0; j < NUM_SLICE_POINTS; j++)
                {
                    current.m_Verts[j] = prev.m_Verts[j + i * NUM_SLICE_POINTS];
                    current.m_SliceInfo[0].m_Position[j] = prev.m_SliceInfo[i].m_Position[j];
                }
            }
            BufferInfo buffer = m_Buffer[m_WorkBuffer];
                  
            int vine_length = buffer.m_VineLength;

            Matrix mat;
            // The matrix starts all zero and only its three axis rows are set, so Transform below
            // applies a rotation with no translation. Right is perpendicular to Up by the cross
            // product, and Forward completes the frame.
            mat = new Matrix();
            mat.Up = direction;
            mat.Up = Vector3.Normalize( mat.Up );
            mat.Right = Vector3.Cross( CMath.Perpendicular( mat.Up ), mat.Up );
            mat.Right = Vector3.Normalize( mat.Right );
            mat.Forward = Vector3.Cross( mat.Up, mat.Right);
            mat.Forward = Vector3.Normalize( mat.Forward );
            
            // The ring starts as a point and widens in Update.
            buffer.m_SliceInfo[vine_length].m_fRadius = 0.0f;
            buffer.m_SliceInfo[vine_length].m_Origin = slice_pos;
            
            for (int i = 0; i < NUM_SLICE_POINTS; i++)
            {
                // Rotating (VINE_RADIUS, 0, 0) about Y keeps each point in the local XZ plane,
                // which the frame maps onto the plane across Up.
                Matrix rot_mat = Matrix.CreateRotationY( i * MathHelper.ToRadians( ( 360.0f / NUM_SLICE_POINTS ) ) );
                
                Vector3 normal_pos = Vector3.Transform( new Vector3( VINE_RADIUS, 0.0f, 0.0f ), rot_mat );
                normal_pos = Vector3.Transform( normal_pos, mat );
                Vector3 normal = Vector3.Normalize(normal_pos);
                
                buffer.m_SliceInfo[vine_length].m_Position[i] = normal;
                buffer.m_Verts[i + vine_length * NUM_SLICE_POINTS].Normal = normal;
                buffer.m_Verts[i + vine_length * NUM_SLICE_POINTS].Position = slice_pos + normal_pos;
            }

            // The length can reach 256 here; the next call then moves on to the next buffer.
            buffer.m_VineLength++;
        }
    }
}
