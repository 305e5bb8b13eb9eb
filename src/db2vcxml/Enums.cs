namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// Cached object kinds. Cache paths are built from the names, "&lt;TYPE&gt;S/&lt;TYPE&gt;".
	/// </summary>
	public enum ObjectType
	{
		NONE, DATABASE, TABLE, VIEW, PROCEDURE, FUNCTION, TRIGGER, INDEX, SCHEMA, TABLESPACE
	}

	/// <summary>
	/// The default value, DBMS_UNKNOWN, stands for a platform that is not known.
	/// </summary>
	public enum DbPlatformName
	{
		DBMS_UNKNOWN, DBMS_DB2_LUW, DBMS_DB2_ZOS, DBMS_DB2_AS400, DBMS_DB2_VSEVM, DBMS_IDS, DBMS_U2
	}

	public enum DbPlatformVersion
	{
		UNKNOWN, V8, V9
	}

	public enum DbObjectType
	{
		TABLE, VIEW, PROCEDURE, FUNCTION, COLUMN
	}

	public enum RoutineType
	{
		PROCEDURE, FUNCTION
	}

	/// <summary>
	/// The DB390OPTIONS block of a z/OS connection and its option elements.
	/// </summary>
	public enum Options390
	{
		DB390OPTIONS, SQLID, OWNER, CCSID, BUFFERPOOL, USEDEFAULTS, STOGROUP, DBNAME, TSNAME, PRIQTY, SECQTY, ENCODING, INDEXBUFFERPOOL
	}

	/// <summary>
	/// The root and the options section of the settings file.
	/// </summary>
	public enum UserSettings
	{
		USERSETTINGS, DDLOPTIONS
	}
}
