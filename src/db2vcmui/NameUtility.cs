using System.Collections;
using System.IO;

namespace IBM.Data.Tools.db2vcmui.nongui.utilities
{
	/// <summary>
	/// Names as the server reads identifiers: an undelimited name is upper-cased, a "delimited" one is
	/// kept as written, with "" read as one quote.
	/// </summary>
	public class NameUtility
	{
		/// <summary>
		/// The parts of a dotted name, or null when a delimited part is not closed.
		/// </summary>
		public static ArrayList SplitName(string name)
		{
			ArrayList parts = new ArrayList();
			bool delimited = false;
			int start = 0;

			for (int i = 0; i < name.Length; i++)
			{
				if (name[i] == '"')
					delimited = !delimited;
				else if (name[i] == '.' && !delimited)
				{
					parts.Add(NormalizeName(name.Substring(start, i - start)));
					start = i + 1;
				}
			}
			if (delimited)
				return null;

			parts.Add(NormalizeName(name.Substring(start)));
			return parts;
		}

		public static string NormalizeName(string name)
		{
			name = name.Trim();
			if (name.Length > 1 && name[0] == '"' && name[name.Length - 1] == '"')
				return name.Substring(1, name.Length - 2).Replace("\"\"", "\"");
			return name.ToUpperInvariant();
		}

		/// <summary>
		/// The text of a file.
		/// </summary>
		public static string ReadFile(string fileName)
		{
			return File.ReadAllText(fileName);
		}
	}
}
