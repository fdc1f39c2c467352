// Stand-in for the host framework's elements provider (ArchitectureLayer.Architecture.ElementsProvider): a table of
// objects shared by key between the bricks; the kernel puts every module and brick there under its FullId.
using System.Collections.Generic;

namespace ArchitectureLayer.Architecture.ElementsProvider
{
    /// <summary>
    /// Objects shared by key.
    /// </summary>
    public interface IElementsProvider
    {
        /// <summary>Whether an object is registered under the key.</summary>
        bool ContainsElement(string key);

        /// <summary>Registers (or replaces) the object under the key.</summary>
        void RegisterElement(string key, object element);

        /// <summary>The object under the key; null when absent.</summary>
        object GetElement(string key);

        /// <summary>The object under the key as T; null when absent or of another type.</summary>
        T GetElement<T>(string key) where T : class;
    }

    /// <summary>
    /// Elements provider of the stand-in kernel.
    /// </summary>
    public class ElementsRegistry : IElementsProvider
    {
        private readonly object elementsLock = new object();
        private readonly Dictionary<string, object> elements = new Dictionary<string, object>();

        /// <inheritdoc/>
        public bool ContainsElement(string key)
        {
            lock (elementsLock)
            {
                return key != null && elements.ContainsKey(key);
            }
        }

        /// <inheritdoc/>
        public void RegisterElement(string key, object element)
        {
            lock (elementsLock)
            {
                elements[key] = element;
            }
        }

        /// <inheritdoc/>
        public object GetElement(string key)
        {
            object element;
            lock (elementsLock)
            {
                if (key == null || !elements.TryGetValue(key, out element))
                {
                    return null;
                }
            }
            return element;
        }

        /// <inheritdoc/>
        public T GetElement<T>(string key) where T : class
        {
            return GetElement(key) as T;
        }

        /// <summary>Removes the object under the key, if it is still the one given.</summary>
        internal void UnregisterElement(string key, object element)
        {
            lock (elementsLock)
            {
                object current;
                if (elements.TryGetValue(key, out current) && ReferenceEquals(current, element))
                {
                    elements.Remove(key);
                }
            }
        }
    }
}
