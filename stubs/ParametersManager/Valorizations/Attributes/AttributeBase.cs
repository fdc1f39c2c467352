// Stand-in for the host parameters manager's attribute base (ParametersManager.Valorizations.Attributes):
// identity, parent, properties, text conversions and change notification common to every attribute type.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ParametersManager.Valorizations.Attributes
{
    /// <summary>
    /// Base of every attribute type of the stand-in parameters manager.
    /// </summary>
    public abstract class AttributeBase : IExtendedAttribute
    {
        private readonly List<AttributeBase> properties = new List<AttributeBase>();

        /// <summary>Lock guarding the value of the attribute.</summary>
        protected readonly object valueLock = new object();

        /// <summary>Creates an attribute.</summary>
        protected AttributeBase(string id)
        {
            Id = id;
        }

        /// <inheritdoc />
        public event IAttributeValueChangedHandler ValueChanged;

        /// <inheritdoc />
        public string Id { get; private set; }

        /// <inheritdoc />
        public IElement Parent { get; internal set; }

        /// <summary>Name of the attribute type in the model XML files.</summary>
        public abstract string TypeName { get; }

        /// <inheritdoc />
        public abstract string AsString();

        /// <inheritdoc />
        public virtual string AsDisplayedValue()
        {
            return AsString();
        }

        /// <inheritdoc />
        public virtual bool AsBoolean()
        {
            return ParseBoolean(AsString());
        }

        /// <inheritdoc />
        public void ChangeFromString(object sender, string value)
        {
            bool changed;
            lock (valueLock)
            {
                changed = SetFromString(value ?? string.Empty);
            }
            if (changed)
            {
                RaiseValueChanged(sender);
            }
        }

        /// <inheritdoc />
        public void ChangeFrom(object sender, object value)
        {
            string text = value as string;
            if (text != null || value == null)
            {
                ChangeFromString(sender, text);
                return;
            }
            IAttribute other = value as IAttribute;
            if (other != null)
            {
                ChangeFromString(sender, other.AsString());
                return;
            }
            bool changed;
            lock (valueLock)
            {
                changed = SetFromObject(value);
            }
            if (changed)
            {
                RaiseValueChanged(sender);
            }
        }

        /// <inheritdoc />
        public IAttribute GetProperty(string propertyId)
        {
            lock (properties)
            {
                return properties.Find(p => p.Id == propertyId);
            }
        }

        /// <summary>The properties of the attribute, in declaration order.</summary>
        public IList<AttributeBase> GetProperties()
        {
            lock (properties)
            {
                return properties.ToArray();
            }
        }

        /// <summary>Adds a property (replacing one with the same id).</summary>
        public void AddProperty(AttributeBase property)
        {
            lock (properties)
            {
                properties.RemoveAll(p => p.Id == property.Id);
                property.Parent = this;
                properties.Add(property);
            }
        }

        /// <summary>Copy of the attribute (type, default, value and properties) under another id, with no subscriber.</summary>
        public AttributeBase Clone(string newId)
        {
            AttributeBase copy = CreateEmpty(newId ?? Id);
            copy.CopyDefinitionFrom(this);
            foreach (AttributeBase property in GetProperties())
            {
                copy.AddProperty(property.Clone(property.Id));
            }
            return copy;
        }

        /// <summary>
        /// Takes the definition (default value, items, capacity), the value and the properties of another attribute of the
        /// same type, keeping this object and its subscribers; ValueChanged is raised when the value changed.
        /// </summary>
        public void Redefine(AttributeBase source, object sender)
        {
            bool changed;
            lock (valueLock)
            {
                string before = AsString();
                CopyDefinitionFrom(source);
                changed = before != AsString();
            }
            foreach (AttributeBase property in source.GetProperties())
            {
                AttributeBase existing = GetProperty(property.Id) as AttributeBase;
                if (existing != null && existing.TypeName == property.TypeName)
                {
                    existing.Redefine(property, sender);
                }
                else
                {
                    AddProperty(property.Clone(property.Id));
                }
            }
            if (changed)
            {
                RaiseValueChanged(sender);
            }
        }

        /// <summary>Parses the text form and stores it; returns true when the value changed. "" means the default value.</summary>
        protected abstract bool SetFromString(string text);

        /// <summary>Converts and stores a non-string value; returns true when the value changed.</summary>
        protected virtual bool SetFromObject(object value)
        {
            return SetFromString(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>Creates an attribute of the same type, with no value.</summary>
        protected abstract AttributeBase CreateEmpty(string newId);

        /// <summary>Copies the definition (default value, enum items, capacity) and the value of another attribute of the same type.</summary>
        protected abstract void CopyDefinitionFrom(AttributeBase source);

        /// <summary>Declares the default value from its text form and sets the value to it.</summary>
        public abstract void SetDefaultFromString(string text);

        /// <summary>Raises ValueChanged.</summary>
        protected void RaiseValueChanged(object sender)
        {
            IAttributeValueChangedHandler handler = ValueChanged;
            if (handler != null)
            {
                handler(sender, this);
            }
        }

        /// <summary>Boolean reading of a text: "true", "yes", "on" or a non-zero number.</summary>
        internal static bool ParseBoolean(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            string t = text.Trim();
            if (string.Equals(t, "true", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(t, "yes", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(t, "on", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            double number;
            return double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && number != 0;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return Id + "=" + AsString();
        }
    }
}
