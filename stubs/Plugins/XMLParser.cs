// Stand-in for the XML parser plug-in, handed on to System.Xml. A node is a table: "@attr" holds an
// attribute, "_text" the inner text, and each child element name a list of child nodes.
using System.Collections;
using System.Xml;

public class XMLNode : Hashtable
{
	public XMLNodeList GetNodeList(string path)
	{
		return (XMLNodeList)this[path] ?? new XMLNodeList();
	}
}

public class XMLNodeList : ArrayList
{
}

public class XMLParser
{
	public XMLNode Parse(string content)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(content);
		return Convert(doc);
	}

	static XMLNode Convert(XmlNode element)
	{
		XMLNode node = new XMLNode();
		node["_text"] = element.InnerText;
		if (element.Attributes != null)
		{
			foreach (XmlAttribute attribute in element.Attributes)
			{
				node["@" + attribute.Name] = attribute.Value;
			}
		}
		foreach (XmlNode child in element.ChildNodes)
		{
			if (child is XmlElement)
			{
				if (!node.ContainsKey(child.Name))
				{
					node[child.Name] = new XMLNodeList();
				}
				((XMLNodeList)node[child.Name]).Add(Convert(child));
			}
		}
		return node;
	}
}
