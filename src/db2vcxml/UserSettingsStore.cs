/*
 * Holds the user options document in one static field shared by every caller, and reads single
 * options from it. SetOptions replaces the document, GetOptions creates an empty one on first use,
 * and each TryGet method looks up a child of the root by its element name.
 */
using System.Xml;

namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// The user options document (userOptions.xml), one element per option under DDLOPTIONS.
	/// </summary>
	public class UserSettingsStore
	{
		public const string StatementTerminator = "STATEMENTTERMINATOR";
		private static XmlDocument options;

		public static XmlDocument GetOptions()
		{
			// An empty document has no root, so every lookup returns false until SetOptions
			// supplies one.
			if (options == null)
				options = new XmlDocument();
			return options;
		}

		public static void SetOptions(XmlDocument doc)
		{
			options = doc;
		}

		/// <summary>
		/// The text of the named option; false when the option is absent.
		/// </summary>
		public static bool TryGetOption(string name, out string value)
		{
			// The name is used as an XPath step, so the first child element of the root with that
			// name is taken.
			XmlNode node = GetOptions().DocumentElement == null ? null : GetOptions().DocumentElement.SelectSingleNode(name);
			// An option that is present but empty, such as <SQLID/>, yields "" and true.
			value = node == null ? null : node.InnerText;
			return node != null;
		}

		public static bool TryGetStatementTerminator(out string value)
		{
			return TryGetOption(StatementTerminator, out value);
		}

		public static bool TryGetUseDefaults(out bool value)
		{
			string text;
			// It is cleared first because the short-circuit can skip TryParse. "True" parses to
			// true, while the empty text of <USEDEFAULTS/> fails to parse and returns false.
			value = false;
			return TryGetOption(Options390.USEDEFAULTS.ToString(), out text) && bool.TryParse(text, out value);
		}

		/// <summary>
		/// Each getter reads the option named by the text of its Options390 member, here SQLID.
		/// </summary>
		public static bool TryGetSqlId(out string value) { return TryGetOption(Options390.SQLID.ToString(), out value); }

		public static bool TryGetOwner(out string value) { return TryGetOption(Options390.OWNER.ToString(), out value); }

		public static bool TryGetCcsid(out string value) { return TryGetOption(Options390.CCSID.ToString(), out value); }

		public static bool TryGetBufferPool(out string value) { return TryGetOption(Options390.BUFFERPOOL.ToString(), out value); }

		public static bool TryGetStorageGroup(out string value) { return TryGetOption(Options390.STOGROUP.ToString(), out value); }

		public static bool TryGetDatabaseName(out string value) { return TryGetOption(Options390.DBNAME.ToString(), out value); }

		public static bool TryGetTablespaceName(out string value) { return TryGetOption(Options390.TSNAME.ToString(), out value); }

		public static bool TryGetPrimaryQuantity(out string value) { return TryGetOption(Options390.PRIQTY.ToString(), out value); }

		public static bool TryGetSecondaryQuantity(out string value) { return TryGetOption(Options390.SECQTY.ToString(), out value); }

		public static bool TryGetEncoding(out string value) { return TryGetOption(Options390.ENCODING.ToString(), out value); }

		public static bool TryGetIndexBufferPool(out string value) { return TryGetOption(Options390.INDEXBUFFERPOOL.ToString(), out value); }
	}
}
