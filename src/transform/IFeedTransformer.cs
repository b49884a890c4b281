/*
 * A contract for transforms that take XML and XSL file names and return their output as a reader
 * or a string.
 */
using System;
using System.Xml;

namespace ProcessSitecoreNLM.transform
{
    public interface IFeedTransformer
    {

        String XmlFile
        {
            get;

            set;
        }

        String XslFile
        {
            get;

            set;
        }

        XmlReader doTransform();

        String doTransformString();
    }
}
