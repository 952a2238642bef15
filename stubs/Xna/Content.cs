// Stand-in for the Microsoft XNA Framework 1.0: the content manager.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Loads assets by name. No file is read: every name gives a blank placeholder of the type asked
    /// for (textures 1024x1024, all zero; effects; models without meshes), cached per manager by name
    /// (ignoring case and '\' against '/') until Unload.
    /// </summary>
    public class ContentManager
    {
        private const int TEXTURE_SIZE = 1024;

        private IServiceProvider m_ServiceProvider;
        private Dictionary<string, object> m_Assets = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ContentManager(IServiceProvider serviceProvider) { m_ServiceProvider = serviceProvider; }

        public IServiceProvider ServiceProvider { get { return m_ServiceProvider; } }

        public T Load<T>(string assetName)
        {
            string key = assetName.Replace('\\', '/');
            object asset;
            if (!m_Assets.TryGetValue(key, out asset))
            {
                if (typeof(T) == typeof(Texture2D)) asset = new Texture2D(TEXTURE_SIZE, TEXTURE_SIZE, SurfaceFormat.Color);
                else if (typeof(T) == typeof(TextureCube)) asset = new TextureCube(TEXTURE_SIZE, SurfaceFormat.Color);
                else if (typeof(T) == typeof(Effect)) asset = new Effect();
                else if (typeof(T) == typeof(Model)) asset = new Model();
                else throw new NotSupportedException("The stand-in cannot make a " + typeof(T).Name + " (" + assetName + ").");
                m_Assets.Add(key, asset);
            }
            return (T)asset;
        }

        /// <summary>Disposes the loaded assets and empties the cache.</summary>
        public void Unload()
        {
            foreach (object asset in m_Assets.Values) if (asset is IDisposable) ((IDisposable)asset).Dispose();
            m_Assets.Clear();
        }
    }
}
