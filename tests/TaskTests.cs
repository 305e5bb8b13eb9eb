/*
 * Checks how ModelManager reads object lists, single objects, routine source, related objects, DDL
 * and instance lists: first from a connected server, then again from its cache. It also checks
 * that drops remove cached entries only when the server accepts them. Each test builds its model
 * through Fresh, then compares the XML strings returned against expected element text. Results
 * that arrive later go to a Recorder or ResultListener, so tests call Wait on the shared
 * TaskController singleton before reading them. The UserSettingsStore options are also
 * process-wide, so a change made in one test stays visible to others.
 */
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vtask;
using IBM.Data.Tools.Model;
using Xunit;

namespace ModelTests
{
	public class TaskTests
	{
		/// <summary>
		/// Captures the word between SPECIFICNAME tags when the next tag ends in NAME and its text
		/// is the given name followed by "&lt;". With no match, Groups[1].Value is an empty string
		/// rather than null.
		/// </summary>
		private static string SpecificName(string xml, string name)
		{
			return Regex.Match(xml, "<SPECIFICNAME>(\\w+)</SPECIFICNAME><\\w+NAME>" + name + "<").Groups[1].Value;
		}

		[Fact]
		public void ObjectListsComeFromTheServerAndThenFromTheCache()
		{
			Recorder handler = new Recorder();
			ModelManager model = Fresh.Connected(handler, "A");

			// The (false, true) flag pair reads from the server; the later (true, false) call must
			// return the identical string, which proves it came from the cache.
			string tables = model.GetObjectScript(ObjectType.TABLE, null, false, true);
			Assert.Contains("<TABNAME>EMP</TABNAME>", tables);
			Assert.Contains("<TABNAME>EMPLOYEE</TABNAME>", tables);
			Assert.Equal(tables, model.GetObjectScript(ObjectType.TABLE, null, true, false));

			// These two calls return nothing useful here; their output reaches the recorder, whose
			// stored text must then hold both the view and the procedure.
			model.RunObjectTasks(ObjectType.VIEW, null, "A");
			model.GetScript(ObjectType.PROCEDURE);
			string stored = handler.Stored();
			Assert.Contains("<TABNAME>EMPV</TABNAME>", stored);
			Assert.Contains("<PROCNAME>RAISE</PROCNAME>", stored);
			Assert.Contains("<TEXT>", model.GetObjectScript(ObjectType.VIEW, null, true, false));
			// GetScriptFor returns the function list directly instead of sending it to the
			// handler.
			Assert.Contains("<FUNCNAME>BONUS</FUNCNAME>", model.GetScriptFor(ObjectType.FUNCTION, null, "A", true));
		}

		[Fact]
		public void AnOptionSetNarrowsTheObjects()
		{
			ModelManager model = Fresh.Connected(null, "A");
			ObjectSet objects = new ObjectSet();
			// A LIKE pattern on the TABNAME key narrows the table list; the unknown NOSUCH key
			// must not make the query fail.
			objects.GetObjects()["TABNAME"] = "EMPL%";
			objects.GetObjects()["NOSUCH"] = "x";

			string tables = model.GetObjectQuery(ObjectType.TABLE, objects, false, true);
			Assert.Contains("<TABNAME>EMPLOYEE</TABNAME>", tables);
			// The result echoes the filter back as an attribute.
			Assert.Contains("TABNAME=\"EMPL%\"", tables);
			Assert.Contains("<TABNAME>EMP</TABNAME>", model.GetObjectQuery(ObjectType.TABLE, null, false, true));
			// EMP does not match the pattern 'EMPL%', so it appears only in the unfiltered result.
			Assert.DoesNotContain("<TABNAME>EMP</TABNAME>", model.GetObjectQuery(ObjectType.TABLE, objects, false, true));
		}

		[Fact]
		public void OneObjectComesWithItsColumns()
		{
			Recorder handler = new Recorder();
			ModelManager model = Fresh.Connected(handler, "A");

			// Returns a single TABLE element with its columns nested inside; the cached read on
			// the next line must match it exactly.
			string table = model.GetSchemaObjectScript(ObjectType.TABLE, "ADMIN", "EMP", false, true);
			Assert.StartsWith("<TABLE>", table);
			Assert.Contains("<COLNAME>EMPNO</COLNAME>", table);
			Assert.Equal(table, model.GetSchemaObjectScript(ObjectType.TABLE, "ADMIN", "EMP", true, false));

			model.RunNamedTasks("ADMIN", "EMPV", ObjectType.VIEW, "A");
			Assert.Contains("<COLNAME>EMPNO</COLNAME>", handler.Stored());
			// The first recorded event is an ObjectEventArgs that names the requested view, not
			// its table.
			Assert.Equal("EMPV", ((ObjectEventArgs)handler.Events[0]).ObjectName);
		}

		[Fact]
		public void RoutineSourceIsWrittenToAFile()
		{
			ModelManager model = Fresh.Connected(null, "A");
			string error;
			// Procedures are addressed by specific name, so the name is taken from the list XML
			// next to PROCNAME RAISE.
			string name = SpecificName(model.GetObjectScript(ObjectType.PROCEDURE, null, false, true), "RAISE");

			// The first GetSourceText call returns null; waiting for the controller lets any task
			// it started finish before the file is requested.
			Assert.Null(model.GetSourceText(ObjectType.PROCEDURE, "ADMIN", name, null));
			TaskController.GetInstance().Wait();
			string file = model.GetSourceScript(ObjectType.PROCEDURE, "ADMIN", name, null, "A");
			Assert.Contains("CREATE OR REPLACE PROCEDURE \"ADMIN\".\"RAISE\"", File.ReadAllText(file));
			File.Delete(file);

			// The file lands under server_files/A/PROCEDURES. GetOutputScript takes schema, null
			// and name in a different order but must return the same path.
			file = model.GetSourceOutput(ObjectType.PROCEDURE, "ADMIN", name, null, "A", out error);
			Assert.Contains("server_files/A/PROCEDURES", file);
			Assert.Contains("CREATE OR REPLACE PROCEDURE \"ADMIN\".\"RAISE\"", File.ReadAllText(file));
			Assert.Equal(file, model.GetOutputScript(ObjectType.PROCEDURE, "ADMIN", null, name, "A", out error));
			// FindNode maps the written file back to its cached node.
			Assert.Equal("RAISE", model.FindNode(file).SelectSingleNode("PROCNAME").InnerText);

			string folder = Path.GetDirectoryName(file);
			File.Delete(file);
			// An empty database name and ForDatabase("A") must both write into the same folder as
			// database A.
			file = model.GetSourceOutput(ObjectType.PROCEDURE, "ADMIN", name, null, "", out error);
			Assert.Equal(folder, Path.GetDirectoryName(file));
			File.Delete(file);
			file = model.ForDatabase("A").GetSourceOutput(ObjectType.PROCEDURE, "ADMIN", name, null, "A", out error);
			Assert.Equal(folder, Path.GetDirectoryName(file));
		}

		[Fact]
		public void RelatedObjectsComeWithTheirDdl()
		{
			ModelManager model = Fresh.Connected(null, "B", "A");
			// Fresh.Run must return an empty string for the statements to count as run; the extra
			// index is used for the drop check further down.
			Assert.Equal("", Fresh.Run(model, "CREATE INDEX \"IX3\" ON \"ADMIN\".\"EMP\" (\"EMPNO\", \"NAME\");"));

			string indexes = model.GetRelatedScript(ObjectType.TABLE, ObjectType.INDEX, "ADMIN", "EMP", null, "A");
			Assert.Contains("CREATE INDEX \"EMPIX\"", indexes);
			// After the related request for A, the current data connection is A even though B was
			// also connected.
			Assert.Equal("A", model.GetDataConnection().GetName());
			// With null database and null path, the current connection is used; an explicit XPath
			// to the INDEXS node must give the same text as GetRelatedScript.
			string triggers = model.GetCombinedText(ObjectType.TABLE, ObjectType.TRIGGER, "ADMIN", "EMP", null, null);
			Assert.Contains("CREATE TRIGGER \"EMPTRG\"", triggers);
			Assert.Equal(indexes, model.GetCombinedText(ObjectType.TABLE, ObjectType.INDEX, "ADMIN", "EMP", null,
				"//DATACONNECTION[@DBCONNNAME='A']/TABLES/TABLE[TABNAME='EMP']/INDEXS"));

			Assert.Equal("", Fresh.Run(model, "DROP INDEX \"ADMIN\".\"IX3\";"));
			// The related list is re-read from the server, so the dropped IX3 is gone.
			Assert.DoesNotContain("IX3", model.GetRelatedScript(ObjectType.TABLE, ObjectType.INDEX, "ADMIN", "EMP", null, "A"));
			model.GetRelatedScript(ObjectType.TABLE, ObjectType.INDEX, "ADMIN", "NOSUCH", null, "A");
			// Asking about a table that does not exist must add nothing to the model XML.
			Assert.DoesNotContain("NOSUCH", model.GetXml());
		}

		[Fact]
		public void ObjectsAreDroppedOnTheServerAndFromTheCache()
		{
			ModelManager model = Fresh.Connected(null, "A");
			// Passes connection info named Z on the z/OS platform; the P2 drop below refers to it
			// by that name.
			model.GetObjectNameFor(new ConnectionInfo("Z", DbPlatformName.DBMS_DB2_ZOS, "SAMPLE", "localhost", Fresh.User, Fresh.Password), new ObjectSet());
			Assert.Equal("", Fresh.Run(model, "CREATE TABLE \"ADMIN\".\"T1\" (\"C\" INT); CREATE VIEW \"ADMIN\".\"V1\" AS SELECT 1 AS \"C\";"
				+ " CREATE PROCEDURE \"ADMIN\".\"P1\"() LANGUAGE SQL AS $$SELECT 1$$; CREATE PROCEDURE \"ADMIN\".\"P2\"() LANGUAGE SQL AS $$SELECT 1$$;"
				+ " CREATE FUNCTION \"ADMIN\".\"F1\"() RETURNS INT LANGUAGE SQL AS $$SELECT 1$$;"));
			model.GetObjectScript(ObjectType.TABLE, null, false, true);
			model.GetObjectScript(ObjectType.VIEW, null, false, true);
			string procedures = model.GetObjectScript(ObjectType.PROCEDURE, null, false, true);
			string functions = model.GetObjectScript(ObjectType.FUNCTION, null, false, true);

			// DropObject returns false when the drop goes through. Procedures and functions are
			// dropped by specific name, and the view drop passes a null database.
			Assert.False(model.DropObject("ADMIN", "T1", ObjectType.TABLE, "A", DbPlatformName.DBMS_DB2_LUW));
			Assert.False(model.DropObject("ADMIN", "V1", ObjectType.VIEW, null, DbPlatformName.DBMS_DB2_LUW));
			Assert.False(model.DropObject("ADMIN", SpecificName(procedures, "P1"), ObjectType.PROCEDURE, "A", DbPlatformName.DBMS_DB2_LUW));
			Assert.False(model.DropObject("ADMIN", SpecificName(functions, "F1"), ObjectType.FUNCTION, "A", DbPlatformName.DBMS_DB2_LUW));
			Assert.False(model.DropObject("ADMIN", "P2", ObjectType.PROCEDURE, "Z", DbPlatformName.DBMS_DB2_ZOS));

			// Sets the database name to A before the cached (true, false) reads check that each
			// dropped object is gone.
			model.SetDatabaseName("A");
			Assert.DoesNotContain("T1", model.GetObjectScript(ObjectType.TABLE, null, true, false));
			Assert.DoesNotContain("V1", model.GetObjectScript(ObjectType.VIEW, null, true, false));
			Assert.DoesNotContain("P1", model.GetObjectScript(ObjectType.PROCEDURE, null, true, false));
			Assert.DoesNotContain("F1", model.GetObjectScript(ObjectType.FUNCTION, null, true, false));
			// A fresh server query still returns tables, but T1 is no longer among them.
			Assert.Contains("<TABNAME>", model.GetObjectQuery(ObjectType.TABLE, null, false, true));
			Assert.DoesNotContain("T1", model.GetObjectQuery(ObjectType.TABLE, null, false, true));
		}

		[Fact]
		public void ADropTheServerRefusesLeavesTheCache()
		{
			ModelManager model = Fresh.Connected(null, "A");
			model.GetObjectScript(ObjectType.TABLE, null, false, true);

			// A true result means the drop did not happen: here for EMP, for an unknown index, and
			// for an unknown database.
			Assert.True(model.DropObject("ADMIN", "EMP", ObjectType.TABLE, "A", DbPlatformName.DBMS_DB2_LUW));
			Assert.True(model.DropRelatedObject("ADMIN", "NOSUCH", ObjectType.INDEX, ObjectType.TABLE, "A", "EMP", "ADMIN"));
			Assert.True(model.DropObject("ADMIN", "EMPV", ObjectType.VIEW, "NOSUCHDB", DbPlatformName.DBMS_DB2_LUW));
			Assert.True(model.DropRelatedObject("ADMIN", "EMPIX", ObjectType.INDEX, ObjectType.TABLE, "NOSUCHDB", "EMP", "ADMIN"));
			// A regclass cast fails on a missing relation, so an empty result shows that EMPV and
			// EMPIX still exist.
			Assert.Equal("", Fresh.Run(model, "SELECT '\"ADMIN\".\"EMPV\"'::regclass::text AS V, '\"ADMIN\".\"EMPIX\"'::regclass::text AS I"));
			Assert.Contains("<TABNAME>EMP</TABNAME>", model.GetObjectScript(ObjectType.TABLE, null, true, false));

			// Even after the entry for A is removed, drops naming A or null still return true, and
			// the view survives.
			model.RemoveEntry("A");
			Assert.True(model.DropObject("ADMIN", "EMPV", ObjectType.VIEW, "A", DbPlatformName.DBMS_DB2_LUW));
			Assert.True(model.DropObject("ADMIN", "EMPV", ObjectType.VIEW, null, DbPlatformName.DBMS_DB2_LUW));
			Assert.Equal("", Fresh.Run(model, "SELECT '\"ADMIN\".\"EMPV\"'::regclass::text AS V"));
		}

		[Fact]
		public void RelatedObjectsAreDropped()
		{
			ModelManager model = Fresh.Connected(null, "A");
			Assert.Equal("", Fresh.Run(model, "CREATE INDEX \"IX2\" ON \"ADMIN\".\"EMPLOYEE\" (\"ID\");"
				+ " CREATE TRIGGER \"TR2\" BEFORE INSERT ON \"ADMIN\".\"EMPLOYEE\" FOR EACH ROW EXECUTE FUNCTION \"ADMIN\".\"TRGFN\"();"));
			Assert.Contains("IX2", model.GetRelatedScript(ObjectType.TABLE, ObjectType.INDEX, "ADMIN", "EMPLOYEE", null, "A"));
			Assert.Contains("TR2", model.GetRelatedScript(ObjectType.TABLE, ObjectType.TRIGGER, "ADMIN", "EMPLOYEE", null, "A"));

			// False means each related object was dropped, and both must disappear from the model
			// XML.
			Assert.False(model.DropRelatedObject("ADMIN", "IX2", ObjectType.INDEX, ObjectType.TABLE, "A", "EMPLOYEE", "ADMIN"));
			Assert.False(model.DropRelatedObject("ADMIN", "TR2", ObjectType.TRIGGER, ObjectType.TABLE, "A", "EMPLOYEE", "ADMIN"));
			Assert.DoesNotContain("IX2", model.GetXml());
			Assert.DoesNotContain("TR2", model.GetXml());
		}

		[Fact]
		public void CachedSetsAreEmptiedAndObjectsReRead()
		{
			ModelManager model = Fresh.Connected(null, "A");
			model.GetObjectScript(ObjectType.TABLE, null, false, true);

			// With the last argument true, EMP is taken out of the cached table list.
			model.RegisterObject("ADMIN", "EMP", ObjectType.TABLE, null, DbPlatformName.DBMS_DB2_LUW, System.IntPtr.Zero, true);
			Assert.DoesNotContain("<TABNAME>EMP</TABNAME>", model.GetObjectScript(ObjectType.TABLE, null, true, false));
			// With false and database A, the object is read again in the background, so the check
			// waits on the controller first.
			model.RegisterObject("ADMIN", "EMP", ObjectType.TABLE, "A", DbPlatformName.DBMS_DB2_LUW, System.IntPtr.Zero, false);
			TaskController.GetInstance().Wait();
			Assert.Contains("<TABNAME>EMP</TABNAME>", model.GetObjectScript(ObjectType.TABLE, null, true, false));

			// After ExecuteBatch for A, the cached table read returns null.
			model.ExecuteBatch("A");
			Assert.Null(model.GetObjectScript(ObjectType.TABLE, null, true, false));
		}

		[Fact]
		public void SqlRunsWithRowsToTheListenerAndErrorsBack()
		{
			ModelManager model = Fresh.Connected(null, "A");
			ResultListener listener = new ResultListener();
			string output;

			// An empty return means the statement was accepted; rows reach the listener later. The
			// union column takes its name EMPNO from the first branch, and the test expects 42 in
			// the first row.
			Assert.Equal("", model.BuildAndRun("SELECT \"EMPNO\" FROM \"ADMIN\".\"EMP\" UNION SELECT 42", "", listener));
			TaskController.GetInstance().Wait();
			Assert.Equal("42", ((DataSet)listener.Results[0]).Tables["RESULT"].Rows[0]["EMPNO"]);

			// BuildOutput reports through the out parameter: empty for valid SQL, a message
			// containing "syntax error" for invalid SQL.
			model.BuildOutput("SELECT 1", "", null, out output);
			Assert.Equal("", output);
			model.BuildOutput("SELEC 1", "", null, out output);
			Assert.Contains("syntax error", output);
			model.BuildAndRun("SELEC 1", "", listener);
			TaskController.GetInstance().Wait();
			// A failed run still delivers a result to the listener, as null in the second slot.
			Assert.Null(listener.Results[1]);
		}

		[Fact]
		public void DdlComesFromTheUtilityAndThenFromTheCache()
		{
			Recorder handler = new Recorder();
			ModelManager model = Fresh.Connected(handler, "A");
			// Changes the shared statement terminator to "@"; the DDL below must end its CREATE
			// statement with ")@".
			UserSettingsStore.GetOptions().DocumentElement[UserSettingsStore.StatementTerminator].InnerText = "@";

			string ddl = model.GetDdlScript(ObjectType.TABLE, "ADMIN", "EMP", true, "A", "<DDLOPTIONS />");
			// The options file path is read from the OPTIONSFILE attribute in the model XML, and
			// that file holds the generated CREATE TABLE.
			string file = Regex.Match(model.GetXml(), "OPTIONSFILE=\"([^\"]+)\"").Groups[1].Value;
			Assert.Contains("DDLOUTPUT", file);
			Assert.Contains("CREATE TABLE \"ADMIN\".\"EMP\"", File.ReadAllText(file));

			Assert.Equal(ddl, model.GetDdlText(ObjectType.TABLE, "ADMIN", "EMP", true, "<DDLOPTIONS />"));
			// GetDdlText and a request naming the unknown database NOPE both return the cached DDL
			// unchanged.
			Assert.Equal(ddl, model.GetDdlScript(ObjectType.TABLE, "ADMIN", "EMP", true, "NOPE", "<DDLOPTIONS />"));
			Assert.StartsWith("<DDLOPTIONS><DDLCONTENTS>", ddl);
			Assert.Contains(")@", ddl);
			Assert.Contains("<DDL_OBJECTTYPE>TABLE</DDL_OBJECTTYPE><DATACONNECTION DBCONNNAME=\"A\"", ddl);
			// With the flag false, the view DDL goes to the recorder instead of being checked from
			// the return value.
			model.GetDdlText(ObjectType.VIEW, "ADMIN", "EMPV", false, "<DDLOPTIONS />");
			Assert.Contains("CREATE VIEW \"ADMIN\".\"EMPV\"", handler.Stored());
		}

		[Fact]
		public void InstanceAndDatabaseListsAreRequestedThenCached()
		{
			// Builds a model without connecting, so the first list requests must go out to the
			// server.
			ModelManager model = Fresh.Model(null);
			ResultListener listener = new ResultListener();
			bool requested;

			// Kind 0 returns null and sets requested to true; kind 1 for instance DB2 does the
			// same, and its rows arrive after the Wait.
			Assert.Null(model.RequestCacheValue(listener, 0, null, false, out requested));
			Assert.True(requested);
			Assert.Null(model.RequestCacheValue(listener, 1, "DB2", true, out requested));
			TaskController.GetInstance().Wait();
			Assert.Contains("<INSTNAME>DB2</INSTNAME>", ((DataSet)listener.Results[0]).GetXml());

			// Repeat requests return the cached XML and leave requested false.
			Assert.Contains("<INSTNAME>DB2</INSTNAME>", model.RequestCacheValue(listener, 0, null, true, out requested));
			Assert.False(requested);
			Assert.Contains("<DBNAME>SAMPLE</DBNAME>", model.RequestCacheValue(listener, 1, "DB2", true, out requested));
			Assert.False(requested);
			// Kind 2 returns null without making any request.
			Assert.Null(model.RequestCacheValue(listener, 2, null, false, out requested));
			Assert.False(requested);
		}
	}
}
