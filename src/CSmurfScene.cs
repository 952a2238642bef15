/*
 * Renders a village scene where every model refracts the picture drawn behind it, then passes the
 * result through a bloom chain. The constructor loads the effects, cubemap and models, makes two
 * screen-sized render targets and builds the camera path. Each frame, Update spins the sail,
 * re-sorts the models by depth and advances the squash phases. Render then draws the sky into one
 * target and, for each model in the sorted order, copies the current image into the other target,
 * draws the model over it sampling the previous image, and swaps the two targets. m_DrawOrder is
 * the state Update leaves for Render to consume.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Demo360;

public class CSmurfScene : CScene
{
	CCamera					m_Camera;
	/// <summary>
	/// Pivot placement for the sail; only the Y component of m_SailRotation is read, as degrees.
	/// </summary>
	Vector3					m_SailTrans = new Vector3( -10.5f, -6, -23 );
	Vector3					m_SailRotation = new Vector3( 0, 20, 0 );
	
	/// <summary>
	/// Update addresses entries 1, 2 and 3 by index, and SortModels never moves entry 0, so
	/// reordering this table changes which model spins, which models share a phase and which one is
	/// always drawn first.
	/// </summary>
	ObjectInfo[]			m_Object = new ObjectInfo[]
							{
								new ObjectInfo(false,"terrain",new Color(51,76,18,128)),
								new ObjectInfo(true,"Sails",new Color(157,196,79,255)),
								new ObjectInfo(true,"Ladder",new Color(209,229,166,255)),
								new ObjectInfo(true,"House03o",new Color(157,196,79,255)),
								new ObjectInfo(true,"Mushroom1",new Color(128,0,0,255)),
								new ObjectInfo(true,"Mushroom2",new Color(128,0,0,255)),
								new ObjectInfo(false,"Trunk",new Color(209,229,166,255)),
								new ObjectInfo(false,"WashingLine",new Color(209,229,166,255)),
								new ObjectInfo(false,"well",new Color(209,229,166,255)),
								new ObjectInfo(false,"Fence",new Color(209,229,166,255)),
								new ObjectInfo(false,"Bushes",new Color(209,229,166,255)),
								new ObjectInfo(true,"House01o",new Color(157,196,79,255)),
								new ObjectInfo(true,"House02o",new Color(157,196,79,255)),
								new ObjectInfo(true,"House04o",new Color(157,196,79,255)),
								new ObjectInfo(true,"House05o",new Color(157,196,79,255)),
								new ObjectInfo(true,"House06o",new Color(157,196,79,255)),
								new ObjectInfo(true,"House07o",new Color(157,196,79,255)),
								new ObjectInfo(true,"House08o",new Color(157,196,79,255))
							};
	Effect					m_SkyCubeEffect;
	Effect					m_DispersionEffect;
	TextureCube				m_CubeMapTexture;
	RenderTarget2D			m_ReadTarget;
	RenderTarget2D			m_WriteTarget;
	/// <summary>
	/// Accumulated sail spin in degrees; it grows without wrapping because only its sine and cosine
	/// are used.
	/// </summary>
	float					m_fSailRotation;
	/// <summary>
	/// A permutation of indices into m_Object, rebuilt by SortModels each Update and walked by
	/// RenderScene.
	/// </summary>
	int[]					m_DrawOrder;
	Vector4					m_EyePos;
	Vector3					m_EtaValues;	// refractive index ratio, x = red, y = green, z = blue
	Vector3					m_FresnelValues;// fresnel constants, x = Bias, y = Scale, z = Power
	
	CCameraPath m_CameraPath;

	/// <summary>
	/// Sixteen camera positions, handed to CCameraPath together with the sixteen focus points
	/// below.
	/// </summary>
	Vector3[]				m_CameraPathData =
							{
								new Vector3( 37.098673f,62.2826118f,44.5689011f),
								new Vector3( 37.498878f,14.7308569f,40.9064941f),
								new Vector3( 10.4936295f,4.1641235f,48.0081673f),
								new Vector3( -12.2951889f,4.17581272f,40.6218109f),
								new Vector3( -29.7361374f,2.52891874f,19.9376907f),
								new Vector3( -29.7394638f,1.71814966f,-2.7560606f),
								new Vector3( -11.8264036f,1.01611018f,-24.4110985f),
								new Vector3( 7.03660107f,1.73358703f,-16.928606f),
								new Vector3( 14.5783896f,1.38882065f,-1.99920094f),
								new Vector3( 4.56086159f,1.28610802f,4.09415627f),
								new Vector3( 22.600441f,1.24697494f,12.0432606f),
								new Vector3( 36.0802155f,1.46446705f,6.12502718f),
								new Vector3( 36.0568504f,1.49653625f,-17.2439632f),
								new Vector3( 23.9608116f,5.99795008f,-31.8530216f),
								new Vector3( -4.85594368f,16.9417686f,-41.1182556f),
								new Vector3( -44.9016609f,31.5378609f,-13.6694727f),
							};

	Vector3[]				m_CameraFocusPathData =
							{
								new Vector3( 36.6479111f,61.5056076f,44.1294899f),
								new Vector3( 36.8186531f,14.4294882f,40.2383118f),
								new Vector3( 10.3035431f,4.05300426f,47.032711f),
								new Vector3( -11.7765942f,4.07051516f,39.7733116f),
								new Vector3( -28.8225994f,2.45474911f,19.5377693f),
								new Vector3( -28.7946301f,1.61384463f,-2.44553161f),
								new Vector3( -11.5841675f,0.942136765f,-23.4436932f),
								new Vector3( 6.50817871f,1.65053344f,-16.0836925f),
								new Vector3( 13.649334f,1.32429886f,-1.63495457f),
								new Vector3( 4.43404393f,1.30392218f,5.08592176f),
								new Vector3( 21.6039772f,1.17267716f,12.0825729f),
								new Vector3( 35.1109161f,1.17757463f,5.89502192f),
								new Vector3( 35.2420197f,1.20919514f,-16.6708889f),
								new Vector3( 23.4760475f,5.80788898f,-30.9992771f),
								new Vector3( -4.71095467f,16.5785961f,-40.1978798f),
								new Vector3( -44.1153069f,30.987422f,-13.3889923f),
							};
							
	//-------------------------------------------------------------
	public CSmurfScene ()
	{
		// Camera
		m_Camera = new CCamera();
		m_Camera.Focus			= new Vector3(0,0,0);
		m_Camera.Position		= new Vector3(0,0,20);
		m_Camera.Rotation		= new Vector3(0,180,0);
		
		// Refractive Index Ratio = n1/n2
		m_EyePos = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
		// Worked numbers: eta becomes (1.1, 1.08, 1.06), so each colour channel bends by a
		// slightly different amount.
		float fRefractiveIndexYellow = 1.1f;
		float fDispersion = -0.02f;
		m_EtaValues = new Vector3(fRefractiveIndexYellow,
									fRefractiveIndexYellow + fDispersion,
									fRefractiveIndexYellow + fDispersion * 2.0f);
		
		m_FresnelValues = new Vector3(2.0f, 2.0f, 0.1f);
		
		// Must be allocated here, before the first Update, because SortModels writes into it
		// without resizing.
		m_DrawOrder = new int[m_Object.Length];
		
		// Load effects
		m_DispersionEffect		= m_ContentManager.Load<Effect>("Media\\Shaders\\dispersion");
		
		// Cubemap effect and texture
		m_CubeMapTexture = m_ContentManager.Load<TextureCube>("Media\\Textures\\Cubemaps\\smurf_back");
		m_SkyCubeEffect	= m_ContentManager.Load<Effect>("Media\\Shaders\\skycube");
		// The sky effect is bound to the cubemap once, so RenderScene only has to update its
		// matrix each frame.
		m_SkyCubeEffect.CurrentTechnique =  m_SkyCubeEffect.Techniques["SkyCube"];
		m_SkyCubeEffect.Parameters["g_txCubemap"].SetValue(m_CubeMapTexture);
				
		// Runs after the dispersion effect and the eta and Fresnel values exist, because
		// InitModels assigns that effect and copies those values into every mesh effect.
		InitModels();
		
		// Both targets use the same size, format and multisample settings, so RenderScene can swap
		// them freely.
		m_ReadTarget	= new RenderTarget2D
						(
							CFramework.GraphicsDevice, CFramework.ScreenWidth, CFramework.ScreenHeight, 1,
							SurfaceFormat.Color, CFramework.GraphicsDevice.PresentationParameters.MultiSampleType,
							CFramework.GraphicsDevice.PresentationParameters.MultiSampleQuality
						);
		m_WriteTarget	= new RenderTarget2D
						(
							CFramework.GraphicsDevice, CFramework.ScreenWidth, CFramework.ScreenHeight, 1,
							SurfaceFormat.Color, CFramework.GraphicsDevice.PresentationParameters.MultiSampleType,
							CFramework.GraphicsDevice.PresentationParameters.MultiSampleQuality
						);

		m_CameraPath = new CCameraPath(m_Camera, 0.012f, m_CameraPathData, m_CameraFocusPathData);
	}
	
	//-------------------------------------------------------------
	public override void Start()
	{
		base.Start();
		
		// The path is enabled only while the scene is running.
		m_CameraPath.Enabled		= true;
		CFramework.Overlay.Visible	= true;
		CFramework.SceneManager.MusicSync = true;
	}
	
	//-------------------------------------------------------------
	public override void Stop()
	{
		base.Stop();
	
		// The path keeps running if this scene is also the next one.
		if (CFramework.SceneManager.NextActiveScene != this)
			m_CameraPath.Enabled		= false;
	}
	
	//-------------------------------------------------------------
	~CSmurfScene ()
	{
		m_Camera.Dispose();			m_Camera = null;
		m_CubeMapTexture.Dispose();	m_CubeMapTexture = null;
		m_SkyCubeEffect.Dispose();	m_SkyCubeEffect = null;
		m_DispersionEffect.Dispose();m_DispersionEffect = null;
		m_ReadTarget.Dispose();		m_ReadTarget = null;
		m_WriteTarget.Dispose();	m_WriteTarget = null;
		for(int iObject=0;iObject<m_Object.Length;iObject++)
		{
			// Only the references are dropped here; the models themselves are not disposed.
			m_Object[iObject].m_Model = null;
		}
	}
	
	//-------------------------------------------------------------
	void InitModels()
	{
		// Load object models
		for (int iObject=0; iObject<m_Object.Length; iObject++)
		{
			m_Object[iObject].m_Model	= m_ContentManager.Load<Model>("Media\\Models\\Village\\" + m_Object[iObject].m_Name);
			CGfxHelper.SetModelEffect(m_Object[iObject].m_Model, m_DispersionEffect);
			
			// Must come after the load, since CalcPosition reads the model's meshes and Tag.
			m_Object[iObject].CalcPosition();
			
			foreach (ModelMesh mesh in m_Object[iObject].m_Model.Meshes)
			{
				foreach (Effect effect in mesh.Effects)
				{
					effect.CurrentTechnique	= effect.Techniques["Dispersion"];
					
					effect.Parameters["g_vEyePos"].SetValue(m_EyePos);
					effect.Parameters["g_vEtaValues"].SetValue(m_EtaValues);
					effect.Parameters["g_vFresnelValues"].SetValue(m_FresnelValues);
					effect.Parameters["g_vDiffuseColor"].SetValue(CGfxHelper.RGBA(m_Object[iObject].m_Color));
					// Light direction points straight down the Y axis and is set only once, at
					// load.
					effect.Parameters["g_vLightDirection"].SetValue(new Vector3(0.0f,-1.0f,0.0f));
				}
			}
		}
	}
	
	//-------------------------------------------------------------
	public override void Render()
	{
		// DrawModel reads the camera through CCamera.GetActiveCamera, while SortModels uses
		// m_Camera directly.
		CCamera.SetCurrentCamera(m_Camera);
		RenderScene();
		
		base.Render();
	}
	
	
	//-------------------------------------------------------------
	void RenderScene()
	{	
		// The current target is saved so it can be restored once the ping-pong loop has finished.
		RenderTarget target = CFramework.GraphicsDevice.GetRenderTarget(0);
		
		// render cubemap to texture
		CFramework.GraphicsDevice.SetRenderTarget(0, m_ReadTarget);
		CFramework.GraphicsDevice.Clear(ClearOptions.Target|ClearOptions.DepthBuffer, new Vector4(0.0f, 0.0f, 0.0f, 1.0f), 1.0f, 0);

		// The sky shader receives the inverse of view times projection, so it can turn each screen
		// position back into a view direction for the cubemap lookup.
		m_SkyCubeEffect.Parameters["g_mtxInvWorldView"].SetValue(Matrix.Invert(m_Camera.ViewMtx * m_Camera.ProjectionMtx));
		
		CGfxHelper.DrawFullScreenQuad(Color.White, m_SkyCubeEffect);
		// Resolving makes the sky image readable as m_ReadTarget's texture, which is the first
		// image the loop copies.
		CFramework.GraphicsDevice.ResolveRenderTarget(0);
		
		
		CFramework.GraphicsDevice.RenderState.AlphaBlendEnable			= true;
		CFramework.GraphicsDevice.RenderState.SourceBlend				= Blend.SourceAlpha;
		CFramework.GraphicsDevice.RenderState.DestinationBlend			= Blend.InverseSourceAlpha;
		CFramework.GraphicsDevice.RenderState.AlphaBlendOperation		= BlendFunction.Add;
		CFramework.GraphicsDevice.RenderState.DepthBufferEnable			= true;
		CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable	= true;
		CFramework.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace; 

		// ping pong rendering of each model and backbuffer image
		// apply dispersion at each iteration
		// resolution goes down due to ping pong texture
		for (int i = 0; i < m_Object.Length; i++)
		{
			// Each pass renders into the write target while DrawModel samples the read target, so
			// a model refracts everything drawn before it.
			CFramework.GraphicsDevice.SetRenderTarget(0, m_WriteTarget);
			
			CFramework.GraphicsDevice.RenderState.AlphaBlendEnable			= false;
			CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable	= false;
			// The copy runs with blending and depth writes off, so the previous image replaces the
			// target instead of mixing with it and does not fill the depth buffer. The -0.5 offset
			// lines texels up with pixels under Direct3D 9 sampling.
			CGfxHelper.DrawQuad(m_ReadTarget.GetTexture(), new Vector2(-0.5f,-0.5f), new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), Color.White );
			CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable	= true;
			CFramework.GraphicsDevice.RenderState.AlphaBlendEnable			= true;

			// Objects are drawn in sorted order, so with 18 objects there are 18 copy, draw and
			// resolve passes per frame.
			DrawModel(m_Object[m_DrawOrder[i]]);

			CFramework.GraphicsDevice.ResolveRenderTarget(0);

			// After the swap, m_ReadTarget always holds the newest image, so after the loop it
			// contains the finished scene.
			RenderTarget2D tempTexture = m_ReadTarget;
			m_ReadTarget = m_WriteTarget;
			m_WriteTarget = tempTexture;
		}

		CFramework.GraphicsDevice.SetRenderTarget(0, target as RenderTarget2D);


		CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);
		CFramework.GraphicsDevice.Clear(ClearOptions.Target|ClearOptions.DepthBuffer, new Vector4(0.0f, 0.0f, 0.0f, 1.0f), 1.0f, 0);
		// Copies the finished image into the post-process colour stage.
		CGfxHelper.DrawQuad(m_ReadTarget.GetTexture(), Vector2.Zero, new Vector2(CFramework.ScreenWidth,CFramework.ScreenHeight), Color.White);
		CFramework.PostProcess.EndRenderStage();
		
        CFramework.PostProcess.Begin();
        // The luminance threshold is set before the stages that follow run.
        CFramework.PostProcess.BrightPassLuminance	= 0.08f;
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_DOWN_FILTER4);
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_DOWN_FILTER4);
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BRIGHT_PASS);
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_H);
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_BLOOM_V);
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_UP_FILTER4);
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_COMBINE4);
		CFramework.PostProcess.End();
	}
	
	//-------------------------------------------------------------
	void DrawModel(ObjectInfo obj)
	{
		CCamera camera = CCamera.GetActiveCamera();

		Model model = obj.m_Model;
		Matrix newMatrix = obj.m_Matrix;
		
		if (obj.m_bBounce)
		{
			// sinSquash stays in [0, 0.5], so ySquash runs from 0.5 to 1.0 and xSquash from 1.5
			// down to 1.0, and the two always add up to 2. For example, at a phase of -π/2 the
			// sine is -1, giving y 0.5 and x 1.5, a flat, wide shape. X and Z share the same
			// factor.
			float sinSquash = (((float)Math.Sin(obj.m_SquashAmount)) + 1.0f)*0.25f;
			float ySquash = 0.5f + sinSquash;
			float xSquash = 0.5f + (1.0f - sinSquash);
			
			Matrix scale = new Matrix();
			scale.M11 = xSquash;
			scale.M12 = 0;
			scale.M13 = 0;
			scale.M14 = 0;
			scale.M21 = 0;
			scale.M22 = ySquash;
			scale.M23 = 0;
			scale.M24 = 0;
			scale.M31 = 0;
			scale.M32 = 0;
			scale.M33 = xSquash;
			scale.M34 = 0;
			scale.M41 = 0;
			scale.M42 = 0;
			scale.M43 = 0;
			scale.M44 = 1;

			// Moving m_Origin to zero, scaling, and moving it back scales about the model's bottom
			// centre, so the base stays in place while the body squashes.
			newMatrix.Translation -= obj.m_Origin;
			newMatrix *= scale;
			newMatrix.Translation += obj.m_Origin;
		}
		
		// Every model, bouncing or not, is lowered by one unit before the camera transforms are
		// applied.
		newMatrix.Translation += new Vector3(0,-1,0);
							 
		Matrix projection = camera.ProjectionMtx;	// Projection matrix
		Matrix modelView = newMatrix * camera.ViewMtx;	// Model-View matrix

		// Calculate the inverse of the View matrix
		Matrix mViewInv = Matrix.Invert(camera.ViewMtx);
		
		// g_mModel receives the plain object matrix, without the squash or the shift, while the
		// view and projection matrices below use the squashed one.
		newMatrix = obj.m_Matrix;
		
		foreach (ModelMesh mesh in model.Meshes)
		{
            foreach (Effect effect in mesh.Effects)
			{
				effect.CurrentTechnique = effect.Techniques["Dispersion"];
				effect.Parameters["g_mWorldViewProj"].SetValue(modelView * projection);
				effect.Parameters["g_mModel"].SetValue(newMatrix);
				effect.Parameters["g_mModelView"].SetValue(modelView);
				effect.Parameters["g_mViewInverse"].SetValue(mViewInv);
				// The image drawn so far is the texture this model refracts.
				effect.Parameters["g_txTexture"].SetValue(m_ReadTarget.GetTexture());
				effect.Parameters["g_txCubemap"].SetValue(m_CubeMapTexture);
				effect.CommitChanges();
			}
			
            mesh.Draw();
        }
	}

	
	//-------------------------------------------------------------
	public override void Update(float time)
	{
		base.Update(time);
		
		// update matrices
		m_fSailRotation += 128.0f * time;
		
		// The Z spin is placed between the pivot matrix and its inverse, so the sail turns about
		// the axis that rot*trans maps onto the world Z axis, not about the world Z axis itself.
		// The matrix is rebuilt from the accumulated angle every frame, so no error builds up.
		Matrix trans = Matrix.CreateTranslation(m_SailTrans);
		Matrix rot = Matrix.CreateRotationY(MathHelper.ToRadians(m_SailRotation.Y));
		m_Object[1].m_Matrix = rot * trans;
		Matrix invMtx = Matrix.Invert(m_Object[1].m_Matrix);
		m_Object[1].m_Matrix *= Matrix.CreateRotationZ(MathHelper.ToRadians(m_fSailRotation));
		m_Object[1].m_Matrix *= invMtx;
				
		// Must run after the sail matrix changes, because the depth it sorts by uses each object's
		// m_Matrix.
		SortModels();
		
		for (int i = 0; i < m_Object.Length; i++)
			m_Object[i].m_SquashAmount += 4.0f * time; 

		// The sails and the ladder copy House03o's phase, so all three squash in step.
		m_Object[1].m_SquashAmount = m_Object[3].m_SquashAmount;
		m_Object[2].m_SquashAmount = m_Object[3].m_SquashAmount;
	}
	
	//-------------------------------------------------------------
	//  Sort the models in screen space so there
	//  is no popping of nested and overlapping geometry
	//-------------------------------------------------------------
	void SortModels()
	{
		float[] depth = new float[m_Object.Length];
		Matrix mtx = m_Camera.ViewMtx * m_Camera.ProjectionMtx;
		
		for (int i = 0; i < m_Object.Length; i++)
		{
			// The sort key is the z component of each root position after the object, view and
			// projection transforms.
			Vector3 projectedPos = Vector3.Transform(m_Object[i].m_Position, m_Object[i].m_Matrix*mtx);
			depth[i] = projectedPos.Z;
			// The order is reset to identity each frame before sorting.
			m_DrawOrder[i] = i;
		}
		
		// Bubble sort into descending depth over slots 1 and up; slot 0 is never swapped, so the
		// terrain is always drawn first. For example, depths of 2 at slot 1 and 5 at slot 2 are
		// swapped, putting index 2 first. The loop ends after a pass with no swaps, and equal
		// depths never swap.
		bool swapped = true;
		while (swapped)
		{
			swapped = false;
			for (int i = m_Object.Length - 2; i >= 1; i--)
			{
				if (depth[i] < depth[i+1])
				{
					float newDepth = depth[i];
					depth[i] = depth[i+1];
					depth[i+1] = newDepth;
					
					int newOrder = m_DrawOrder[i];
					m_DrawOrder[i] = m_DrawOrder[i+1];
					m_DrawOrder[i+1] = newOrder;
					
					swapped = true;
				}
			}
		}
	}
	
	
	private class ObjectInfo
	{
		public bool			m_bBounce;
		/// <summary>
		/// A random start phase in [0, 2π) keeps the bouncing models from squashing in unison.
		/// </summary>
		public float		m_SquashAmount;
		public string		m_Name;
		public Color		m_Color;
		public Model		m_Model;
		public Vector3		m_Position;	//The model root position
		public Vector3		m_Origin;	//The bottom center of the model
		/// <summary>
		/// Starts as identity, and only the sail's matrix is changed later, in Update.
		/// </summary>
		public Matrix		m_Matrix;
		
		public ObjectInfo(bool bounce,string name,Color color)
		{
			m_Name = name;
			m_Color = color;
			m_bBounce = bounce;
			m_Matrix = Matrix.Identity;
			m_SquashAmount = (float)CFramework.Random.NextDouble() * MathHelper.TwoPi;
		}
		public void CalcPosition()
		{
			// Each mesh overwrites the result, so both fields end up at the last mesh's
			// bounding-sphere centre.
			foreach (ModelMesh mesh in m_Model.Meshes)
			{
				m_Origin = mesh.BoundingSphere.Center;
				m_Position = mesh.BoundingSphere.Center;
			}
			// When Tag holds a Vector3 array, m_Origin.Y is lowered to the lowest vertex Y. A null
			// Tag skips this step, and a Tag of any other type makes the cast throw.
			Vector3[] verts = (Vector3[])m_Model.Tag;
			if (verts != null)
			{
				for (int i = 0; i < verts.Length; ++i)
					if (verts[i].Y < m_Origin.Y) 
						m_Origin.Y = verts[i].Y;
			}
		}
	}
}
