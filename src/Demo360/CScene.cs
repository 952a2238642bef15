using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Demo360
{
    ///
    /// An effect scene. Render method must return false when scene has finished
    ///
    public class CScene : CObject
    {
        #region Member Variables
        RenderTarget m_OldRenderTarget;
        RenderTarget2D m_RenderTarget;
        protected ContentManager m_ContentManager;
        #endregion 
        #region Public Properties
        ///
        /// Get the target for rendering
        /// 
        public RenderTarget2D RenderTarget
        {
            // Null until Start creates it, and null again after Stop disposes it.
            get { return m_RenderTarget; }
        }
        #endregion
        #region Constructor/Destructor
        ///
        /// Constructor
        /// 
        public CScene()
        {
            // Disable both visibility and update, they will be re-enable
            // when the scene is started
            Enabled = false;
            Visible = false;
            m_ContentManager = new ContentManager(CFramework.Instance.Services);
        }
        ~CScene()
        {
            m_ContentManager.Unload();
        }
        #endregion
        #region Methods
        ///
        /// Start the scene
        /// 
        public virtual void Start()
        {
            // If we are not enabled
            if (!Enabled)
            {
                // Enable this scene
                Enabled = true;
                // Start only does this work while the scene is disabled, so calling it on a
                // running scene neither replaces nor re-clears the render target.
                Visible = true;
                // Get the old render target
                RenderTarget old_target = CFramework.GraphicsDevice.GetRenderTarget(0);
                // Create render target
                m_RenderTarget = new RenderTarget2D(CFramework.GraphicsDevice, CFramework.ScreenWidth, CFramework.ScreenHeight, 1, SurfaceFormat.Color, CFramework.GraphicsDevice.PresentationParameters.MultiSampleType, CFramework.GraphicsDevice.PresentationParameters.MultiSampleQuality);
                // Make the target active
                CFramework.GraphicsDevice.SetRenderTarget(0, m_RenderTarget);
                // Clear
                CFramework.GraphicsDevice.ResolveRenderTarget(0);
                // Return to old
                CFramework.GraphicsDevice.SetRenderTarget(0, old_target as RenderTarget2D);
            }
        }
        ///
        /// Stop the scene
        /// 
        public virtual void Stop()
        {
            // If the next active scene is not this scene
            if (CFramework.SceneManager.NextActiveScene != this)
            {
                // A scene already chosen as the next active scene keeps running and keeps its
                // render target, so handing over to itself rebuilds nothing.
                Enabled = false;
                Visible = false;
                // Delete stuff
                if (m_RenderTarget != null)
                {
                    // Start allocates a new target every time, so this one is released here.
                    // Nulling it lets a repeated Stop skip the dispose.
                    m_RenderTarget.Dispose();
                    m_RenderTarget = null;
                }
            }
        }
        ///
        /// Draw the object
        ///
        ///
        /// Object being drawn
        public override void Draw(GameTime gameTime)
        {
            // Increment the number of scenes running
            CSceneManager.m_NumScenesRunning ++;
            base.Draw(gameTime);
            // Store old target, and make new target so scene rendering happens there
            m_OldRenderTarget = CFramework.GraphicsDevice.GetRenderTarget(0);
            // The previous target is kept in a field because base Render restores it. A Render
            // override must therefore call base.Render after its own drawing.
            CFramework.GraphicsDevice.SetRenderTarget(0, m_RenderTarget);
            Render();
        }
        ///
        /// Render the scene
        /// 
        public virtual void Render()
        {
            // Increment the number of scenes rendering
            CSceneManager.m_NumScenesRendering++;
            // Resolve target state
            CFramework.GraphicsDevice.ResolveRenderTarget(0);
            // Return to old
            CFramework.GraphicsDevice.SetRenderTarget(0, m_OldRenderTarget as RenderTarget2D);
        }
        #endregion
    }
}
