using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using IBM.Data.DB2;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vtask;
using IBM.Data.Tools.Model;

namespace IBM.Data.Tools.db2vdbtk
{
	/// <summary>
	/// A database task. Execute runs it at once and returns its result DataSets; Run queues it on the
	/// task controller, which hands each DataSet to the listener and the observers with the task as
	/// sender, or one result with no data when the task failed. Catalog tasks read the server's
	/// SYSCAT views: each result table is named after its object type (or COLUMN) and its columns
	/// after the catalog.
	/// </summary>
	public abstract class DbTask
	{
		internal ObjectType Type;
		internal ObjectType RelatedType;
		internal string Schema;
		internal string Name;
		internal ObjectSet Objects;
		internal bool Ddl;
		internal ConnectionInfo Connection;
		internal ITaskListener Listener;
		internal TaskController Controller;
		private ArrayList observers = new ArrayList();

		public void AddObserver(IResultObserver observer)
		{
			observers.Add(observer);
		}

		public void Run()
		{
			Controller.Run(new ThreadStart(Report));
		}

		internal virtual void Report()
		{
			string error;
			ArrayList results = Execute(out error);
			if (results == null)
				results = new ArrayList { null };

			foreach (DataSet ds in results)
			{
				TaskResult result = new TaskResult(ds);
				if (Listener != null)
					Listener.HandleTaskResult(this, result);
				foreach (IResultObserver observer in observers)
					observer.HandleTaskResult(this, result);
			}
		}

		/// <summary>
		/// The result DataSets, or null with the error text when the task failed.
		/// </summary>
		public virtual ArrayList Execute(out string error)
		{
			ArrayList results = new ArrayList();
			error = "";
			try
			{
				results.Add(Fill());
			}
			catch (Exception e)
			{
				error = e.Message;
				return null;
			}
			return results;
		}

		/// <summary>
		/// The catalog rows of the task's object type: filtered by the option set (LIKE patterns on
		/// the view's columns), by the parent table for related objects, or by schema and name. A named
		/// table or view also gets its COLUMN rows. TEXT is kept only by DDL tasks.
		/// </summary>
		protected virtual DataSet Fill()
		{
			DataSet ds = new DataSet();
			ArrayList values = new ArrayList();
			string table = (RelatedType != ObjectType.NONE ? RelatedType : Type).ToString();
			string sql = "SELECT * FROM (" + Source(table) + ") T WHERE 1 = 1";

			if (Objects != null)
			{
				foreach (DictionaryEntry entry in Objects.GetObjects())
				{
					if (!IsColumn(table, (string)entry.Key))
						continue;
					sql += " AND " + entry.Key + " LIKE ?";
					values.Add(entry.Value);
				}
			}

			if (RelatedType != ObjectType.NONE)
				sql += " AND TABSCHEMA = ? AND TABNAME = ?";
			else if (Name != null)
			{
				string schemaColumn, nameColumn;
				new CacheManager().GetObjectNameColumns(Type, Connection.GetPlatformName(), out schemaColumn, out nameColumn);
				sql += " AND " + schemaColumn + " = ? AND " + nameColumn + " = ?";
			}
			if (RelatedType != ObjectType.NONE || Name != null)
			{
				values.Add(Schema);
				values.Add(Name);
			}

			using (DB2Connection conn = Open())
			{
				DataTable rows = Query(conn, table, sql + " ORDER BY 1", values);
				if (!Ddl && rows.Columns.Contains("TEXT"))
					rows.Columns.Remove("TEXT");
				ds.Tables.Add(rows);

				if (Ddl && Name != null && RelatedType == ObjectType.NONE && (Type == ObjectType.TABLE || Type == ObjectType.VIEW))
					ds.Tables.Add(Query(conn, CacheElem.COLUMN, "SELECT * FROM (" + Source(CacheElem.COLUMN)
						+ ") T WHERE TABSCHEMA = ? AND TABNAME = ? ORDER BY COLNO", new ArrayList(new object[] { Schema, Name })));
			}
			return ds;
		}

		private static string Source(string type)
		{
			switch (type)
			{
				case "TABLE":
					return "SELECT TABSCHEMA, TABNAME, TBSPACE, REMARKS FROM SYSCAT.TABLES WHERE TYPE = 'T'";
				case "VIEW":
					return "SELECT VIEWSCHEMA AS TABSCHEMA, VIEWNAME AS TABNAME, TEXT FROM SYSCAT.VIEWS";
				case "PROCEDURE":
					return "SELECT PROCSCHEMA, PROCNAME, SPECIFICNAME, TEXT FROM SYSCAT.PROCEDURES";
				case "FUNCTION":
					return "SELECT FUNCSCHEMA, FUNCNAME, SPECIFICNAME, BODY AS TEXT FROM SYSCAT.FUNCTIONS";
				case "INDEX":
					return "SELECT INDSCHEMA, INDNAME, TABSCHEMA, TABNAME, COLNAMES, UNIQUERULE, TEXT FROM SYSCAT.INDEXES";
				case "TRIGGER":
					return "SELECT TRIGSCHEMA, TRIGNAME, TABSCHEMA, TABNAME, TEXT FROM SYSCAT.TRIGGERS";
				case "SCHEMA":
					return "SELECT SCHEMANAME, OWNER FROM SYSCAT.SCHEMATA";
				case "TABLESPACE":
					return "SELECT TBSPACE FROM SYSCAT.TABLESPACES";
				case "COLUMN":
					return "SELECT TABSCHEMA, TABNAME, COLNAME, COLNO, TYPENAME, LENGTH, SCALE, NULLS FROM SYSCAT.COLUMNS";
			}
			throw new ArgumentException("No catalog view for " + type);
		}

		/// <summary>
		/// Whether name is one of the columns the type's catalog query returns.
		/// </summary>
		private static bool IsColumn(string type, string name)
		{
			string source = Source(type);
			foreach (string item in source.Substring(7, source.IndexOf(" FROM ") - 7).Split(','))
			{
				string[] words = item.Trim().Split(' ');
				if (words[words.Length - 1] == name)
					return true;
			}
			return false;
		}

		protected DB2Connection Open()
		{
			DB2Connection conn = new DB2Connection("database=" + Connection.GetDatabase() + ";user id=" + Connection.GetUserId()
				+ ";password=" + Connection.GetPassword());
			conn.Open();
			return conn;
		}

		/// <summary>
		/// The rows of sql, run with the values bound to its markers, as a table of text columns.
		/// </summary>
		protected static DataTable Query(DB2Connection conn, string table, string sql, ArrayList values)
		{
			DataTable result = new DataTable(table);
			using (DB2Command cmd = new DB2Command(sql, conn))
			{
				foreach (object value in values)
					cmd.Parameters.Add(value);
				using (DB2DataReader reader = cmd.ExecuteReader())
				{
					for (int i = 0; i < reader.FieldCount; i++)
						result.Columns.Add(reader.GetName(i));
					while (reader.Read())
					{
						object[] row = new object[reader.FieldCount];
						for (int i = 0; i < row.Length; i++)
							row[i] = reader.IsDBNull(i) ? (object)DBNull.Value : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
						result.Rows.Add(row);
					}
				}
			}
			return result;
		}
	}

	/// <summary>
	/// The objects of a type, as a list.
	/// </summary>
	public class ObjectSetTask : DbTask
	{
	}

	/// <summary>
	/// The objects of a type with their DDL, or the related objects of one object.
	/// </summary>
	public class ObjectSetDdlTask : DbTask
	{
	}

	/// <summary>
	/// One object.
	/// </summary>
	public class NamedTask : DbTask
	{
	}

	/// <summary>
	/// One object with its DDL and columns.
	/// </summary>
	public class NamedDdlTask : DbTask
	{
	}

	/// <summary>
	/// The source text of one routine.
	/// </summary>
	public class SourceTask : DbTask
	{
	}

	/// <summary>
	/// Re-reads one object from the server into the cache; it has no listener.
	/// </summary>
	public class CatalogTask : DbTask
	{
		internal override void Report()
		{
			string error;
			ArrayList results = Execute(out error);
			if (results != null)
				new CacheManager().StoreResult(this, (DataSet)results[0]);
		}
	}

	/// <summary>
	/// Runs SQL; a query's rows come back in a RESULT table.
	/// </summary>
	public class SqlTask : DbTask
	{
		internal string Sql;

		protected override DataSet Fill()
		{
			DataSet ds = new DataSet();
			using (DB2Connection conn = Open())
			{
				DataTable rows = Query(conn, "RESULT", Sql, new ArrayList());
				if (rows.Columns.Count != 0)
					ds.Tables.Add(rows);
			}
			return ds;
		}
	}

	/// <summary>
	/// Runs a DDL utility into a new file of the output folder that the user options name, and
	/// reports the object with that file as its OPTIONSFILE; Source is the caller's options XML.
	/// </summary>
	public class DdlUtilityTask : DbTask
	{
		internal string Utility;
		internal string Arguments;
		internal string OutputOption;
		internal string Source;

		protected override DataSet Fill()
		{
			string folder, schemaColumn, nameColumn;
			FileStream output;

			UserSettingsStore.TryGetOption(OutputOption, out folder);
			Directory.CreateDirectory(folder);
			FileUtil.createUniqueFileRoutine(folder, null, Schema + "." + Name, ".sql", out output);
			string file = output.Name;
			output.Close();

			ProcessStartInfo start = new ProcessStartInfo(Utility, Arguments + " -o \"" + file + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardError = true;
			using (Process utility = Process.Start(start))
			{
				string errors = utility.StandardError.ReadToEnd();
				utility.WaitForExit();
				if (utility.ExitCode != 0)
					throw new Exception(errors);
			}

			DataSet ds = new DataSet();
			new CacheManager().GetObjectNameColumns(Type, Connection.GetPlatformName(), out schemaColumn, out nameColumn);
			DataTable table = ds.Tables.Add(Type.ToString());
			table.Columns.Add(schemaColumn);
			table.Columns.Add(nameColumn);
			table.Columns.Add(CacheElem.OptionsFile);
			table.Rows.Add(Schema, Name, file);
			return ds;
		}
	}

	/// <summary>
	/// Lists the instances (mode 0) or an instance's databases (mode 1) and stores them in the cache.
	/// </summary>
	public class CacheTask : DbTask
	{
		internal int Mode;
		internal string Key;

		protected override DataSet Fill()
		{
			DB2Enumerator enumerator = new DB2Enumerator();
			if (Mode == 0)
			{
				var instances = enumerator.GetInstances();
				CacheManager.BuildInstanceCache(instances);
				return IdGenerator.InstanceList(instances);
			}

			var databases = enumerator.GetDatabases(Key);
			CacheManager.BuildDatabaseCache(Key, databases);
			return IdGenerator.DatabaseList(databases);
		}
	}

	/// <summary>
	/// Runs its tasks in turn; each reports as itself.
	/// </summary>
	public class BatchTask : DbTask
	{
		internal ArrayList Tasks;

		internal override void Report()
		{
			foreach (DbTask task in Tasks)
				task.Report();
		}

		public override ArrayList Execute(out string error)
		{
			ArrayList results = new ArrayList();
			error = "";
			foreach (DbTask task in Tasks)
			{
				ArrayList taskResults = task.Execute(out error);
				if (taskResults != null)
					results.AddRange(taskResults);
			}
			return results;
		}
	}
}
