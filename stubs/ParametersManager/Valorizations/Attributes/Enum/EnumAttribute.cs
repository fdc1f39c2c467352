// Stand-in for the host parameters manager's enumeration attributes (ParametersManager.Valorizations.Attributes.Enum):
// EnumAttribute<T>, UInt32EnumAttribute, Int32EnumAttribute, UInt16EnumAttribute.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ParametersManager.Valorizations.Attributes.Enum
{
    /// <summary>
    /// An attribute whose value is one of a list of named numeric values (e.g. Synchronized: NO=0, YES=1, SYNCHRONIZING=2).
    /// AsString gives the name, AsDisplayedValue the label; ChangeFrom accepts a number, ChangeFromString a name, a number or a label.
    /// </summary>
    public abstract class EnumAttribute<T> : ValueAttribute<T>, IEnumAttribute
        where T : struct, IConvertible
    {
        private readonly List<EnumItem> items = new List<EnumItem>();

        /// <summary>Creates the attribute with no item.</summary>
        protected EnumAttribute(string id) : base(id) { }

        /// <inheritdoc />
        public bool IsDisplayedValueChanged
        {
            get { return false; }
        }

        /// <summary>Declares a named value (the label defaults to the name).</summary>
        public void AddItem(string name, T value, string label)
        {
            lock (items)
            {
                items.RemoveAll(i => i.Name == name);
                items.Add(new EnumItem(name, value, string.IsNullOrEmpty(label) ? name : label));
            }
        }

        /// <inheritdoc />
        public override string AsDisplayedValue()
        {
            EnumItem item = FindByValue(Value);
            return item != null ? item.Label : base.AsDisplayedValue();
        }

        /// <inheritdoc />
        protected override string Format(T value)
        {
            EnumItem item = FindByValue(value);
            return item != null ? item.Name : value.ToString(CultureInfo.InvariantCulture);
        }

        /// <inheritdoc />
        protected override bool TryParse(string text, out T result)
        {
            string t = text.Trim();
            lock (items)
            {
                EnumItem item = items.Find(i => string.Equals(i.Name, t, StringComparison.OrdinalIgnoreCase))
                    ?? items.Find(i => string.Equals(i.Label, t, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    result = item.Value;
                    return true;
                }
            }
            long number;
            if (long.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                try
                {
                    result = (T)Convert.ChangeType(number, typeof(T), CultureInfo.InvariantCulture);
                    return true;
                }
                catch (OverflowException)
                {
                }
            }
            result = default(T);
            return false;
        }

        /// <inheritdoc />
        protected override void CopyDefinitionFrom(AttributeBase source)
        {
            EnumAttribute<T> other = (EnumAttribute<T>)source;
            lock (other.items)
            {
                foreach (EnumItem item in other.items)
                {
                    AddItem(item.Name, item.Value, item.Label);
                }
            }
            base.CopyDefinitionFrom(source);
        }

        private EnumItem FindByValue(T value)
        {
            lock (items)
            {
                return items.Find(i => EqualityComparer<T>.Default.Equals(i.Value, value));
            }
        }

        private sealed class EnumItem
        {
            public EnumItem(string name, T value, string label)
            {
                Name = name;
                Value = value;
                Label = label;
            }

            public string Name { get; private set; }

            public T Value { get; private set; }

            public string Label { get; private set; }
        }
    }

    /// <summary>Enumeration attribute over uint values.</summary>
    public class UInt32EnumAttribute : EnumAttribute<uint>
    {
        /// <summary>Creates the attribute.</summary>
        public UInt32EnumAttribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "UInt32Enum"; } }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new UInt32EnumAttribute(newId); }
    }

    /// <summary>Enumeration attribute over int values.</summary>
    public class Int32EnumAttribute : EnumAttribute<int>
    {
        /// <summary>Creates the attribute.</summary>
        public Int32EnumAttribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "Int32Enum"; } }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new Int32EnumAttribute(newId); }
    }

    /// <summary>Enumeration attribute over ushort values.</summary>
    public class UInt16EnumAttribute : EnumAttribute<ushort>
    {
        /// <summary>Creates the attribute.</summary>
        public UInt16EnumAttribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "UInt16Enum"; } }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new UInt16EnumAttribute(newId); }
    }
}
