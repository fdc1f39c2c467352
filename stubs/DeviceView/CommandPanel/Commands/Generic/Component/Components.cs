// Stand-in for the host command panel's components (DeviceView.CommandPanel.Commands.Generic.Component): the
// panel's data components (a typed value read from the panel configuration, changed by the panel or by the command
// loop, with a change event) and their base.
using System;
using System.Globalization;
using System.Xml;
using ArchitectureLayer.Architecture;
using DeviceView.CommandPanel.Commands.Generic;
using Tools.Xml;

namespace DeviceView.CommandPanel.Commands.Generic.Component
{
    /// <summary>
    /// A component of a command panel: an id (given by the component manager), the enabled and activated states
    /// driven by the command loop, and the command tool.
    /// </summary>
    public abstract class ComponentBase
    {
        /// <summary>Creates a component living in <paramref name="kernel"/> (may be null).</summary>
        protected ComponentBase(IKernel kernel)
        {
            Kernel = kernel;
        }

        /// <summary>Id of the component in its manager; null until added.</summary>
        public string Id { get; set; }

        /// <summary>The kernel the component lives in.</summary>
        public IKernel Kernel { get; private set; }

        /// <summary>The command tool of the loop the component belongs to.</summary>
        public ICommandTool Tool { get; set; }

        /// <summary>True when the user may use the component.</summary>
        public bool Enabled { get; set; }

        /// <summary>True when the component's command may be sent (the device is connected).</summary>
        public bool Activated { get; set; }

        /// <summary>Puts the component back in its initial state (disabled, not activated, default value).</summary>
        public virtual void Initialize()
        {
            Enabled = false;
            Activated = false;
        }

        /// <summary>Lets the component go: drops the tool and disables it.</summary>
        public virtual void Release()
        {
            Enabled = false;
            Activated = false;
            Tool = null;
        }
    }

    /// <summary>
    /// A component holding a value of type <typeparamref name="T"/>.
    /// </summary>
    /// <remarks>
    /// Configuration: the element named by <see cref="RootXmlReaderProvider"/>'s NodeName gives the initial value,
    /// in its attribute <c>value</c> or, without it, in its text (e.g. <c>&lt;ConnectCommandData value="true"/&gt;</c>,
    /// <c>&lt;RunStopRequestData&gt;0&lt;/RunStopRequestData&gt;</c>); an element with neither keeps the default value.
    /// Each change of value raises <see cref="ValueChanged"/> (sender: the one given to <see cref="SetValue"/>,
    /// arguments: a <see cref="ValueChangedEventArguments"/>) and, when the kernel has an output, writes the line
    /// <c>GUI DeviceView.CommandPanel &lt;component id&gt; &lt;value&gt;</c> there.
    /// </remarks>
    /// <typeparam name="T">Type of the value.</typeparam>
    public abstract class DataComponentBase<T> : ComponentBase
    {
        /// <summary>Gui id used in the output lines of the components.</summary>
        public const string PanelGuiId = "DeviceView.CommandPanel";

        private readonly object valueLock = new object();
        private readonly ValueReaderProvider rootXmlReaderProvider;
        private T value;

        /// <summary>Creates a component with the default value.</summary>
        protected DataComponentBase(IKernel kernel)
            : base(kernel)
        {
            rootXmlReaderProvider = new ValueReaderProvider(this);
        }

        /// <summary>Raised after each change of the value.</summary>
        public event EventHandler ValueChanged;

        /// <summary>Provider of the reader of the component's configuration element; set its NodeName and register it on the parent reader.</summary>
        public CustomNodeReader.ReaderProviderBase RootXmlReaderProvider
        {
            get { return rootXmlReaderProvider; }
        }

        /// <summary>The current value.</summary>
        public T GetValue()
        {
            lock (valueLock)
            {
                return value;
            }
        }

        /// <summary>Changes the value; raises <see cref="ValueChanged"/> when it differs from the current one.</summary>
        public void SetValue(object sender, T newValue)
        {
            lock (valueLock)
            {
                if (Equals(value, newValue))
                {
                    return;
                }

                value = newValue;
            }

            WriteOutput(newValue);
            EventHandler handler = ValueChanged;
            if (handler != null)
            {
                handler(sender, new ValueChangedEventArguments(newValue));
            }
        }

        /// <inheritdoc />
        public override void Initialize()
        {
            base.Initialize();
            lock (valueLock)
            {
                value = default(T);
            }
        }

        /// <summary>Parses a value from the configuration text; throws a <see cref="FormatException"/> when it is not one.</summary>
        protected abstract T Parse(string text);

        /// <summary>Text of a value in the output lines.</summary>
        protected virtual string Format(T valueToFormat)
        {
            return Convert.ToString(valueToFormat, CultureInfo.InvariantCulture);
        }

        private void WriteOutput(T newValue)
        {
            global::ArchitectureLayer.Architecture.Kernel hostKernel = Kernel as global::ArchitectureLayer.Architecture.Kernel;
            System.IO.TextWriter output = hostKernel != null ? hostKernel.Output : null;
            if (output != null)
            {
                output.WriteLine("GUI {0} {1} {2}", PanelGuiId, Id, Format(newValue));
            }
        }

        private void ReadConfiguration(XmlReader reader)
        {
            string text = reader.GetAttribute("value");
            if (text == null && !reader.IsEmptyElement)
            {
                using (XmlReader element = reader.ReadSubtree())
                {
                    element.Read();
                    text = element.ReadElementContentAsString();
                }
            }

            if (text == null || text.Trim().Length == 0)
            {
                return;
            }

            T configured;
            try
            {
                configured = Parse(text.Trim());
            }
            catch (Exception e)
            {
                if (e is FormatException || e is OverflowException)
                {
                    throw new XmlException(string.Format(CultureInfo.InvariantCulture,
                        "Invalid value \"{0}\" in element \"{1}\".", text, rootXmlReaderProvider.NodeName), e);
                }

                throw;
            }

            SetValue(this, configured);
        }

        /// <summary>
        /// Arguments of <see cref="ValueChanged"/>.
        /// </summary>
        public class ValueChangedEventArguments : EventArgs
        {
            /// <summary>Creates the arguments for the new value.</summary>
            public ValueChangedEventArguments(T dataValue)
            {
                DataValue = dataValue;
            }

            /// <summary>The new value.</summary>
            public T DataValue { get; private set; }
        }

        private sealed class ValueReaderProvider : CustomNodeReader.ReaderProviderBase
        {
            private readonly DataComponentBase<T> component;

            public ValueReaderProvider(DataComponentBase<T> component)
            {
                this.component = component;
            }

            public override CustomNodeReader GetReader()
            {
                return new ValueReader(NodeName, component);
            }
        }

        private sealed class ValueReader : CustomNodeReader
        {
            private readonly DataComponentBase<T> component;

            public ValueReader(string nodeName, DataComponentBase<T> component)
                : base(nodeName)
            {
                this.component = component;
                HasChilds = false;
            }

            protected override void ReadRoot()
            {
                component.ReadConfiguration(ProvidedXmlReader);
            }
        }
    }

    /// <summary>
    /// Boolean component read as "true"/"false" (or "1"/"0").
    /// </summary>
    public class BoolDataComponentDefault : DataComponentBase<bool>
    {
        /// <summary>Creates a component with the value false.</summary>
        public BoolDataComponentDefault(IKernel kernel)
            : base(kernel)
        {
        }

        /// <inheritdoc />
        protected override bool Parse(string text)
        {
            return XmlConvert.ToBoolean(text.ToLowerInvariant());
        }

        /// <inheritdoc />
        protected override string Format(bool valueToFormat)
        {
            return valueToFormat ? "true" : "false";
        }
    }

    /// <summary>
    /// Yes/no component: true for "yes" (any case; "true"/"1" also accepted), false for "no" ("false"/"0").
    /// </summary>
    public class EnumYesNoDataComponentDefault : DataComponentBase<bool>
    {
        /// <summary>Creates a component with the value no.</summary>
        public EnumYesNoDataComponentDefault(IKernel kernel)
            : base(kernel)
        {
        }

        /// <inheritdoc />
        protected override bool Parse(string text)
        {
            string lower = text.ToLowerInvariant();
            if (lower == "yes")
            {
                return true;
            }

            if (lower == "no")
            {
                return false;
            }

            return XmlConvert.ToBoolean(lower);
        }

        /// <inheritdoc />
        protected override string Format(bool valueToFormat)
        {
            return valueToFormat ? "YES" : "NO";
        }
    }

    /// <summary>
    /// 32-bit integer component (invariant culture).
    /// </summary>
    public class IntegerDataComponentDefault : DataComponentBase<int>
    {
        /// <summary>Creates a component with the value 0.</summary>
        public IntegerDataComponentDefault(IKernel kernel)
            : base(kernel)
        {
        }

        /// <inheritdoc />
        protected override int Parse(string text)
        {
            return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Unsigned 16-bit integer component (invariant culture).
    /// </summary>
    public class UnsignedShortDataComponentDefault : DataComponentBase<ushort>
    {
        /// <summary>Creates a component with the value 0.</summary>
        public UnsignedShortDataComponentDefault(IKernel kernel)
            : base(kernel)
        {
        }

        /// <inheritdoc />
        protected override ushort Parse(string text)
        {
            return ushort.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }
}
