// Stand-in for the host parameters manager's scalar attribute types (ParametersManager.Valorizations.Attributes):
// boolean, string, double and the integer widths.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ParametersManager.Valorizations.Attributes
{
    /// <summary>
    /// An attribute holding one value of type T, with a default value.
    /// </summary>
    public abstract class ValueAttribute<T> : AttributeBase
    {
        private T currentValue;
        private T defaultValue;

        /// <summary>Creates the attribute with the type's default value.</summary>
        protected ValueAttribute(string id)
            : base(id)
        {
        }

        /// <summary>Current value.</summary>
        public T Value
        {
            get
            {
                lock (valueLock)
                {
                    return currentValue;
                }
            }
        }

        /// <inheritdoc />
        public override string AsString()
        {
            return Format(Value);
        }

        /// <inheritdoc />
        public override void SetDefaultFromString(string text)
        {
            T parsed;
            if (!string.IsNullOrEmpty(text) && TryParse(text, out parsed))
            {
                defaultValue = parsed;
            }
            lock (valueLock)
            {
                currentValue = defaultValue;
            }
        }

        /// <summary>Parses the text form of a value.</summary>
        protected abstract bool TryParse(string text, out T result);

        /// <summary>Text form of a value.</summary>
        protected abstract string Format(T value);

        /// <summary>Whether an empty text is a value of its own (strings) rather than "the default value".</summary>
        protected virtual bool EmptyIsValue
        {
            get { return false; }
        }

        /// <inheritdoc />
        protected override bool SetFromString(string text)
        {
            if (text.Length == 0 && !EmptyIsValue)
            {
                return Store(defaultValue);
            }
            T parsed;
            if (!TryParse(text, out parsed))
            {
                throw new FormatException("Attribute " + Id + ": '" + text + "' is not a valid " + TypeName + " value");
            }
            return Store(parsed);
        }

        /// <inheritdoc />
        protected override bool SetFromObject(object value)
        {
            if (value is T)
            {
                return Store((T)value);
            }
            if (value is IConvertible && !(value is string))
            {
                return Store((T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
            }
            return base.SetFromObject(value);
        }

        /// <inheritdoc />
        protected override void CopyDefinitionFrom(AttributeBase source)
        {
            ValueAttribute<T> other = (ValueAttribute<T>)source;
            defaultValue = other.defaultValue;
            currentValue = other.Value;
        }

        /// <summary>Stores a value (caller holds the lock); returns true when it changed.</summary>
        protected bool Store(T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
            {
                return false;
            }
            currentValue = newValue;
            return true;
        }
    }

    /// <summary>Boolean attribute ("true"/"false"; also reads yes/no, on/off, 1/0).</summary>
    public class BooleanAttribute : ValueAttribute<bool>
    {
        /// <summary>Creates the attribute.</summary>
        public BooleanAttribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "Boolean"; } }

        /// <inheritdoc />
        public override bool AsBoolean() { return Value; }

        /// <inheritdoc />
        protected override bool TryParse(string text, out bool result)
        {
            string t = text.Trim().ToLowerInvariant();
            if (t == "true" || t == "yes" || t == "on" || t == "1")
            {
                result = true;
                return true;
            }
            if (t == "false" || t == "no" || t == "off" || t == "0")
            {
                result = false;
                return true;
            }
            result = false;
            return false;
        }

        /// <inheritdoc />
        protected override string Format(bool value) { return value ? "true" : "false"; }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new BooleanAttribute(newId); }
    }

    /// <summary>String attribute.</summary>
    public class StringAttribute : ValueAttribute<string>
    {
        /// <summary>Creates the attribute (value "").</summary>
        public StringAttribute(string id) : base(id) { SetDefaultFromString(string.Empty); }

        /// <inheritdoc />
        public override string TypeName { get { return "String"; } }

        /// <inheritdoc />
        public override void SetDefaultFromString(string text)
        {
            base.SetDefaultFromString(text ?? string.Empty);
        }

        /// <inheritdoc />
        protected override bool EmptyIsValue { get { return true; } }

        /// <inheritdoc />
        protected override bool TryParse(string text, out string result) { result = text; return true; }

        /// <inheritdoc />
        protected override string Format(string value) { return value ?? string.Empty; }

        /// <inheritdoc />
        protected override bool SetFromObject(object value)
        {
            if (value is bool)
            {
                return Store((bool)value ? "true" : "false");
            }
            return Store(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new StringAttribute(newId); }
    }

    /// <summary>Double attribute (invariant culture).</summary>
    public class DoubleAttribute : ValueAttribute<double>
    {
        /// <summary>Creates the attribute.</summary>
        public DoubleAttribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "Double"; } }

        /// <inheritdoc />
        protected override bool TryParse(string text, out double result)
        {
            return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        /// <inheritdoc />
        protected override string Format(double value) { return value.ToString("R", CultureInfo.InvariantCulture); }

        /// <inheritdoc />
        public override string AsDisplayedValue() { return Value.ToString("G15", CultureInfo.InvariantCulture); }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new DoubleAttribute(newId); }
    }

    /// <summary>Base of the integer attributes: parses decimal or "0x" hexadecimal text.</summary>
    public abstract class IntegerAttribute<T> : ValueAttribute<T>
        where T : struct, IConvertible
    {
        /// <summary>Creates the attribute.</summary>
        protected IntegerAttribute(string id) : base(id) { }

        /// <inheritdoc />
        protected override bool TryParse(string text, out T result)
        {
            string t = text.Trim();
            try
            {
                object parsed;
                if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    parsed = Convert.ToUInt64(t.Substring(2), 16);
                }
                else if (t.StartsWith("-", StringComparison.Ordinal))
                {
                    parsed = long.Parse(t, NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                else
                {
                    parsed = ulong.Parse(t, NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                result = (T)Convert.ChangeType(parsed, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                result = default(T);
                return false;
            }
        }

        /// <inheritdoc />
        protected override string Format(T value) { return value.ToString(CultureInfo.InvariantCulture); }
    }

    /// <summary>16-bit signed integer attribute.</summary>
    public class Int16Attribute : IntegerAttribute<short>
    {
        /// <summary>Creates the attribute.</summary>
        public Int16Attribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "Int16"; } }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new Int16Attribute(newId); }
    }

    /// <summary>32-bit signed integer attribute.</summary>
    public class Int32Attribute : IntegerAttribute<int>
    {
        /// <summary>Creates the attribute.</summary>
        public Int32Attribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "Int32"; } }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new Int32Attribute(newId); }
    }

    /// <summary>64-bit signed integer attribute.</summary>
    public class Int64Attribute : IntegerAttribute<long>
    {
        /// <summary>Creates the attribute.</summary>
        public Int64Attribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "Int64"; } }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new Int64Attribute(newId); }
    }

    /// <summary>16-bit unsigned integer attribute.</summary>
    public class UInt16Attribute : IntegerAttribute<ushort>
    {
        /// <summary>Creates the attribute.</summary>
        public UInt16Attribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "UInt16"; } }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new UInt16Attribute(newId); }
    }

    /// <summary>32-bit unsigned integer attribute.</summary>
    public class UInt32Attribute : IntegerAttribute<uint>
    {
        /// <summary>Creates the attribute.</summary>
        public UInt32Attribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "UInt32"; } }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new UInt32Attribute(newId); }
    }

    /// <summary>64-bit unsigned integer attribute.</summary>
    public class UInt64Attribute : IntegerAttribute<ulong>
    {
        /// <summary>Creates the attribute.</summary>
        public UInt64Attribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "UInt64"; } }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new UInt64Attribute(newId); }
    }
}
