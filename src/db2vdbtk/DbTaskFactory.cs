/*
 * Builds each kind of database task as a new object whose properties are copied from the
 * arguments. Every task gets the given listener and controller, and every kind except batch and
 * cache tasks also gets the connection. Several overloads hand on to a fuller one; the short
 * object-set DDL form fills in ObjectType.NONE and a null schema and name. The factory keeps no
 * state, so its methods may be called in any order and from any caller.
 */
using System;
using System.Collections;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vtask;

namespace IBM.Data.Tools.db2vdbtk
{
	/// <summary>
	/// Creates the database tasks, each for a listener, a task controller and a connection.
	/// </summary>
	public class DbTaskFactory
	{
		/// <summary>
		/// Short form for a DDL task over an object set that has no related object type, schema or
		/// name.
		/// </summary>
		public ObjectSetDdlTask CreateObjectSetDdlTask(ObjectType type, ObjectSet objects, ITaskListener listener, TaskController controller, ConnectionInfo connection)
		{
			return CreateObjectSetDdlTask(type, ObjectType.NONE, null, null, objects, listener, controller, connection);
		}

		public ObjectSetDdlTask CreateObjectSetDdlTask(ObjectType type, ObjectType relatedType, string schema, string name, ObjectSet objects, ITaskListener listener, TaskController controller, ConnectionInfo connection)
		{
			// Ddl is set to true here, while the plain object-set task from CreateObjectSetTask
			// leaves it unassigned.
			return new ObjectSetDdlTask { Type = type, RelatedType = relatedType, Schema = schema, Name = name, Objects = objects, Ddl = true, Listener = listener, Controller = controller, Connection = connection };
		}

		public ObjectSetTask CreateObjectSetTask(ObjectType type, ObjectSet objects, ITaskListener listener, TaskController controller, ConnectionInfo connection)
		{
			return new ObjectSetTask { Type = type, Objects = objects, Listener = listener, Controller = controller, Connection = connection };
		}

		/// <summary>
		/// The batch holds the caller's ArrayList itself, so later changes to that list show in the
		/// task, and a batch gets no connection.
		/// </summary>
		public BatchTask CreateBatchTask(ArrayList tasks, ITaskListener listener, TaskController controller)
		{
			return new BatchTask { Tasks = tasks, Listener = listener, Controller = controller };
		}

		public NamedDdlTask CreateNamedDdlTask(ObjectType type, string schema, string name, ITaskListener listener, TaskController controller, ConnectionInfo connection)
		{
			// Same fields as CreateNamedTask, plus Ddl set to true.
			return new NamedDdlTask { Type = type, Schema = schema, Name = name, Ddl = true, Listener = listener, Controller = controller, Connection = connection };
		}

		public NamedTask CreateNamedTask(ObjectType type, string schema, string name, ITaskListener listener, TaskController controller, ConnectionInfo connection)
		{
			return new NamedTask { Type = type, Schema = schema, Name = name, Listener = listener, Controller = controller, Connection = connection };
		}

		/// <summary>
		/// Returns the same task as the six-argument overload for the same type, schema, name,
		/// listener, controller and connection.
		/// </summary>
		public NamedTask CreateNamedTask(ObjectType type, string schema, string name, string text, ITaskListener listener, TaskController controller, ConnectionInfo connection)
		{
			return CreateNamedTask(type, schema, name, listener, controller, connection);
		}

		public SqlTask CreateSqlTask(string sql, string options, ITaskListener listener, TaskController controller, ConnectionInfo connection)
		{
			return new SqlTask { Sql = sql, Listener = listener, Controller = controller, Connection = connection };
		}

		public CatalogTask CreateCatalogTask(string schema, string name, ObjectType type, string dbName, DbPlatformName platform, IntPtr handle, string sql, ITaskListener listener, TaskController controller, ConnectionInfo connection)
		{
			// The result is built like a named DDL task: type, schema and name with Ddl set to
			// true, plus listener, controller and connection.
			return new CatalogTask { Type = type, Schema = schema, Name = name, Ddl = true, Listener = listener, Controller = controller, Connection = connection };
		}

		public SourceTask CreateSourceTask(ObjectType type, string schema, string name, string text, ITaskListener listener, TaskController controller, ConnectionInfo connection)
		{
			return CreateSourceTask(type, schema, name, listener, controller, connection);
		}

		public SourceTask CreateSourceTask(ObjectType type, string schema, string name, ITaskListener listener, TaskController controller, ConnectionInfo connection)
		{
			// Source tasks are marked as DDL tasks as well.
			return new SourceTask { Type = type, Schema = schema, Name = name, Ddl = true, Listener = listener, Controller = controller, Connection = connection };
		}

		public DdlUtilityTask CreateDdlUtilityTask(ObjectType type, string schema, string name, ITaskListener listener, TaskController controller, ConnectionInfo connection, string utility, string args, string outputOption, string source)
		{
			// This is the only factory method that sets Utility, Arguments, OutputOption and
			// Source, and it does not assign Ddl.
			return new DdlUtilityTask { Type = type, Schema = schema, Name = name, Utility = utility, Arguments = args, OutputOption = outputOption, Source = source, Listener = listener, Controller = controller, Connection = connection };
		}

		public CacheTask CreateCacheTask(int mode, string key, ITaskListener listener, TaskController controller)
		{
			// Mode is passed through without any check, and, as with batches, no connection is
			// attached.
			return new CacheTask { Mode = mode, Key = key, Listener = listener, Controller = controller };
		}
	}
}
