// Stand-in for the host parameters manager's list attributes (ParametersManager.Valorizations.Attributes):
// ListTemplateAttribute<T> and ListOfStringsAttribute, text form "{a,b}" with "{}" the empty list.
using System;
using System.Collections.Generic;
using System.Text;

namespace ParametersManager.Valorizations.Attributes
{
    /// <summary>
    /// An attribute holding an ordered list of values. Text form: "{item,item}"; an item holding ',', '"', '{', '}'
    /// or outer blanks is written between double quotes, with inner quotes doubled. "{}" is the empty list.
    /// </summary>
    public abstract class ListTemplateAttribute<T> : AttributeBase
    {
        private readonly List<T> items = new List<T>();
        private readonly List<T> defaultItems = new List<T>();

        /// <summary>Creates the empty list attribute.</summary>
        protected ListTemplateAttribute(string id) : base(id) { }

        /// <summary>A copy of the items.</summary>
        public List<T> Value
        {
            get
            {
                lock (valueLock)
                {
                    return new List<T>(items);
                }
            }
        }

        /// <summary>Number of items.</summary>
        public int Count
        {
            get
            {
                lock (valueLock)
                {
                    return items.Count;
                }
            }
        }

        /// <summary>Item at an index.</summary>
        public T GetItem(int index)
        {
            lock (valueLock)
            {
                return items[index];
            }
        }

        /// <summary>Whether the list holds an item.</summary>
        public bool Contains(T item)
        {
            lock (valueLock)
            {
                return items.Contains(item);
            }
        }

        /// <summary>Empties the list (ValueChanged raised with a null sender when it was not empty).</summary>
        public void Clear()
        {
            bool changed;
            lock (valueLock)
            {
                changed = items.Count > 0;
                items.Clear();
            }
            if (changed)
            {
                RaiseValueChanged(null);
            }
        }

        /// <summary>Appends an item (ValueChanged raised with a null sender).</summary>
        public void Add(T item)
        {
            lock (valueLock)
            {
                items.Add(item);
            }
            RaiseValueChanged(null);
        }

        /// <inheritdoc />
        public override string AsString()
        {
            List<string> texts = new List<string>();
            foreach (T item in Value)
            {
                texts.Add(FormatItem(item));
            }
            return JoinItems(texts);
        }

        /// <inheritdoc />
        public override bool AsBoolean()
        {
            return Count > 0;
        }

        /// <inheritdoc />
        public override void SetDefaultFromString(string text)
        {
            defaultItems.Clear();
            if (!string.IsNullOrEmpty(text))
            {
                defaultItems.AddRange(ParseList(text));
            }
            lock (valueLock)
            {
                items.Clear();
                items.AddRange(defaultItems);
            }
        }

        /// <summary>Text form of an item.</summary>
        protected abstract string FormatItem(T item);

        /// <summary>Parses the text form of an item.</summary>
        protected abstract T ParseItem(string text);

        /// <inheritdoc />
        protected override bool SetFromString(string text)
        {
            return Store(text.Length == 0 ? defaultItems : ParseList(text));
        }

        /// <inheritdoc />
        protected override bool SetFromObject(object value)
        {
            IEnumerable<T> list = value as IEnumerable<T>;
            if (list != null)
            {
                return Store(new List<T>(list));
            }
            if (value is T)
            {
                return Store(new List<T> { (T)value });
            }
            return base.SetFromObject(value);
        }

        /// <inheritdoc />
        protected override void CopyDefinitionFrom(AttributeBase source)
        {
            ListTemplateAttribute<T> other = (ListTemplateAttribute<T>)source;
            defaultItems.Clear();
            defaultItems.AddRange(other.defaultItems);
            items.Clear();
            items.AddRange(other.Value);
        }

        private bool Store(List<T> newItems)
        {
            bool same = newItems.Count == items.Count;
            for (int i = 0; same && i < items.Count; i++)
            {
                same = EqualityComparer<T>.Default.Equals(items[i], newItems[i]);
            }
            if (same)
            {
                return false;
            }
            List<T> copy = new List<T>(newItems);
            items.Clear();
            items.AddRange(copy);
            return true;
        }

        private List<T> ParseList(string text)
        {
            List<T> result = new List<T>();
            foreach (string item in SplitItems(text))
            {
                result.Add(ParseItem(item));
            }
            return result;
        }

        /// <summary>Joins item texts into "{a,b}", quoting where needed.</summary>
        internal static string JoinItems(IEnumerable<string> texts)
        {
            StringBuilder builder = new StringBuilder("{");
            bool first = true;
            foreach (string text in texts)
            {
                if (!first)
                {
                    builder.Append(',');
                }
                first = false;
                string t = text ?? string.Empty;
                bool quote = t.Length == 0 || t.IndexOfAny(new[] { ',', '"', '{', '}' }) >= 0 || t.Trim() != t;
                builder.Append(quote ? "\"" + t.Replace("\"", "\"\"") + "\"" : t);
            }
            return builder.Append('}').ToString();
        }

        /// <summary>Splits "{a,b}" (braces optional) into item texts; "{}" gives no item.</summary>
        internal static List<string> SplitItems(string text)
        {
            List<string> result = new List<string>();
            string t = text.Trim();
            if (t.StartsWith("{", StringComparison.Ordinal) && t.EndsWith("}", StringComparison.Ordinal))
            {
                t = t.Substring(1, t.Length - 2);
            }
            if (t.Trim().Length == 0)
            {
                return result;
            }
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            bool wasQuoted = false;
            for (int i = 0; i < t.Length; i++)
            {
                char c = t[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < t.Length && t[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
                else if (c == '"' && current.ToString().Trim().Length == 0)
                {
                    current.Clear();
                    quoted = true;
                    wasQuoted = true;
                }
                else if (c == ',')
                {
                    result.Add(wasQuoted ? current.ToString() : current.ToString().Trim());
                    current.Clear();
                    wasQuoted = false;
                }
                else if (!wasQuoted)
                {
                    current.Append(c);
                }
            }
            result.Add(wasQuoted ? current.ToString() : current.ToString().Trim());
            return result;
        }
    }

    /// <summary>List of strings attribute ("{}" is the empty list).</summary>
    public class ListOfStringsAttribute : ListTemplateAttribute<string>
    {
        /// <summary>Creates the empty list attribute.</summary>
        public ListOfStringsAttribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "ListOfStrings"; } }

        /// <inheritdoc />
        protected override string FormatItem(string item) { return item; }

        /// <inheritdoc />
        protected override string ParseItem(string text) { return text; }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId) { return new ListOfStringsAttribute(newId); }
    }
}
