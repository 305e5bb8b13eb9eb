using System;
using System.Collections;
using System.IO;
using System.Reflection;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vtask;
using IBM.Data.Tools.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModelTests
{
	/// <summary>
	/// Collects what the model raises and what tasks report.
	/// </summary>
	public class Recorder : NoOpHandler
	{
		public ArrayList Events = new ArrayList();

		public override void Handle(object sender, ObjectEventArgs e)
		{
			Events.Add(e);
		}

		public string Stored()
		{
			TaskController.GetInstance().Wait();
			string xml = "";
			foreach (ObjectEventArgs e in Events)
				xml += e.ServerName;
			return xml;
		}
	}

	public class ResultListener : TaskResultListener
	{
		public ArrayList Results = new ArrayList();

		public override bool HandleTaskResult(object sender, TaskResult result)
		{
			Results.Add(result.Data);
			return true;
		}
	}

	public static class Fresh
	{
		public static readonly string User = Environment.GetEnvironmentVariable("DB2_STUB_USER") ?? "db2inst1";
		public static readonly string Password = Environment.GetEnvironmentVariable("DB2_STUB_PASSWORD") ?? "db2inst1";
		private static bool serverReady;

		/// <summary>
		/// Points the application-data folder at a new empty one and forgets the shared model, as a
		/// new user's first start.
		/// </summary>
		public static void Reset()
		{
			string dir = Path.Combine(Path.GetTempPath(), "modeltests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
			typeof(ModelManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		public static ModelManager Model(NoOpHandler handler)
		{
			Reset();
			return ModelManager.GetOrCreate(handler);
		}

		public static string File(string name)
		{
			return FileUtil.getDefaultCacheLocation(false) + "\\" + name;
		}

		/// <summary>
		/// A fresh model with LUW connections to the stand-in server, the first one selected; the ADMIN
		/// schema is created once per run.
		/// </summary>
		public static ModelManager Connected(NoOpHandler handler, params string[] names)
		{
			ModelManager model = Model(handler);
			foreach (string name in names)
				model.GetObjectNameFor(new ConnectionInfo(name, DbPlatformName.DBMS_DB2_LUW, "SAMPLE", "localhost", User, Password), new ObjectSet());
			model.SetDatabaseName(names[0]);
			if (!serverReady)
				Assert.Equal("", Run(model, System.IO.File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Fresh).Assembly.Location), "admin.sql"))));
			serverReady = true;
			return model;
		}

		public static string Run(ModelManager model, string sql)
		{
			string output;
			model.BuildOutput(sql, "", null, out output);
			return output;
		}
	}
}
