/*
 * Holds one XML file path and one XSLT stylesheet path and runs the transform in several ways.
 * doTransform and doTransformString use XslTransform and return the result as a reader or as a
 * UTF-8 string. doTransformStringSaxon compiles the stylesheet with Saxon and writes the result
 * straight to a file. getArticleID reads the pii-typed article-id from the same input. Each call
 * reopens both files, so the paths can be changed through the properties between calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using ProcessSitecoreNLM.transform;
using log4net;
using Saxon.Api;

namespace ProcessSitecoreNLM.NLM
{
    class NewsMLTransform : IFeedTransformer
    {
        private static ILog log = LogManager.GetLogger(typeof(NewsMLTransform));

        private string _xmlFile = null;
        private string _xslFile = null;
        public NewsMLTransform(string xmlFile, string xslFile)
        {
            _xmlFile = xmlFile;
            _xslFile = xslFile;
        }

        public string XmlFile
        {
            get { return _xmlFile; }
            set { _xmlFile = value; }
        }
        public string XslFile
        {
            get { return _xslFile; }
            set { _xslFile = value; }
        }

        public XmlReader doTransform()
        {
            XPathDocument inputDoc = new XPathDocument(_xmlFile);
            XslTransform transform = new XslTransform();
            transform.Load(_xslFile);

            // The resolver passed here is the one the stylesheet uses for documents it loads
            // during the transform.
            XmlReader output = transform.Transform(inputDoc, null,new XmlUrlResolver());
            return output;
        }

        public string doTransformString()
        {
            XPathDocument inputDoc = new XPathDocument(_xmlFile);
            
            XslTransform transform = new XslTransform();
            transform.Load(_xslFile);

            MemoryStream _memoryStream = new MemoryStream();
            transform.Transform(inputDoc, null, _memoryStream);

            // Rewinding is needed because the transform leaves the position at the end; without it
            // ReadToEnd would return an empty string.
            _memoryStream.Position = 0;
            StreamReader _streamReader = new StreamReader(_memoryStream, System.Text.Encoding.UTF8);
            return _streamReader.ReadToEnd();
        }

        public string getArticleID()
        {
            XPathDocument inputDoc = new XPathDocument(_xmlFile);
            XPathNavigator nav = inputDoc.CreateNavigator();
            string PII = null;
            // If several article-id elements carry pub-id-type "pii", the last one wins; with
            // none, null is returned.
            foreach (XPathNavigator node in nav.Select("//article/front/article-meta/article-id"))
            {
                if (node.GetAttribute("pub-id-type", "").Equals("pii"))
                    PII = node.Value;
            }
            log.Info("Value retrieved for PII : " + PII);
            return PII;
        }

        public void doTransformStringSaxon(string destinationFile)
        {
            Processor processXSLT = new Processor();
            // The input is read fully into memory as UTF-8 and parsed from a string. The resulting
            // reader has no base URI, and its resolver is cleared.
            StreamReader inputReader = new StreamReader(_xmlFile, Encoding.UTF8);
            TextWriter contentWriter = new StringWriter();
            contentWriter.Write(inputReader.ReadToEnd());
            contentWriter.Close();
            inputReader.Close();
            TextReader contentReader = new StringReader(contentWriter.ToString());
            XmlTextReader fullFeed = new XmlTextReader(contentReader);
            fullFeed.XmlResolver = null;
            XdmNode root = processXSLT.NewDocumentBuilder().Build(fullFeed);
            // _xslFile goes straight to the Uri constructor, so it must be an absolute path or
            // URI.
            XsltTransformer transformer = processXSLT.NewXsltCompiler().Compile(new Uri(_xslFile)).Load();
            transformer.InputXmlResolver = null;
            transformer.InitialContextNode = root;
            Serializer writer = new Serializer();
            writer.SetOutputFile(destinationFile);
            transformer.Run(writer);
        }
    }
}
