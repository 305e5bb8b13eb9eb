/*
 * Keeps a cache of database connections and their catalog objects in one static XmlDocument,
 * CacheDocument, shared by every instance, and moves it between memory and files, with passwords
 * kept in a separate text file. TryLoadCache must run first: it creates CacheDocument and hands it
 * to DbObjectSearch. SelectConnection or ImportConnection then sets currentConnectionPath,
 * connectionName and serverFilesPath, and most object methods build their XPath from these, so
 * they act on the last selected connection. StoreResult merges task results into that tree, the
 * static methods keep an instance and database section under the root, and SaveCache writes it
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using IBM.Data.DB2;
using IBM.Data.Tools.db2vcmui.nongui.utilities;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vdbtk;
using IBM.Data.Tools.db2vutlx;

namespace IBM.Data.Tools.Model
{
	public class CacheManager
	{
		/// <summary>
		/// XPath selecting the connection elements, evaluated from the document node; every lookup
		/// by connection name appends a DBCONNNAME predicate to it.
		/// </summary>
		private string connectionsPath;
		/// <summary>
		/// XPath of the connection made current by SelectConnection or ImportConnection, null until
		/// then. Object lookups, removals and option-set reads prefix it, so they act on that
		/// connection and not on one passed in.
		/// </summary>
		private string currentConnectionPath;
		/// <summary>
		/// Path of the cache file, set by TryLoadCache. Once it is non-empty, later TryLoadCache
		/// calls return early without rereading the file, and SelectConnection takes the
		/// server-files folder from its directory.
		/// </summary>
		private string cacheFilePath;
		/// <summary>
		/// Folder for the selected connection's files, such as written routine sources; set on
		/// selection, written by WriteObjectDdlFile and deleted by ClearServerFiles.
		/// </summary>
		private string serverFilesPath;
		/// <summary>
		/// Name of the selected connection as given, before it is made file-friendly;
		/// EnsureCacheDirectories and BuildDdlDocument use it.
		/// </summary>
		private string connectionName;
		/// <summary>
		/// The live cache; static, so all CacheManager instances and the static methods read the
		/// same document. TryLoadCache, ImportConnection and CopyDocumentChildren replace it with a
		/// new document.
		/// </summary>
		public static XmlDocument CacheDocument;
		/// <summary>
		/// Copy of the cache taken right after it is loaded from file, passwords included;
		/// BackupCache writes this copy, not the live cache.
		/// </summary>
		public static XmlDocument BackupDocument;
		internal XmlDocument WorkingDocument;

		/// <summary>
		/// Created once by the static constructor.
		/// </summary>
		private static UtilityContext utilityContext;

		/// <summary>
		/// A new manager has no current connection; SelectConnection or ImportConnection must run
		/// before the object-level methods.
		/// </summary>
		public CacheManager()
		{
			// Connection elements are selected with the path "DATACONNECTIONS/DATACONNECTION". Every
			// connection XPath below appends a predicate to this path.
			connectionsPath = CacheElem.DATACONNECTION.ToString() + "S/" + CacheElem.DATACONNECTION.ToString();
			currentConnectionPath = null;
			this.connectionName = null;
		}

		/// <summary>
		/// CacheDocument must exist and have no root element yet, because an XmlDocument accepts a
		/// single document element; TryLoadCache calls this on a new empty document.
		/// </summary>
		internal void ResetCacheDocument()
		{
			this.BuildDocumentHeader(ref CacheDocument);
		}

		/// <summary>
		/// Appends the XML declaration and the root connections element with three fixed attributes
		/// to cachedoc. cachedoc must be empty, since the declaration has to come first and only
		/// one root is allowed; CloneDocument uses this to give copies the same header.
		/// </summary>
		internal void BuildDocumentHeader(ref XmlDocument cachedoc)
		{
			string encoding;
			XmlDeclaration xmldecl;
			XmlNode objRoot;
			XmlAttribute objAttr;

			encoding = EncodingUtility.GetEncodingName();
			// A null or empty encoding name from the platform falls back to ISO-8859-1 in the
			// declaration.
			if (encoding == null || encoding.Length == 0)
				encoding = "ISO-8859-1";
			// An empty standalone argument means the declaration is written without a standalone
			// attribute.
			xmldecl = cachedoc.CreateXmlDeclaration("1.0", encoding, "");
			if (xmldecl != null)
				cachedoc.AppendChild(xmldecl);

			objRoot = cachedoc.CreateNode(XmlNodeType.Element, CacheElem.DB2Connections.ToString(), "");

			objAttr = cachedoc.CreateAttribute(CacheElem.CacheVersion.ToString());
			if (objAttr != null)
			{
				// The cache format version stamped on each header built here.
				objAttr.Value = "2";
				objRoot.Attributes.Append(objAttr);
			}

			objAttr = cachedoc.CreateAttribute(CacheElem.DevacElem.ToString());
			if (objAttr != null)
			{
				objAttr.Value = "IBM DB2 Development Add-In";
				objRoot.Attributes.Append(objAttr);
			}

			objAttr = cachedoc.CreateAttribute(CacheElem.VersionUsrCache.ToString());
			if (objAttr != null)
			{
				objAttr.Value = "IBM DB2 User Cache";
				objRoot.Attributes.Append(objAttr);
			}

			cachedoc.AppendChild(objRoot);
		}

		/// <summary>
		/// Always replaces dbconn with a new option-set element owned by CacheDocument but attached
		/// nowhere; the value passed in is ignored and the caller places the result. With null
		/// objects the element stays empty.
		/// </summary>
		private void CreateObjectSetNode(ObjectSet objects, ref XmlNode dbconn)
		{
			dbconn = CacheDocument.CreateNode(XmlNodeType.Element, CacheElem.DBConnElem.ToString(), "");
			if (objects != null)
			{
				ConnectionNodeMapper.FillNode(CacheDocument, objects, ref dbconn);
			}
		}

		/// <summary>
		/// Creates a connection element and attaches it to the cache root at once, then adds an
		/// option set directly under it, four option wrappers each holding its own copy of that
		/// set, empty SCHEMAS and TABLESPACES sets, and for z/OS a DB390OPTIONS block filled from
		/// user settings. Connection attributes are left to the caller, as ExportObjectXml does.
		/// </summary>
		private XmlNode BuildConnectionNode(ObjectSet dbcol, ConnectionInfo connInfo)
		{
			XmlNode dbconn = null, toml, root, options, option;
			string str;
			bool flag;

			// root
			root = CacheDocument.CreateNode(XmlNodeType.Element, CacheElem.DATACONNECTION.ToString(), "");
			// Attached before any child exists, so each call adds a connection to the live cache
			// even when the caller only wants its XML.
			CacheDocument.DocumentElement.AppendChild(root);

			dbconn = null;
			CreateObjectSetNode(dbcol, ref dbconn);
			root.AppendChild(dbconn);
			// A fresh node is made before each wrapper because AppendChild moves a node that
			// already has a parent; reusing one node would leave it only inside the last wrapper.
			CreateObjectSetNode(dbcol, ref dbconn);

			toml = CacheDocument.CreateNode(XmlNodeType.Element, CacheElem.SQLDataStroptsElem.ToString(), "");
			toml.AppendChild(dbconn);
			root.AppendChild(toml);
			CreateObjectSetNode(dbcol, ref dbconn);

			toml = CacheDocument.CreateNode(XmlNodeType.Element, CacheElem.ImgCopyOptsElem.ToString(), "");
			toml.AppendChild(dbconn);
			root.AppendChild(toml);
			CreateObjectSetNode(dbcol, ref dbconn);

			toml = CacheDocument.CreateNode(XmlNodeType.Element, CacheElem.ReorgsOpts.ToString(), "");
			toml.AppendChild(dbconn);
			root.AppendChild(toml);
			CreateObjectSetNode(dbcol, ref dbconn);

			toml = CacheDocument.CreateNode(XmlNodeType.Element, CacheElem.StatsOpts.ToString(), "");
			toml.AppendChild(dbconn);
			root.AppendChild(toml);

			// for schemas
			CreateObjectSetNode(new ObjectSet(), ref dbconn);
			toml = CacheDocument.CreateNode(XmlNodeType.Element, "SCHEMAS", "");
			toml.AppendChild(dbconn);
			root.AppendChild(toml);

			// for tablespaces
			CreateObjectSetNode(new ObjectSet(), ref dbconn);
			toml = CacheDocument.CreateNode(XmlNodeType.Element, "TABLESPACES", "");
			toml.AppendChild(dbconn);
			root.AppendChild(toml);

			// Only z/OS connections get the DB390OPTIONS block; every other platform returns here.
			if (connInfo.GetPlatformName() != DbPlatformName.DBMS_DB2_ZOS)
				return root;

			options = CacheDocument.CreateNode(XmlNodeType.Element, Options390.DB390OPTIONS.ToString(), "");
			root.AppendChild(options);

			// A setting that is not stored becomes empty text, so all twelve option elements exist
			// on a z/OS connection.
			if (!UserSettingsStore.TryGetSqlId(out str))
				str = "";
			option = CacheDocument.CreateNode(XmlNodeType.Element, Options390.SQLID.ToString(), "");
			option.InnerText = str;
			options.AppendChild(option);

			if (!UserSettingsStore.TryGetOwner(out str))
				str = "";
			option = CacheDocument.CreateNode(XmlNodeType.Element, Options390.OWNER.ToString(), "");
			option.InnerText = str;
			options.AppendChild(option);

			if (!UserSettingsStore.TryGetCcsid(out str))
				str = "";
			option = CacheDocument.CreateNode(XmlNodeType.Element, Options390.CCSID.ToString(), "");
			option.InnerText = str;
			options.AppendChild(option);

			if (!UserSettingsStore.TryGetBufferPool(out str))
				str = "";
			option = CacheDocument.CreateNode(XmlNodeType.Element, Options390.BUFFERPOOL.ToString(), "");
			option.InnerText = str;
			options.AppendChild(option);

			flag = false;
			// The flag is written as Boolean.ToString gives it, "True" or "False"; when no value
			// is stored the text is empty instead.
			if (UserSettingsStore.TryGetUseDefaults(out flag))
				str = flag.ToString();
			else
				str = "";
			option = CacheDocument.CreateNode(XmlNodeType.Element, Options390.USEDEFAULTS.ToString(), "");
			option.InnerText = str;
			options.AppendChild(option);

			if (!UserSettingsStore.TryGetStorageGroup(out str))
				str = "";
			option = CacheDocument.CreateNode(XmlNodeType.Element, Options390.STOGROUP.ToString(), "");
			option.InnerText = str;
			options.AppendChild(option);

			if (!UserSettingsStore.TryGetDatabaseName(out str))
				str = "";
			option = CacheDocument.CreateNode(XmlNodeType.Element, Options390.DBNAME.ToString(), "");
			option.InnerText = str;
			options.AppendChild(option);

			if (!UserSettingsStore.TryGetTablespaceName(out str))
				str = "";
			option = CacheDocument.CreateNode(XmlNodeType.Element, Options390.TSNAME.ToString(), "");
			option.InnerText = str;
			options.AppendChild(option);

			if (!UserSettingsStore.TryGetPrimaryQuantity(out str))
				str = "";
			option = CacheDocument.CreateNode(XmlNodeType.Element, Options390.PRIQTY.ToString(), "");
			option.InnerText = str;
			options.AppendChild(option);

			if (!UserSettingsStore.TryGetSecondaryQuantity(out str))
				str = "";
			option = CacheDocument.CreateNode(XmlNodeType.Element, Options390.SECQTY.ToString(), "");
			option.InnerText = str;
			options.AppendChild(option);

			if (!UserSettingsStore.TryGetEncoding(out str))
				str = "";
			option = CacheDocument.CreateNode(XmlNodeType.Element, Options390.ENCODING.ToString(), "");
			option.InnerText = str;
			options.AppendChild(option);

			if (!UserSettingsStore.TryGetIndexBufferPool(out str))
				str = "";
			option = CacheDocument.CreateNode(XmlNodeType.Element, Options390.INDEXBUFFERPOOL.ToString(), "");
			option.InnerText = str;
			options.AppendChild(option);

			return root;
		}

		/// <summary>
		/// Loads the user options first and the connection cache second. CacheDocument is replaced
		/// by a new empty document before the cache is read. The result reflects the cache step, or
		/// the options step when the cache step is skipped. Any exception yields false.
		/// </summary>
		internal bool TryLoadCache()
		{
			bool ret = false;
			string regFile;

			try
			{
				// Without the settings file the options step is skipped with ret false, but the
				// cache step below still runs.
				regFile = FileUtil.getDefaultRegFileLocation(true);
				if (regFile != null && regFile.Length != 0)
				{
					try
					{
						string optionsFile = FileUtil.getDefaultCacheLocation(false) + "\\userOptions.xml";
						bool isOlder = false;
						// isOlder comes from FileUtil.olderFileExists; a current options file is
						// loaded as is, otherwise options are rebuilt from the settings file.
						FileUtil.olderFileExists(optionsFile, UserSettings.DDLOPTIONS.ToString(), out isOlder);

						if (File.Exists(optionsFile) && !isOlder)
						{
							// ret stays false on this path; only the cache step can make it true.
							UserSettingsStore.GetOptions().Load(optionsFile);
						}
						else
						{
							// The old options file is parsed only so its values can be merged into
							// the converted settings; a parse failure just skips the merge.
							XmlDocument oldOptions = null;
							if (File.Exists(optionsFile))
							{
								try
								{
									oldOptions = new XmlDocument();
									oldOptions.Load(optionsFile);
								}
								catch
								{
								}
							}

							XmlDocument regDoc = new XmlDocument();
							// A missing or malformed settings file throws into the inner catch,
							// which sets ret false and moves on to the cache step.
							regDoc.Load(regFile);
							string xpath = "/" + UserSettings.USERSETTINGS.ToString() + "/" + UserSettings.DDLOPTIONS.ToString();
							XmlNode settings = regDoc.SelectSingleNode(xpath);
							if (settings == null)
							{
								ret = false;
							}
							else
							{
								XmlDocument settingsDoc = new XmlDocument();
								XmlDocument converted = new XmlDocument();
								// The node is imported because a node owned by regDoc cannot be
								// appended to settingsDoc directly.
								XmlNode imported = settingsDoc.ImportNode(settings, true);
								if (imported != null)
								{
									settingsDoc.AppendChild(imported);
									// The stored options are replaced only when conversion
									// succeeds; otherwise they stay as they were.
									if (XmlQueryHelper.TryConvertSettings(settingsDoc, out converted))
									{
										if (oldOptions != null)
											XmlQueryHelper.MergeOptions(oldOptions, converted);
										UserSettingsStore.SetOptions(converted);
										ret = true;
									}
								}
							}
						}
					}
					catch (Exception)
					{
						ret = false;
					}
				}
				else
				{
					ret = false;
				}

				// When a cache path is already known, the method returns true here without reading
				// the cache file, and the loaded document stays as it is.
				if (cacheFilePath != null && cacheFilePath.Length != 0)
					return true;

				// The live cache becomes an empty document before the file is read. If Load
				// throws, the cache stays empty while cacheFilePath is already set, so later calls
				// leave at the early return above without rereading.
				CacheDocument = new XmlDocument();
				cacheFilePath = FileUtil.getDefaultCacheLocation(true);
				if (File.Exists(cacheFilePath))
				{
					CacheDocument.Load(cacheFilePath);

					string filename = FileUtil.getDefaultCacheLocation(false) + "\\passwords.txt";
					string password = null;

					// ret now depends only on the password file read, overriding the options step;
					// when that read fails the cache is loaded but not handed to DbObjectSearch.
					ret = PasswordStore.TryRead(filename, out password);

					if (ret && password != null && password.Length != 0)
						ret = ConnectionNodeMapper.RestorePasswords(password, ref CacheDocument);
					// The backup copy is taken after passwords are restored, so it holds them;
					// BackupCache strips them again before writing.
					this.CloneDocument(CacheDocument, out BackupDocument);
				}
				else if (this.EnsureCacheDirectories(false))
				{
					this.ResetCacheDocument();
					ret = true;
				}

				if (ret)
				{
					// The search helper gets the same document and connection path only after a
					// successful load.
					DbObjectSearch.QueryRootPath = connectionsPath;
					DbObjectSearch.ObjectDocument = CacheDocument;
				}
			}
			catch (Exception)
			{
				ret = false;
			}

			return ret;
		}

		/// <summary>
		/// Looks up the connection by its DBCONNNAME attribute and, when found and readable, makes
		/// it current for later object lookups. When it is not found or cannot be read, connInfo is
		/// null and all state stays unchanged.
		/// </summary>
		internal void SelectConnection(string name, out ConnectionInfo connInfo)
		{
			string tmpname, xpath, cacheDir;

			connInfo = null;

			tmpname = "\"";
			DbObjectSearch.ChooseQuoteChar(name, ref tmpname);

			// DbObjectSearch.ChooseQuoteChar picks the quote character for the name. The result is shaped like
			// XS/X[@DBCONNNAME="name"].
			xpath = connectionsPath + "[@DBCONNNAME=" + tmpname + name + tmpname + "]";

			XmlNode dbconn = CacheDocument.SelectSingleNode(xpath);
			if (dbconn == null)
				return;

			connInfo = ConnectionNodeMapper.ReadConnection(dbconn);
			if (connInfo == null)
				return;

			currentConnectionPath = xpath;
			this.connectionName = name;

			// Without a known cache file the server-files path keeps its previous value.
			if (!StringHelper.HasValue(cacheFilePath))
				return;
			// The cache folder is everything before the last backslash, so a cache path
			// a\b\cache.xml gives a\b.
			cacheDir = cacheFilePath.Substring(0, cacheFilePath.LastIndexOf("\\"));

			if (!StringHelper.HasValue(name))
				return;
			// Only the folder name is made file-friendly; connectionName keeps the name as given.
			// The result is <cache folder>\server_files\<name>.
			FileUtil.fixNameToFileFriendly(ref name);
			serverFilesPath = cacheDir + "\\server_files\\" + name;
		}

		/// <summary>
		/// Replaces the whole cache with a new document that holds only the named connection copied
		/// from source. No header or declaration is written here.
		/// </summary>
		internal void ImportConnection(XmlDocument source, string name, out ConnectionInfo connInfo)
		{
			XmlNode dbconn, impnode;
			string tmpname, xpath;

			connInfo = null;
			// The old cache is dropped before the lookup, so a name missing from source leaves
			// only an empty root and connInfo null.
			CacheDocument = new XmlDocument();
			XmlNode root = CacheDocument.CreateNode(XmlNodeType.Element, CacheElem.DB2Connections.ToString(), "");
			CacheDocument.AppendChild(root);

			tmpname = "\"";
			DbObjectSearch.ChooseQuoteChar(name, ref tmpname);
			xpath = connectionsPath + "[@DBCONNNAME=" + tmpname + name + tmpname + "]";

			dbconn = source.SelectSingleNode(xpath);
			if (dbconn == null)
				return;

			// The deep import copies the connection together with all its cached objects.
			impnode = CacheDocument.ImportNode(dbconn, true);
			if (impnode == null)
				return;
			CacheDocument.DocumentElement.AppendChild(impnode);

			connInfo = ConnectionNodeMapper.ReadConnection(impnode);
			if (connInfo == null)
				return;

			currentConnectionPath = xpath;
			this.connectionName = name;
			FileUtil.fixNameToFileFriendly(ref name);
			// Unlike SelectConnection, the folder comes from the default cache location rather
			// than from cacheFilePath.
			serverFilesPath = FileUtil.getDefaultCacheLocation(false) + "\\server_files\\" + name;
		}

		/// <summary>
		/// Replaces the cache with a bare root element followed by deep copies of every child of
		/// source's root. No declaration or version attributes are added.
		/// </summary>
		internal void CopyDocumentChildren(XmlDocument source)
		{
			XmlNode root = null;

			CacheDocument = new XmlDocument();
			root = CacheDocument.CreateNode(XmlNodeType.Element, CacheElem.DB2Connections.ToString(), "");
			CacheDocument.AppendChild(root);

			// source must have a root element; each of its children, connection or not, is copied
			// deeply and in order.
			foreach (XmlNode conn in source.DocumentElement.ChildNodes)
			{
				XmlNode impnode = CacheDocument.ImportNode(conn, true);
				CacheDocument.DocumentElement.AppendChild(impnode);
			}
		}

		/// <summary>
		/// Returns the whole set element of the current connection for a type: TABLE reads
		/// &lt;current&gt;/TABLES/TABLE and returns the TABLES element, option-set node included.
		/// null when the set holds no entries, even if the set element exists.
		/// </summary>
		internal string GetObjectXml(ObjectType dbobj, ObjectSet cachecol)
		{
			XmlNodeList xmlnodes;
			string xpath;

			xpath = currentConnectionPath + "/" + dbobj.ToString() + "S" + "/" + dbobj.ToString();
			xmlnodes = CacheDocument.SelectNodes(xpath);

			if (xmlnodes.Count > 0)
			{
				return xmlnodes[0].ParentNode.OuterXml;
			}
			else
				return null;
		}

		/// <summary>
		/// obj is itself an XPath evaluated against the whole cache, not limited to the current
		/// connection; the first match's XML is returned, null for an empty path or no match.
		/// </summary>
		internal string GetNodeXml(ObjectType dbobj, ObjectSet cachecol, string obj)
		{
			XmlNode ret;

			if (obj == null || obj.Length == 0)
			{
				return null;
			}

			ret = CacheDocument.SelectSingleNode(obj);

			if (ret != null)
			{
				return ret.OuterXml;
			}

			return null;
		}

		/// <summary>
		/// Returns the object element owning the columns, found by schema and name under the
		/// current connection; null when it has no COLUMNS/COLUMN entries. name1 and name2 must not
		/// be null, since IndexOf is called on them.
		/// </summary>
		internal string GetObjectColumnsXml(ObjectType dbobject, string name1,
			string name2, ConnectionInfo connInfo)
		{
			XmlNode connnode;
			XmlNodeList xmlnodes;
			string platform, column1, column2, quote1, quote2, xpath1;

			// An unknown platform is read from the current connection node and stored back into
			// connInfo, because the key column names depend on it.
			if (connInfo.GetPlatformName() == DbPlatformName.DBMS_UNKNOWN)
			{
				connnode = CacheDocument.SelectSingleNode(currentConnectionPath);
				platform = null;
				if (connnode != null)
					platform = ConnectionNodeMapper.ReadPlatformName(connnode);
				if (platform != null)
					connInfo.SetPlatformName(this.ParsePlatformName(platform));
			}

			this.GetObjectNameColumns(dbobject, connInfo.GetPlatformName(), out column1, out column2);
			quote1 = "\"";
			quote2 = "\"";
			// A name holding a double quote is wrapped in apostrophes instead, so A"B becomes
			// 'A"B' in the predicate.
			if (name1.IndexOf("\"") >= 0)
				quote1 = "'";
			if (name2.IndexOf("\"") >= 0)
				quote2 = "'";

			// For a LUW table S.T this selects <current>/TABLES/TABLE[TABSCHEMA="S" and
			// TABNAME="T"]/COLUMNS/COLUMN.
			xpath1 = currentConnectionPath + "/" + dbobject.ToString() + "S/" + dbobject.ToString()
				+ "[" + column1 + "=" + quote1 + name1 + quote1
				+ " and " + column2 + "=" + quote2 + name2 + quote2 + "]/COLUMNS/COLUMN";
			xmlnodes = CacheDocument.SelectNodes(xpath1);

			if (xmlnodes.Count == 0)
				return null;

			// A COLUMN's parent is COLUMNS, whose parent is the object element itself.
			return xmlnodes[0].ParentNode.ParentNode.OuterXml;
		}

		/// <summary>
		/// Returns the object's Filename attribute only when that file still exists on disk,
		/// otherwise null; the platform is resolved the same way as in GetObjectColumnsXml.
		/// </summary>
		internal string GetObjectFileName(ObjectType dbobject,
			string name1, string name2,
			ConnectionInfo connInfo)
		{
			XmlNode retnode, connnode;
			XmlAttribute fileAttr;
			string strVal, xpath, platform, column1, column2, quote1, quote2;

			strVal = null;

			if (connInfo.GetPlatformName() == DbPlatformName.DBMS_UNKNOWN)
			{
				connnode = CacheDocument.SelectSingleNode(currentConnectionPath);
				platform = null;
				if (connnode != null)
					platform = ConnectionNodeMapper.ReadPlatformName(connnode);
				if (platform != null)
					connInfo.SetPlatformName(this.ParsePlatformName(platform));
			}

			this.GetObjectNameColumns(dbobject, connInfo.GetPlatformName(), out column1, out column2);
			quote1 = "\"";
			quote2 = "\"";
			if (name1.IndexOf("\"") >= 0)
				quote1 = "'";
			if (name2.IndexOf("\"") >= 0)
				quote2 = "'";

			xpath = currentConnectionPath + "/" + dbobject.ToString() + "S/" + dbobject.ToString()
				+ "[" + column1 + "=" + quote1 + name1 + quote1
				+ " and " + column2 + "=" + quote2 + name2 + quote2 + "]";
			retnode = CacheDocument.SelectSingleNode(xpath);
			if (retnode == null)
				return strVal;

			fileAttr = retnode.Attributes[CacheElem.Filename.ToString()];
			if (fileAttr == null)
				return strVal;

			if (StringHelper.HasValue(fileAttr.Value) && File.Exists(fileAttr.Value))
				strVal = fileAttr.Value;

			return strVal;
		}

		/// <summary>
		/// Writes the object's source text from dsinfo to a new uniquely named file under
		/// serverFilesPath\&lt;TYPE&gt;S and records its path in the object's Filename attribute.
		/// The object must already be cached under the current connection; the file path is
		/// returned, or null for empty data, a missing object or any exception.
		/// </summary>
		internal string WriteObjectDdlFile(DataSet dsinfo, ObjectType objtype,
			DbPlatformName dbType, string name1,
			string name2, string docPath)
		{
			string folder, xpath, column1, column2, quote1, quote2, extension;
			string retval = null;
			XmlNode objnode, textnode;
			XmlDocument tmpDoc;
			XmlAttribute nameAttr;
			FileStream fsWrite;
			StreamWriter sw;

			try
			{
				if (dsinfo == null || !StringHelper.HasValue(dsinfo.GetXml()))
					return retval;

				column1 = null;
				column2 = null;
				this.GetObjectNameColumns(objtype, dbType, out column1, out column2);
				quote1 = "\"";
				quote2 = "\"";
				if (name1.IndexOf("\"") >= 0)
					quote1 = "'";
				if (name2.IndexOf("\"") >= 0)
					quote2 = "'";

				xpath = currentConnectionPath + "/" + objtype.ToString() + "S/" + objtype.ToString()
					+ "[" + column1 + "=" + quote1 + name1 + quote1
					+ " and " + column2 + "=" + quote2 + name2 + quote2 + "]";
				objnode = CacheDocument.SelectSingleNode(xpath);
				if (objnode == null)
					return null;

				nameAttr = objnode.Attributes[CacheElem.Filename.ToString()];
				if (nameAttr == null)
				{
					// The attribute is added empty here and filled once the file has been opened.
					nameAttr = CacheDocument.CreateAttribute(CacheElem.Filename.ToString());
					objnode.Attributes.Append(nameAttr);
				}

				// With true, this also creates server_files\<connection> under the application
				// data folder.
				if (!this.EnsureCacheDirectories(true))
					return null;

				// Only procedures and functions get a specific extension; every other type passes
				// an empty one.
				extension = "";
				switch (objtype)
				{
					case ObjectType.PROCEDURE:
						extension = CacheElem.ProcFileExt.ToString();
						break;
					case ObjectType.FUNCTION:
						extension = CacheElem.FuncFileExt.ToString();
						break;
				}

				fsWrite = null;
				// A PROCEDURE, for instance, is written into <serverFilesPath>\PROCEDURES.
				folder = serverFilesPath + "\\" + objtype.ToString() + "S";
				if (!Directory.Exists(folder))
					Directory.CreateDirectory(folder);

				// A null stream means no file could be created.
				FileUtil.createUniqueFileRoutine(folder, docPath, name2, extension, out fsWrite);
				if (fsWrite == null)
					return null;

				// The attribute takes the path before the text is written, so an exception after
				// this point leaves it naming a file that may be empty.
				nameAttr.Value = fsWrite.Name;
				sw = new StreamWriter(fsWrite);
				tmpDoc = new XmlDocument();
				// NewDataSet is the default root name of a DataSet's XML; the source is found only
				// when the data table is named after the object type.
				tmpDoc.LoadXml(dsinfo.GetXml());

				// z/OS rows carry the statement in CREATESTMT, other platforms in TEXT; when that
				// element is absent the file is left empty.
				if (dbType == DbPlatformName.DBMS_DB2_ZOS)
					xpath = "/NewDataSet/" + objtype.ToString() + "/CREATESTMT";
				else
					xpath = "/NewDataSet/" + objtype.ToString() + "/TEXT";

				textnode = tmpDoc.SelectSingleNode(xpath);
				if (textnode != null)
					sw.Write(textnode.InnerText);

				sw.Close();
				fsWrite.Close();
				retval = fsWrite.Name;
			}
			catch
			{
			}

			return retval;
		}

		/// <summary>
		/// Searches every cached connection, not only the current one, for a procedure whose
		/// Filename attribute equals fileName. Errors are swallowed and give null.
		/// </summary>
		internal XmlNode FindProcedureNode(string fileName)
		{
			XmlNode ret = null;

			try
			{
				if (StringHelper.HasValue(fileName))
				{
					// The path starts at the root element, so it spans every connection; a file
					// name holding a double quote makes the XPath invalid, and the catch then
					// returns null.
					string xpath = CacheElem.DB2Connections.ToString() + "/" + CacheElem.DATACONNECTION.ToString() + "/"
						+ ObjectType.PROCEDURE.ToString() + "S/" + ObjectType.PROCEDURE.ToString()
						+ "[@" + CacheElem.Filename.ToString() + "=\"" + fileName + "\"]";
					ret = CacheDocument.SelectSingleNode(xpath);
				}
			}
			catch
			{
			}

			return ret;
		}

		/// <summary>
		/// Reads the file named by the object's OptionsFile attribute and returns it wrapped by
		/// BuildDdlDocument with optionsXml and the current connection. Returns "" when the object,
		/// attribute or file contents are missing, and the file name itself when optionsXml does
		/// not parse.
		/// </summary>
		internal string LoadObjectDdl(ObjectType dbobject, string name1, string name2,
			ConnectionInfo connInfo, string optionsXml)
		{
			string ret = "";
			string fileName = null;
			string platform, column1, column2, quote1, quote2, xpath, contents;
			XmlNode connnode, objnode;
			XmlAttribute fileAttr;
			XmlDocument optionsDoc;

			if (connInfo.GetPlatformName() == DbPlatformName.DBMS_UNKNOWN)
			{
				connnode = CacheDocument.SelectSingleNode(currentConnectionPath);
				platform = null;
				if (connnode != null)
					platform = ConnectionNodeMapper.ReadPlatformName(connnode);
				if (platform != null)
					connInfo.SetPlatformName(this.ParsePlatformName(platform));
			}

			this.GetObjectNameColumns(dbobject, connInfo.GetPlatformName(), out column1, out column2);
			quote1 = "\"";
			quote2 = "\"";
			if (name1.IndexOf("\"") >= 0)
				quote1 = "'";
			if (name2.IndexOf("\"") >= 0)
				quote2 = "'";

			xpath = currentConnectionPath + "/" + dbobject.ToString() + "S/" + dbobject.ToString()
				+ "[" + column1 + "=" + quote1 + name1 + quote1
				+ " and " + column2 + "=" + quote2 + name2 + quote2 + "]";
			objnode = CacheDocument.SelectSingleNode(xpath);
			if (objnode == null)
				return ret;

			fileAttr = objnode.Attributes[CacheElem.OptionsFile.ToString()];
			if (fileAttr == null)
				return ret;

			fileName = fileAttr.Value;
			// A stale attribute is removed from the cache when its file is gone, so the next call
			// stops at the attribute check.
			if (!File.Exists(fileName))
			{
				objnode.Attributes.Remove(fileAttr);
				return "";
			}

			optionsDoc = null;
			contents = NameUtility.ReadFile(fileName);
			if (!XmlQueryHelper.TryParse(optionsXml, out optionsDoc))
				return fileName;

			if (StringHelper.HasValue(contents))
				ret = this.BuildDdlDocument(optionsXml, contents, dbobject);

			return ret;
		}

		/// <summary>
		/// Mode 0 returns the instances section, mode 1 the databases of instanceName; any other
		/// mode gives null.
		/// </summary>
		internal string GetCacheValueForMode(int mode, string instanceName)
		{
			string ret = null;

			if (mode == 0)
				ret = GetCacheNodeXml();
			else if (mode == 1)
				ret = GetDatabaseXml(instanceName);

			return ret;
		}

		/// <summary>
		/// Takes connection names from a copy of the cache holding only connection elements with
		/// their attributes; null when that copy is empty or absent.
		/// </summary>
		public ArrayList ListConnectionNodes()
		{
			string xml = BuildCacheXml();
			ArrayList nodes = null;

			if (xml != null && xml.Length != 0)
				nodes = ConnectionNodeMapper.ReadConnectionNames(xml);

			return nodes;
		}

		/// <summary>
		/// Exact, case-sensitive match on four type names only; any other text, null included,
		/// leaves NONE.
		/// </summary>
		public void ParseObjectType(string text, out ObjectType type)
		{
			type = ObjectType.NONE;

			if (string.Compare(text, ObjectType.TABLE.ToString()) == 0)
				type = ObjectType.TABLE;
			if (string.Compare(text, ObjectType.VIEW.ToString()) == 0)
				type = ObjectType.VIEW;
			if (string.Compare(text, ObjectType.PROCEDURE.ToString()) == 0)
				type = ObjectType.PROCEDURE;
			if (string.Compare(text, ObjectType.FUNCTION.ToString()) == 0)
				type = ObjectType.FUNCTION;
		}

		/// <summary>
		/// Case-insensitive match on six platform names, so "dbms_db2_zos" gives DBMS_DB2_ZOS;
		/// anything else gives DBMS_UNKNOWN, which callers treat as not yet known.
		/// </summary>
		public DbPlatformName ParsePlatformName(string text)
		{
			DbPlatformName platform = DbPlatformName.DBMS_UNKNOWN;

			if (string.Compare(text, DbPlatformName.DBMS_DB2_LUW.ToString(), true) == 0)
				platform = DbPlatformName.DBMS_DB2_LUW;
			if (string.Compare(text, DbPlatformName.DBMS_DB2_ZOS.ToString(), true) == 0)
				platform = DbPlatformName.DBMS_DB2_ZOS;
			if (string.Compare(text, DbPlatformName.DBMS_DB2_AS400.ToString(), true) == 0)
				platform = DbPlatformName.DBMS_DB2_AS400;
			if (string.Compare(text, DbPlatformName.DBMS_DB2_VSEVM.ToString(), true) == 0)
				platform = DbPlatformName.DBMS_DB2_VSEVM;
			if (string.Compare(text, DbPlatformName.DBMS_IDS.ToString(), true) == 0)
				platform = DbPlatformName.DBMS_IDS;
			if (string.Compare(text, DbPlatformName.DBMS_U2.ToString(), true) == 0)
				platform = DbPlatformName.DBMS_U2;

			return platform;
		}

		/// <summary>
		/// Maps a type and platform to the child element names holding the object's schema and
		/// name, used by the XPath predicates here and as StoreResult keys. Both stay null for
		/// other types such as SCHEMA, DATABASE or TABLESPACE, and for DBMS_UNKNOWN.
		/// </summary>
		public void GetObjectNameColumns(ObjectType type, DbPlatformName platform,
			out string schemaColumn, out string nameColumn)
		{
			schemaColumn = null;
			nameColumn = null;

			switch (platform)
			{
				case DbPlatformName.DBMS_DB2_LUW:
				case DbPlatformName.DBMS_DB2_AS400:
				case DbPlatformName.DBMS_DB2_VSEVM:
				case DbPlatformName.DBMS_IDS:
				case DbPlatformName.DBMS_U2:
					if (type == ObjectType.TABLE || type == ObjectType.VIEW)
					{
						schemaColumn = "TABSCHEMA";
						nameColumn = "TABNAME";
					}
					if (type == ObjectType.PROCEDURE)
					{
						schemaColumn = "PROCSCHEMA";
						nameColumn = "SPECIFICNAME";
					}
					if (type == ObjectType.FUNCTION)
					{
						schemaColumn = "FUNCSCHEMA";
						nameColumn = "SPECIFICNAME";
					}
					if (type == ObjectType.INDEX)
					{
						schemaColumn = "INDSCHEMA";
						nameColumn = "INDNAME";
					}
					if (type == ObjectType.TRIGGER)
					{
						schemaColumn = "TRIGSCHEMA";
						nameColumn = "TRIGNAME";
					}
					break;

				case DbPlatformName.DBMS_DB2_ZOS:
					if (type == ObjectType.TABLE || type == ObjectType.VIEW)
					{
						schemaColumn = "TABSCHEMA";
						nameColumn = "TABNAME";
					}
					if (type == ObjectType.PROCEDURE)
					{
						schemaColumn = "PROCSCHEMA";
						// z/OS procedures are keyed by PROCNAME instead of SPECIFICNAME; every
						// other pair matches the branch above.
						nameColumn = "PROCNAME";
					}
					if (type == ObjectType.FUNCTION)
					{
						schemaColumn = "FUNCSCHEMA";
						nameColumn = "SPECIFICNAME";
					}
					if (type == ObjectType.INDEX)
					{
						schemaColumn = "INDSCHEMA";
						nameColumn = "INDNAME";
					}
					if (type == ObjectType.TRIGGER)
					{
						schemaColumn = "TRIGSCHEMA";
						nameColumn = "TRIGNAME";
					}
					break;
			}
		}

		/// <summary>
		/// Returns the named connection's DB390OPTIONS block, which BuildConnectionNode adds only
		/// for z/OS; null otherwise.
		/// </summary>
		internal string GetConnectionOptionsXml(string name)
		{
			string ret = null;
			string tmpname, xpath;
			XmlNode node;

			tmpname = "\"";
			DbObjectSearch.ChooseQuoteChar(name, ref tmpname);
			xpath = connectionsPath + "[@DBCONNNAME=" + tmpname + name + tmpname + "]/" + Options390.DB390OPTIONS.ToString();
			node = CacheDocument.SelectSingleNode(xpath);
			if (node != null)
				ret = node.OuterXml;

			return ret;
		}

		/// <summary>
		/// Swaps the named connection's DB390OPTIONS element for the parsed optionsXml in place. It
		/// never adds one, so it returns false when the connection has none, when the XML does not
		/// parse, or on any exception.
		/// </summary>
		internal bool ReplaceConnectionOptions(string name, string optionsXml)
		{
			bool ret = false;
			XmlDocument optionsDoc;
			XmlNode oldNode, newNode;
			string tmpname, xpath;

			try
			{
				optionsDoc = new XmlDocument();
				if (XmlQueryHelper.TryParse(optionsXml, out optionsDoc))
				{
					tmpname = "\"";
					DbObjectSearch.ChooseQuoteChar(name, ref tmpname);
					xpath = connectionsPath + "[@DBCONNNAME=" + tmpname + name + tmpname + "]/" + Options390.DB390OPTIONS.ToString();
					oldNode = CacheDocument.SelectSingleNode(xpath);
					if (oldNode != null)
					{
						newNode = CacheDocument.ImportNode(optionsDoc.DocumentElement, true);
						if (newNode != null)
						{
							oldNode.ParentNode.ReplaceChild(newNode, oldNode);
							ret = true;
						}
					}
				}
			}
			catch (Exception)
			{
				ret = false;
			}

			return ret;
		}

		/// <summary>
		/// Importing into the same document makes a detached copy; with deep false the copy holds
		/// the connection's attributes but no child elements. null when the name is not cached.
		/// </summary>
		internal string ExportConnectionXml(string name, bool deep)
		{
			string ret = null;
			string tmpname, xpath;
			XmlNode dbconn, impnode;

			tmpname = "\"";
			DbObjectSearch.ChooseQuoteChar(name, ref tmpname);
			xpath = connectionsPath + "[@DBCONNNAME=" + tmpname + name + tmpname + "]";
			dbconn = CacheDocument.SelectSingleNode(xpath);
			if (dbconn != null)
			{
				impnode = CacheDocument.ImportNode(dbconn, deep);
				ret = impnode.OuterXml;
			}

			return ret;
		}

		/// <summary>
		/// Same lookup as SelectConnection but read-only: connInfo is null when not found, and the
		/// current connection is never changed.
		/// </summary>
		internal void FindConnectionNode(string name, out ConnectionInfo connInfo)
		{
			string tmpname, xpath;
			XmlNode dbconn;

			tmpname = "\"";
			DbObjectSearch.ChooseQuoteChar(name, ref tmpname);
			xpath = connectionsPath + "[@DBCONNNAME=" + tmpname + name + tmpname + "]";
			connInfo = null;
			dbconn = CacheDocument.SelectSingleNode(xpath);
			if (dbconn != null)
				connInfo = ConnectionNodeMapper.ReadConnection(dbconn);
		}

		/// <summary>
		/// Rewrites the cached connection's attributes from connInfo in place and returns a shallow
		/// copy, so the live cache changes even though only XML is returned; null when connInfo's
		/// name is not cached.
		/// </summary>
		internal string GetConnectionXml(ConnectionInfo connInfo)
		{
			string ret = null;
			string tmpname, xpath;
			XmlNode dbconn, impnode;

			tmpname = "\"";
			DbObjectSearch.ChooseQuoteChar(connInfo.GetName(), ref tmpname);
			xpath = connectionsPath + "[@DBCONNNAME=" + tmpname + connInfo.GetName() + tmpname + "]";
			dbconn = CacheDocument.SelectSingleNode(xpath);
			if (dbconn != null)
			{
				// All attributes are removed first, so only what FillNode writes remains.
				dbconn.Attributes.RemoveAll();
				ConnectionNodeMapper.FillNode(CacheDocument, connInfo, ref dbconn);
				impnode = CacheDocument.ImportNode(dbconn, false);
				ret = impnode.OuterXml;
			}

			return ret;
		}

		/// <summary>
		/// Same in-place rewrite as GetConnectionXml, but the node is found by name, and
		/// BackupCache runs afterwards.
		/// </summary>
		internal string ImportConnectionXml(string name, ConnectionInfo connInfo)
		{
			string ret = null;
			string tmpname, xpath;
			XmlNode dbconn, impnode;

			tmpname = "\"";
			DbObjectSearch.ChooseQuoteChar(name, ref tmpname);
			xpath = connectionsPath + "[@DBCONNNAME=" + tmpname + name + tmpname + "]";
			dbconn = CacheDocument.SelectSingleNode(xpath);
			if (dbconn != null)
			{
				dbconn.Attributes.RemoveAll();
				ConnectionNodeMapper.FillNode(CacheDocument, connInfo, ref dbconn);
				impnode = CacheDocument.ImportNode(dbconn, false);
				ret = impnode.OuterXml;
				// BackupCache writes BackupDocument, the copy taken at load time, so the backup
				// file does not contain this rewrite.
				BackupCache();
			}

			return ret;
		}

		/// <summary>
		/// Builds a standalone document with a fresh root and shallow copies of the connection
		/// elements, attributes only, for name listing; null when the helper finds nothing to wrap.
		/// </summary>
		internal string BuildCacheXml()
		{
			string xml;
			XmlDocument source, result;
			XmlElement root;
			XmlNode imported;
			XmlNodeList connections;

			xml = XmlQueryHelper.WrapSelectedNodes(CacheDocument, connectionsPath);
			if (xml == null)
				return null;

			source = new XmlDocument();
			source.LoadXml(xml);
			result = new XmlDocument();
			root = result.CreateElement(CacheElem.DB2Connections.ToString());
			result.AppendChild(root);
			imported = null;

			// Only DATACONNECTION children of the wrapper's root are copied.
			connections = source.DocumentElement.SelectNodes(CacheElem.DATACONNECTION.ToString());
			if (connections != null)
			{
				foreach (XmlNode connection in connections)
				{
					imported = result.ImportNode(connection, false);
					root.AppendChild(imported);
				}
			}

			return result.OuterXml;
		}

		/// <summary>
		/// One ConnectionInfo per readable connection node, unreadable ones skipped; null only when
		/// the helper returns no node list.
		/// </summary>
		internal ArrayList GetConnections()
		{
			XmlNodeList nodes;
			ArrayList connections;
			ConnectionInfo info;

			nodes = XmlQueryHelper.SelectNodes(CacheDocument, connectionsPath);
			connections = null;
			if (nodes == null)
				return connections;

			connections = new ArrayList();
			foreach (XmlNode node in nodes)
			{
				info = ConnectionNodeMapper.ReadConnection(node);
				if (info != null)
					connections.Add(info);
			}

			return connections;
		}

		/// <summary>
		/// Like GetConnections, but each entry passes through IdentifierParser.NormalizeAlias. When
		/// that reports text, the cached node is rewritten from the normalized info through
		/// ImportConnectionXml, which also runs BackupCache, and the text is appended to names with
		/// no separator.
		/// </summary>
		internal ArrayList GetConnectionsWithNames(out string names)
		{
			XmlNodeList nodes;
			ArrayList connections;

			names = null;
			nodes = XmlQueryHelper.SelectNodes(CacheDocument, connectionsPath);
			connections = null;
			if (nodes == null)
				return connections;

			connections = new ArrayList();
			foreach (XmlNode node in nodes)
			{
				string parsedNames = null;
				ConnectionInfo info = ConnectionNodeMapper.ReadConnection(node);
				IdentifierParser.NormalizeAlias(ref info, ref parsedNames);
				if (info != null)
				{
					connections.Add(info);
					if (StringHelper.HasValue(parsedNames))
					{
						this.ImportConnectionXml(info.GetName(), info);
						names = names + parsedNames;
					}
				}
			}

			return connections;
		}

		/// <summary>
		/// BuildConnectionNode attaches a new connection element to the live cache, so each call
		/// adds another connection; its attributes are filled from connInfo and a shallow copy is
		/// returned.
		/// </summary>
		internal string ExportObjectXml(ConnectionInfo connInfo, ObjectSet dbcol)
		{
			XmlNode root = this.BuildConnectionNode(dbcol, connInfo);
			ConnectionNodeMapper.FillNode(CacheDocument, connInfo, ref root);
			XmlNode impnode = CacheDocument.ImportNode(root, false);
			return impnode.OuterXml;
		}

		/// <summary>
		/// Deletes the named connection and then the server-files folder of the last selected
		/// connection. Nothing is deleted when name is not found.
		/// </summary>
		internal void RemoveConnection(string name)
		{
			string tmpname, xpath;
			XmlNode dbconn;

			tmpname = "\"";
			DbObjectSearch.ChooseQuoteChar(name, ref tmpname);
			xpath = connectionsPath + "[@DBCONNNAME=" + tmpname + name + tmpname + "]";
			dbconn = CacheDocument.SelectSingleNode(xpath);
			if (dbconn == null)
				return;

			dbconn.ParentNode.RemoveChild(dbconn);
			ClearServerFiles();
		}

		/// <summary>
		/// Deletes the server-files folder of the selected connection with its contents; failures
		/// are ignored, so a partly deleted folder can remain. serverFilesPath keeps its value.
		/// </summary>
		internal void ClearServerFiles()
		{
			try
			{
				if (serverFilesPath != null && Directory.Exists(serverFilesPath))
				{
					foreach (string file in Directory.GetFiles(serverFilesPath))
						File.Delete(file);

					foreach (string dir in Directory.GetDirectories(serverFilesPath))
					{
						foreach (string file in Directory.GetFiles(dir))
							File.Delete(file);
					}

					// The recursive delete also removes anything deeper than the one level emptied
					// above.
					Directory.Delete(serverFilesPath, true);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Sets the alias attribute of the named connection; the node must already carry that
		/// attribute, since the indexer does not create it. Nothing happens when the name is not
		/// cached.
		/// </summary>
		internal void SetConnectionAttribute(string name, string value)
		{
			string tmpname, xpath;
			XmlNode dbconn;

			tmpname = "\"";
			DbObjectSearch.ChooseQuoteChar(name, ref tmpname);
			xpath = connectionsPath + "[@DBCONNNAME=" + tmpname + name + tmpname + "]";
			dbconn = CacheDocument.SelectSingleNode(xpath);
			if (dbconn != null)
				dbconn.Attributes[CacheElem.DBAliasAttr.ToString()].Value = value;
		}

		/// <summary>
		/// connection serves only to learn the platform; the node removed always lies under the
		/// current connection. DATABASE empties every object set of the current connection and
		/// deletes its server files; other types remove the single entry matching schema and name,
		/// and then the connection must be cached because connInfo is dereferenced.
		/// </summary>
		internal void RemoveObject(string schema, string name, ObjectType type, string connection)
		{
			ConnectionInfo connInfo = null;
			string xpath, platform, column1, column2, quote1, quote2;
			XmlNode connnode, objnode;

			this.FindConnectionNode(connection, out connInfo);

			if (type == ObjectType.DATABASE)
			{
				ObjectType[] resetTypes = new ObjectType[] { ObjectType.TABLE, ObjectType.VIEW, ObjectType.PROCEDURE,
					ObjectType.FUNCTION, ObjectType.SCHEMA, ObjectType.TABLESPACE };

				foreach (ObjectType resetType in resetTypes)
				{
					xpath = currentConnectionPath + "/" + resetType.ToString() + "S";
					XmlNode setNode = CacheDocument.SelectSingleNode(xpath);
					if (setNode == null)
						continue;

					// The option-set node is copied before RemoveAll, which drops all children and
					// attributes, and put back: TABLES with an option set and three TABLE entries
					// ends with only the option set.
					XmlNode optionsNode = CacheDocument.SelectSingleNode(xpath + "/" + CacheElem.DBConnElem.ToString());
					XmlNode copy = null;
					if (optionsNode != null)
						copy = CacheDocument.ImportNode(optionsNode, true);
					setNode.RemoveAll();
					if (copy != null)
						setNode.AppendChild(copy);
				}

				ClearServerFiles();
				return;
			}

			column1 = null;
			column2 = null;
			if (connInfo.GetPlatformName() == DbPlatformName.DBMS_UNKNOWN)
			{
				connnode = CacheDocument.SelectSingleNode(currentConnectionPath);
				platform = null;
				if (connnode != null)
					platform = ConnectionNodeMapper.ReadPlatformName(connnode);
				if (platform != null && platform.Length != 0)
					connInfo.SetPlatformName(this.ParsePlatformName(platform));
			}

			this.GetObjectNameColumns(type, connInfo.GetPlatformName(), out column1, out column2);
			quote1 = "\"";
			quote2 = "\"";
			if (schema.IndexOf("\"") >= 0)
				quote1 = "'";
			if (name.IndexOf("\"") >= 0)
				quote2 = "'";

			xpath = currentConnectionPath + "/" + type.ToString() + "S/" + type.ToString()
				+ "[" + column1 + "=" + quote1 + schema + quote1
				+ " and " + column2 + "=" + quote2 + name + quote2 + " ]";
			objnode = CacheDocument.SelectSingleNode(xpath);
			if (objnode == null)
				return;

			objnode.ParentNode.RemoveChild(objnode);
		}

		/// <summary>
		/// Removes an entry nested under a parent entry of the current connection. For a LUW INDEX
		/// under TABLE S.T the path is &lt;current&gt;/TABLES/TABLE[TABSCHEMA="S" and
		/// TABNAME="T"]/INDEXS/INDEX[INDSCHEMA=... and INDNAME=...], the set name being the type
		/// name plus S as written.
		/// </summary>
		internal void RemoveRelatedObject(string schema, string name, ObjectType childType, ObjectType parentType,
			ConnectionInfo connInfo, string parentSchema, string parentName)
		{
			string childColumn1 = null, childColumn2 = null, parentColumn1 = null, parentColumn2 = null;
			string platform, quote1, quote2, quote3, quote4, xpath;
			XmlNode connnode, objnode;

			if (connInfo.GetPlatformName() == DbPlatformName.DBMS_UNKNOWN)
			{
				connnode = CacheDocument.SelectSingleNode(currentConnectionPath);
				platform = null;
				if (connnode != null)
					platform = ConnectionNodeMapper.ReadPlatformName(connnode);
				if (platform != null && platform.Length != 0)
					connInfo.SetPlatformName(this.ParsePlatformName(platform));
			}

			this.GetObjectNameColumns(parentType, connInfo.GetPlatformName(), out parentColumn1, out parentColumn2);
			this.GetObjectNameColumns(childType, connInfo.GetPlatformName(), out childColumn1, out childColumn2);
			quote1 = "\"";
			quote2 = "\"";
			quote3 = "\"";
			quote4 = "\"";
			if (schema.IndexOf("\"") >= 0)
				quote1 = "'";
			if (name.IndexOf("\"") >= 0)
				quote2 = "'";
			if (parentSchema.IndexOf("\"") >= 0)
				quote3 = "'";
			if (parentName.IndexOf("\"") >= 0)
				quote4 = "'";

			xpath = currentConnectionPath + "/" + parentType.ToString() + "S/" + parentType.ToString()
				+ "[" + parentColumn1 + "=" + quote3 + parentSchema + quote3
				+ " and " + parentColumn2 + "=" + quote4 + parentName + quote4 + "]/"
				+ childType.ToString() + "S/" + childType.ToString()
				+ "[" + childColumn1 + "=" + quote1 + schema + quote1
				+ " and " + childColumn2 + "=" + quote2 + name + quote2 + " ]";
			objnode = CacheDocument.SelectSingleNode(xpath);
			if (objnode == null)
				return;

			objnode.ParentNode.RemoveChild(objnode);
		}

		/// <summary>
		/// DATABASE and SCHEMA read the option-set node directly under the connection; other types
		/// read the one inside their &lt;TYPE&gt;S set. A new empty ObjectSet comes back when the
		/// node is missing.
		/// </summary>
		internal ObjectSet LoadObjectSet(ObjectType dbtype)
		{
			string xpath = null;
			XmlNode dbnode = null;
			ObjectSet ret;

			if (dbtype == ObjectType.DATABASE || dbtype == ObjectType.SCHEMA)
				xpath = currentConnectionPath + "/" + CacheElem.DBConnElem.ToString();
			else
				xpath = currentConnectionPath + "/" + dbtype.ToString() + "S/" + CacheElem.DBConnElem.ToString();

			dbnode = CacheDocument.SelectSingleNode(xpath);
			ret = new ObjectSet();
			if (dbnode != null)
				ret = ConnectionNodeMapper.ReadObjectSet(dbnode);

			return ret;
		}

		/// <summary>
		/// Replaces the option-set node at the same position with one built from dbcol; when no
		/// node exists nothing changes, so this never creates a set.
		/// </summary>
		internal void ReplaceObjectSet(ObjectType dbtype, ObjectSet dbcol)
		{
			string xpath = null;
			XmlNode dbnode = null;

			if (dbtype == ObjectType.DATABASE || dbtype == ObjectType.SCHEMA)
				xpath = currentConnectionPath + "/" + CacheElem.DBConnElem.ToString();
			else
				xpath = currentConnectionPath + "/" + dbtype.ToString() + "S/" + CacheElem.DBConnElem.ToString();

			dbnode = CacheDocument.SelectSingleNode(xpath);
			if (dbnode == null)
				return;

			XmlNode newnode = null;
			CreateObjectSetNode(dbcol, ref newnode);
			dbnode.ParentNode.ReplaceChild(newnode, dbnode);
		}

		/// <summary>
		/// Creates &lt;application data&gt;\IBM\vsnet2005 one level at a time; with writeBackToFile
		/// also server_files and a subfolder for connectionName when a connection is selected.
		/// Returns false only when the application data location is empty; CreateDirectory failures
		/// reach the caller.
		/// </summary>
		internal bool EnsureCacheDirectories(bool writeBackToFile)
		{
			String dirVal;

			dirVal = FileUtil.getAppDataLocation();
			if (dirVal == null || dirVal.Length == 0)
			{
				return false;
			}
			if (!Directory.Exists(dirVal))
				Directory.CreateDirectory(dirVal);

			dirVal += @"\" + "IBM";
			if (!Directory.Exists(dirVal))
				Directory.CreateDirectory(dirVal);

			dirVal += @"\" + "vsnet2005";
			if (!Directory.Exists(dirVal))
				Directory.CreateDirectory(dirVal);

			if (!writeBackToFile)
				return true;

			dirVal += @"\" + "server_files";
			if (!Directory.Exists(dirVal))
				Directory.CreateDirectory(dirVal);

			if (!StringHelper.HasValue(this.connectionName))
				return true;

			string encodedString = this.connectionName;
			// The file-friendly form is used, the same one SelectConnection uses for its folder
			// name.
			FileUtil.fixNameToFileFriendly(ref encodedString);

			dirVal = dirVal + @"\" + encodedString;
			if (!Directory.Exists(dirVal))
				Directory.CreateDirectory(dirVal);

			return true;
		}

		/// <summary>
		/// The same selector SelectConnection builds for a name; BuildConnectionPath returns an
		/// identical string.
		/// </summary>
		internal string BuildConnectionSelector(string name)
		{
			string tmpname = "\"";
			DbObjectSearch.ChooseQuoteChar(name, ref tmpname);
			return connectionsPath + "[@DBCONNNAME=" + tmpname + name + tmpname + "]";
		}

		/// <summary>
		/// xpath is expected from BuildConnectionPath; platform and version are passed as their
		/// ToString text, and nothing happens when the connection is not found.
		/// </summary>
		internal void SetConnectionPlatform(string xpath, DbPlatformName platform, DbPlatformVersion version)
		{
			XmlNode dbconn = CacheDocument.SelectSingleNode(xpath);
			if (dbconn == null)
				return;

			ConnectionNodeMapper.FillPlatform(CacheDocument, platform.ToString(), version.ToString(), ref dbconn);
		}

		internal string BuildConnectionPath(string name)
		{
			string tmpname = "\"";
			DbObjectSearch.ChooseQuoteChar(name, ref tmpname);
			return connectionsPath + "[@DBCONNNAME=" + tmpname + name + tmpname + "]";
		}

		/// <summary>
		/// Appends DDLCONTENTS holding ddl, DDL_OBJECTTYPE holding the type name, and a shallow
		/// copy of the current connection to the root of optionsXml. When optionsXml does not parse
		/// it is returned unchanged; a parsed document without a root gives null.
		/// </summary>
		public string BuildDdlDocument(string optionsXml, string ddl, ObjectType type)
		{
			string ret = optionsXml;
			XmlDocument ddlDoc = new XmlDocument();
			XmlElement elem;
			XmlNode dbconn, impnode;
			string tmpname, xpath;

			if (!XmlQueryHelper.TryParse(optionsXml, out ddlDoc))
				return ret;

			if (ddlDoc.DocumentElement == null)
				return null;

			elem = ddlDoc.CreateElement("DDLCONTENTS");
			elem.InnerText = ddl;
			ddlDoc.DocumentElement.AppendChild(elem);

			elem = ddlDoc.CreateElement("DDL_OBJECTTYPE");
			elem.InnerText = type.ToString();
			ddlDoc.DocumentElement.AppendChild(elem);

			tmpname = "\"";
			// The connection comes from connectionName, the last selected one, not from a
			// parameter.
			DbObjectSearch.ChooseQuoteChar(this.connectionName, ref tmpname);
			xpath = connectionsPath + "[@DBCONNNAME=" + tmpname + this.connectionName + tmpname + "]";
			dbconn = CacheDocument.SelectSingleNode(xpath);
			if (dbconn != null)
			{
				impnode = ddlDoc.ImportNode(dbconn, false);
				if (impnode != null)
					ddlDoc.DocumentElement.AppendChild(impnode);
			}

			ret = ddlDoc.OuterXml;
			return ret;
		}

		/// <summary>
		/// elem must belong to CacheDocument, because the attribute is created by it and
		/// XmlAttributeCollection.Append rejects attributes from another document.
		/// </summary>
		public XmlElement AddTimestampAttribute(XmlElement elem)
		{
			XmlAttribute attr = CacheDocument.CreateAttribute(CacheElem.TimeStamp.ToString());
			attr.Value = IdGenerator.TimeStamp();
			elem.Attributes.Append(attr);
			return elem;
		}

		/// <summary>
		/// copy gets a freshly built header and root, so source's root attributes are not carried
		/// over, then deep copies of every child of source's root; when source has no root, copy
		/// holds only the header.
		/// </summary>
		internal void CloneDocument(XmlDocument source, out XmlDocument copy)
		{
			copy = new XmlDocument();
			this.BuildDocumentHeader(ref copy);

			if (source.DocumentElement == null)
				return;

			foreach (XmlNode conn in source.DocumentElement.ChildNodes)
			{
				XmlNode impnode = copy.ImportNode(conn, true);
				copy.DocumentElement.AppendChild(impnode);
			}
		}

		/// <summary>
		/// Writes a copy of BackupDocument, passwords taken out, to userCacheBackup.xml and the
		/// passwords to passwordsBackup.txt in the default cache folder. Returns true only when
		/// passwords were found and written; a backup without passwords is saved but returns false.
		/// </summary>
		internal bool BackupCache()
		{
			bool ret = false;
			string backupFile, passwords, passwordFile;
			XmlDocument backupDoc;

			try
			{
				backupFile = FileUtil.getDefaultCacheLocation(false);
				if (StringHelper.HasValue(backupFile))
					backupFile += "\\userCacheBackup.xml";

				if (StringHelper.HasValue(backupFile) && BackupDocument != null && BackupDocument.OuterXml != null)
				{
					passwords = null;
					backupDoc = null;
					// The clone is stripped, so BackupDocument itself keeps its passwords.
					this.CloneDocument(BackupDocument, out backupDoc);
					ConnectionNodeMapper.TakePasswords(ref backupDoc, out passwords);
					backupDoc.Save(backupFile);

					if (passwords != null && passwords.Length != 0)
					{
						passwordFile = FileUtil.getDefaultCacheLocation(false) + "\\passwordsBackup.txt";
						ret = PasswordStore.Write(passwordFile, passwords);
					}
				}
			}
			catch
			{
				ret = false;
			}

			return ret;
		}

		/// <summary>
		/// Saves the cache only when the base folders exist, a cache path is known and the document
		/// has content. Returns true only when passwords were present and written; user options are
		/// saved even when the cache is not.
		/// </summary>
		internal bool SaveCache()
		{
			bool ret = false;
			string val, passwordFile, optionsFile;

			if (this.EnsureCacheDirectories(false)
				&& cacheFilePath != null && cacheFilePath.Length != 0
				&& CacheDocument != null && CacheDocument.OuterXml != null && CacheDocument.OuterXml.Length != 0)
			{
				val = null;
				// The passwords are taken out of CacheDocument for the file and put back once it
				// is written, so the in-memory cache keeps them.
				ConnectionNodeMapper.TakePasswords(ref CacheDocument, out val);
				CacheDocument.Save(cacheFilePath);

				if (val != null && val.Length != 0)
				{
					ConnectionNodeMapper.RestorePasswords(val, ref CacheDocument);
					passwordFile = FileUtil.getDefaultCacheLocation(false) + "\\passwords.txt";
					ret = PasswordStore.Write(passwordFile, val);
				}
			}

			if (UserSettingsStore.GetOptions() != null)
			{
				optionsFile = FileUtil.getDefaultCacheLocation(false) + "\\userOptions.xml";
				UserSettingsStore.GetOptions().Save(optionsFile);
			}

			return ret;
		}

		/// <summary>
		/// Returns the instances section under the root: "" when it is absent, null when no cache
		/// exists or when an exception occurs, which is shown in a message box.
		/// </summary>
		public static string GetCacheNodeXml()
		{
			string ret = null;
			string xpath = null;
			XmlDocument parent;
			XmlNode retNode;

			try
			{
				parent = CacheDocument;
				if (CacheDocument == null)
					return null;

				xpath = "/" + CacheElem.DB2Connections.ToString() + "/" + CacheElem.DBInstances.ToString();
				retNode = parent.SelectSingleNode(xpath);
				if (retNode == null)
					return "";

				ret = retNode.OuterXml;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
			}

			return ret;
		}

		/// <summary>
		/// Replaces the cache's instances section with one built from the enumerated instances,
		/// marks it with CacheStatus Yes and a timestamp, and returns its XML. Null comes back for
		/// no cache, no instances, empty data, unparsable XML or any exception, which is shown in a
		/// message box.
		/// </summary>
		public static string BuildInstanceCache(List<DB2Enumerator.DB2EnumInstance> instances)
		{
			string ret = null;
			string xpath = null;
			XmlDocument parent, instanceDoc;
			DataSet instanceData;
			XmlNode imported, cachenode, parentnode;
			XmlAttribute attr;

			try
			{
				parent = CacheDocument;
				instanceData = null;
				if (CacheDocument == null || instances == null || instances.Count == 0)
					return ret;

				instanceData = IdGenerator.InstanceList(instances);
				if (instanceData == null || instanceData.Tables.Count == 0)
					return ret;

				instanceDoc = new XmlDocument();
				if (!XmlQueryHelper.TryParse(instanceData.GetXml(), out instanceDoc))
					return ret;

				if (instanceDoc.DocumentElement == null)
					return null;

				// Imported into the cache document so it can be inserted there.
				imported = parent.ImportNode(instanceDoc.DocumentElement, true);
				if (imported == null)
					return ret;

				xpath = "/" + CacheElem.DB2Connections.ToString() + "/" + CacheElem.DBInstances.ToString();
				cachenode = parent.SelectSingleNode(xpath);
				if (cachenode != null)
				{
					// The old section is removed and the new copy appended at the end of the same
					// parent, so it moves after the connections.
					parentnode = cachenode.ParentNode;
					parentnode.RemoveChild(cachenode);
					parentnode.AppendChild(imported.Clone());
				}
				else
				{
					xpath = "/" + CacheElem.DB2Connections.ToString();
					cachenode = parent.SelectSingleNode(xpath);
					cachenode.AppendChild(imported);
				}

				xpath = "/" + CacheElem.DB2Connections.ToString() + "/" + CacheElem.DBInstances.ToString();
				// Re-selected by name, so it is found only when the DataSet's root element carries
				// the instances-section name; otherwise setting the attributes throws and the
				// message box shows it.
				cachenode = parent.SelectSingleNode(xpath);
				attr = parent.CreateAttribute(CacheElem.CacheStatus.ToString());
				attr.Value = CacheElem.Yes.ToString();
				cachenode.Attributes.Append(attr);
				attr = parent.CreateAttribute(CacheElem.TimeStamp.ToString());
				attr.Value = IdGenerator.TimeStamp();
				cachenode.Attributes.Append(attr);
				ret = cachenode.OuterXml;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
			}

			return ret;
		}

		/// <summary>
		/// Returns the databases element of the instance whose InstName child equals instanceName
		/// exactly, quoted with apostrophes; null when the instance or its databases are not
		/// cached.
		/// </summary>
		public static string GetDatabaseXml(string instanceName)
		{
			string ret = null;
			string xpath = null;
			XmlDocument parent;
			XmlNode instnode, dbnode;

			try
			{
				parent = CacheDocument;
				if (CacheDocument == null)
					return null;

				xpath = "/" + CacheElem.DB2Connections.ToString() + "/" + CacheElem.DBInstances.ToString()
					+ "/" + CacheElem.DBInst.ToString() + "[" + CacheElem.InstName.ToString() + "='" + instanceName + "']";
				instnode = parent.SelectSingleNode(xpath);
				if (instnode == null)
					return ret;

				dbnode = parent.SelectSingleNode(xpath + "/" + CacheElem.DBDatabases.ToString());
				if (dbnode == null)
					return ret;

				ret = dbnode.OuterXml;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
			}

			return ret;
		}

		/// <summary>
		/// Stores the enumerated databases under the named instance, creating the instances section
		/// and instance element as needed, stamps the databases element with a timestamp and
		/// returns its XML. Null comes back for a missing cache, empty name or list, or any
		/// exception.
		/// </summary>
		public static string BuildDatabaseCache(string instanceName, List<DB2Enumerator.DB2EnumDatabase> databases)
		{
			string ret = null;
			string instPath = null, dbPath = null, rootPath = null;
			XmlAttribute attr = null;
			XmlElement elem = null, nameElem;
			XmlDocument parent, dbDoc;
			DataSet dbData;
			XmlNode imported, node, parentnode;

			try
			{
				parent = CacheDocument;
				if (CacheDocument == null)
					return null;

				dbData = null;
				if (!StringHelper.HasValue(instanceName))
					return null;

				if (databases == null || databases.Count == 0)
					return ret;

				dbData = IdGenerator.DatabaseList(databases);
				dbDoc = new XmlDocument();
				if (!XmlQueryHelper.TryParse(dbData.GetXml(), out dbDoc))
					return ret;

				if (dbDoc.DocumentElement == null)
					return null;

				imported = parent.ImportNode(dbDoc.DocumentElement, true);
				if (imported == null)
					return ret;

				rootPath = "/" + CacheElem.DB2Connections.ToString();
				instPath = "/" + CacheElem.DB2Connections.ToString() + "/" + CacheElem.DBInstances.ToString()
					+ "/" + CacheElem.DBInst.ToString() + "[" + CacheElem.InstName.ToString() + "='" + instanceName + "']";
				dbPath = instPath + "/" + CacheElem.DBDatabases.ToString();

				// Cached databases are replaced, the new copy appended last in the instance; a
				// cached instance without databases gets them appended; an unknown instance gets a
				// new element with InstName and the databases, under an instances section created
				// if absent.
				node = parent.SelectSingleNode(dbPath);
				if (node != null)
				{
					if (node.ParentNode != null)
					{
						parentnode = node.ParentNode;
						parentnode.RemoveChild(node);
						parentnode.AppendChild(imported.Clone());
					}
				}
				else
				{
					node = parent.SelectSingleNode(instPath);
					if (node != null)
					{
						node.AppendChild(imported);
					}
					else
					{
						node = parent.SelectSingleNode(rootPath + "/" + CacheElem.DBInstances.ToString());
						if (node == null)
						{
							node = parent.SelectSingleNode(rootPath);
							elem = parent.CreateElement(CacheElem.DBInstances.ToString());
							attr = parent.CreateAttribute(CacheElem.CacheStatus.ToString());
							attr.InnerText = CacheElem.Yes.ToString();
							elem.Attributes.Append(attr);
							node.AppendChild(elem);
						}

						node = parent.SelectSingleNode(rootPath + "/" + CacheElem.DBInstances.ToString());
						elem = parent.CreateElement(CacheElem.DBInst.ToString());
						nameElem = parent.CreateElement(CacheElem.InstName.ToString());
						nameElem.InnerText = instanceName;
						elem.AppendChild(nameElem);
						elem.AppendChild(imported);
						node.AppendChild(elem);
					}
				}

				// Re-selected by path, so it is found only when the DataSet's root element carries
				// the databases-element name; otherwise null is returned.
				node = parent.SelectSingleNode(dbPath);
				if (node == null)
					return ret;

				attr = parent.CreateAttribute(CacheElem.TimeStamp.ToString());
				attr.Value = IdGenerator.TimeStamp();
				node.Attributes.Append(attr);
				ret = node.OuterXml;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
			}

			return ret;
		}

		/// <summary>
		/// Splits qualifiedName: one part searches that name across the chosen connections, two
		/// parts search by schema and name, and any other count returns false. results is never
		/// null.
		/// </summary>
		public bool FindDbObjects(string qualifiedName, string connection, DbObjectType[] types, out ArrayList results)
		{
			bool ret = false;
			ArrayList connections, parts;

			results = new ArrayList();
			if (!StringHelper.HasValue(qualifiedName))
				return ret;

			connections = ListConnectionNodes();
			if (connections == null || connections.Count == 0)
				return ret;

			// A given connection narrows the search only when it is a cached connection name; an
			// unknown one leaves all connections in the search.
			if (StringHelper.HasValue(connection) && connections.Contains(connection))
			{
				connections = new ArrayList();
				connections.Add(connection);
			}

			parts = NameUtility.SplitName(qualifiedName);
			if (parts == null)
				return ret;

			switch (parts.Count)
			{
				case 1:
					if (StringHelper.HasValue((string)parts[0]))
						ret = DbObjectSearch.CollectObjectsForConnections((string)parts[0], types, connections, ref results);
					break;
				case 2:
					if (StringHelper.HasValue((string)parts[0]) && StringHelper.HasValue((string)parts[1]))
						ret = DbObjectSearch.CollectTypedObjects((string)parts[0], (string)parts[1], types, connections, ref results);
					break;
			}

			if (ret)
				results.Sort(new PropertyComparer("getName", "DSC"));

			return ret;
		}

		/// <summary>
		/// Same flow as FindDbObjects; a one-part name is searched with a null schema.
		/// </summary>
		public bool FindRoutines(string qualifiedName, string connection, RoutineType[] types, out ArrayList results)
		{
			bool ret = false;
			ArrayList connections, parts;

			results = new ArrayList();
			if (!StringHelper.HasValue(qualifiedName))
				return ret;

			connections = ListConnectionNodes();
			if (connections == null || connections.Count == 0)
				return ret;

			if (StringHelper.HasValue(connection) && connections.Contains(connection))
			{
				connections = new ArrayList();
				connections.Add(connection);
			}

			parts = NameUtility.SplitName(qualifiedName);
			if (parts == null)
				return ret;

			switch (parts.Count)
			{
				case 1:
					if (StringHelper.HasValue((string)parts[0]))
						ret = DbObjectSearch.CollectRoutinesForConnections(null, (string)parts[0], types, connections, ref results);
					break;
				case 2:
					if (StringHelper.HasValue((string)parts[0]) && StringHelper.HasValue((string)parts[1]))
						ret = DbObjectSearch.CollectRoutinesForConnections((string)parts[0], (string)parts[1], types, connections, ref results);
					break;
			}

			if (ret)
				results.Sort(new PropertyComparer("getName", "DSC"));

			return ret;
		}

		/// <summary>
		/// Needs two or three parts; with three, all must be non-empty but only the first two are
		/// passed to the search. A one-part name returns false.
		/// </summary>
		public bool FindObjectsBySchema(string qualifiedName, string connection, DbObjectType[] types, out ArrayList results)
		{
			bool ret = false;
			ArrayList connections, parts;

			results = new ArrayList();
			if (!StringHelper.HasValue(qualifiedName))
				return ret;

			connections = ListConnectionNodes();
			if (connections == null || connections.Count == 0)
				return ret;

			if (StringHelper.HasValue(connection) && connections.Contains(connection))
			{
				connections = new ArrayList();
				connections.Add(connection);
			}

			parts = NameUtility.SplitName(qualifiedName);
			if (parts == null)
				return ret;

			switch (parts.Count)
			{
				case 2:
					if (StringHelper.HasValue((string)parts[0]) && StringHelper.HasValue((string)parts[1]))
					{
						bool hasColumns = false;
						foreach (DbObjectType type in types)
						{
							if (type == DbObjectType.COLUMN)
							{
								hasColumns = true;
								break;
							}
						}

						if (hasColumns)
							ret = DbObjectSearch.CollectObjectsForNames((string)parts[0], (string)parts[1], types, connections, ref results);
						else
							ret = DbObjectSearch.CollectObjectsForNames((string)parts[0], (string)parts[1], types, connections, ref results);
					}
					break;
				case 3:
					if (StringHelper.HasValue((string)parts[0]) && StringHelper.HasValue((string)parts[1]) && StringHelper.HasValue((string)parts[2]))
						ret = DbObjectSearch.CollectObjectsForNames((string)parts[0], (string)parts[1], types, connections, ref results);
					break;
			}

			if (ret)
				results.Sort(new PropertyComparer("getName", "DSC"));

			return ret;
		}

		/// <summary>
		/// Both names go through NameUtility.NormalizeName before the search. The call stops when either name
		/// comes back empty.
		/// </summary>
		public bool FindObjectsAcrossSchemas(string schema, string name, string connection, DbObjectType[] types, out ArrayList results)
		{
			bool ret = false;
			ArrayList connections;

			results = new ArrayList();
			if (!StringHelper.HasValue(schema) || !StringHelper.HasValue(name))
				return ret;

			schema = NameUtility.NormalizeName(schema);
			name = NameUtility.NormalizeName(name);
			if (!StringHelper.HasValue(schema) || !StringHelper.HasValue(name))
				return ret;

			connections = ListConnectionNodes();
			if (connections == null || connections.Count == 0)
				return ret;

			if (StringHelper.HasValue(connection) && connections.Contains(connection))
			{
				connections = new ArrayList();
				connections.Add(connection);
			}

			results = new ArrayList();
			ret = DbObjectSearch.CollectObjectsForNames(schema, name, types, connections, ref results);
			if (ret)
				results.Sort(new PropertyComparer("getName", "DSC"));

			return ret;
		}

		/// <summary>
		/// Puts the rows of a task result under the task's connection: each table is named after its
		/// object type and each row replaces the cached entry with the same schema and name. COLUMN
		/// rows replace the COLUMNS of their object. A set result (no name, or related objects under
		/// their parent) leaves its set holding just its rows. ServerName of the result carries the
		/// stored XML: the object element for a named task, otherwise the whole set element; for the
		/// DDL utility it carries the DDL document. A routine's source is also written to its file.
		/// </summary>
		internal ObjectEventArgs StoreResult(DbTask task, DataSet ds)
		{
			string schemaColumn, nameColumn;
			XmlNode conn, parent, owner, node, stored = null;
			ArrayList cleared = new ArrayList(), stale = new ArrayList();
			CacheTask cacheTask = task as CacheTask;
			DdlUtilityTask utilityTask = task as DdlUtilityTask;
			// A task with no name, or one asking for related objects, stores a whole set; a named
			// task without a related type stores one object.
			bool isSet = !StringHelper.HasValue(task.Name) || task.RelatedType != ObjectType.NONE;

			// Cache tasks touch no connection; they read the instances or databases section, with
			// Key as the instance name.
			if (cacheTask != null)
				return new ObjectEventArgs(GetCacheValueForMode(cacheTask.Mode, cacheTask.Key), null, cacheTask.Key,
					ObjectType.NONE, null, DbPlatformName.DBMS_UNKNOWN);

			// null when the task has no connection or its connection is not cached.
			conn = task.Connection == null ? null : CacheDocument.SelectSingleNode(BuildConnectionPath(task.Connection.GetName()));
			if (conn == null)
				return null;

			DbPlatformName platform = task.Connection.GetPlatformName();
			this.GetObjectNameColumns(task.Type, platform, out schemaColumn, out nameColumn);
			parent = conn;
			// For related objects the parent is the task's own object entry. With no rows in the
			// first table only an existing entry is looked up, so no empty entry is created; a
			// missing parent returns null.
			if (task.RelatedType != ObjectType.NONE)
			{
				string[] parentKeys = new string[] { schemaColumn, nameColumn };
				string[] parentValues = new string[] { task.Schema, task.Name };
				parent = ds.Tables[0].Rows.Count == 0 ? FindEntry(conn, task.Type.ToString(), parentKeys, parentValues)
					: FindOrAddEntry(conn, task.Type.ToString(), parentKeys, parentValues, null);
				if (parent == null)
					return null;
			}

			foreach (DataTable table in ds.Tables)
			{
				// COLUMN rows are keyed by COLNAME; other tables use ObjectKeys.
				string[] keys = new string[] { "COLNAME" };
				if (table.TableName != CacheElem.COLUMN)
					keys = ObjectKeys(table, platform);
				XmlNode set = parent.SelectSingleNode(table.TableName + "S");
				// In set mode every existing entry of this type is marked stale; matched rows
				// unmark theirs. A cached TABLES holding A, B, C and rows B, C, D ends with B, C
				// updated, D added and A removed.
				if (isSet && set != null)
					foreach (XmlNode entry in set.SelectNodes(table.TableName))
						stale.Add(entry);

				foreach (DataRow row in table.Rows)
				{
					owner = parent;
					if (table.TableName == CacheElem.COLUMN)
					{
						// COLUMN rows attach to the task-type object named by the row's TABSCHEMA
						// and TABNAME, created if missing, and that owner's old COLUMNS element is
						// removed once, at its first row, so its columns are fully replaced.
						owner = FindOrAddEntry(conn, task.Type.ToString(), new string[] { schemaColumn, nameColumn },
							new string[] { row["TABSCHEMA"].ToString(), row["TABNAME"].ToString() }, null);
						if (!cleared.Contains(owner))
						{
							cleared.Add(owner);
							if (owner.SelectSingleNode(CacheElem.COLUMNS) != null)
								owner.RemoveChild(owner.SelectSingleNode(CacheElem.COLUMNS));
						}
					}

					string[] values = new string[keys.Length];
					for (int i = 0; i < keys.Length; i++)
						values[i] = row[keys[i]].ToString();
					// task.Objects is used only when the set element has to be created.
					node = FindOrAddEntry(owner, table.TableName, keys, values, task.Objects);
					stale.Remove(node);
					foreach (DataColumn column in table.Columns)
					{
						// The OptionsFile column becomes an attribute, the one LoadObjectDdl
						// reads; every other column becomes a child element whose text is
						// overwritten, while other existing children are kept.
						if (column.ColumnName == CacheElem.OptionsFile)
						{
							((XmlElement)node).SetAttribute(column.ColumnName, row[column].ToString());
							continue;
						}
						XmlNode child = node.SelectSingleNode(column.ColumnName);
						if (child == null)
							child = node.AppendChild(CacheDocument.CreateElement(column.ColumnName));
						child.InnerText = row[column].ToString();
					}
					// The first non-COLUMN entry written is what the caller gets back.
					if (stored == null && table.TableName != CacheElem.COLUMN)
						stored = node;
				}
			}

			// Stale entries are removed only after all tables are processed, so a later table
			// cannot resurrect one.
			foreach (XmlNode entry in stale)
				entry.ParentNode.RemoveChild(entry);
			// A result with only COLUMN rows returns null even though the columns were written.
			if (stored == null)
				return null;
			if (isSet)
				stored = stored.ParentNode;
			if (task is SourceTask)
				WriteObjectDdlFile(ds, task.Type, platform, task.Schema, task.Name, null);

			// For the DDL utility the options document from LoadObjectDdl replaces the stored XML.
			string xml = utilityTask == null ? stored.OuterXml : LoadObjectDdl(task.Type, task.Schema, task.Name, task.Connection, utilityTask.Source);
			return new ObjectEventArgs(xml, task.Schema, task.Name, task.Type, task.Connection.GetName(), platform);
		}

		/// <summary>
		/// The schema and name columns of the table's object type, or every column of the table when
		/// the type has none.
		/// </summary>
		private string[] ObjectKeys(DataTable table, DbPlatformName platform)
		{
			string schemaColumn, nameColumn;
			// Enum.Parse throws when the table name is not an ObjectType name. A SCHEMA table has
			// no key mapping, so all its columns become keys and an entry matches only when every
			// column's text is equal.
			this.GetObjectNameColumns((ObjectType)Enum.Parse(typeof(ObjectType), table.TableName), platform, out schemaColumn, out nameColumn);
			if (schemaColumn != null)
				return new string[] { schemaColumn, nameColumn };

			string[] keys = new string[table.Columns.Count];
			for (int i = 0; i < keys.Length; i++)
				keys[i] = table.Columns[i].ColumnName;
			return keys;
		}

		/// <summary>
		/// Returns the entry of the "&lt;TYPE&gt;S" set under parent whose key children hold the values,
		/// adding the set (with an option-set node for objects) and the entry when they are missing.
		/// </summary>
		private XmlNode FindOrAddEntry(XmlNode parent, string type, string[] keys, string[] values, ObjectSet objects)
		{
			XmlNode node = FindEntry(parent, type, keys, values);
			if (node != null)
				return node;

			// A missing set is appended at the end of parent, with an option-set node only when
			// objects is given.
			XmlNode set = parent.SelectSingleNode(type + "S");
			if (set == null)
			{
				set = parent.AppendChild(CacheDocument.CreateElement(type + "S"));
				if (objects != null)
				{
					XmlNode options = null;
					CreateObjectSetNode(objects, ref options);
					set.AppendChild(options);
				}
			}

			// The new entry holds only its key children; the caller fills the rest.
			node = set.AppendChild(CacheDocument.CreateElement(type));
			for (int i = 0; i < keys.Length; i++)
				node.AppendChild(CacheDocument.CreateElement(keys[i])).InnerText = values[i];
			return node;
		}

		/// <summary>
		/// The entry of the "&lt;TYPE&gt;S" set under parent whose key children hold the values, or null.
		/// </summary>
		private XmlNode FindEntry(XmlNode parent, string type, string[] keys, string[] values)
		{
			foreach (XmlNode entry in parent.SelectNodes(type + "S/" + type))
			{
				int i = 0;
				// Advances while each key child exists with exactly equal text: keys TABSCHEMA,
				// TABNAME with values S, T stop at 1 for an entry holding S and X, which is
				// skipped. The first full match wins, and with no keys the first entry matches.
				while (i < keys.Length && entry.SelectSingleNode(keys[i]) != null && entry.SelectSingleNode(keys[i]).InnerText == values[i])
					i++;
				if (i == keys.Length)
					return entry;
			}
			return null;
		}

		/// <summary>
		/// Runs once, before the first use of the class.
		/// </summary>
		static CacheManager()
		{
			utilityContext = new UtilityContext();
		}
	}
}
