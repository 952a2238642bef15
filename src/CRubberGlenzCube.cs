/*
 * Draws a rotating, half-transparent cube whose faces are each split into four triangles of
 * alternating colour, and delays each screen row of it by a different number of frames. The
 * constructor builds the mesh, a ring of m_Size off-screen targets of m_Size by m_Size pixels, and
 * a 2D effect for textured quads. Update advances the rotation and copies the camera matrices into
 * the mesh effect. Render then draws the cube into one target of the ring and rebuilds the visible
 * image from m_Size one-texel rows, with row i taken from a frame m_Size - 1 - i calls old. Update
 * should run before Render so the effect holds current matrices.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Demo360;

public class CRubberGlenzCube
{
    private CCamera m_Camera = null;

    private int     m_Size              = 0;
    /// <summary>
    /// Seconds accumulated by Update. Each axis angle is its rate times this total, so x_rot, y_rot
    /// and z_rot act as radians per second.
    /// </summary>
    private float   m_fRotation         = 0.0f;

    private BasicEffect             m_Effect                  = null;
    private VertexDeclaration       m_VertexDeclaration       = null;
    /// <summary>
    /// Sixty vertices in twelve groups of five: the four corners of one cube face plus that face's
    /// centre, once per colour.
    /// </summary>
    private VertexPositionColor[]   m_Vertices                = null;
    private short[]                 m_Indices                 = null;

    /// <summary>
    /// Target that the next Render draws into. It advances by one per Render and wraps at m_Size,
    /// so the targets form a ring holding the last m_Size frames.
    /// </summary>
    private int                     m_RenderBuffer;
    /// <summary>
    /// One m_Size by m_Size target per row of the final image. With size 128 that is 128 targets of
    /// 64 KB each at 32-bit colour.
    /// </summary>
    private RenderTarget2D[]        m_RenderTarget            = null;

    private Effect                  m_StripEffect		      = null;
	private VertexDeclaration       m_StripVertDecl           = null;
    private VertexPosColorTex[]     m_StripVerts              = null;
    
    public CRubberGlenzCube(int size)
    {
        m_Size = size;

        // setup camera
        m_Camera = new CCamera(size, size);
        m_Camera.Focus    = new Vector3(  0.0f, 0.0f,  0.0f );
        m_Camera.Position = new Vector3(  0.0f, 0.0f, -5.0f );

        // setup effect
        m_Effect = new BasicEffect( CFramework.GraphicsDevice, null );
        m_Effect.VertexColorEnabled = true;

        // setup vert decl
        m_VertexDeclaration = new VertexDeclaration( CFramework.GraphicsDevice, VertexPositionColor.VertexElements );

        // setup cube
        m_Vertices = new VertexPositionColor[ 60 ];

        // Centres of the six faces, each lying on its face plane at distance 1 from the origin.
        Vector3 v0 = new Vector3( 0.0f, 0.0f, 1.0f );
        Vector3 v1 = new Vector3( 0.0f, 1.0f, 0.0f );
        Vector3 v2 = new Vector3(-1.0f, 0.0f, 0.0f );
        Vector3 v3 = new Vector3( 1.0f, 0.0f, 0.0f );
        Vector3 v4 = new Vector3( 0.0f,-1.0f, 0.0f );
        Vector3 v5 = new Vector3( 0.0f, 0.0f,-1.0f );

        // The eight corners of a cube of side 2 centred on the origin.
        Vector3 v6 = new Vector3(-1.0f, 1.0f, 1.0f );
        Vector3 v7 = new Vector3(-1.0f,-1.0f, 1.0f );
        Vector3 v8 = new Vector3( 1.0f, 1.0f, 1.0f );
        Vector3 v9 = new Vector3( 1.0f,-1.0f, 1.0f );
        Vector3 v10= new Vector3(-1.0f, 1.0f,-1.0f );
        Vector3 v11= new Vector3( 1.0f, 1.0f,-1.0f );
        Vector3 v12= new Vector3(-1.0f,-1.0f,-1.0f );
        Vector3 v13= new Vector3( 1.0f,-1.0f,-1.0f ); 

        // Both colours have alpha 128, so every triangle is half transparent once Render enables
        // blending.
        Color colour0 = new Color( 255, 255, 255, 128 );
        Color colour1 = new Color( 157, 196, 79, 128 );

        m_Vertices[  0 ] = new VertexPositionColor( v6,  colour0 );
        m_Vertices[  1 ] = new VertexPositionColor( v7,  colour0 );
        m_Vertices[  2 ] = new VertexPositionColor( v8,  colour0 );
        m_Vertices[  3 ] = new VertexPositionColor( v9,  colour0 );
        m_Vertices[  4 ] = new VertexPositionColor( v0,  colour0 );

        m_Vertices[  5 ] = new VertexPositionColor( v6,  colour1 );
        m_Vertices[  6 ] = new VertexPositionColor( v7,  colour1 );
        m_Vertices[  7 ] = new VertexPositionColor( v8,  colour1 );
        m_Vertices[  8 ] = new VertexPositionColor( v9,  colour1 );
        m_Vertices[  9 ] = new VertexPositionColor( v0,  colour1 );

        m_Vertices[ 10 ] = new VertexPositionColor( v10, colour0 );
        m_Vertices[ 11 ] = new VertexPositionColor( v11, colour0 );
        m_Vertices[ 12 ] = new VertexPositionColor( v12, colour0 );
        m_Vertices[ 13 ] = new VertexPositionColor( v13, colour0 );
        m_Vertices[ 14 ] = new VertexPositionColor( v5,  colour0 );

        m_Vertices[ 15 ] = new VertexPositionColor( v10, colour1 );
        m_Vertices[ 16 ] = new VertexPositionColor( v11, colour1 );
        m_Vertices[ 17 ] = new VertexPositionColor( v12, colour1 );
        m_Vertices[ 18 ] = new VertexPositionColor( v13, colour1 );
        m_Vertices[ 19 ] = new VertexPositionColor( v5,  colour1 );

        m_Vertices[ 20 ] = new VertexPositionColor( v6, colour0 );
        m_Vertices[ 21 ] = new VertexPositionColor( v11,colour0 );
        m_Vertices[ 22 ] = new VertexPositionColor( v10,colour0 );
        m_Vertices[ 23 ] = new VertexPositionColor( v8, colour0 );
        m_Vertices[ 24 ] = new VertexPositionColor( v1, colour0 );

        m_Vertices[ 25 ] = new VertexPositionColor( v6, colour1 );
        m_Vertices[ 26 ] = new VertexPositionColor( v11,colour1 );
        m_Vertices[ 27 ] = new VertexPositionColor( v10,colour1 );
        m_Vertices[ 28 ] = new VertexPositionColor( v8, colour1 );
        m_Vertices[ 29 ] = new VertexPositionColor( v1, colour1 );

        m_Vertices[ 30 ] = new VertexPositionColor( v7, colour0 );
        m_Vertices[ 31 ] = new VertexPositionColor( v12,colour0 );
        m_Vertices[ 32 ] = new VertexPositionColor( v13,colour0 );
        m_Vertices[ 33 ] = new VertexPositionColor( v9, colour0 );
        m_Vertices[ 34 ] = new VertexPositionColor( v4, colour0 );

        m_Vertices[ 35 ] = new VertexPositionColor( v7, colour1 );
        m_Vertices[ 36 ] = new VertexPositionColor( v12,colour1 );
        m_Vertices[ 37 ] = new VertexPositionColor( v13,colour1 );
        m_Vertices[ 38 ] = new VertexPositionColor( v9, colour1 );
        m_Vertices[ 39 ] = new VertexPositionColor( v4, colour1 );

        m_Vertices[ 40 ] = new VertexPositionColor( v6, colour1 );
        m_Vertices[ 41 ] = new VertexPositionColor( v12,colour1 );
        m_Vertices[ 42 ] = new VertexPositionColor( v7, colour1 );
        m_Vertices[ 43 ] = new VertexPositionColor( v10,colour1 );
        m_Vertices[ 44 ] = new VertexPositionColor( v2, colour1 );

        m_Vertices[ 45 ] = new VertexPositionColor( v6, colour0 );
        m_Vertices[ 46 ] = new VertexPositionColor( v12,colour0 );
        m_Vertices[ 47 ] = new VertexPositionColor( v7, colour0 );
        m_Vertices[ 48 ] = new VertexPositionColor( v10,colour0 );
        m_Vertices[ 49 ] = new VertexPositionColor( v2, colour0 );

        m_Vertices[ 50 ] = new VertexPositionColor( v8, colour0 );
        m_Vertices[ 51 ] = new VertexPositionColor( v9, colour0 );
        m_Vertices[ 52 ] = new VertexPositionColor( v13,colour0 );
        m_Vertices[ 53 ] = new VertexPositionColor( v11,colour0 );
        m_Vertices[ 54 ] = new VertexPositionColor( v3, colour0 );

        m_Vertices[ 55 ] = new VertexPositionColor( v8, colour1 );
        m_Vertices[ 56 ] = new VertexPositionColor( v9, colour1 );
        m_Vertices[ 57 ] = new VertexPositionColor( v13,colour1 );
        m_Vertices[ 58 ] = new VertexPositionColor( v11,colour1 );
        m_Vertices[ 59 ] = new VertexPositionColor( v3, colour1 );

        // Each wall is two opposite triangles of one face in one colour. The first wall joins
        // centre v0 to the left edge (v6, v7) and the right edge (v8, v9) of the z = 1 face. The
        // second wall takes that face's top and bottom edges in colour1. This gives 24 triangles
        // alternating colour around each face centre.
        m_Indices = new short[]
        {
            // first wall 
            0, 1, 4, 
            2, 4, 3,

            // second wall
            5, 9, 7, 
            6, 8, 9,

            // third wall
            10,11,14,
            12,14,13,

            // fourth wall
            15,19,17,
            16,18,19,

            // fifth wall
            20,24,22,
            21,24,23,

            // sixth wall
            25,28,29,
            27,29,26,

            // seventh wall
            30,31,34,
            32,33,34,

            // eighth wall
            36,37,39,
            35,39,38,

            // ninth wall
            40,44,42,
            43,41,44,

            // tenth wall
            45,48,49,
            46,47,49,

            // eleventh wall
            50,51,54,
            53,54,52,

            // twelvth wall
            56,57,59,
            55,59,58,
        };

        // store the current render target
        RenderTarget rt = CFramework.GraphicsDevice.GetRenderTarget( 0 );

        // setup render target textures (one for each line)
        m_RenderTarget  = new RenderTarget2D[ m_Size ];
        // Each target is cleared to transparent black, so rows whose frame has not been drawn yet
        // start from known contents.
        for( int i=0; i < m_Size; i++ )
        {
            m_RenderTarget[i] = new RenderTarget2D( CFramework.GraphicsDevice, m_Size, m_Size, 1, SurfaceFormat.Color );
            CFramework.GraphicsDevice.SetRenderTarget( 0, m_RenderTarget[i] );
            CFramework.GraphicsDevice.Clear( ClearOptions.Target | ClearOptions.DepthBuffer, Vector4.Zero, 1.0f, 0 );
            CFramework.GraphicsDevice.ResolveRenderTarget( 0 );
        }
        // Restores the target that was current before the loop, so construction leaves the device
        // drawing where it was.
        CFramework.GraphicsDevice.SetRenderTarget( 0, rt as RenderTarget2D );

        // set the current render buffer
        m_RenderBuffer  = 0;

        // Create the effect and vertex declaration for rendering strips of scrolling render targets
		m_StripEffect	   = CGfxHelper.ContentManager.Load<Effect>("Media\\Shaders\\2d");
		// Maps pixel coordinates with (0,0) at the top left and y growing downward, so strip
		// positions are given in screen pixels.
		m_StripEffect.Parameters["g_OrthogonalMatrix"].SetValue(Matrix.CreateOrthographicOffCenter(0, CFramework.ScreenWidth, CFramework.ScreenHeight, 0, 0, 1000));
		m_StripVertDecl	   = new VertexDeclaration(CFramework.GraphicsDevice, VertexPosColorTex.VertexElements);
		m_StripVerts	   = new VertexPosColorTex[4];
    }

    public void Update( float elapsed_time, float x_rot, float y_rot, float z_rot )
    {
        m_fRotation += elapsed_time;

        // update camera
        m_Effect.View        = m_Camera.ViewMtx;
        m_Effect.Projection  = m_Camera.ProjectionMtx;

        // XNA multiplies row vectors, so the X rotation applies first, then Y, then Z.
        m_Effect.World = Matrix.CreateRotationX( x_rot * m_fRotation ) * 
                         Matrix.CreateRotationY( y_rot * m_fRotation ) * 
                         Matrix.CreateRotationZ( z_rot * m_fRotation );        
    }

    public void Render( Vector2 pos, float scale, Color color )
    {
        // enable storing
        RenderTarget rt = CFramework.GraphicsDevice.GetRenderTarget( 0 );
        // Draws this frame's cube into the oldest slot of the ring, replacing its contents.
        CFramework.GraphicsDevice.SetRenderTarget( 0, m_RenderTarget[m_RenderBuffer] );
        CFramework.GraphicsDevice.Clear( ClearOptions.Target | ClearOptions.DepthBuffer, Vector4.Zero, 1.0f, 0 );
		
		// No culling lets back faces show through the translucent walls. Source-alpha blending
		// mixes each triangle half and half with what lies behind it. With depth testing off,
		// every triangle is drawn and blended in index order.
		CFramework.GraphicsDevice.RenderState.CullMode						= CullMode.None;
		CFramework.GraphicsDevice.RenderState.AlphaBlendEnable				= true;
		CFramework.GraphicsDevice.RenderState.SourceBlend					= Blend.SourceAlpha;
		CFramework.GraphicsDevice.RenderState.DestinationBlend				= Blend.InverseSourceAlpha;
		CFramework.GraphicsDevice.RenderState.DepthBufferEnable				= false;
		CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable		= true;

        CFramework.GraphicsDevice.VertexDeclaration	= m_VertexDeclaration;

        m_Effect.Begin();
        foreach( EffectPass pass in m_Effect.CurrentTechnique.Passes )
        {
            pass.Begin();
            // 60 vertices and 24 triangles, matching the 72 indices.
            CFramework.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>( PrimitiveType.TriangleList, 
                m_Vertices, 0, 60, m_Indices, 0, 24 );
            pass.End();
        }
        m_Effect.End();

        // Resolving makes this frame available through GetTexture before the previous target is
        // restored.
        CFramework.GraphicsDevice.ResolveRenderTarget( 0 );
        CFramework.GraphicsDevice.SetRenderTarget( 0, rt as RenderTarget2D );

        // draw strip
        CFramework.GraphicsDevice.VertexDeclaration = m_StripVertDecl;
        m_StripEffect.CurrentTechnique = m_StripEffect.Techniques["PosColTex2D"];

        float uv = 0.0f;
        float u_step = 1.0f / m_Size;
        // The walk starts just after the newest target, so the top row comes from the oldest frame
        // and the bottom row from the frame just drawn. With m_Size 4 and m_RenderBuffer 2, rows 0
        // to 3 use targets 3, 0, 1, 2.
        int line = m_RenderBuffer;
        for( float i=0.0f; i < m_Size; i++ )
        {
            line++;
            if (line == m_Size)
                line -= m_Size;

            // Row i samples only texel row i of its target (V from uv to uv + u_step). The final
            // picture is assembled from one row of each stored frame.
            m_StripEffect.Parameters["g_Texture"].SetValue( m_RenderTarget[line].GetTexture() );
            m_StripEffect.Begin();
            foreach( EffectPass pass in m_StripEffect.CurrentTechnique.Passes )
            {
                pass.Begin();

                // A quad drawn as a triangle strip, scale pixels tall and m_Size * scale wide.
                // Stacked, the rows cover m_Size * scale pixels square from pos.
                m_StripVerts[0].Position = new Vector3( pos.X, pos.Y+scale, 0.0f );
				m_StripVerts[0].Tex      = new Vector2( 0.0f, uv+u_step );
				m_StripVerts[0].Color    = color;
				
				m_StripVerts[1].Position = new Vector3( pos.X, pos.Y, 0.0f );
				m_StripVerts[1].Tex      = new Vector2( 0.0f, uv );
				m_StripVerts[1].Color    = color;
				
				m_StripVerts[2].Position = new Vector3( pos.X+m_Size*scale, pos.Y+scale, 0.0f );
				m_StripVerts[2].Tex      = new Vector2( 1.0f, uv+u_step );
				m_StripVerts[2].Color    = color;

				m_StripVerts[3].Position = new Vector3( pos.X+m_Size*scale, pos.Y, 0.0f );
				m_StripVerts[3].Tex      = new Vector2( 1.0f, uv );
				m_StripVerts[3].Color    = color;

                CFramework.GraphicsDevice.DrawUserPrimitives<VertexPosColorTex>(PrimitiveType.TriangleStrip,
									m_StripVerts, 0, 2 );
                pass.End();
            }
            m_StripEffect.End();

            uv  += u_step;
            pos.Y+= scale;
        }

        // Moves to the next ring slot, which now holds the oldest frame and is overwritten on the
        // next Render.
        m_RenderBuffer++;
        if (m_RenderBuffer == m_Size)
            m_RenderBuffer -= m_Size;
    }
}
