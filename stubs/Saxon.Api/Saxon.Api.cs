// Stand-in for the Saxon .NET API, written for this project: it hands the work to
// System.Xml.Xsl.XslCompiledTransform and has only the members the site calls.
// XSLT 2.0 features are not available.
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Saxon.Api
{
    /// <summary>Factory for document builders and stylesheet compilers.</summary>
    public class Processor
    {
        public DocumentBuilder NewDocumentBuilder()
        {
            return new DocumentBuilder();
        }

        public XsltCompiler NewXsltCompiler()
        {
            return new XsltCompiler();
        }
    }

    /// <summary>Builds source documents; BaseUri becomes the base URI of the built document.</summary>
    public class DocumentBuilder
    {
        public Uri BaseUri { get; set; }

        public XdmNode Build(XmlReader reader)
        {
            BaseUriDocument doc = new BaseUriDocument();
            doc.Load(reader);
            if (BaseUri != null)
            {
                doc.FixedBaseUri = BaseUri.ToString();
            }
            return new XdmNode(doc);
        }

        // XmlDocument takes its base URI from the reader; this lets the builder's BaseUri win.
        private class BaseUriDocument : XmlDocument
        {
            internal string FixedBaseUri;

            public override string BaseURI
            {
                get { return FixedBaseUri ?? base.BaseURI; }
            }
        }
    }

    /// <summary>A value that can be passed as a stylesheet parameter.</summary>
    public abstract class XdmValue
    {
        internal abstract object Value { get; }
    }

    /// <summary>A document node built by a DocumentBuilder.</summary>
    public class XdmNode : XdmValue
    {
        internal readonly XmlDocument Document;

        internal XdmNode(XmlDocument document)
        {
            Document = document;
        }

        internal override object Value
        {
            get { return Document.CreateNavigator(); }
        }
    }

    /// <summary>A single atomic (string) value.</summary>
    public class XdmAtomicValue : XdmValue
    {
        private readonly string value;

        public XdmAtomicValue(string value)
        {
            this.value = value;
        }

        internal override object Value
        {
            get { return value; }
        }
    }

    /// <summary>A qualified name; the prefix is not used for parameter matching.</summary>
    public class QName
    {
        public readonly string Prefix;
        public readonly string Uri;
        public readonly string LocalName;

        public QName(string prefix, string uri, string local)
        {
            Prefix = prefix;
            Uri = uri ?? "";
            LocalName = local;
        }
    }

    /// <summary>Compiles stylesheets. xsl:include/xsl:import and document() are allowed; scripts are not.</summary>
    public class XsltCompiler
    {
        public XsltExecutable Compile(Uri uri)
        {
            XslCompiledTransform xslt = new XslCompiledTransform();
            xslt.Load(uri.ToString(), new XsltSettings(true, false), new XmlUrlResolver());
            return new XsltExecutable(xslt);
        }
    }

    /// <summary>A compiled stylesheet; each Load gives a transformer with its own parameters.</summary>
    public class XsltExecutable
    {
        private readonly XslCompiledTransform xslt;

        internal XsltExecutable(XslCompiledTransform xslt)
        {
            this.xslt = xslt;
        }

        public XsltTransformer Load()
        {
            return new XsltTransformer(xslt);
        }
    }

    /// <summary>Runs a compiled stylesheet against InitialContextNode with the parameters set.</summary>
    public class XsltTransformer
    {
        private readonly XslCompiledTransform xslt;
        private readonly XsltArgumentList args = new XsltArgumentList();

        internal XsltTransformer(XslCompiledTransform xslt)
        {
            this.xslt = xslt;
        }

        public XdmNode InitialContextNode { get; set; }

        public void SetParameter(QName name, XdmValue value)
        {
            // A later value for the same name replaces the earlier one.
            args.RemoveParam(name.LocalName, name.Uri);
            args.AddParam(name.LocalName, name.Uri, value.Value);
        }

        /// <summary>Writes the result to the serializer's stream using the stylesheet's xsl:output settings; the stream is flushed, not closed.</summary>
        public void Run(Serializer destination)
        {
            if (InitialContextNode == null)
            {
                throw new InvalidOperationException("No initial context node has been set.");
            }
            using (XmlWriter writer = XmlWriter.Create(destination.OutputStream, xslt.OutputSettings))
            {
                xslt.Transform(InitialContextNode.Document, args, writer);
            }
        }
    }

    /// <summary>Destination of a transformation's output.</summary>
    public class Serializer
    {
        internal Stream OutputStream;

        public void SetOutputStream(Stream stream)
        {
            OutputStream = stream;
        }
    }
}
