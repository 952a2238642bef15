using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo360;

/// <summary>
/// Dissolves the old scene into the new one through a moving plasma. The old scene is drawn as
/// TILE_SIZE squares over the new scene, and a tile is gone once the plasma value at its place
/// falls to the elapsed fraction of the run time.
/// </summary>
public class CPlasmaTransition : CTransition
{
	const int TILE_SIZE = 32;
	const float PLASMA_SPEED = 2.0f;

	int m_NumTilesX;
	int m_NumTilesY;
	float m_fInvScrWidth;
	float m_fInvScrHeight;
	Effect m_Effect2D;

	/// <summary>
	/// 255 while a tile shows the old scene and 0 once it is gone; a gone tile stays gone even when
	/// the moving plasma rises above the fraction again.
	/// </summary>
	byte[] m_TileAlpha;

	VertexPosColorTex[] m_VertsPosColTex;
	VertexDeclaration m_VertexDeclPosColTex;

	public CPlasmaTransition(float run_time) : base(run_time)
	{
	}

	public override void Start()
	{
		base.Start();

		// The +1 covers a partial tile at the right and bottom edges, as in CTileTransition.
		m_NumTilesX = CFramework.ScreenWidth / TILE_SIZE + 1;
		m_NumTilesY = CFramework.ScreenHeight / TILE_SIZE + 1;

		m_fInvScrWidth = 1.0f / CFramework.ScreenWidth;
		m_fInvScrHeight = 1.0f / CFramework.ScreenHeight;

		m_TileAlpha = new byte[m_NumTilesX * m_NumTilesY];

		for (int i = 0; i < m_NumTilesX * m_NumTilesY; i++)
		{
			m_TileAlpha[i] = 255;
		}

		m_Effect2D = m_ContentManager.Load<Effect>("Media\\Shaders\\2d");

		// Top-left origin with y pointing down, so vertex positions are in screen pixels.
		m_Effect2D.Parameters["g_OrthogonalMatrix"].SetValue(Matrix.CreateOrthographicOffCenter(0.0f, (float)CFramework.ScreenWidth, (float)CFramework.ScreenHeight, 0.0f, 0.0f, 1000.0f));

		m_VertsPosColTex = new VertexPosColorTex[4];
		m_VertexDeclPosColTex = new VertexDeclaration(CFramework.GraphicsDevice, VertexPosColorTex.VertexElements);
	}

	public override bool Update(float time)
	{
		bool finished = base.Update(time);

		// At the run time the fraction reaches 1, the top of the plasma range, so no tile is left
		// when the transition reports that it has finished.
		float fraction = GetTimeAsFraction();

		for (int i = 0; i < m_NumTilesY; i++)
		{
			for (int j = 0; j < m_NumTilesX; j++)
			{
				if (GetPlasma(j, i) <= fraction)
				{
					m_TileAlpha[j + i * m_NumTilesX] = 0;
				}
			}
		}

		return finished;
	}

	public override void Render(RenderTarget2D old_scene, RenderTarget2D new_scene)
	{
		base.Render(old_scene, new_scene);

		CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = false;
		// The new scene goes down first, opaque, so every gone tile shows it.
		CGfxHelper.DrawQuad(new_scene.GetTexture(), Vector2.Zero, new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), Color.White);

		// The tiles of the old scene are blended by their vertex alpha.
		CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
		CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
		CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		CFramework.GraphicsDevice.RenderState.DepthBufferEnable = false;
		CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;

		CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclPosColTex;

		m_Effect2D.Parameters["g_Texture"].SetValue(old_scene.GetTexture());
		m_Effect2D.Parameters["g_fBrightness"].SetValue(0.0f);

		m_Effect2D.CurrentTechnique = m_Effect2D.Techniques["PosColTex2D"];
		m_Effect2D.Begin();

		foreach (EffectPass pass in m_Effect2D.CurrentTechnique.Passes)
		{
			pass.Begin();

			for (int i = 0; i < m_NumTilesY; i++)
			{
				for (int j = 0; j < m_NumTilesX; j++)
				{
					byte alpha = m_TileAlpha[j + i * m_NumTilesX];

					if (alpha > 0)
					{
						DrawTile(new Vector2(j * TILE_SIZE, i * TILE_SIZE), alpha);
					}
				}
			}

			pass.End();
		}
		m_Effect2D.End();
	}

	/// <summary>
	/// Sum of four sines over the tile position and the time, scaled from -4..4 to 0..1.
	/// </summary>
	float GetPlasma(int x, int y)
	{
		float t = PLASMA_SPEED * m_fCurrentTime;

		float v = (float)(Math.Sin(x * 0.31f + t)
			+ Math.Sin(y * 0.43f - 0.7f * t)
			+ Math.Sin((x + y) * 0.21f + 1.3f * t)
			+ Math.Sin(Math.Sqrt(x * x + y * y) * 0.27f - t));

		return (v + 4.0f) * 0.125f;
	}

	void DrawTile(Vector2 pos, byte alpha)
	{
		// Texture coordinates sample the old scene at this tile's own screen rectangle.
		Vector2 tex0 = new Vector2(pos.X * m_fInvScrWidth, pos.Y * m_fInvScrHeight);
		Vector2 tex1 = new Vector2(tex0.X + TILE_SIZE * m_fInvScrWidth, tex0.Y + TILE_SIZE * m_fInvScrHeight);

		Color col = new Color(255, 255, 255, alpha);

		//TL
		m_VertsPosColTex[0].Tex = new Vector2(tex0.X, tex0.Y);
		m_VertsPosColTex[0].Position = new Vector3(pos.X, pos.Y, 0.0f);
		m_VertsPosColTex[0].Color = col;
		//BL
		m_VertsPosColTex[1].Tex = new Vector2(tex0.X, tex1.Y);
		m_VertsPosColTex[1].Position = new Vector3(pos.X, pos.Y + TILE_SIZE, 0.0f);
		m_VertsPosColTex[1].Color = col;
		//TR
		m_VertsPosColTex[2].Tex = new Vector2(tex1.X, tex0.Y);
		m_VertsPosColTex[2].Position = new Vector3(pos.X + TILE_SIZE, pos.Y, 0.0f);
		m_VertsPosColTex[2].Color = col;
		//BR
		m_VertsPosColTex[3].Tex = new Vector2(tex1.X, tex1.Y);
		m_VertsPosColTex[3].Position = new Vector3(pos.X + TILE_SIZE, pos.Y + TILE_SIZE, 0.0f);
		m_VertsPosColTex[3].Color = col;

		// Vertex order TL, BL, TR, BR makes a two-triangle strip.
		CFramework.GraphicsDevice.DrawUserPrimitives<VertexPosColorTex>(PrimitiveType.TriangleStrip, m_VertsPosColTex, 0, 2);
	}
}
