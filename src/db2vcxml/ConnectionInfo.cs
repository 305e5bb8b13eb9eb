namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// One data connection, as stored in the attributes of its DATACONNECTION element.
	/// </summary>
	public class ConnectionInfo
	{
		private string name;
		private DbPlatformName platform;
		internal string database;
		private string server;
		private string userId;
		private string password;

		public ConnectionInfo(string name, DbPlatformName platform, string database, string server, string userId, string password)
		{
			this.name = name;
			this.platform = platform;
			this.database = database;
			this.server = server;
			this.userId = userId;
			this.password = password;
		}

		/// <summary>
		/// The connection name, DBCONNNAME.
		/// </summary>
		public string GetName()
		{
			return name;
		}

		public void SetPlatformName(DbPlatformName platform)
		{
			this.platform = platform;
		}

		public DbPlatformName GetPlatformName()
		{
			return platform;
		}

		/// <summary>
		/// The database alias, DBALIAS.
		/// </summary>
		public string GetDatabase()
		{
			return database;
		}

		public string GetServer()
		{
			return server;
		}

		public string GetUserId()
		{
			return userId;
		}

		public string GetPassword()
		{
			return password;
		}
	}
}
