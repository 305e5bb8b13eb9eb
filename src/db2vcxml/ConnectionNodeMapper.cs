using System.Collections;
using System.Xml;
using IBM.Data.Tools.Model;

namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// Maps connections, option sets, platforms and passwords to and from the cache elements.
	/// </summary>
	public class ConnectionNodeMapper
	{
		private static string Attribute(XmlNode node, string name)
		{
			XmlAttribute attr = node.Attributes == null ? null : node.Attributes[name];
			return attr == null ? null : attr.Value;
		}

		private static void SetAttribute(XmlDocument doc, XmlNode node, string name, string value)
		{
			XmlAttribute attr = doc.CreateAttribute(name);
			attr.Value = value == null ? "" : value;
			node.Attributes.SetNamedItem(attr);
		}

		/// <summary>
		/// The connection stored on a DATACONNECTION element, or null when it has no name.
		/// </summary>
		public static ConnectionInfo ReadConnection(XmlNode node)
		{
			if (node == null || !StringHelper.HasValue(Attribute(node, CacheElem.DBConnNameAttr)))
				return null;

			return new ConnectionInfo(Attribute(node, CacheElem.DBConnNameAttr),
				new CacheManager().ParsePlatformName(ReadPlatformName(node)), Attribute(node, CacheElem.DBAliasAttr),
				Attribute(node, CacheElem.ServerAttr), Attribute(node, CacheElem.UserIdAttr), Attribute(node, CacheElem.PasswordAttr));
		}

		/// <summary>
		/// Writes every attribute of the connection, DBALIAS included, onto node.
		/// </summary>
		public static void FillNode(XmlDocument doc, ConnectionInfo info, ref XmlNode node)
		{
			SetAttribute(doc, node, CacheElem.DBConnNameAttr, info.GetName());
			SetAttribute(doc, node, CacheElem.DBAliasAttr, info.GetDatabase());
			SetAttribute(doc, node, CacheElem.DBPLATFORMNAME, info.GetPlatformName().ToString());
			SetAttribute(doc, node, CacheElem.ServerAttr, info.GetServer());
			SetAttribute(doc, node, CacheElem.UserIdAttr, info.GetUserId());
			SetAttribute(doc, node, CacheElem.PasswordAttr, info.GetPassword());
		}

		public static string ReadPlatformName(XmlNode node)
		{
			return Attribute(node, CacheElem.DBPLATFORMNAME);
		}

		public static void FillPlatform(XmlDocument doc, string platform, string version, ref XmlNode node)
		{
			SetAttribute(doc, node, CacheElem.DBPLATFORMNAME, platform);
			SetAttribute(doc, node, CacheElem.DBPlatformVersion, version);
		}

		public static void FillNode(XmlDocument doc, ObjectSet objects, ref XmlNode node)
		{
			foreach (DictionaryEntry entry in objects.GetObjects())
				SetAttribute(doc, node, (string)entry.Key, (string)entry.Value);
		}

		public static ObjectSet ReadObjectSet(XmlNode node)
		{
			ObjectSet objects = new ObjectSet();
			foreach (XmlAttribute attr in node.Attributes)
				objects.GetObjects()[attr.Name] = attr.Value;
			return objects;
		}

		/// <summary>
		/// The connection names listed in a DATACONNECTIONS document.
		/// </summary>
		public static ArrayList ReadConnectionNames(string xml)
		{
			XmlDocument doc = new XmlDocument();
			ArrayList names = new ArrayList();

			doc.LoadXml(xml);
			foreach (XmlNode node in doc.DocumentElement.SelectNodes(CacheElem.DATACONNECTION))
				names.Add(Attribute(node, CacheElem.DBConnNameAttr));
			return names;
		}

		/// <summary>
		/// Takes the passwords out of the connections of doc and hands them back as a PASSWORDS
		/// document, or null when there are none.
		/// </summary>
		public static void TakePasswords(ref XmlDocument doc, out string passwords)
		{
			XmlDocument store = new XmlDocument();
			XmlNode root = store.AppendChild(store.CreateElement("PASSWORDS"));

			foreach (XmlNode conn in doc.SelectNodes("/" + CacheElem.DB2Connections + "/" + CacheElem.DATACONNECTION + "[@" + CacheElem.PasswordAttr + "!='']"))
			{
				XmlNode entry = root.AppendChild(store.CreateElement(CacheElem.DATACONNECTION));
				SetAttribute(store, entry, CacheElem.DBConnNameAttr, Attribute(conn, CacheElem.DBConnNameAttr));
				SetAttribute(store, entry, CacheElem.PasswordAttr, Attribute(conn, CacheElem.PasswordAttr));
				conn.Attributes.RemoveNamedItem(CacheElem.PasswordAttr);
			}
			passwords = root.HasChildNodes ? store.OuterXml : null;
		}

		/// <summary>
		/// Puts the passwords of a PASSWORDS document back on the connections of doc.
		/// </summary>
		public static bool RestorePasswords(string passwords, ref XmlDocument doc)
		{
			XmlDocument store = new XmlDocument();

			store.LoadXml(passwords);
			foreach (XmlNode entry in store.DocumentElement.ChildNodes)
			{
				foreach (XmlNode conn in doc.SelectNodes("/" + CacheElem.DB2Connections + "/" + CacheElem.DATACONNECTION))
				{
					if (Attribute(conn, CacheElem.DBConnNameAttr) == Attribute(entry, CacheElem.DBConnNameAttr))
						SetAttribute(doc, conn, CacheElem.PasswordAttr, Attribute(entry, CacheElem.PasswordAttr));
				}
			}
			return true;
		}

		/// <summary>
		/// A search hit named by the nameTag child of node.
		/// </summary>
		public static DbObjectInfo MapNode(XmlNode node, string nameTag)
		{
			XmlNode name = node.SelectSingleNode(nameTag);
			return name == null ? null : new DbObjectInfo(name.InnerText);
		}
	}
}
