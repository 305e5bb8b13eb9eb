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

		public static XmlDocument a()
		{
			if (options == null)
				options = new XmlDocument();
			return options;
		}

		public static void a(XmlDocument doc)
		{
			options = doc;
		}

		/// <summary>
		/// The text of the named option; false when the option is absent.
		/// </summary>
		public static bool TryGetOption(string name, out string value)
		{
			XmlNode node = a().DocumentElement == null ? null : a().DocumentElement.SelectSingleNode(name);
			value = node == null ? null : node.InnerText;
			return node != null;
		}

		public static bool TryGetStatementTerminator(out string value)
		{
			return TryGetOption(StatementTerminator, out value);
		}

		public static bool b(out bool value)
		{
			string text;
			value = false;
			return TryGetOption(Options390.USEDEFAULTS.ToString(), out text) && bool.TryParse(text, out value);
		}

		public static bool p(out string value) { return TryGetOption(Options390.SQLID.ToString(), out value); }

		public static bool q(out string value) { return TryGetOption(Options390.OWNER.ToString(), out value); }

		public static bool n(out string value) { return TryGetOption(Options390.CCSID.ToString(), out value); }

		public static bool k(out string value) { return TryGetOption(Options390.BUFFERPOOL.ToString(), out value); }

		public static bool j(out string value) { return TryGetOption(Options390.STOGROUP.ToString(), out value); }

		public static bool h(out string value) { return TryGetOption(Options390.DBNAME.ToString(), out value); }

		public static bool g(out string value) { return TryGetOption(Options390.TSNAME.ToString(), out value); }

		public static bool f(out string value) { return TryGetOption(Options390.PRIQTY.ToString(), out value); }

		public static bool e(out string value) { return TryGetOption(Options390.SECQTY.ToString(), out value); }

		public static bool d(out string value) { return TryGetOption(Options390.ENCODING.ToString(), out value); }

		public static bool i(out string value) { return TryGetOption(Options390.INDEXBUFFERPOOL.ToString(), out value); }
	}
}
