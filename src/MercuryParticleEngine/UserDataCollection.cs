using System;
using System.Collections.Generic;

namespace MercuryParticleEngine
{
    /// <summary>
    /// Provides data "slots" for storing data by type.
    /// </summary>
    public sealed class UserDataCollection
    {
        private Dictionary<Type, object> _dictionary;

        public UserDataCollection()
        {
            _dictionary = new Dictionary<Type, object>();
        }

        /// <summary>
        /// Add an item of the specified type to the collection.
        /// </summary>
        /// <typeparam name="T">The type of item to store.</typeparam>
        /// <param name="data">An instance of the specified type.</param>
        public void Add<T>(T data)
        {
            // Adding a second item of the same type throws, since Dictionary.Add rejects duplicate
            // keys.
            _dictionary.Add(typeof(T), data);
        }

        /// <summary>
        /// Retrieve an item of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the item to retrieve.</typeparam>
        /// <returns>The stored item of the specified type.</returns>
        public T Peek<T>()
        {
            // Throws KeyNotFoundException when no item of that type was added.
            return (T)_dictionary[typeof(T)];
        }

        public void Remove<T>()
        {
            _dictionary.Remove(typeof(T));
        }

        public void Clear()
        {
            _dictionary.Clear();
        }
    }
}
