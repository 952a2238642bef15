using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DataDrivenGameFW
{
    /// <summary>
    /// Keeps one SpriteReference per texture, so every visual, background and tile map using the
    /// same texture shares it. Texture names are asset names relative to Content/Data, given with
    /// or without that prefix: "Content/Data/player" and "player" name the same sprite.
    /// </summary>
    public class SpriteCache : NamedDrawableGameComponent
    {
        private const string DataFolder = "Content/Data/";

        /// <summary>
        /// Shared by everything drawn with the texture, so a reload reaches all of them.
        /// </summary>
        public class SpriteReference
        {
            public Texture2D Texture;
        }

        #region Fields
        private Dictionary<string, SpriteReference> sprites = new Dictionary<string, SpriteReference>();
        private ContentManager content = new ContentManager(Demo360.CFramework.Instance.Services);
        #endregion Fields

        #region Methods
        /// <summary>
        /// The texture is loaded on the first request for its name and cached from then on.
        /// </summary>
        public SpriteReference GetSpriteReference(string textureName)
        {
            if (textureName.StartsWith(DataFolder))
            {
                textureName = textureName.Substring(DataFolder.Length);
            }

            SpriteReference sprite;
            if (!sprites.TryGetValue(textureName, out sprite))
            {
                sprite = new SpriteReference();
                sprite.Texture = content.Load<Texture2D>(DataFolder + textureName);
                sprites.Add(textureName, sprite);
            }
            return sprite;
        }

        /// <summary>
        /// Loads every cached texture again, so changed files show without restarting.
        /// </summary>
        public void ReloadSprites()
        {
            content.Unload();
            foreach (KeyValuePair<string, SpriteReference> sprite in sprites)
            {
                sprite.Value.Texture = content.Load<Texture2D>(DataFolder + sprite.Key);
            }
        }

        protected override void Dispose(bool disposing)
        {
            content.Unload();
            sprites.Clear();
            base.Dispose(disposing);
        }
        #endregion Methods
    }
}
