// Stand-in for the host tool library's recursive-descent XML node reader (Tools.Xml.CustomNodeReader): a reader
// reads its element, then hands each child element to the child reader registered for that element name.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Tools.Xml
{
    /// <summary>
    /// Reads one XML element and dispatches its child elements to child readers.
    /// </summary>
    /// <remarks>
    /// Reading an element: <see cref="ReadRoot"/> is called with <see cref="ProvidedXmlReader"/> on the element's start
    /// tag (attributes readable). If the reader is still on that start tag afterwards and <see cref="HasChilds"/> is
    /// true, each child element is given to the provider registered for its name (a provider registered with
    /// <c>MustCheckNodeName = false</c> takes the elements no named provider takes); unknown child elements, text and
    /// comments are skipped. <see cref="ReadRoot"/> may instead consume the whole element (for instance through
    /// <c>ReadSubtree()</c> then closing the subtree reader), leaving the reader on the element's end tag; the
    /// children are then not dispatched. When a reader returns, the XML reader is on the last node of its element
    /// (its end tag, or the element itself when empty).
    /// </remarks>
    public class CustomNodeReader
    {
        private readonly List<ReaderProviderBase> childProviders = new List<ReaderProviderBase>();

        /// <summary>Creates a reader for the elements named <paramref name="nodeName"/> (null: any name).</summary>
        public CustomNodeReader(string nodeName)
        {
            NodeName = nodeName;
            HasChilds = true;
        }

        /// <summary>Name of the element this reader reads; checked by <see cref="Read"/> when not null or empty.</summary>
        public string NodeName { get; private set; }

        /// <summary>True (the default) to dispatch the child elements; false to skip them.</summary>
        public bool HasChilds { get; set; }

        /// <summary>The XML reader during a read, positioned on this reader's element in <see cref="ReadRoot"/>.</summary>
        protected XmlReader ProvidedXmlReader { get; private set; }

        /// <summary>Registers the provider of the reader for the child elements named like the provider's NodeName.</summary>
        public void RegisterChildReader(ReaderProviderBase provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            childProviders.Add(provider);
        }

        /// <summary>
        /// Reads the element the XML reader is on (or, for a reader not yet on an element, the next content element).
        /// Throws an <see cref="XmlException"/> when there is no element or its name is not <see cref="NodeName"/>.
        /// </summary>
        public void Read(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            if (reader.NodeType == XmlNodeType.Attribute)
            {
                reader.MoveToElement();
            }

            if (reader.NodeType != XmlNodeType.Element)
            {
                reader.MoveToContent();
            }

            if (reader.NodeType != XmlNodeType.Element)
            {
                throw new XmlException(string.Format("Element \"{0}\" expected, found {1} \"{2}\".", NodeName, reader.NodeType, reader.Name));
            }

            if (!string.IsNullOrEmpty(NodeName) && reader.LocalName != NodeName)
            {
                throw new XmlException(string.Format("Element \"{0}\" expected, found \"{1}\".", NodeName, reader.LocalName));
            }

            ReadElement(reader);
        }

        /// <summary>
        /// Reads the current element's own data (usually its attributes) from <see cref="ProvidedXmlReader"/>.
        /// Does nothing by default.
        /// </summary>
        protected virtual void ReadRoot()
        {
        }

        private void ReadElement(XmlReader reader)
        {
            NodeMark start = new NodeMark(reader);
            XmlReader previousReader = ProvidedXmlReader;
            ProvidedXmlReader = reader;
            try
            {
                ReadRoot();

                if (reader.NodeType == XmlNodeType.Attribute)
                {
                    reader.MoveToElement();
                }

                if (start.IsStartTag(reader) && !start.IsEmpty)
                {
                    if (HasChilds)
                    {
                        ReadChildren(reader, start.Depth);
                    }
                    else
                    {
                        SkipToEndTag(reader, start.Depth);
                    }
                }
            }
            finally
            {
                ProvidedXmlReader = previousReader;
            }
        }

        private void ReadChildren(XmlReader reader, int depth)
        {
            reader.Read();
            while (!reader.EOF && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element || reader.Depth != depth + 1)
                {
                    reader.Read();
                    continue;
                }

                ReaderProviderBase provider = FindProvider(reader.LocalName);
                CustomNodeReader childReader = provider != null ? provider.GetReader() : null;
                if (childReader == null)
                {
                    reader.Skip();
                    continue;
                }

                NodeMark childStart = new NodeMark(reader);
                childReader.ReadElement(reader);
                if (childStart.IsLastNode(reader))
                {
                    reader.Read();
                }
            }
        }

        private static void SkipToEndTag(XmlReader reader, int depth)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                {
                    return;
                }
            }
        }

        private ReaderProviderBase FindProvider(string elementName)
        {
            ReaderProviderBase anyNameProvider = null;
            foreach (ReaderProviderBase provider in childProviders)
            {
                if (provider.NodeName == elementName)
                {
                    return provider;
                }

                if (!provider.MustCheckNodeName && anyNameProvider == null)
                {
                    anyNameProvider = provider;
                }
            }

            return anyNameProvider;
        }

        /// <summary>Where an element starts, to know later whether the XML reader is still on it or on its end.</summary>
        private struct NodeMark
        {
            private readonly string name;
            private readonly int line;
            private readonly int position;

            public NodeMark(XmlReader reader)
            {
                Depth = reader.Depth;
                IsEmpty = reader.IsEmptyElement;
                name = reader.LocalName;
                IXmlLineInfo lineInfo = reader as IXmlLineInfo;
                bool hasLineInfo = lineInfo != null && lineInfo.HasLineInfo();
                line = hasLineInfo ? lineInfo.LineNumber : 0;
                position = hasLineInfo ? lineInfo.LinePosition : 0;
            }

            public int Depth { get; private set; }

            public bool IsEmpty { get; private set; }

            public bool IsStartTag(XmlReader reader)
            {
                if (reader.NodeType != XmlNodeType.Element || reader.Depth != Depth || reader.LocalName != name)
                {
                    return false;
                }

                IXmlLineInfo lineInfo = reader as IXmlLineInfo;
                if (line == 0 || lineInfo == null || !lineInfo.HasLineInfo())
                {
                    return true;
                }

                return lineInfo.LineNumber == line && lineInfo.LinePosition == position;
            }

            public bool IsLastNode(XmlReader reader)
            {
                if (IsEmpty)
                {
                    return IsStartTag(reader);
                }

                return reader.NodeType == XmlNodeType.EndElement && reader.Depth == Depth && reader.LocalName == name;
            }
        }

        /// <summary>
        /// Gives the reader for child elements named <see cref="NodeName"/>.
        /// </summary>
        public abstract class ReaderProviderBase
        {
            /// <summary>Creates a provider that checks the node name.</summary>
            protected ReaderProviderBase()
            {
                MustCheckNodeName = true;
            }

            /// <summary>Name of the child elements this provider's reader reads.</summary>
            public string NodeName { get; set; }

            /// <summary>
            /// True (the default): the provider is used only for child elements named <see cref="NodeName"/>.
            /// False: it is also used for the child elements no other provider names.
            /// </summary>
            public bool MustCheckNodeName { get; set; }

            /// <summary>The reader for the next child element; null to skip it.</summary>
            public abstract CustomNodeReader GetReader();
        }

        /// <summary>
        /// Provider of one given reader, used for every matching child element.
        /// </summary>
        public class StaticReaderProvider : ReaderProviderBase
        {
            private readonly CustomNodeReader reader;

            /// <summary>Provides <paramref name="reader"/>; the node name starts as the reader's.</summary>
            public StaticReaderProvider(CustomNodeReader reader)
            {
                if (reader == null)
                {
                    throw new ArgumentNullException("reader");
                }

                this.reader = reader;
                NodeName = reader.NodeName;
            }

            /// <inheritdoc />
            public override CustomNodeReader GetReader()
            {
                return reader;
            }
        }

        /// <summary>
        /// Provider that creates its reader when a matching child element comes (so readers may nest recursively),
        /// from a context given to the provider.
        /// </summary>
        /// <typeparam name="TCtx">Type of the context.</typeparam>
        public abstract class ContextualDynamicReaderProviderBase<TCtx> : ReaderProviderBase
        {
            private CustomNodeReader persistentReader;

            /// <summary>Creates a provider working with <paramref name="readerContext"/>.</summary>
            protected ContextualDynamicReaderProviderBase(TCtx readerContext)
            {
                ReaderContext = readerContext;
            }

            /// <summary>True to create the reader once and reuse it; false (the default) for a new reader per element.</summary>
            public bool AllowPersistentReader { get; set; }

            /// <summary>The context given to the created readers.</summary>
            public TCtx ReaderContext { get; private set; }

            /// <inheritdoc />
            public override CustomNodeReader GetReader()
            {
                if (!AllowPersistentReader)
                {
                    return CreateReader();
                }

                if (persistentReader == null)
                {
                    persistentReader = CreateReader();
                }

                return persistentReader;
            }

            /// <summary>Creates a reader for a matching child element.</summary>
            protected abstract CustomNodeReader CreateReader();
        }
    }
}
