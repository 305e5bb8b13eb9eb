using System.Xml;

namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// Parsing, selecting and reading or writing values by XPath in the cache documents.
	/// </summary>
	public class XmlQueryHelper
	{
		public static bool TryParse(string xml, out XmlDocument doc)
		{
			doc = new XmlDocument();
			try
			{
				doc.LoadXml(xml);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Turns the DDLOPTIONS section of the settings file into the user options document.
		/// </summary>
		public static bool TryConvertSettings(XmlDocument settings, out XmlDocument options)
		{
			options = (XmlDocument)settings.Clone();
			return options.DocumentElement != null;
		}

		/// <summary>
		/// Carries the values of an older options document over to the options of the same name.
		/// </summary>
		public static void MergeOptions(XmlDocument oldOptions, XmlDocument options)
		{
			if (oldOptions.DocumentElement == null)
				return;

			foreach (XmlNode option in options.DocumentElement.ChildNodes)
			{
				XmlNode old = oldOptions.DocumentElement.SelectSingleNode(option.Name);
				if (old != null)
					option.InnerText = old.InnerText;
			}
		}

		public static XmlNodeList SelectNodes(XmlDocument doc, string xpath)
		{
			return doc.SelectNodes(xpath);
		}

		/// <summary>
		/// The selected nodes wrapped in a DATACONNECTIONS root, or null when none is selected.
		/// </summary>
		public static string WrapSelectedNodes(XmlDocument doc, string xpath)
		{
			XmlNodeList nodes = doc.SelectNodes(xpath);
			if (nodes.Count == 0)
				return null;

			string xml = "<" + CacheElem.DB2Connections + ">";
			foreach (XmlNode node in nodes)
				xml += node.OuterXml;
			return xml + "</" + CacheElem.DB2Connections + ">";
		}

		public static bool TryGetValue(string path, string name, XmlDocument doc, out string value)
		{
			XmlNode node = doc.SelectSingleNode(path);
			XmlAttribute attr = node == null || node.Attributes == null ? null : node.Attributes[name];
			value = attr == null ? null : attr.Value;
			return attr != null;
		}

		public static bool TryGetValue(string path, XmlDocument doc, out string value)
		{
			XmlNode node = doc.SelectSingleNode(path);
			value = node == null ? null : node.InnerText;
			return node != null;
		}

		public static bool SetValue(string path, string name, string value, ref XmlDocument doc)
		{
			XmlElement node = doc.SelectSingleNode(path) as XmlElement;
			if (node == null)
				return false;

			node.SetAttribute(name, value);
			return true;
		}

		public static bool SetValue(string path, string value, ref XmlDocument doc)
		{
			XmlNode node = doc.SelectSingleNode(path);
			if (node == null)
				return false;

			node.InnerText = value;
			return true;
		}
	}
}
