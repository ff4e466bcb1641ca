// Replacement for the lightweight XML parser plug-in (XMLParser), on System.Xml: Parse returns a node holding the document element under its name.
using System.Xml;

public class XMLParser
{
    public XMLNode Parse(string content)
    {
        var document = new XmlDocument();
        document.LoadXml(content);
        var root = new XMLNode();
        Add(root, document.DocumentElement);
        return root;
    }

    private static void Add(XMLNode parent, XmlElement element)
    {
        var node = new XMLNode();
        foreach (XmlAttribute attribute in element.Attributes)
        {
            node["@" + attribute.Name] = attribute.Value;
        }

        node["_text"] = element.InnerText;
        foreach (XmlNode child in element.ChildNodes)
        {
            if (child is XmlElement)
            {
                Add(node, (XmlElement)child);
            }
        }

        object list;
        if (!parent.TryGetValue(element.Name, out list))
        {
            list = new XMLNodeList();
            parent[element.Name] = list;
        }

        ((XMLNodeList)list).Add(node);
    }
}
