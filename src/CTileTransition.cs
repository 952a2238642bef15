/*
 * Plays a scene transition in which the old scene breaks into 80-pixel tiles that spin and fly off
 * while the new scene shows underneath. Start must run first: it sizes the tile grid, gives each
 * tile a timer starting at a random delay of up to 1.5 s, and loads the 2D effect. Update advances
 * all timers and reports completion after 3 s. Render draws the new scene full-screen, then each
 * tile of the old scene as a rotated textured quad through DrawTile.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Demo360;

public class CTileTransition : CTransition
{
	const int TILE_SIZE = 80;
	const float FALL_SPEED = 2.0f;
	const float ROTATE_SPEED = 4.0f;
	const float DELAY_TIME = 1.5f;
	const float MAX_RUN_TIME = 3.0f;

	float m_fMasterTimer;
	int m_NumTilesX;
	int m_NumTilesY;
	float m_fInvScrWidth;
	float m_fInvScrHeight;
	Effect m_Effect2D;

	float[] m_fTileTimes;

	VertexPosColorTex[] m_VertsPosColTex;
	VertexDeclaration m_VertexDeclPosColTex;

	public CTileTransition() : base(0.0f)
	{
	}

	public override void Start()
	{
		base.Start();

		m_fMasterTimer = 0;

		// The extra tile covers a partial column or row; a 1280 × 720 screen gives 17 × 10 tiles.
		m_NumTilesX = CFramework.ScreenWidth / TILE_SIZE + 1;
		m_NumTilesY = CFramework.ScreenHeight / TILE_SIZE + 1;

		m_fInvScrWidth = 1.0f / CFramework.ScreenWidth;
		m_fInvScrHeight = 1.0f / CFramework.ScreenHeight;

		m_fTileTimes = new float[m_NumTilesX * m_NumTilesY];

		for (int i = 0; i < m_NumTilesX * m_NumTilesY; i++)
		{
			m_fTileTimes[i] = -DELAY_TIME  * (float)CFramework.Random.NextDouble();
		}

		m_Effect2D = m_ContentManager.Load<Effect>("Media\\Shaders\\2d");

		// Top 0 and bottom ScreenHeight give pixel coordinates with Y growing downward.
		m_Effect2D.Parameters["g_OrthogonalMatrix"].SetValue(Matrix.CreateOrthographicOffCenter(0.0f, (float)CFramework.ScreenWidth, (float)CFramework.ScreenHeight, 0.0f, 0.0f, 1000.0f));

		m_VertsPosColTex = new VertexPosColorTex[4];
		m_VertexDeclPosColTex = new VertexDeclaration(CFramework.GraphicsDevice, VertexPosColorTex.VertexElements);
		
		m_VertsPosColTex[0].Color = new Color(255,255,255,255);
		m_VertsPosColTex[1].Color = new Color(255,255,255,255);
		m_VertsPosColTex[2].Color = new Color(255,255,255,255);
		m_VertsPosColTex[3].Color = new Color(255,255,255,255);
	}

	public override bool Update(float time)
	{
		base.Update(time);

		m_fMasterTimer += time;

		for (int i = 0; i < m_NumTilesX * m_NumTilesY; i++)
		{
			m_fTileTimes[i] += time;
		}

		if (m_fMasterTimer > MAX_RUN_TIME)
			return true;

		return false;
	}

	public override void Render(RenderTarget2D old_scene, RenderTarget2D new_scene)
	{
		base.Render(old_scene, new_scene);

		CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = false;
		CGfxHelper.DrawQuad(new_scene.GetTexture(), Vector2.Zero, new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), Color.White);
		CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = false;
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
					// Tiles whose timer is still negative are drawn at time 0, unrotated and in
					// place.
					float time = 0;

					if (m_fTileTimes[j + i * m_NumTilesX] > 0)
					{
						time = m_fTileTimes[j + i * m_NumTilesX];
					}

					DrawTile(new Vector2(j * TILE_SIZE, i * TILE_SIZE), time);
				}
			}

			pass.End();
		}
		m_Effect2D.End();
	}

	void DrawTile(Vector2 pos, float time)
	{
		float rot = ROTATE_SPEED * time;
		
		// Texture coordinates are the tile's pixel rectangle divided by the screen size. The tile
		// at (80, 160) on 1280 × 720 samples from (0.0625, 0.222) to (0.125, 0.333).
		Vector2 tex0 = new Vector2(pos.X * m_fInvScrWidth, pos.Y * m_fInvScrHeight);
		Vector2 tex1 = new Vector2(tex0.X + TILE_SIZE * m_fInvScrWidth, tex0.Y + TILE_SIZE * m_fInvScrHeight);

		pos.X += TILE_SIZE/2;
		pos.Y += TILE_SIZE/2;

		// While 2·time ≤ π the centre moves up by 0.75·ScreenHeight·(1 − cos 2t), reaching 1.5
		// screen heights at t ≈ 1.57 s; at t = 0.5 on a 720-pixel screen that is about 248 pixels.
		// Past that point the tile is moved up by a screen height plus one tile.
		float rtime = FALL_SPEED * time;
		if (rtime > (float)Math.PI)
		{
			pos.Y -= CFramework.ScreenHeight + TILE_SIZE;
		}
		else
		{
			pos.Y += CFramework.ScreenHeight * 0.75f * ((float)Math.Cos(FALL_SPEED * time) - 1.0f);
		}

		// Corners are rotated about the tile centre, and the TL, BL, TR, BR order forms the
		// two-triangle strip drawn below.
		Vector2 tl = CMath.Rotate(new Vector2(-TILE_SIZE/2, -TILE_SIZE/2), rot);
		Vector2 bl = CMath.Rotate(new Vector2(-TILE_SIZE/2, TILE_SIZE/2), rot);
		Vector2 tr = CMath.Rotate(new Vector2(TILE_SIZE/2, -TILE_SIZE/2), rot);
		Vector2 br = CMath.Rotate(new Vector2(TILE_SIZE/2, TILE_SIZE/2), rot);

		//TL
		m_VertsPosColTex[0].Tex = new Vector2(tex0.X, tex0.Y);
		//BL
		m_VertsPosColTex[1].Tex = new Vector2(tex0.X, tex1.Y);
		//TR
		m_VertsPosColTex[2].Tex =new Vector2(tex1.X, tex0.Y);
		//BR
		m_VertsPosColTex[3].Tex = new Vector2(tex1.X, tex1.Y);

		m_VertsPosColTex[0].Position = new Vector3(pos.X+tl.X, pos.Y+tl.Y, 0.0f);
		m_VertsPosColTex[1].Position = new Vector3(pos.X+bl.X, pos.Y+bl.Y, 0.0f);
		m_VertsPosColTex[2].Position = new Vector3(pos.X+tr.X, pos.Y+tr.Y, 0.0f);
		m_VertsPosColTex[3].Position = new Vector3(pos.X+br.X, pos.Y+br.Y, 0.0f);
		
		CFramework.GraphicsDevice.DrawUserPrimitives<VertexPosColorTex>(PrimitiveType.TriangleStrip, m_VertsPosColTex, 0, 2);
	}
}
