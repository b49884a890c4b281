/*
 * Stand-in for Saxon's .NET API (Saxon.Api), which no package registry serves.
 * It holds only the members that NewsMLTransform.doTransformStringSaxon calls and
 * hands the transform to System.Xml.Xsl.XslCompiledTransform (XSLT 1.0).
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Saxon.Api
{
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

    public class DocumentBuilder
    {
        public XdmNode Build(XmlReader reader)
        {
            return new XdmNode(new XPathDocument(reader));
        }
    }

    public class XdmNode
    {
        internal IXPathNavigable document;

        internal XdmNode(IXPathNavigable document)
        {
            this.document = document;
        }
    }

    public class XsltCompiler
    {
        public XsltExecutable Compile(Uri stylesheet)
        {
            XslCompiledTransform transform = new XslCompiledTransform();
            // Loads with default XsltSettings, so document() and script blocks are off, unlike
            // Saxon, whose compiler accepts XSLT 2.0 and 3.0 and lets doc() and document() read
            // other files.
            transform.Load(stylesheet.AbsoluteUri);
            return new XsltExecutable(transform);
        }
    }

    public class XsltExecutable
    {
        private XslCompiledTransform transform;

        internal XsltExecutable(XslCompiledTransform transform)
        {
            this.transform = transform;
        }

        public XsltTransformer Load()
        {
            return new XsltTransformer(transform);
        }
    }

    public class XsltTransformer
    {
        private XslCompiledTransform transform;

        internal XsltTransformer(XslCompiledTransform transform)
        {
            this.transform = transform;
        }

        public XmlResolver InputXmlResolver { get; set; }

        public XdmNode InitialContextNode { get; set; }

        /* Writes the result with the stylesheet's own xsl:output settings */
        public void Run(Serializer destination)
        {
            using (XmlWriter writer = XmlWriter.Create(destination.outputFile, transform.OutputSettings))
            {
                transform.Transform(InitialContextNode.document, null, writer, InputXmlResolver);
            }
        }
    }

    public class Serializer
    {
        internal string outputFile;

        public void SetOutputFile(string file)
        {
            outputFile = file;
        }
    }
}
