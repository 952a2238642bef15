/*
 * Renders a ring of six translucent jelly cubes, each with a sphere of point-sprite dots bouncing
 * above it, over a random background, and drives the animation from Update. The constructor loads
 * the shared effects, places the cubes on a circle, builds the cube-top index list and fills one
 * shared array of sphere points; the nested CJellyObject and CDotBall types read these statics
 * while drawing. Update must run before Render, because it fills m_ShadowMtx for every shadow pass
 * and advances m_fBallRotation, which steers the camera and the ball orbits.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo360;

public partial class CJellyCubeScene : CScene 
{
	public const int NUM_CUBES = 6;
	public const float CUBE_DISTANCE = 6.0f;
	public const float BOUNCE_SPEED = 3.49f;
	public const float MIN_BOUNCE = 0.25f;
	public const float MAX_BOUNCE = 1.5f;
	public const float BALL_OFFSET = 20.0f;
	public const float BALL_SCALE = 0.75f;
	public const float BALL_POINT_SIZE = 10.0f;

	public const int SPHERE_VERTICAL_SLICES = 20;
	public const int SPHERE_HORIZONTAL_SLICES = 15;
	public const int SPHERE_FACETS = 300;


	public static Matrix m_ShadowMtx;

	CCamera m_Camera;
	CJellyObject[] m_JellyCube;

	/// <summary>
	/// Index list for the two triangles that cap a cube. It points into each CJellyObject's vertex
	/// array and is shared because all cubes use the same layout.
	/// </summary>
	static short[] m_JellyTopIndices;

	VertexDeclaration m_VertexDeclaration;
	Vector3 m_LightDirection;
	Texture2D m_BackgroundTexture;

	float m_fBallRotation;
	CDotBall[] m_DotBalls;
	Texture2D m_BallTexture;
	VertexDeclaration m_PointSpriteVertexDecl;

	public static Effect m_JellyShader;
	public static Effect m_PointSpriteShader;
	/// <summary>
	/// The scene that loaded the shared shaders last; only it releases them.
	/// </summary>
	static CJellyCubeScene m_ShaderOwner;

	static VertexPositionColor[] m_BallPoints;

	public CJellyCubeScene()
	{
		m_JellyCube = new CJellyObject[NUM_CUBES];

		m_Camera = new CCamera();
		m_Camera.Focus = new Vector3(0, 0, 0);
		m_Camera.Position = new Vector3(-2.1335063f, 4.4439225f, 10.306089f);
		m_Camera.Rotation = new Vector3(22.39991f, 167.19995f, 0.0f);

		m_LightDirection = new Vector3(0.25f, 0.5f, 0.25f);
		m_fBallRotation = 0.0f;

		m_BackgroundTexture = m_ContentManager.Load<Texture2D>(CGfxHelper.RandomBackground);

		Color[] cube_colors = {new Color(158, 197, 80, 128), new Color(158, 197, 80, 128), new Color(158, 197, 80, 128),
		new Color(158, 197, 80, 128), new Color(158, 197, 80, 128), new Color(158, 197, 80, 128)};

		m_JellyShader = m_ContentManager.Load<Effect>("Media\\Shaders\\jelly");
		// Each new scene takes ownership here, so an older scene's finalizer leaves the static
		// effect fields alone.
		m_ShaderOwner = this;

		for (int i = 0; i < NUM_CUBES; i++)
		{
			// Cube i sits at angle i·60°, which spaces the six cubes evenly on a ring of radius
			// CUBE_DISTANCE = 6.
			Matrix mat = Matrix.CreateRotationY(i * (float)(2.0 * Math.PI / NUM_CUBES));
			Vector3 pos = Vector3.Transform(Vector3.Forward, mat) * CUBE_DISTANCE;

			mat.Translation = pos;

			m_JellyCube[i] = new CJellyObject(4, 2.0f, 1.25f, mat, cube_colors[i]);
		}
		m_VertexDeclaration = new VertexDeclaration(CFramework.GraphicsDevice, VertexPosNormal.VertexElements);

		m_JellyTopIndices = new short[6] {0,1,2,2,3,0};

		// Sets the total indices tthat make up the jelly top
		for (int i = 0; i < 6; i++)
		{
			// Maps corner k of the top quad to the first vertex of the highest segment (31) on
			// side k, using FillVerts' 2·(side·NUM_SEGMENTS + segment) layout: k = 0, 1, 2, 3
			// gives 62, 126, 190, 254. The pattern 0,1,2,2,3,0 splits that quad into two triangles
			// and relies on the four-sided cubes built above.
			m_JellyTopIndices[i] = (short)(2 * (m_JellyTopIndices[i] * CJellyObject.NUM_SEGMENTS + 31));
		}

		m_DotBalls = new CDotBall[NUM_CUBES];

		for (int i = 0; i < NUM_CUBES; i++)
		{
			m_DotBalls[i] = new CDotBall();
		}

		m_BallTexture = m_ContentManager.Load<Texture2D>("Media\\Textures\\dot_ball");

		m_PointSpriteShader = m_ContentManager.Load<Effect>("Media\\Shaders\\point_sprite");

		m_PointSpriteVertexDecl = new VertexDeclaration(CFramework.GraphicsDevice, VertexPositionColor.VertexElements);

		m_BallPoints = new VertexPositionColor[SPHERE_FACETS];

		int count = 0;
		// Latitude steps of π/20 from the south pole and longitude steps of 2π/15 give 20 × 15 =
		// 300 points, exactly SPHERE_FACETS. The last latitude stops π/20 short of the north pole,
		// and each ring stops one step before wrapping.
		float vd = (float)Math.PI / SPHERE_VERTICAL_SLICES;
		float hd = (float)(2 * Math.PI / SPHERE_HORIZONTAL_SLICES);

		for (int i = 0; i < SPHERE_VERTICAL_SLICES; i++)
		{
			float alpha = -(float)Math.PI * 0.5f + i * vd;

			for (int j = 0; j < SPHERE_HORIZONTAL_SLICES; j++)
			{
				Vector3 vec = Vector3.Zero;
				float theta = -(float)Math.PI + j * hd;

				vec.X = BALL_SCALE * (float)(Math.Cos(alpha) * Math.Cos(theta));
				vec.Y = BALL_SCALE * (float)(Math.Sin(alpha));
				vec.Z = BALL_SCALE * (float)(Math.Cos(alpha) * Math.Sin(theta));
				
				m_BallPoints[count] = new VertexPositionColor(vec, new Color(209, 229, 166, 255));
				count++;
			}
		}
	}

	~CJellyCubeScene()
	{
		m_BackgroundTexture.Dispose();
		m_BackgroundTexture = null;
		m_Camera.Dispose();
		m_Camera = null;
		m_BallTexture.Dispose();
		m_BallTexture = null;
		m_VertexDeclaration.Dispose();
		m_PointSpriteVertexDecl.Dispose();
		if (m_ShaderOwner == this)
		{
			m_JellyShader.Dispose();
			m_JellyShader = null;
			m_PointSpriteShader.Dispose();
			m_PointSpriteShader = null;
		}

		for (int i = 0; i < NUM_CUBES; i++)
		{
			m_DotBalls[i] = null;
			m_JellyCube[i] = null;
		}
	}

	public override void Render()
	{
		Color color = new Color(180, 180, 180, 255);
		CFramework.GraphicsDevice.Clear(ClearOptions.Target|ClearOptions.DepthBuffer, color, 1, 0);
		CFramework.GraphicsDevice.RenderState.DepthBufferEnable = false;

		CGfxHelper.DrawQuad(m_BackgroundTexture, new Vector2(0, COverlay.BAR_HEIGHT), new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight - (2 * COverlay.BAR_HEIGHT)), Color.White);

		CCamera.SetCurrentCamera(m_Camera);

		CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;
		CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
		CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
		CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
		CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
		CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		CFramework.GraphicsDevice.RenderState.AlphaTestEnable = true;
		CFramework.GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Greater;
		CFramework.GraphicsDevice.RenderState.AlphaSourceBlend = Blend.SourceAlpha;
		CFramework.GraphicsDevice.RenderState.AlphaDestinationBlend = Blend.InverseSourceAlpha;

		CFramework.GraphicsDevice.RenderState.PointSpriteEnable = true;
		CFramework.GraphicsDevice.RenderState.PointSize = BALL_POINT_SIZE;

		CFramework.GraphicsDevice.VertexDeclaration = m_PointSpriteVertexDecl;

		m_PointSpriteShader.Parameters["g_mProj"].SetValue(m_Camera.ProjectionMtx);
		m_PointSpriteShader.Parameters["g_mModelView"].SetValue(m_Camera.ViewMtx);
		m_PointSpriteShader.Parameters["g_txTexture"].SetValue(m_BallTexture);

		// Pass 0 draws the flattened shadows with the mask technique, with no depth writes or
		// alpha test, so they block nothing drawn later. Pass 1 draws the balls themselves with
		// depth writes and alpha testing on.
		for (int p = 0; p < 2; p++)
		{
			if (p == 0)
			{
				CFramework.GraphicsDevice.RenderState.AlphaTestEnable = false;
				CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
				m_PointSpriteShader.CurrentTechnique = m_PointSpriteShader.Techniques["PointSpriteMask"];
			}
			else
			{
				CFramework.GraphicsDevice.RenderState.AlphaTestEnable = true;
				CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
				m_PointSpriteShader.CurrentTechnique = m_PointSpriteShader.Techniques["PointSprite"];
			}

			// The balls orbit at a third of m_fBallRotation plus a fixed 5° lead, each offset by
			// i·60° like the cubes. The X and Z spins use different multiples and offsets, so each
			// ball tumbles on its own axis.
			float ball_rot = m_fBallRotation / 3.0f;
			ball_rot += MathHelper.ToRadians(5);
			// Renders Dot Balls
			for (int i = 0; i < NUM_CUBES; i++)
			{
				// Each ball follows the spring of cube 0 or cube 1 (i & 1), shifted 20° ahead by
				// BALL_OFFSET. Since bounce lies in [0.25, 1.5], y runs from 2·1.5·0.25 + 0.75 =
				// 1.5 when squash is 0 up to 2·1.5·1.5 + 0.75 = 5.25 when squash is 1.
				int j = i&1;
				const float DEPTH_OFFSET = 1.25f;
				float squash = (float)Math.Abs(Math.Sin(m_JellyCube[j].m_fSpring + MathHelper.ToRadians(BALL_OFFSET)));
				float bounce = MIN_BOUNCE + (DEPTH_OFFSET * squash);

				float y = m_JellyCube[j].m_fHeight * (MAX_BOUNCE * bounce) + BALL_SCALE;

				Matrix xrot = Matrix.CreateRotationX((float)(2.0 * ball_rot + i));
				Matrix yrot = Matrix.CreateRotationY(ball_rot + i * (float)(2.0 * Math.PI / NUM_CUBES));
				Matrix zrot = Matrix.CreateRotationZ((float)(-3.0 * ball_rot + i));
				Vector3 pos = Vector3.Transform(Vector3.Forward, yrot) * CUBE_DISTANCE;
				// The translation is set after the rotations are combined so it is not spun by
				// them. Only yrot's orbit angle places the ball, and y replaces its height.
				Matrix mat = yrot * xrot * zrot;
				pos.Y = y;
				mat.Translation = pos;

				if (p == 0)
				{
					// Apply the shadow projection
					mat = mat * m_ShadowMtx;
				}

				m_DotBalls[i].Render( mat);
			}

		}
		CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclaration;
		CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;
		CFramework.GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
		CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
		CFramework.GraphicsDevice.RenderState.AlphaTestEnable = false;
		CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
		CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
		CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

		// Renders Jelly Cubes
		m_JellyShader.CurrentTechnique = m_JellyShader.Techniques["RenderJelly"];
		m_JellyShader.Parameters["g_mProj"].SetValue(m_Camera.ProjectionMtx);
		m_JellyShader.Parameters["g_vLightDir"].SetValue(m_LightDirection);
		m_JellyShader.Parameters["g_fSpecularStrength"].SetValue(6.0f);

		for (int i = 0; i < NUM_CUBES; i++)
		{
			m_JellyCube[i].Render();
		}
		// Render Jelly Cubes in reverse to avoid special case that faces pointing in -Z may be
		// stacked behind -Z cubes
		for (int i = NUM_CUBES - 1; i >= 0; i--)
		{
			m_JellyCube[i].Render();
		}
		base.Render();
	}

	public override void Update(float time)
	{
		base.Update(time);
		// light_dir is (1, 2, 1). With XNA's row vectors, the matrix below maps (x, y, z, 1) to
		// (x·Ly + y·Lx, 0, y·Lz + z·Ly, Ly). After the homogeneous divide a point drops to y = 0
		// and shifts by y·Lx/Ly in X and y·Lz/Ly in Z, so a point at height 2 moves 1 unit in
		// each. The factor 4 cancels in that divide.
		Vector3 light_dir = m_LightDirection * 4.0f;

		// Shadow Matrix Calculation
		// Apply shadow projection along world y-axis
		m_ShadowMtx = Matrix.Identity;
		m_ShadowMtx.M11 = light_dir.Y;
		m_ShadowMtx.M21 = light_dir.X; // Shear along X axis
		m_ShadowMtx.M22 = 0.0f;
		m_ShadowMtx.M23 = light_dir.Z; // Shear along Z axis
		m_ShadowMtx.M33 = light_dir.Y;
		m_ShadowMtx.M44 = light_dir.Y;

		// The camera circles at radius 15, opposite to the balls and at half their angular speed.
		// Its height, ((1 + sin(0.1·rotation))·0.5 + 0.5)·6, swings between 3 and 9, and once
		// Update runs it replaces the constructor's fixed position.
		m_Camera.Position = CUBE_DISTANCE * 2.5f * Vector3.Transform(Vector3.Forward, Matrix.CreateRotationY(0.5f * -m_fBallRotation / 3.0f));
		m_Camera.Position += CUBE_DISTANCE * ((1.0f + (float)Math.Sin(m_fBallRotation * 0.1f)) * 0.5f + 0.5f) * Vector3.Up;
		m_Camera.Focus = 2.0f * Vector3.Up;

		// Update Jelly Cubes
		for (int i = 0; i < NUM_CUBES; i ++) {
			m_JellyCube[i].Update(time);
		}

		// Cube Ball oscillations
		m_fBallRotation += BOUNCE_SPEED * time;

	}
}
