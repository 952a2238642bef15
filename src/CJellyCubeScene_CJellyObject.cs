/*
 * Builds and draws one jelly cube as a squashing, bulging prism. Update advances a spring phase
 * that sets m_fBounce, and FillVerts rebuilds the side walls from that value. Render draws each
 * wall as a triangle strip plus a top cap from the scene's shared index list, once flattened as a
 * shadow and once lit.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo360;

public partial class CJellyCubeScene : CScene 
{
	class CJellyObject
	{
		public const int NUM_SEGMENTS = 32;

		/// <summary>
		/// Spring phase in radians, advanced at BOUNCE_SPEED; the scene also reads it to time the
		/// bouncing balls.
		/// </summary>
		public float m_fSpring;
		public float m_fBounce;
		public int m_NumSides;
		public float m_fHeight;
		public float m_fRadius;

		Matrix m_Position;
		Vector4 m_Color;
		VertexPosNormal[] m_Verts;

		static int m_CubeNum;

		public CJellyObject(int num_sides, float height, float radius, Matrix position, Color color) 
		{
			m_fBounce = 1.0f;
			m_fSpring = 0.0f;

			m_fHeight = height;
			m_fRadius = radius;
			m_NumSides = num_sides;
			m_Position = position;
			m_Color = CGfxHelper.RGBA(color);

			m_Verts = new VertexPosNormal[2 * m_NumSides * NUM_SEGMENTS];

			FillVerts();

			m_CubeNum++;
		}

		public void Update(float elapsed_time)
		{
			// The vertices are rebuilt before the spring moves, so each frame draws the bounce
			// computed in the previous Update. m_fBounce stays in [0.25, 1.5].
			FillVerts();

			m_fSpring += BOUNCE_SPEED * elapsed_time;
			float squash = 1.25f * (float)Math.Abs(Math.Sin(m_fSpring));
			m_fBounce = MIN_BOUNCE + squash;
		}

		public void FillVerts()
		{
			float delta_height = m_fHeight / NUM_SEGMENTS * m_fBounce;

			// Precalculations
			float delta_angle = MathHelper.ToRadians(360.0f / m_NumSides);
			// 5.625° × 32 segments = 180°, so the bulge rises from 0 at the base to its peak at
			// mid-height and falls back near the top. Squashed walls (bounce below 1) bulge
			// outward and stretched ones pinch in: at bounce 0.25 the mid-height radius is 1.25 ·
			// 1.75 ≈ 2.19.
			float alpha = MathHelper.ToRadians(5.625f);
			float half_angle = delta_angle * 0.5f;

			for (int i = 0; i < m_NumSides; i++) 
			{
				// Corners sit at half_angle + i·delta_angle, so four sides put them at 45°, 135°,
				// 225° and 315°.
				Vector3 cur = Vector3.Transform(new Vector3(1, 0, 0), Matrix.CreateRotationY(half_angle + i * delta_angle));
				Vector3 nex = Vector3.Transform(new Vector3(1, 0, 0), Matrix.CreateRotationY(half_angle + (i + 1) * delta_angle));

				for (int j = 0; j < NUM_SEGMENTS; j++) 
				{
					float bulge = (float)Math.Sin(alpha * j) * (1.0f - m_fBounce);

					float cur_radius = m_fRadius + (m_fRadius * bulge);
					int addr = 2 * (i * NUM_SEGMENTS + j);

					Vector3 v0 = cur * cur_radius;
					Vector3 v1 = nex * cur_radius;

					// Height comes from the running cur.Y rather than from scaling by the radius,
					// so the wall climbs delta_height per segment whatever its bulge.
					v0.Y = cur.Y;
					v1.Y = nex.Y;

					m_Verts[addr + 0].Position = v0;
					m_Verts[addr + 1].Position = v1;

					if (j > 0) 
					{
						Vector3 v0_prev = m_Verts[addr - 2].Position;
						Vector3 v1_prev = m_Verts[addr + 1 - 2].Position;
						
						m_Verts[addr + 0].Normal = Vector3.Normalize(Vector3.Cross(v0_prev-v0, v1-v0));
						m_Verts[addr + 1].Normal = Vector3.Normalize(Vector3.Cross(v1_prev-v1, v1-v0));
					} 
					else 
					{
						m_Verts[addr + 0].Normal = Vector3.Normalize(CMath.Perpendicular(v1 - v0));
						m_Verts[addr + 1].Normal = Vector3.Normalize(CMath.Perpendicular(v1 - v0));
					}

					cur.Y += delta_height;
					nex.Y += delta_height;
				}
			}
		}

		public void Render() 
		{
			//Passes: Shadow,NoShadow 
			for(int p = 0; p < 2; p++)
			{
				if(p == 0 )
				{
					CFramework.GraphicsDevice.RenderState.DepthBufferEnable = false;
					m_JellyShader.Parameters["g_mModelView"].SetValue(m_Position * m_ShadowMtx * CCamera.GetActiveCamera().ViewMtx);
					
					m_JellyShader.Parameters["g_AmbientColor"].SetValue(new Vector4( m_Color.X * 0.5f, m_Color.Y * 0.5f,m_Color.Z * 0.5f,0.1f));
				}
				else
				{
					CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;
					m_JellyShader.Parameters["g_mModelView"].SetValue(m_Position * CCamera.GetActiveCamera().ViewMtx);

					m_JellyShader.Parameters["g_AmbientColor"].SetValue(m_Color);
				}

				m_JellyShader.Begin();
				foreach (EffectPass pass in m_JellyShader.CurrentTechnique.Passes)
				{
					pass.Begin();
					for (int i = 0; i < m_NumSides; i++)
						CFramework.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, m_Verts, 2 * (i * NUM_SEGMENTS), (2 * NUM_SEGMENTS) - 2);

					CFramework.GraphicsDevice.DrawUserIndexedPrimitives<VertexPosNormal>(PrimitiveType.TriangleList, m_Verts, 0, 2 * m_NumSides * NUM_SEGMENTS, m_JellyTopIndices, 0, 2);
					
					pass.End();
				}
				m_JellyShader.End();

			}
		}
	}
}
