/*
 * Constants that give the element and attribute names of the cache XML, so that the code writing
 * the documents and the code reading them use the same strings.
 */
namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// Element and attribute names of the cache document.
	/// </summary>
	public class CacheElem
	{
		/// <summary>
		/// DB2Connections holds the DATACONNECTIONS root, and the connection XPaths are built as
		/// this root followed by DATACONNECTION.
		/// </summary>
		public const string DB2Connections = "DATACONNECTIONS";
		public const string DATACONNECTION = "DATACONNECTION";
		/// <summary>
		/// When passwords are restored, a stored entry is matched to its connection by this
		/// DBCONNNAME value.
		/// </summary>
		public const string DBConnNameAttr = "DBCONNNAME";
		public const string DBAliasAttr = "DBALIAS";
		public const string DBPLATFORMNAME = "DBPLATFORMNAME";
		public const string DBPlatformVersion = "DBPLATFORMVERSION";
		public const string ServerAttr = "SERVER";
		public const string UserIdAttr = "USERID";
		public const string PasswordAttr = "PASSWORD";
		public const string CacheVersion = "CACHEVERSION";
		public const string DevacElem = "DEVAC";
		public const string VersionUsrCache = "VERSIONUSRCACHE";
		public const string DBConnElem = "DBCONN";
		public const string SQLDataStroptsElem = "SQLDATASTROPTS";
		public const string ImgCopyOptsElem = "IMGCOPYOPTS";
		public const string ReorgsOpts = "REORGSOPTS";
		public const string StatsOpts = "STATSOPTS";
		public const string COLUMNS = "COLUMNS";
		public const string COLUMN = "COLUMN";
		public const string DBInstances = "DBINSTANCES";
		public const string DBInst = "DBINST";
		public const string InstName = "INSTNAME";
		public const string DBDatabases = "DBDATABASES";
		public const string DBDatabase = "DBDATABASE";
		public const string DBName = "DBNAME";
		public const string CacheStatus = "CACHESTATUS";
		public const string Yes = "YES";
		public const string TimeStamp = "TIMESTAMP";
		public const string Filename = "FILENAME";
		public const string OptionsFile = "OPTIONSFILE";
		/// <summary>
		/// Procedures and functions use the same .sql extension, so the extension alone does not
		/// tell their files apart.
		/// </summary>
		public const string ProcFileExt = ".sql";
		public const string FuncFileExt = ".sql";
	}
}
