// Stand-in for the host parameters manager's oscilloscope trace attribute
// (ParametersManager.Valorizations.Attributes.CircularQueueOfPairDoubleAttribute): a bounded FIFO of (x, y) pairs.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ParametersManager.Valorizations.Attributes
{
    /// <summary>
    /// A bounded first-in first-out queue of (x, y) pairs of doubles (e.g. time, value of one trace): adding to a full queue
    /// drops the oldest pair. Text form "{(x;y),(x;y)}" in invariant culture, "{}" when empty.
    /// </summary>
    public class CircularQueueOfPairDoubleAttribute : AttributeBase
    {
        private readonly Queue<KeyValuePair<double, double>> pairs = new Queue<KeyValuePair<double, double>>();
        private int capacity = 1000;
        private string defaultText = "{}";

        /// <summary>Creates the empty queue.</summary>
        public CircularQueueOfPairDoubleAttribute(string id) : base(id) { }

        /// <inheritdoc />
        public override string TypeName { get { return "CircularQueueOfPairDouble"; } }

        /// <summary>Maximum number of pairs kept (at least 1).</summary>
        public int Capacity
        {
            get
            {
                return capacity;
            }
            set
            {
                lock (valueLock)
                {
                    capacity = Math.Max(1, value);
                    while (pairs.Count > capacity)
                    {
                        pairs.Dequeue();
                    }
                }
            }
        }

        /// <summary>Number of pairs held.</summary>
        public int Count
        {
            get
            {
                lock (valueLock)
                {
                    return pairs.Count;
                }
            }
        }

        /// <summary>The pairs, oldest first.</summary>
        public KeyValuePair<double, double>[] ToArray()
        {
            lock (valueLock)
            {
                return pairs.ToArray();
            }
        }

        /// <summary>Appends a pair, dropping the oldest one when full, and raises ValueChanged.</summary>
        public void Enqueue(object sender, double x, double y)
        {
            lock (valueLock)
            {
                Push(x, y);
            }
            RaiseValueChanged(sender);
        }

        /// <summary>Empties the queue (ValueChanged when it was not empty).</summary>
        public void Clear(object sender)
        {
            bool changed;
            lock (valueLock)
            {
                changed = pairs.Count > 0;
                pairs.Clear();
            }
            if (changed)
            {
                RaiseValueChanged(sender);
            }
        }

        /// <inheritdoc />
        public override string AsString()
        {
            List<string> texts = new List<string>();
            foreach (KeyValuePair<double, double> pair in ToArray())
            {
                texts.Add("(" + pair.Key.ToString("R", CultureInfo.InvariantCulture) + ";" +
                          pair.Value.ToString("R", CultureInfo.InvariantCulture) + ")");
            }
            return "{" + string.Join(",", texts.ToArray()) + "}";
        }

        /// <inheritdoc />
        public override bool AsBoolean()
        {
            return Count > 0;
        }

        /// <inheritdoc />
        public override void SetDefaultFromString(string text)
        {
            defaultText = string.IsNullOrEmpty(text) ? "{}" : text;
            lock (valueLock)
            {
                Load(defaultText);
            }
        }

        /// <inheritdoc />
        protected override bool SetFromString(string text)
        {
            string before = AsStringUnlocked();
            Load(text.Length == 0 ? defaultText : text);
            return before != AsStringUnlocked();
        }

        /// <inheritdoc />
        protected override AttributeBase CreateEmpty(string newId)
        {
            return new CircularQueueOfPairDoubleAttribute(newId);
        }

        /// <inheritdoc />
        protected override void CopyDefinitionFrom(AttributeBase source)
        {
            CircularQueueOfPairDoubleAttribute other = (CircularQueueOfPairDoubleAttribute)source;
            capacity = other.capacity;
            defaultText = other.defaultText;
            pairs.Clear();
            foreach (KeyValuePair<double, double> pair in other.ToArray())
            {
                pairs.Enqueue(pair);
            }
        }

        private string AsStringUnlocked()
        {
            List<string> texts = new List<string>();
            foreach (KeyValuePair<double, double> pair in pairs)
            {
                texts.Add(pair.Key.ToString("R", CultureInfo.InvariantCulture) + ";" + pair.Value.ToString("R", CultureInfo.InvariantCulture));
            }
            return string.Join(",", texts.ToArray());
        }

        private void Load(string text)
        {
            pairs.Clear();
            string t = text.Trim().TrimStart('{').TrimEnd('}');
            foreach (string part in t.Split(new[] { ')' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string pair = part.Trim().TrimStart(',').Trim().TrimStart('(');
                if (pair.Length == 0)
                {
                    continue;
                }
                string[] xy = pair.Split(';');
                if (xy.Length != 2)
                {
                    throw new FormatException("Attribute " + Id + ": '" + text + "' is not a list of (x;y) pairs");
                }
                Push(double.Parse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture),
                     double.Parse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture));
            }
        }

        private void Push(double x, double y)
        {
            pairs.Enqueue(new KeyValuePair<double, double>(x, y));
            while (pairs.Count > capacity)
            {
                pairs.Dequeue();
            }
        }
    }
}
