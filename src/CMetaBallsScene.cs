/*
 * Draws a group of animated blobs in screen space. Each frame, every blob is drawn as a
 * camera-facing quad into two alternating sets of half-float render targets. A final full-screen
 * pass then shades the accumulated result with a cube map. Start must run before Update and
 * Render, because it builds the Gaussian blob texture, the eight screen-sized targets, the blank
 * 1x1 target and the texture coordinates of the vertex array. Update moves the blobs on an
 * eight-second cycle and rewrites the vertex positions through FillBlobVB, and Render draws from
 * those vertices.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Demo360;

public class CMetaBallsScene : CScene
{
	private const int NUM_BLOBS = 10;	
	private const int BLOB_TEXSIZE = 64;
	private const float BLOB_HEIGHT = 1.0f;
	/// <summary>
	/// Divisor in the exponent of the blob falloff in GenerateBlobTexture; a smaller value gives a
	/// tighter peak.
	/// </summary>
	private const float BLOB_DEVIATION = 0.125f;
	
	CCamera m_Camera;	
	Effect m_BlobShader;
	Texture2D m_BlobTexture;
	TextureCube m_CubeMapTexture;
	VertexBlobBillboard[] m_BlobPoints;
	VertexBlobScreenSpace[] m_BlobVB;
	/// <summary>
	/// Base index, 0 or 4, of the target set that a blob pass reads from. Render resets it to 0 at
	/// the start of each frame.
	/// </summary>
	int m_RT_Old_Buffer = 4;
	/// <summary>
	/// Base index, 0 or 4, of the target set that a blob pass writes into. It is always the set not
	/// named by m_RT_Old_Buffer.
	/// </summary>
	int m_RT_Buffer;
	RenderTarget2D m_TexBlank;
	float m_fTimer;

	private class CRenderTargetSet
	{
		public RenderTarget2D[] apCopyRT = new RenderTarget2D[2];
		public RenderTarget2D[] apBlendRT = new RenderTarget2D[2];
	}

	/// <summary>
	/// Eight screen-sized targets used as two sets of four: slots 0 to 3 and slots 4 to 7. Within a
	/// set, Render treats offsets 0 and 2 as color buffers and offsets 1 and 3 as normal buffers.
	/// </summary>
	RenderTarget2D[] m_TexGBuffer;
	VertexDeclaration m_BlobScreenSpaceDeclaration;

	/// <summary>
	/// A blob in world space: its center, its billboard half-extent (m_Size) and its color.
	/// </summary>
	private struct VertexBlobBillboard
	{
		public Vector3 m_Pos;
		public float m_Size;
		public Vector3 m_Color;
	}

	public override void Start()
	{
		base.Start();
		
		// Turn off parent overlay
		Demo360.CFramework.Overlay.Visible = false;

		// Camera
		m_Camera = new CCamera();
		m_Camera.Focus = new Vector3( 0.0f, 0.0f, 0.0f );
		m_Camera.Position = new Vector3( 0.0f, 0.0f, 5.0f );
		m_Camera.Rotation = new Vector3( 0.0f, 180.0f, 0.0f );

		// Construct blob texture
		GenerateBlobTexture();

		// Load shader
		m_BlobShader = m_ContentManager.Load<Effect>( "Media\\Shaders\\metaballs" );

		// Cube map
		m_CubeMapTexture = m_ContentManager.Load<TextureCube>( "Media\\Textures\\Cubemaps\\c_bensBackyard16M" );

		// Render targets
		///////////////////////////////////////////////////////////////////////

		// RenderTarget backup
		RenderTarget prRenderTargetBackup = Demo360.CFramework.GraphicsDevice.GetRenderTarget( 0 );

		m_TexGBuffer = new RenderTarget2D[8];
		for ( int i = 0; i < 8; ++i )
		{
			m_TexGBuffer[i] = new RenderTarget2D(
				Demo360.CFramework.GraphicsDevice,
				Demo360.CFramework.ScreenWidth,
				Demo360.CFramework.ScreenHeight,
				0,
				SurfaceFormat.HalfVector4,
				Demo360.CFramework.GraphicsDevice.PresentationParameters.MultiSampleType,
				Demo360.CFramework.GraphicsDevice.PresentationParameters.MultiSampleQuality
				);

			// Each new target is cleared and resolved once, so it holds defined contents before
			// the first frame reads it.
			Demo360.CFramework.GraphicsDevice.SetRenderTarget( 0,
				m_TexGBuffer[i] );
			Demo360.CFramework.GraphicsDevice.Clear(
				ClearOptions.Target | ClearOptions.DepthBuffer,
				new Color( 64, 0, 64, 0 ),
				1.0f, 0 );
			// Resolve the backbuffer			
			Demo360.CFramework.GraphicsDevice.ResolveRenderTarget(0);
		}

		// Blank texture
		m_TexBlank = new RenderTarget2D(
			Demo360.CFramework.GraphicsDevice,
			1,
			1,
			0,
			SurfaceFormat.HalfVector4,
			Demo360.CFramework.GraphicsDevice.PresentationParameters.MultiSampleType,
			Demo360.CFramework.GraphicsDevice.PresentationParameters.MultiSampleQuality
			);

		Demo360.CFramework.GraphicsDevice.SetRenderTarget( 0,
			m_TexBlank );
		Demo360.CFramework.GraphicsDevice.Clear(
			ClearOptions.Target | ClearOptions.DepthBuffer,
			new Color( 0, 64, 0, 0 ),
			1.0f, 0 );
		// Resolve the backbuffer			
		Demo360.CFramework.GraphicsDevice.ResolveRenderTarget(0);

		// Restores the target that was bound on entry, so setup leaves the device's output
		// unchanged.
		Demo360.CFramework.GraphicsDevice.SetRenderTarget( 0,
			prRenderTargetBackup as RenderTarget2D );

		// Blob points
		///////////////////////////////////////////////////////////////////////
		m_BlobPoints = new VertexBlobBillboard[NUM_BLOBS];
		
		for ( int i = 0; i < NUM_BLOBS; ++i )
		{
			m_BlobPoints[i].m_Pos = Vector3.Zero;
			m_BlobPoints[i].m_Size = 1.0f;
		}

		m_BlobPoints[0].m_Color = new Vector3( 0.30f, 0.0f, 0.0f );
		m_BlobPoints[1].m_Color = new Vector3( 0.0f, 0.30f, 0.0f );
		m_BlobPoints[2].m_Color = new Vector3( 0.0f, 0.0f, 0.30f );
		m_BlobPoints[3].m_Color = new Vector3( 0.30f, 0.30f, 0.0f );
		m_BlobPoints[4].m_Color = new Vector3( 0.0f, 0.30f, 0.30f );

		m_BlobPoints[5].m_Color = new Vector3( 0.30f, 0.0f, 0.0f );
		m_BlobPoints[6].m_Color = new Vector3( 0.0f, 0.30f, 0.0f );
		m_BlobPoints[7].m_Color = new Vector3( 0.0f, 0.0f, 0.30f );
		m_BlobPoints[8].m_Color = new Vector3( 0.30f, 0.30f, 0.0f );
		m_BlobPoints[9].m_Color = new Vector3( 0.0f, 0.30f, 0.30f );
		
		// Declaration
		///////////////////////////////////////////////////////////////////////
		m_BlobScreenSpaceDeclaration = new VertexDeclaration( Demo360.CFramework.GraphicsDevice, VertexBlobScreenSpace.VertexElements );

		// Buffer
		///////////////////////////////////////////////////////////////////////
		int NUM_VERT_VB = NUM_BLOBS * 3 * 2;
		// Six vertices per blob, 60 in all. The texture coordinates are set once here, and
		// FillBlobVB rewrites the other fields on every Update.
		m_BlobVB = new VertexBlobScreenSpace[NUM_VERT_VB];
		for ( int i = 0; i < NUM_BLOBS; ++i )
		{
			m_BlobVB[i*6+0].m_Tex = new Vector2( 0.0f, 0.0f );
			m_BlobVB[i*6+1].m_Tex = new Vector2( 1.0f, 0.0f );
			m_BlobVB[i*6+2].m_Tex = new Vector2( 0.0f, 1.0f );

			m_BlobVB[i*6+3].m_Tex = new Vector2( 1.0f, 1.0f );
			m_BlobVB[i*6+4].m_Tex = new Vector2( 1.0f, 0.0f );
			m_BlobVB[i*6+5].m_Tex = new Vector2( 0.0f, 1.0f );
		}
	}

	public override void Stop()
	{
		base.Stop();		
	}

	public override void Render()
	{
		// Set camera
		CCamera.SetCurrentCamera( m_Camera );

		// Clear
		Demo360.CFramework.GraphicsDevice.Clear(
			ClearOptions.Target | ClearOptions.DepthBuffer,
			new Color(0, 0, 0, 0),
			1.0f, 0 );

		// Set N64 metaballs
		Demo360.CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;
		// Blob quads are blended onto copies of earlier results, so blending is on. Depth testing
		// is off because the passes only accumulate into screen-space buffers.
		Demo360.CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
		Demo360.CFramework.GraphicsDevice.RenderState.DepthBufferEnable = false;

		// RenderTarget backup
		RenderTarget prRenderTargetBackup = Demo360.CFramework.GraphicsDevice.GetRenderTarget( 0 );

		// Clear blob render buffers
		for ( int i = 0; i < 2; ++i )
		{
			Demo360.CFramework.GraphicsDevice.SetRenderTarget( 0,
				m_TexGBuffer[i] );
			Demo360.CFramework.GraphicsDevice.Clear(
				ClearOptions.Target,
				new Color( 0, 0, 0, 0 ),
				1.0f, 0 );			
			// Resolve the backbuffer			
			Demo360.CFramework.GraphicsDevice.ResolveRenderTarget(0);

			Demo360.CFramework.GraphicsDevice.SetRenderTarget( 0,
				m_TexGBuffer[i+4] );
			Demo360.CFramework.GraphicsDevice.Clear(
				ClearOptions.Target,
				new Color( 0, 0, 0, 0 ),
				1.0f, 0 );			
			// Resolve the backbuffer			
			Demo360.CFramework.GraphicsDevice.ResolveRenderTarget(0);
		}

		// Writing starts in set 4 and reading in set 0. Sets 0 and 4 are cleared just above, so
		// the first blob blends onto empty color and normal buffers.
		m_RT_Buffer = 4;
		m_RT_Old_Buffer = 0;
		Demo360.CFramework.GraphicsDevice.VertexDeclaration = m_BlobScreenSpaceDeclaration;

		// Per blob, the first phase uses the blank 1x1 texture as source and fills offsets 3 and 2
		// of the write set from the read set's offsets 0 and 1. The second phase uses the real
		// blob texture on those intermediates and writes offsets 1 and 0.
		for ( int i = 0; i < NUM_BLOBS; ++i )
		{
			// Blend
			m_BlobShader.Parameters["g_tSourceBlob"].SetValue( m_TexBlank.GetTexture() );
			m_BlobShader.Parameters["g_tColorBuffer"].SetValue( m_TexGBuffer[m_RT_Old_Buffer].GetTexture() );
			m_BlobShader.Parameters["g_tNormalBuffer"].SetValue( m_TexGBuffer[1+m_RT_Old_Buffer].GetTexture() );
			
			// A target cannot be sampled while it is being drawn into. Each pass therefore first
			// copies the whole old buffer into the new target, then blends only the blob's quad on
			// top.
			for ( int j = 0; j < 2; ++j )
			{
				if ( j == 0 )
				{
					// Copy old buffer
					Demo360.CFramework.GraphicsDevice.SetRenderTarget( 0, m_TexGBuffer[3+m_RT_Buffer] );
					CGfxHelper.DrawQuad(
						m_TexGBuffer[3+m_RT_Old_Buffer].GetTexture(),
						Vector2.Zero,
						new Vector2( Demo360.CFramework.ScreenWidth, Demo360.CFramework.ScreenHeight ),
						Color.White );

					// Blend normal
					m_BlobShader.CurrentTechnique = m_BlobShader.Techniques["BlobBlendNormal"];
				}
				else
				{
					// Copy old buffer
					Demo360.CFramework.GraphicsDevice.SetRenderTarget( 0, m_TexGBuffer[2+m_RT_Buffer] );
					CGfxHelper.DrawQuad(
						m_TexGBuffer[2+m_RT_Old_Buffer].GetTexture(),
						Vector2.Zero,
						new Vector2( Demo360.CFramework.ScreenWidth, Demo360.CFramework.ScreenHeight ),
						Color.White );

					// Blend color
					m_BlobShader.CurrentTechnique = m_BlobShader.Techniques["BlobBlendColor"];
				}

				m_BlobShader.Begin();
				foreach ( EffectPass prPass in m_BlobShader.CurrentTechnique.Passes )
				{							
					prPass.Begin();
					// A strip of two triangles starting at i*6 covers vertices i*6 to i*6+3, which
					// are the blob's four corners. For example, blob 2 draws vertices 12 to 15.
					Demo360.CFramework.GraphicsDevice.DrawUserPrimitives( PrimitiveType.TriangleStrip, m_BlobVB,
						i * 6, 2 );
					prPass.End();
				}
				m_BlobShader.End();			
				// Resolve the backbuffer			
				Demo360.CFramework.GraphicsDevice.ResolveRenderTarget(0);
			}

			// Blob render
			m_BlobShader.Parameters["g_tSourceBlob"].SetValue( m_BlobTexture );
			// The second phase reads the intermediates that the first phase just resolved into
			// offsets 2 and 3 of the write set.
			m_BlobShader.Parameters["g_tColorBuffer"].SetValue( m_TexGBuffer[2+m_RT_Buffer].GetTexture() );
			m_BlobShader.Parameters["g_tNormalBuffer"].SetValue( m_TexGBuffer[3+m_RT_Buffer].GetTexture() );

			for ( int j = 0; j < 2; ++j )
			{
				if ( j == 0 )
				{
					// Copy old buffer
					Demo360.CFramework.GraphicsDevice.SetRenderTarget( 0, m_TexGBuffer[1+m_RT_Buffer] );
					CGfxHelper.DrawQuad(
						m_TexGBuffer[1+m_RT_Old_Buffer].GetTexture(),
						Vector2.Zero,
						new Vector2( Demo360.CFramework.ScreenWidth, Demo360.CFramework.ScreenHeight ),
						Color.White );

					// Blend normal
					m_BlobShader.CurrentTechnique = m_BlobShader.Techniques["BlobBlendNormal"];
				}
				else
				{
					// Copy old buffer
					Demo360.CFramework.GraphicsDevice.SetRenderTarget( 0, m_TexGBuffer[m_RT_Buffer] );
					CGfxHelper.DrawQuad(
						m_TexGBuffer[m_RT_Old_Buffer].GetTexture(),
						Vector2.Zero,
						new Vector2( Demo360.CFramework.ScreenWidth, Demo360.CFramework.ScreenHeight ),
						Color.White );

					// Blend color
					m_BlobShader.CurrentTechnique = m_BlobShader.Techniques["BlobBlendColor"];
				}

				m_BlobShader.Begin();
				foreach ( EffectPass prPass in m_BlobShader.CurrentTechnique.Passes )
				{							
					prPass.Begin();
					Demo360.CFramework.GraphicsDevice.DrawUserPrimitives( PrimitiveType.TriangleStrip, m_BlobVB,
						i * 6, 2 );
					prPass.End();
				}
				m_BlobShader.End();			
				// Resolve the backbuffer			
				Demo360.CFramework.GraphicsDevice.ResolveRenderTarget(0);
			}

			// Switch buffers
			if ( m_RT_Buffer == 0 )
			{
				m_RT_Buffer = 4;
			}
			else
			{
				m_RT_Buffer = 0;
			}

			// The read set always becomes the set just written, so the next blob blends onto the
			// result of this one.
			if ( m_RT_Buffer == 0 )
			{
				m_RT_Old_Buffer = 4;
			}
			else
			{
				m_RT_Old_Buffer = 0;
			}
		}

		// Puts back the target bound on entry, so the lighting pass draws to the original output.
		Demo360.CFramework.GraphicsDevice.SetRenderTarget( 0,
			prRenderTargetBackup as RenderTarget2D );


		// Render metaballs
		m_BlobShader.CurrentTechnique = m_BlobShader.Techniques["BlobLight"];
		// With NUM_BLOBS even, the last blob (i = 9) writes into set 0: i = 0 writes set 4, i = 1
		// writes set 0, and so on. Slots 0 and 1 therefore hold the final color and normal data.
		// An odd count would leave them in set 4.
		m_BlobShader.Parameters["g_tColorBuffer"].SetValue( m_TexGBuffer[0].GetTexture() );
		m_BlobShader.Parameters["g_tSourceBlob"].SetValue( m_TexGBuffer[1].GetTexture() );
		m_BlobShader.Parameters["g_tEnvMap"].SetValue( m_CubeMapTexture );

		m_BlobShader.Begin();
		foreach ( EffectPass prPass in m_BlobShader.CurrentTechnique.Passes )
		{							
			prPass.Begin();
			RenderFullScreenQuad();
			prPass.End();
		}
		m_BlobShader.End();			

		// Render framework parent
		base.Render();
	}

	public override void Update( float time )
	{
		// Camera
		CCamera.ManualControl( m_Camera, 16, 64, time );

		// Animated blobs
		m_fTimer += time;
		float fCicle = (float)( 1.0 + Math.Cos( 2.0 * Math.PI * m_fTimer / 8.0 ) );
		// fCicle = 1 + cos(2πt/8) goes from 2 at t = 0 to 0 at t = 4 and back to 2 by t = 8. Blobs
		// 1 to 4 swing out along +Y, -X, +X and -Y.
		m_BlobPoints[1].m_Pos.Y = fCicle;
		m_BlobPoints[2].m_Pos.X = - fCicle;
		m_BlobPoints[3].m_Pos.X = fCicle;
		m_BlobPoints[4].m_Pos.Y = - fCicle;

		// Blobs 5 to 8 move along the four diagonals. Blobs 0 and 9 are never moved, so they stay
		// at the origin.
		m_BlobPoints[5].m_Pos.X = fCicle;
		m_BlobPoints[5].m_Pos.Y = fCicle;
		m_BlobPoints[6].m_Pos.X = - fCicle;
		m_BlobPoints[6].m_Pos.Y = fCicle;
		m_BlobPoints[7].m_Pos.X = fCicle;
		m_BlobPoints[7].m_Pos.Y = - fCicle;
		m_BlobPoints[8].m_Pos.X = - fCicle;
		m_BlobPoints[8].m_Pos.Y = - fCicle;

		// Fill blob VB
		FillBlobVB( m_Camera.ViewMtx );
	}

	void GenerateBlobTexture()
	{
		// Create data
		float[] afData = new float[BLOB_TEXSIZE * BLOB_TEXSIZE];
		// A 64x64 texture in single-float format, filled from the CPU by SetData below.
		m_BlobTexture = new Texture2D( Demo360.CFramework.GraphicsDevice, BLOB_TEXSIZE, BLOB_TEXSIZE, 0,
			ResourceUsage.Tiled, SurfaceFormat.Single, ResourceManagementMode.Manual);

		// Fill data
		for ( int i = 0; i < BLOB_TEXSIZE; ++i )
		{
			for ( int j = 0; j < BLOB_TEXSIZE; ++j )
			{
				// Maps column j from 0 to 63 onto -1 to 0.96875; j = 32 gives exactly 0. fY does
				// the same for rows.
				float fX = 2.0f * j / BLOB_TEXSIZE - 1.0f;
				float fY = 2.0f * i / BLOB_TEXSIZE - 1.0f;
				// This is a Gaussian peak. The center gives 1.0, the middle of an edge (fX = -1,
				// fY = 0) gives exp(-8), about 0.00034, and a corner gives exp(-16).
				float fValue = BLOB_HEIGHT * (float)Math.Exp( - ( fX * fX + fY * fY ) / BLOB_DEVIATION );
				// Row-major layout: j is the column and i is the row, matching SetData's order for
				// a 2D texture.
				afData[j + i * BLOB_TEXSIZE] = fValue;
			}		
		}

		// Store data
		m_BlobTexture.SetData( afData );
	}

	/// <summary>
	/// Builds one screen-aligned quad per blob from its position after world_view and the camera's
	/// projection. Each corner vertex gets clip-space coordinates, a screen texture coordinate for
	/// sampling the buffers behind the blob, and the blob's size and color.
	/// </summary>
	void FillBlobVB( Matrix world_view )
	{
		int iIndex = 0;

		// Transform points
		VertexBlobBillboard[] aTemp = new VertexBlobBillboard[NUM_BLOBS];
		// The transformed positions go into a copy, so m_BlobPoints stays in world space for the
		// next Update.
		for ( int i = 0; i < NUM_BLOBS; ++i )
		{
			Vector4 vPos = Vector4.Transform( m_BlobPoints[i].m_Pos, world_view );            
			aTemp[i] = m_BlobPoints[i];
			aTemp[i].m_Pos.X = vPos.X;
			aTemp[i].m_Pos.Y = vPos.Y;
			aTemp[i].m_Pos.Z = vPos.Z;
		}

		// Construct billboards
		for ( int i = 0; i < NUM_BLOBS; ++i )
		{
			// A point offset by the blob size in X and Y at the blob's own depth. After projection
			// and divide, its X and Y give the quad's half-extent at that depth, so farther blobs
			// get smaller quads.
			Vector4 vBBSize = new Vector4( aTemp[i].m_Size, aTemp[i].m_Size, aTemp[i].m_Pos.Z, 1.0f );
			Vector4 vProjCenter = Vector4.Transform( aTemp[i].m_Pos, m_Camera.ProjectionMtx );
			Vector4 vProjBBSize = Vector4.Transform( vBBSize, m_Camera.ProjectionMtx );
			// Perspective divide brings both the center and the size into normalized device
			// coordinates, with W equal to 1.
			vProjCenter *= 1.0f / vProjCenter.W;
			vProjBBSize *= 1.0f / vProjBBSize.W;

			// The corners are offsets only, with zero Z and W, so adding them keeps the center's
			// depth and W. The first four are ordered bottom-left, bottom-right, top-left,
			// top-right so the triangle strip forms the quad.
			Vector4[] aCorners = new Vector4[6];
			aCorners[0] = new Vector4( -vProjBBSize.X, -vProjBBSize.Y, 0.0f, 0.0f );
			aCorners[1] = new Vector4( +vProjBBSize.X, -vProjBBSize.Y, 0.0f, 0.0f );
			aCorners[2] = new Vector4( -vProjBBSize.X, +vProjBBSize.Y, 0.0f, 0.0f );
			aCorners[3] = new Vector4( +vProjBBSize.X, +vProjBBSize.Y, 0.0f, 0.0f );
			aCorners[4] = new Vector4( +vProjBBSize.X, -vProjBBSize.Y, 0.0f, 0.0f );
			aCorners[5] = new Vector4( -vProjBBSize.X, +vProjBBSize.Y, 0.0f, 0.0f );

			for ( int j = 0; j < 6; ++j )
			{
				m_BlobVB[iIndex].m_Pos = vProjCenter + aCorners[j];
				// Maps clip X from -1 to 1 onto U from 0 to 1, plus half a pixel. At a width of
				// 1280, X = -1 gives U = 0.000390625. V is computed the same way with Y negated,
				// so the top of the screen is V near 0.
				m_BlobVB[iIndex].m_TexBack.X = ( m_BlobVB[iIndex].Position.X + 1.0f) * 0.5f + 1.0f / Demo360.CFramework.ScreenWidth * 0.5f;
				m_BlobVB[iIndex].m_TexBack.Y = (-m_BlobVB[iIndex].Position.Y + 1.0f) * 0.5f + 1.0f / Demo360.CFramework.ScreenHeight * 0.5f;
				m_BlobVB[iIndex].m_Size = aTemp[i].m_Size;
				m_BlobVB[iIndex].m_Color = aTemp[i].m_Color;
				++iIndex;
			}
		}
	}

	/// <summary>
	/// Draws one quad covering the whole viewport with the current effect pass. Render uses it for
	/// the lighting pass.
	/// </summary>
	void RenderFullScreenQuad()
	{
		// Construct full screen quad
		VertexBlobScreenSpace[] aVerts = new VertexBlobScreenSpace[4];
		aVerts[0].m_Tex = new Vector2( 0.0f, 0.0f );
		aVerts[1].m_Tex = new Vector2( 1.0f, 0.0f );
		aVerts[2].m_Tex = new Vector2( 0.0f, 1.0f );
		aVerts[3].m_Tex = new Vector2( 1.0f, 1.0f );
		// With W = 1, these corners are already in clip space, at -1 to +1 in X and Y and depth 1.
		aVerts[0].Position = new Vector4( -1.0f, -1.0f, 1.0f, 1.0f );
		aVerts[1].Position = new Vector4( +1.0f, -1.0f, 1.0f, 1.0f );
		aVerts[2].Position = new Vector4( -1.0f, +1.0f, 1.0f, 1.0f );
		aVerts[3].Position = new Vector4( +1.0f, +1.0f, 1.0f, 1.0f );

		// Sets the declaration again so that this draw matches this vertex layout, whatever the
		// device had before.
		Demo360.CFramework.GraphicsDevice.VertexDeclaration = m_BlobScreenSpaceDeclaration;
		Demo360.CFramework.GraphicsDevice.DrawUserPrimitives( PrimitiveType.TriangleStrip, aVerts,
			0, 2 );
	}
}
