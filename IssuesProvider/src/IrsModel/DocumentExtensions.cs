/*
 * Converts between LINQ to XML XDocument and DOM XmlDocument by streaming one into the other
 * through a reader. FormDefinition uses ToXmlDocument to expose its definition as an XmlDocument.
 */
using System.Xml;
using System.Xml.Linq;

namespace IssuesProvider.IrsModel
{
    public static class DocumentExtensions
    {
        public static XmlDocument ToXmlDocument(this XDocument xDocument)
        {
            var xmlDocument = new XmlDocument();
            using (var xmlReader = xDocument.CreateReader())
            {
                xmlDocument.Load(xmlReader);
            }
            return xmlDocument;
        }

        public static XDocument ToXDocument(this XmlDocument xmlDocument)
        {
            using (var nodeReader = new XmlNodeReader(xmlDocument))
            {
                // Moves past any XML declaration or leading whitespace to the root element before
                // loading.
                nodeReader.MoveToContent();
                return XDocument.Load(nodeReader);
            }
        }
    }
}
