using System;
using System.Xml;

namespace USB_Suite
{
	public class Utility
	{
		/// <summary>
		/// The text of the first element named nodeName in the XML text, or "" when it has none.
		/// </summary>
		public static string GetNodeValue(string xml, string nodeName)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			XmlNodeList nodes = doc.GetElementsByTagName(nodeName);
			if (nodes.Count == 0)
				return "";
			return nodes[0].InnerText;
		}
	}
}
