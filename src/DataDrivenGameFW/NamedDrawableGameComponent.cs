using Microsoft.Xna.Framework;

namespace DataDrivenGameFW
{
    /// <summary>
    /// Base class for having a "named" drawablegamecomponent for sorting.
    /// </summary>
    public class NamedDrawableGameComponent : DrawableGameComponent
    {
        protected string name;

		public NamedDrawableGameComponent() : base( Demo360.CFramework.Instance )
		{
		}

        /// <summary>
        /// Returns null until a derived class assigns name.
        /// </summary>
        public string getName()
        {
            return name;
        }
        /// <summary>
        /// Passes true to load all content, automatic and manual alike.
        /// </summary>
        public void LoadGraphics()
        {
            LoadGraphicsContent(true);
        }
    }
}
