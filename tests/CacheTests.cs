/*
 * Tests the model's connection cache against the files written under a new settings folder for
 * each test. They cover first-start files, passwords kept apart from the cache, lookups and edits
 * of connections with backups, removal together with server files, ZOS options, option sets per
 * type, models over copies, and reads and writes by path. Each test starts from Fresh.Model or
 * TwoConnections, which reset the shared model, so no test sees another's connections. A second
 * ModelManager created within a test sees the connections the first one added.
 */
using System.Collections;
using System.IO;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Model;
using Xunit;

namespace ModelTests
{
	public class CacheTests
	{
		/// <summary>
		/// XPath of the LUW connection's element in the cache document, used by the path-based test
		/// below.
		/// </summary>
		private const string Luw = "DATACONNECTIONS/DATACONNECTION[@DBCONNNAME='LUW']";

		/// <summary>
		/// A fresh model with two connections, one per platform, each added through
		/// GetObjectNameFor with an empty ObjectSet. The tests below rely on these names, hosts,
		/// users and passwords.
		/// </summary>
		private static ModelManager TwoConnections()
		{
			ModelManager model = Fresh.Model(null);
			model.GetObjectNameFor(new ConnectionInfo("LUW", DbPlatformName.DBMS_DB2_LUW, "sample", "host1", "user1", "pw1"), new ObjectSet());
			model.GetObjectNameFor(new ConnectionInfo("ZOS", DbPlatformName.DBMS_DB2_ZOS, "LOC1", "host2", "user2", "pw2"), new ObjectSet());
			return model;
		}

		[Fact]
		public void FirstStartWritesSettingsOptionsAndCache()
		{
			// A first start writes the settings, options and cache files, yet the model reports no
			// changes.
			ModelManager model = Fresh.Model(null);
			Assert.Contains("<DDLOPTIONS>", File.ReadAllText(Fresh.File("userSettings.xml")));
			Assert.False(model.HasChanges());
			Assert.Contains("<STATEMENTTERMINATOR>;</STATEMENTTERMINATOR>", File.ReadAllText(Fresh.File("userOptions.xml")));
			Assert.Contains("<DATACONNECTIONS", File.ReadAllText(Fresh.File("userCache.xml")));
		}

		[Fact]
		public void PasswordsAreSavedApartAndLoadedBack()
		{
			ModelManager model = TwoConnections();
			// Adding connections marks the model changed. The cache file never holds pw1, while
			// passwords.txt holds the passwords and the model still returns pw1.
			Assert.True(model.HasChanges());
			Assert.DoesNotContain("pw1", File.ReadAllText(Fresh.File("userCache.xml")));
			Assert.Contains("pw2", File.ReadAllText(Fresh.File("passwords.txt")));
			Assert.Equal("pw1", model.CreateConnectionInfo("LUW").GetPassword());
			// A third connection keeps the earlier passwords in the password file, and after Save
			// the routine list counts all three connections.
			model.GetObjectNameFor(new ConnectionInfo("C3", DbPlatformName.DBMS_DB2_LUW, "sample", "host3", "user3", "pw3"), new ObjectSet());
			Assert.True(model.HasChanges());
			Assert.Contains("pw1", File.ReadAllText(Fresh.File("passwords.txt")));
			Assert.True(model.Save());
			Assert.Equal(3, model.GetRoutineList().Count);

			// A new ModelManager sees the same passwords and the ZOS platform after its own Save.
			ModelManager second = new ModelManager();
			Assert.True(second.Save());
			Assert.Equal("pw1", second.CreateConnectionInfo("LUW").GetPassword());
			Assert.Equal("pw2", second.CreateConnectionInfo("ZOS").GetPassword());
			Assert.Equal(DbPlatformName.DBMS_DB2_ZOS, second.CreateConnectionInfo("ZOS").GetPlatformName());
		}

		[Fact]
		public void ConnectionsAreRead()
		{
			ModelManager model = TwoConnections();
			ConnectionInfo found;
			string xml;

			Assert.Equal(2, model.GetObjectList().Count);
			// GetRoutineList gives the connection names in the order they were added.
			Assert.Equal(new ArrayList { "LUW", "ZOS" }, model.GetRoutineList());
			Assert.DoesNotContain("SCHEMAS", model.GetDatabaseLabel());
			// ResolveSchema includes the SCHEMAS element only when its second argument is true.
			Assert.Contains("<SCHEMAS>", model.ResolveSchema("LUW", true));
			Assert.DoesNotContain("SCHEMAS", model.ResolveSchema("LUW", false));
			Assert.StartsWith("<?xml", model.GetDataConnectionXml("LUW"));
			// The built connection string holds the stored database, user and password but no
			// host.
			Assert.Equal("database=sample;user id=user1;password=pw1", model.BuildConnectionString("LUW"));

			// LUW is found by host, user and the database given as SAMPLE although it was added as
			// sample, and an empty host finds nothing.
			Assert.True(model.FindConnection("host1", "SAMPLE", "user1", out found, out xml));
			Assert.Equal("LUW", found.GetName());
			Assert.False(model.FindConnection("", "SAMPLE", "user1", out found, out xml));

			// SetDatabaseName changes the selection only for an existing name, so the unknown name
			// leaves ZOS selected.
			model.SetDatabaseName("ZOS");
			Assert.Equal("ZOS", model.GetDataConnection().GetName());
			model.SetDatabaseName("NOPE");
			Assert.Equal("ZOS", model.GetDataConnection().GetName());
			// Empty and unknown names give null connection info and a null connection string, and
			// the XML lookup gives an empty string.
			Assert.Null(model.CreateConnectionInfo(""));
			Assert.Null(model.CreateConnectionInfo("NOPE"));
			Assert.Equal("", model.GetDataConnectionXml("NOPE"));
			Assert.Null(model.BuildConnectionString("NOPE"));
		}

		[Fact]
		public void ConnectionsAreChangedWithABackupOfTheLoadedState()
		{
			// Creates the two connections, then works through a new ModelManager over them.
			TwoConnections().HasChanges();
			ModelManager model = new ModelManager();
			model.Save();
			string names;

			model.SetDatabaseName("LUW");
			// SaveConnection changes the stored database of LUW at once.
			model.SaveConnection(new ConnectionInfo("LUW", DbPlatformName.DBMS_DB2_LUW, "sample2", "host1", "user1", "pw1"));
			Assert.Equal("sample2", model.CreateConnectionInfo("LUW").GetDatabase());

			// Changing ZOS through GetConnectionName leaves its earlier state, LOC1 and pw2, in
			// the backup cache and backup password files.
			Assert.NotNull(model.GetConnectionName("ZOS", new ConnectionInfo("ZOS", DbPlatformName.DBMS_DB2_ZOS, "LOC2", "host2", "user2", "pw2")));
			Assert.Contains("LOC1", File.ReadAllText(Fresh.File("userCacheBackup.xml")));
			Assert.Contains("pw2", File.ReadAllText(Fresh.File("passwordsBackup.txt")));

			// GetFirstNames counts both connections, but its out string names only LUW, ending in
			// a semicolon. Afterwards the database reads back upper-cased as SAMPLE2.
			Assert.Equal(2, model.GetFirstNames(out names).Count);
			Assert.Equal("LUW;", names);
			Assert.Equal("SAMPLE2", model.CreateConnectionInfo("LUW").GetDatabase());

			// SaveNames sets the alias and ConnectPlatform sets the platform and version, and both
			// show in the connection XML.
			model.SaveNames("LUW", "OTHER");
			model.ConnectPlatform("LUW", DbPlatformName.DBMS_DB2_ZOS, DbPlatformVersion.V9);
			Assert.Contains("DBALIAS=\"OTHER\"", model.ResolveSchema("LUW", false));
			Assert.Contains("DBPLATFORMVERSION=\"V9\"", model.ResolveSchema("LUW", false));
			Assert.Equal(DbPlatformName.DBMS_DB2_ZOS, model.CreateConnectionInfo("LUW").GetPlatformName());

			// A name containing a double quote is taken through adding, saving, changing and
			// SaveNames, whose value then reads back as its database.
			model.GetObjectNameFor(new ConnectionInfo("BAR\"Q", DbPlatformName.DBMS_DB2_LUW, "q1", "host3", "user3", "pw3"), new ObjectSet());
			model.SaveConnection(new ConnectionInfo("BAR\"Q", DbPlatformName.DBMS_DB2_LUW, "q2", "host3", "user3", "pw3"));
			Assert.NotNull(model.GetConnectionName("BAR\"Q", new ConnectionInfo("BAR\"Q", DbPlatformName.DBMS_DB2_LUW, "q3", "host3", "user3", "pw3")));
			model.SaveNames("BAR\"Q", "q4");
			Assert.Equal("q4", model.CreateConnectionInfo("BAR\"Q").GetDatabase());
		}

		[Fact]
		public void RemoveEntryDropsTheConnectionAndItsServerFiles()
		{
			ModelManager model = TwoConnections();
			// The LUW server folder is made so that its removal can be seen. Removing an unknown
			// name leaves the folder in place.
			Directory.CreateDirectory(Fresh.File("server_files\\LUW"));
			File.WriteAllText(Fresh.File("server_files\\LUW\\a.sql"), "x");
			model.SetDatabaseName("LUW");
			model.RemoveEntry("NOPE");
			Assert.True(Directory.Exists(Fresh.File("server_files\\LUW")));

			// Removing LUW drops both its connection and its folder, while ZOS stays.
			model.RemoveEntry("LUW");
			Assert.Null(model.CreateConnectionInfo("LUW"));
			Assert.False(Directory.Exists(Fresh.File("server_files\\LUW")));
			Assert.NotNull(model.CreateConnectionInfo("ZOS"));
		}

		[Fact]
		public void ZosOptionsAreReadAndReplaced()
		{
			ModelManager model = TwoConnections();
			// ZOS starts with default options. HasSchemaEntry replaces them with the given XML,
			// which GetDatabaseName then returns as written. LUW has no such options, so it gives
			// null and the replacement fails.
			Assert.Contains("<USEDEFAULTS>True</USEDEFAULTS>", model.GetDatabaseName("ZOS"));
			Assert.True(model.HasSchemaEntry("ZOS", "<DB390OPTIONS><SQLID>ME</SQLID></DB390OPTIONS>"));
			Assert.Equal("<DB390OPTIONS><SQLID>ME</SQLID></DB390OPTIONS>", model.GetDatabaseName("ZOS"));

			Assert.Null(model.GetDatabaseName("LUW"));
			Assert.False(model.HasSchemaEntry("LUW", "<DB390OPTIONS />"));
		}

		[Fact]
		public void OptionSetsRoundTripPerType()
		{
			ModelManager model = TwoConnections();
			ObjectSet schemas = new ObjectSet();
			// Filters are stored as key and value pairs in the set's object table.
			schemas.GetObjects()["SCHEMANAME"] = "ADM%";
			ObjectSet spaces = new ObjectSet();
			spaces.GetObjects()["TBSPACE"] = "USER%";

			// The schema set is stored under ZOS by name and the tablespace set without one. A
			// type never set for LUW reads back empty, and an empty connection name gives null.
			model.UpdateObjectInfoNamed(ObjectType.SCHEMA, schemas, "ZOS");
			model.UpdateObjectInfo(ObjectType.TABLESPACE, spaces);
			Assert.Equal("ADM%", model.GetObjectInfoNamed(ObjectType.SCHEMA, "ZOS").GetObjects()["SCHEMANAME"]);
			Assert.Equal("USER%", model.GetObjectInfo(ObjectType.TABLESPACE).GetObjects()["TBSPACE"]);
			Assert.Empty(model.GetObjectInfoNamed(ObjectType.TABLESPACE, "LUW").GetObjects());
			Assert.Null(model.GetObjectInfoNamed(ObjectType.SCHEMA, ""));
		}

		[Fact]
		public void ModelsOverCopies()
		{
			ModelManager model = TwoConnections();
			// ForDatabase with an empty name gives null, while CreateFromDocument(null) gives a
			// model with both connections.
			Assert.Null(model.ForDatabase(""));
			Assert.Equal(2, model.CreateFromDocument(null).GetObjectList().Count);

			// ForDocument gives a copy holding only the named connection, which it selects.
			ModelManager copy = model.ForDocument(null, "ZOS");
			Assert.Equal("ZOS", copy.GetDataConnection().GetName());
			Assert.Equal(1, copy.GetObjectList().Count);
			Assert.Equal("ZOS", model.ForDatabase("ZOS").GetDataConnection().GetName());
		}

		[Fact]
		public void ValuesAreReadAndWrittenByPath()
		{
			ModelManager model = TwoConnections();
			string value;

			// ResolveInto writes an attribute at the path and ResolveOutput reads it back. An
			// attribute that does not exist reads as false.
			Assert.True(ModelManager.ResolveInto(Luw, "SERVER", "host9"));
			Assert.True(ModelManager.ResolveOutput(Luw, "SERVER", out value));
			Assert.Equal("host9", value);
			Assert.False(ModelManager.ResolveOutput(Luw, "NOSUCH", out value));

			string sqlid = "DATACONNECTIONS/DATACONNECTION[@DBCONNNAME='ZOS']/DB390OPTIONS/SQLID";
			// ResolveNames sets the text of an existing element and TryResolveSingle reads it. An
			// element LUW does not have cannot be set.
			Assert.True(ModelManager.ResolveNames(sqlid, "ME"));
			Assert.True(ModelManager.TryResolveSingle(sqlid, out value));
			Assert.Equal("ME", value);
			Assert.False(ModelManager.ResolveNames(Luw + "/DB390OPTIONS", "x"));

			// The static path writes show in the model's XML because the model works on the shared
			// CacheManager.CacheDocument.
			Assert.Contains("SERVER=\"host9\"", model.GetXml());
			Assert.Same(CacheManager.CacheDocument, model.DomInstance);
			// SaveDocumentFile writes "xml" plus the given name plus ".xml" in the working
			// directory, and the test then deletes it.
			model.SaveDocumentFile("cachetest");
			Assert.Contains("host9", File.ReadAllText("xmlcachetest.xml"));
			File.Delete("xmlcachetest.xml");
		}
	}
}
