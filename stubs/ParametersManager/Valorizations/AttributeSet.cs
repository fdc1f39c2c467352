// Stand-in helper of the host parameters manager (ParametersManager.Valorizations): the ordered attributes of an element,
// and the adding of a child element to its parent's list.
using System;
using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;

namespace ParametersManager.Valorizations
{
    /// <summary>
    /// Ordered, id-indexed attributes owned by one element (configuration, parameter or group).
    /// </summary>
    internal sealed class AttributeSet
    {
        private readonly IElement owner;
        private readonly List<AttributeBase> attributes = new List<AttributeBase>();

        public AttributeSet(IElement owner)
        {
            this.owner = owner;
        }

        public AttributeBase Get(string id)
        {
            lock (attributes)
            {
                return attributes.Find(a => a.Id == id);
            }
        }

        public IList<AttributeBase> All()
        {
            lock (attributes)
            {
                return attributes.ToArray();
            }
        }

        public Dictionary<string, IExtendedAttribute> AsDictionary()
        {
            Dictionary<string, IExtendedAttribute> result = new Dictionary<string, IExtendedAttribute>();
            foreach (AttributeBase attribute in All())
            {
                result[attribute.Id] = attribute;
            }
            return result;
        }

        /// <summary>Adds an attribute; an attribute with the same id is replaced, keeping its subscribers' object when the type matches.</summary>
        public AttributeBase Add(AttributeBase attribute)
        {
            lock (attributes)
            {
                int index = attributes.FindIndex(a => a.Id == attribute.Id);
                attribute.Parent = owner;
                if (index >= 0)
                {
                    attributes[index] = attribute;
                }
                else
                {
                    attributes.Add(attribute);
                }
                return attribute;
            }
        }
    }

    /// <summary>
    /// Child elements of a model, configuration or group, added once per id.
    /// </summary>
    internal static class ElementList
    {
        /// <summary>Adds the element (after <paramref name="adopt"/> has attached it), or returns the existing one of that id.</summary>
        public static T AddOrGet<T>(List<T> elements, T element, Action<T> adopt) where T : class, IElement
        {
            lock (elements)
            {
                T existing = elements.Find(e => e.Id == element.Id);
                if (existing != null)
                {
                    return existing;
                }
                adopt(element);
                elements.Add(element);
                return element;
            }
        }
    }
}
