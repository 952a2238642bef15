using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Demo360
{
    ///
    /// Base object, which enables/disables update and render calls
    ///
    public class CObject : DrawableGameComponent
    {
        ///
        /// Constructor
        ///
        public CObject() : base(CFramework.Instance)
        {
            // Enable updates
            Enabled = true;
            // Enable rendering
            Visible = true;
            // Draw order is 1, as 0 is the screen manager
            DrawOrder = 1;
            // Update order is 1, as 0 is the screen manager
            UpdateOrder = 1;
            // Added this to the framework which handles updates and rendering
            CFramework.Instance.Components.Add(this);
        }
        ///
        /// Destructor
        /// 
        ~CObject()
        {
            CFramework.Instance.Components.Remove(this);
        }
        ///
        /// Update the object
        ///
        ///
        /// Object needing updating
        public override void Update(GameTime time)
        {
            float delta_time = 0.0f;
            // If we are in fixed step then our simulations time must be fixed
            if (CUserSettings.FixedUpdate)
            {
                // Fixed step hands every update exactly 1/60 s (about 0.0167 s), so a simulation
                // advances the same amount per call however long the frame really took.
                delta_time = 1.0f / 60.0f;
            }
            else // we are not in fixed step, so use the time given to us
            {
                // Otherwise the real time since the previous update is used, so motion keeps pace
                // with the clock at any frame rate.
                delta_time = (float)time.ElapsedGameTime.TotalSeconds;
            }
            // Update object
            Update(delta_time);
        }
        ///
        /// Update using delta time
        ///
        ///
        /// The time taken between the last update
        public virtual void Update(float elapsed_time)
        {
        }
        public static bool m_bRendered = true;
    }
}
