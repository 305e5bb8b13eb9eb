/*
 * Console harness that drives a model manager. The entry point builds a ModelTester, which gets or
 * creates a manager by passing itself, then requests a cache value with a TaskResultTester
 * listener. It then blocks on the task controller and asks whether the model has changes.
 * ObjectEventArgs carries an object's server, database, schema, name, kind and platform into
 * Handle, which prints them. TaskResultTester prints each task result's data as XML.
 */
using System;

namespace IBM.Data.Tools.Model
{
  public class ObjectEventArgs : System.EventArgs
  {
    public readonly IBM.Data.Tools.db2vcxml.ObjectType Kind;

    public readonly IBM.Data.Tools.db2vcxml.DbPlatformName Platform;
    
    public readonly string ServerName;
    
    public readonly string DatabaseName;
    
    public readonly string SchemaName;
    
    public readonly string ObjectName;
    
    
      /// <summary>
      /// The parameter order differs from the field order: kind and databaseName come after
      /// objectName, so positional calls must follow this signature.
      /// </summary>
      public ObjectEventArgs(string serverName, string schemaName, string objectName, IBM.Data.Tools.db2vcxml.ObjectType kind, string databaseName, IBM.Data.Tools.db2vcxml.DbPlatformName platform)
      {
         this.ServerName = serverName;
         this.SchemaName = schemaName;
         this.ObjectName = objectName;
         this.Kind = kind;
         this.DatabaseName = databaseName;
         this.Platform = platform;
      }
  }
}


namespace modelTest
{
	class Launcher
	{

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
        static void Main(string[] args)
		{
			ModelTester clientA = new ModelTester();
         clientA.Initialize();
      }
	}
}


namespace modelTest {

public class ModelTester : IBM.Data.Tools.Model.NoOpHandler
{

   public IBM.Data.Tools.Model.ModelManager PrimaryModel;

   public IBM.Data.Tools.Model.ModelManager SecondaryModel;

   public IBM.Data.Tools.Model.ModelManager TertiaryModel;
	
   public override void Handle(object sender, IBM.Data.Tools.Model.ObjectEventArgs e)
   {
      // Concatenation turns a null name into an empty string rather than failing.
      System.Console.WriteLine("In Client: " + e.ServerName + " : " + e.SchemaName + "." + e.ObjectName + " : "
         + e.DatabaseName + " : " + e.Kind + " : " + e.Platform);
   }
   public void Initialize()
   {
      bool requested;
      PrimaryModel = IBM.Data.Tools.Model.ModelManager.GetOrCreate(this);
      PrimaryModel.RequestCacheValue(new TaskResultTester(), 0, null, false, out requested);
      IBM.Data.Tools.db2vtask.TaskController.GetInstance().Wait();
      // The boolean returned by HasChanges is discarded, so the call is made only for its own
      // effects.
      PrimaryModel.HasChanges();
   }
}
}


namespace modelTest
{
	public class TaskResultTester : IBM.Data.Tools.db2vtask.TaskResultListener
	{
		public override bool HandleTaskResult(object sender, IBM.Data.Tools.db2vtask.TaskResult result)
		{
         System.Console.WriteLine("TaskTester client received result");
         // Data can be null, so GetXml is called only when data is present, and a result without
         // data prints just the first line.
         if (result.Data != null)
         {
               System.Console.WriteLine(result.Data.GetXml());
         }
         // Every result is answered with true, whether or not it carried data.
         return true;
		}
	}
}
