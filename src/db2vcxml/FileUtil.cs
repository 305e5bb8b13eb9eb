using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using IBM.Data.DB2;

namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// Locations of the user's files: the application-data folder holds IBM\vsnet2005 with the
	/// settings, options, cache and password files and the server_files folder. Paths are built with
	/// backslashes, as the cache code cuts them at backslashes.
	/// </summary>
	public class FileUtil
	{
		public static string getAppDataLocation()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		}

		public static string getDefaultCacheLocation(bool withFile)
		{
			string folder = getAppDataLocation() + "\\IBM\\vsnet2005";
			return withFile ? folder + "\\userCache.xml" : folder;
		}

		public static string getDefaultRegFileLocation(bool withFile)
		{
			string folder = getDefaultCacheLocation(false);
			return withFile ? folder + "\\userSettings.xml" : folder;
		}

		/// <summary>
		/// True when the file exists; isOlder tells whether its root is not the expected one.
		/// </summary>
		public static bool olderFileExists(string file, string rootName, out bool isOlder)
		{
			isOlder = false;
			if (!File.Exists(file))
				return false;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(file);
				isOlder = doc.DocumentElement.Name != rootName;
			}
			catch
			{
				isOlder = true;
			}
			return true;
		}

		public static void fixNameToFileFriendly(ref string name)
		{
			foreach (char c in "\\/:*?\"<>|")
				name = name.Replace(c, '_');
		}

		/// <summary>
		/// Creates a new file for name in folder, numbering the name when it is taken.
		/// </summary>
		public static void createUniqueFileRoutine(string folder, string docPath, string name, string extension, out FileStream stream)
		{
			fixNameToFileFriendly(ref name);
			string file = folder + "\\" + name + extension;
			for (int i = 1; File.Exists(file); i++)
				file = folder + "\\" + name + "_" + i + extension;
			stream = new FileStream(file, FileMode.CreateNew);
		}
	}

	/// <summary>
	/// The password files, which hold the passwords that the cache XML is saved without.
	/// </summary>
	public class PasswordStore
	{
		/// <summary>
		/// An absent file reads as empty text.
		/// </summary>
		public static bool TryRead(string file, out string text)
		{
			text = File.Exists(file) ? File.ReadAllText(file) : "";
			return true;
		}

		public static bool Write(string file, string text)
		{
			File.WriteAllText(file, text);
			return true;
		}
	}

	public class StringHelper
	{
		public static bool HasValue(string text)
		{
			return text != null && text.Length != 0;
		}
	}

	/// <summary>
	/// Time stamps, and the instance and database lists as DataSets shaped like their cache elements.
	/// </summary>
	public class IdGenerator
	{
		public static string TimeStamp()
		{
			return DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss.ffffff");
		}

		public static DataSet InstanceList(List<DB2Enumerator.DB2EnumInstance> instances)
		{
			return List(CacheElem.DBInstances, CacheElem.DBInst, CacheElem.InstName, instances.ConvertAll(i => i.InstanceName));
		}

		public static DataSet DatabaseList(List<DB2Enumerator.DB2EnumDatabase> databases)
		{
			return List(CacheElem.DBDatabases, CacheElem.DBDatabase, CacheElem.DBName, databases.ConvertAll(d => d.DatabaseName));
		}

		private static DataSet List(string setName, string tableName, string columnName, List<string> names)
		{
			DataSet ds = new DataSet(setName);
			DataTable table = ds.Tables.Add(tableName);
			table.Columns.Add(columnName);
			foreach (string name in names)
				table.Rows.Add(name);
			return ds;
		}
	}

	public class IdentifierParser
	{
		/// <summary>
		/// Delimits an identifier for SQL, doubling the quotes inside it.
		/// </summary>
		public static void QuoteIdentifier(ref string name)
		{
			name = "\"" + name.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Normalizes the connection's database alias as the server reads it (trimmed, upper case)
		/// and reports the connection's name, followed by ";", when that changed it.
		/// </summary>
		public static void NormalizeAlias(ref ConnectionInfo info, ref string names)
		{
			if (info == null || !StringHelper.HasValue(info.database))
				return;

			string alias = info.database.Trim().ToUpperInvariant();
			if (alias == info.database)
				return;

			info.database = alias;
			names = names + info.GetName() + ";";
		}
	}
}
