/*
 * Draws one dot ball by combining its model matrix with the active camera's view, then drawing the
 * 300 shared sphere points as a point list in each pass of the point-sprite technique the scene
 * selected.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Demo360;

public partial class CJellyCubeScene : CScene 
{
	class CDotBall
	{
		public void Render(Matrix mtx)
		{
			m_PointSpriteShader.Parameters["g_mModelView"].SetValue(mtx * CCamera.GetActiveCamera().ViewMtx);

			m_PointSpriteShader.Begin();
			foreach (EffectPass pass in m_PointSpriteShader.CurrentTechnique.Passes)
			{
				pass.Begin();
				CFramework.GraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, m_BallPoints, 0, SPHERE_FACETS);
				pass.End();
			}
			m_PointSpriteShader.End();
		}
	}
}
