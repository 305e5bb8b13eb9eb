/*
 * ModelManager answers requests for database object scripts, connection data and cached values
 * from one XML cache document that every instance shares through the static
 * CacheManager.CacheDocument. Each instance keeps its own current selection, DatabaseName and
 * ConnectionInfo, and every task it builds runs against that ConnectionInfo. Callers should select
 * the database first (most public calls do this through SelectDatabase). Script requests look in
 * the cache first and, on a miss, build a task from StatementFactory. Execute returns rows at
 * once, which ScriptFromDataSet stores; Run returns nothing, and the rows arrive later in
 * HandleTaskResult, which stores them and raises modelResultEvent.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;
using IBM.Data.Tools.db2vtask;
using IBM.Data.Tools.db2vdbtk;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vutlx;

namespace IBM.Data.Tools.Model
{
 /// <summary>
 /// Every task built here gets this instance as its listener, so the results of tasks started with
 /// Run come back through HandleTaskResult.
 /// </summary>
 public class ModelManager : TaskResultListener
 {
  public delegate void ModelResultHandler(object sender, ObjectEventArgs e);

  /// <summary>
  /// Raised by OnModelResult with the args that cache.StoreResult returned, or with null when a
  /// task result carried no data.
  /// </summary>
  public event ModelResultHandler modelResultEvent;

  /// <summary>
  /// The current selection. SetDatabaseName and SetDefaultCxml assign these two, and every task
  /// factory call passes this.ConnectionInfo.
  /// </summary>
  internal string DatabaseName;
  internal TaskController TaskContext;
  internal DbTaskFactory StatementFactory;
  internal ConnectionInfo ConnectionInfo;
  private CacheManager cache;
  /// <summary>
  /// Shared instance returned by GetOrCreate. The static constructor sets it to null.
  /// </summary>
  private static ModelManager instance;
  private static Tracer trace;

  /// <summary>
  /// Only the first call builds the instance, writes the master model to the file system and then
  /// calls Save. Later calls return the same instance and ignore their handler, so a handler passed
  /// on a second call is never subscribed.
  /// </summary>
  public static ModelManager GetOrCreate(NoOpHandler handler)
  {
   if (instance == null)
   {
    instance = new ModelManager(handler);
    VSCache.Model.createMaster().SaveToFileSystemSync();
    instance.Save();
   }
   return instance;
  }

  /// <summary>
  /// Returns the static document itself, which is the same object for every ModelManager.
  /// </summary>
  public XmlDocument DomInstance
  {
   get
   {
    return CacheManager.CacheDocument;
   }
  }

  /// <summary>
  /// Nothing subscribes to modelResultEvent here. Results that reach HandleTaskResult are still
  /// stored in the cache, but no handler is called. ForDatabase uses this form.
  /// </summary>
  public ModelManager()
  {
   this.cache = new CacheManager();
   this.TaskContext = TaskController.GetInstance();
   this.StatementFactory = new DbTaskFactory();
  }

  public ModelManager(NoOpHandler handler)
  {
   this.cache = new CacheManager();
   this.TaskContext = TaskController.GetInstance();
   this.StatementFactory = new DbTaskFactory();
   // A null handler leaves the event without subscribers, as the parameterless constructor does.
   if (handler != null)
    this.modelResultEvent += new ModelResultHandler(handler.Handle);
  }

  /// <summary>
  /// Both constructors set cache, so this returns the shared document's InnerXml. The empty string
  /// is returned only if cache is null.
  /// </summary>
  public string GetXml()
  {
   string ret_str;

   if (cache != null)
    ret_str = CacheManager.CacheDocument.InnerXml;
   else
    ret_str = "";

   return ret_str;
  }

  /// <summary>
  /// The matching connection node is wrapped in a DATACONNECTIONS root after the XML header. When
  /// no node matches the selector, the method returns an empty string.
  /// </summary>
  public string GetDataConnectionXml(string dbConnName)
  {
   string ret_str, xpath;
   XmlNode dbNode;

   ret_str = "";
   if (cache != null)
   {
    xpath = cache.BuildConnectionSelector(dbConnName);
    dbNode = CacheManager.CacheDocument.SelectSingleNode(xpath);
    if (dbNode != null)
    {
     ret_str = XmlUtil.GetHeader();
     ret_str += "<DATACONNECTIONS>";
     ret_str += dbNode.OuterXml;
     ret_str += "</DATACONNECTIONS>";
    }
   }

   return ret_str;
  }

  /// <summary>
  /// The import writes this.ConnectionInfo through the out parameter in every case. A failed import
  /// therefore leaves ConnectionInfo null, and DatabaseName is changed only when the import
  /// succeeds.
  /// </summary>
  private void SetDefaultCxml(XmlDocument source, string name)
  {
   cache.ImportConnection(source, name, out this.ConnectionInfo);
   if (this.ConnectionInfo == null)
    return;
   else
    DatabaseName = name;
  }

  /// <summary>
  /// Copies the source's children into the cache and does not touch DatabaseName or ConnectionInfo.
  /// An instance built this way has no selection until a name is selected.
  /// </summary>
  private void SetDefaultCxml(XmlDocument source)
  {
   cache.CopyDocumentChildren(source);
  }

  /// <summary>
  /// A null or empty name returns at once and changes nothing.
  /// </summary>
  public void SetDatabaseName(string name)
  {
   if (name == null)
    return;
   if (name.Length == 0)
    return;

   // DatabaseName and ConnectionInfo change only when the cache knows the connection. An unknown
   // name leaves both, and the cache's selection, as they were.
   ConnectionInfo info;
   cache.SelectConnection(name, out info);
   if (info != null)
   {
    this.ConnectionInfo = info;
    DatabaseName = name;
   }
  }

  /// <summary>
  /// An empty name reselects the current DatabaseName instead. For example, SelectDatabase("")
  /// while DatabaseName is "SAMPLE" reselects SAMPLE. If DatabaseName is empty too, nothing
  /// changes.
  /// </summary>
  private void SelectDatabase(string name)
  {
   if (name != null && name.Length != 0)
    SetDatabaseName(name);
   else
    SetDatabaseName(DatabaseName);
  }

  /// <summary>
  /// Sets the platform and version on the node that the selector picks, and leaves the current
  /// selection as it is.
  /// </summary>
  public void ConnectPlatform(string name, DbPlatformName plat, DbPlatformVersion ver)
  {
   string selector = cache.BuildConnectionSelector(name);
   cache.SetConnectionPlatform(selector, plat, ver);
  }

  /// <summary>
  /// Returns the result of cache.TryLoadCache. GetOrCreate calls this once, right after the master
  /// model is written.
  /// </summary>
  public bool Save()
  {
   return cache.TryLoadCache();
  }

  /// <summary>
  /// Returns the result of cache.SaveCache.
  /// </summary>
  public bool HasChanges()
  {
   return cache.SaveCache();
  }

  /// <summary>
  /// Returns null for a null or empty name, or when the shared document is missing. Otherwise it
  /// returns a new instance, subscribed to handler, that imports the named connection from the
  /// shared document.
  /// </summary>
  public ModelManager ForDocument(NoOpHandler handler, string dbConnName)
  {
   ModelManager mod;

   if (dbConnName == null)
    return null;
   else if (dbConnName.Length == 0)
    return null;
   else if (CacheManager.CacheDocument == null)
    return null;

   mod = new ModelManager(handler);
   mod.SetDefaultCxml(CacheManager.CacheDocument, dbConnName);
   return mod;
  }

  /// <summary>
  /// Works like ForDocument, but the new instance has no event subscriber.
  /// </summary>
  public ModelManager ForDatabase(string dbConnName)
  {
   ModelManager mod;

   if (dbConnName == null)
    return null;
   else if (dbConnName.Length == 0)
    return null;
   else if (CacheManager.CacheDocument == null)
    return null;

   mod = new ModelManager();
   mod.SetDefaultCxml(CacheManager.CacheDocument, dbConnName);
   return mod;
  }

  /// <summary>
  /// The new instance copies the shared document's children and has no connection selected.
  /// </summary>
  public ModelManager CreateFromDocument(NoOpHandler handler)
  {
   ModelManager mod;

   if (CacheManager.CacheDocument == null)
    return null;

   mod = new ModelManager(handler);
   mod.SetDefaultCxml(CacheManager.CacheDocument);
   return mod;
  }

  /// <summary>
  /// The objects argument is passed on unchanged. GetScriptOrDefault is the form that substitutes
  /// the stored object set when objects is empty.
  /// </summary>
  public string GetScriptFor(ObjectType type, ObjectSet objects, string dbName, bool wait)
  {
   SelectDatabase(dbName);
   return GetObjectText(type, objects, wait);
  }

  public string GetScriptOrDefault(ObjectType type, ObjectSet objects, string dbName, bool cacheOnly, bool wait)
  {
   SelectDatabase(dbName);
   return GetObjectScript(type, objects, cacheOnly, wait);
  }

  /// <summary>
  /// Stores the DataSet in the cache and returns the ServerName of the args that the cache gives
  /// back. A null or table-less DataSet, or args with no ServerName, yields null.
  /// </summary>
  private string ScriptFromDataSet(DbTask task, DataSet ds)
  {
   if (ds == null || ds.Tables.Count == 0)
    return null;

   ObjectEventArgs args = cache.StoreResult(task, ds);
   if (args == null || args.ServerName == null || args.ServerName.Length == 0)
    return null;

   return args.ServerName;
  }

  /// <summary>
  /// Only the first DataSet is used, and any later ones are ignored.
  /// </summary>
  private string ScriptFromResults(DbTask task, ArrayList results)
  {
   if (results == null || results.Count == 0)
    return null;

   return ScriptFromDataSet(task, (DataSet)results[0]);
  }

  /// <summary>
  /// The cache is checked first. A hit is returned, and cacheOnly returns the hit or null without
  /// contacting the database. On a miss with wait false, the task runs in the background and null
  /// is returned; the result reaches HandleTaskResult later. With wait true, a non-empty error text
  /// is returned in place of a script.
  /// </summary>
  public string GetObjectScript(ObjectType type, ObjectSet objects, bool cacheOnly, bool wait)
  {
   // GetObjectInfo reselects DatabaseName and loads the stored object set for it. It returns null
   // when DatabaseName is empty.
   if (objects == null || objects.GetObjects().Count == 0)
    objects = GetObjectInfo(type);

   string script = cache.GetObjectXml(type, objects);
   if (script != null || cacheOnly)
    return script;

   ObjectSetDdlTask task = StatementFactory.CreateObjectSetDdlTask(type, objects, this, TaskContext, this.ConnectionInfo);
   if (!wait)
   {
    task.Run();
    return script;
   }

   string error = null;
   ArrayList results = task.Execute(out error);
   if (error != null && error.Length != 0)
    return error;

   return ScriptFromResults(task, results);
  }

  public string GetObjectText(ObjectType type, ObjectSet objects, bool wait)
  {
   string script = null;
   // An exception's message is returned in place of a script, as an error text is.
   try
   {
    // A cache hit skips the task. On a miss, only wait true executes the task, and an error text
    // takes the place of the script.
    script = cache.GetObjectXml(type, objects);
    if (script == null)
    {
     ObjectSetDdlTask task = StatementFactory.CreateObjectSetDdlTask(type, objects, this, TaskContext, this.ConnectionInfo);
     if (wait)
     {
      string error = null;
      ArrayList results = task.Execute(out error);
      if (error != null && error.Length != 0)
       script = error;
      else
       script = ScriptFromResults(task, results);
     }
    }
   }
   catch (Exception e)
   {
    script = e.Message;
   }
   return script;
  }

  public string GetNamedScript(ObjectType type, string dbName)
  {
   SelectDatabase(dbName);
   return GetScript(type);
  }

  /// <summary>
  /// Uses the object set stored for the current connection. On a cache miss it starts a background
  /// task and returns null; the script arrives later through HandleTaskResult.
  /// </summary>
  public string GetScript(ObjectType type)
  {
   ObjectSet objects = cache.LoadObjectSet(type);
   string script = cache.GetObjectXml(type, objects);
   if (script == null)
   {
    ObjectSetDdlTask task = StatementFactory.CreateObjectSetDdlTask(type, objects, this, TaskContext, this.ConnectionInfo);
    task.Run();
   }
   return script;
  }

  public void ApplyScript(ObjectType type, ObjectSet objects, string dbName)
  {
   SelectDatabase(dbName);
   ExecuteScript(type, objects);
  }

  /// <summary>
  /// Runs in the background, so the DDL result is seen only through HandleTaskResult and
  /// modelResultEvent.
  /// </summary>
  public void ExecuteScript(ObjectType type, ObjectSet objects)
  {
   ObjectSetDdlTask task = StatementFactory.CreateObjectSetDdlTask(type, objects, this, TaskContext, this.ConnectionInfo);
   task.Run();
  }

  public string GetNamedObjectScript(ObjectType type, string schema, string name, string dbName)
  {
   SelectDatabase(dbName);
   return GetSchemaScript(type, schema, name);
  }

  /// <summary>
  /// Runs synchronously. Each returned DataSet is stored, and the last one that yields text wins.
  /// For example, texts "A", null and "C" give "C". Results with no error and no rows give null,
  /// and an exception's message is returned as the script.
  /// </summary>
  public string GetSchemaScript(ObjectType type, string schema, string name)
  {
   string script = null;
   string error = null;
   try
   {
    NamedDdlTask task = StatementFactory.CreateNamedDdlTask(type, schema, name, this, TaskContext, this.ConnectionInfo);
    ArrayList results = task.Execute(out error);
    if (!StringHelper.HasValue(error) && results != null && results.Count != 0)
    {
     foreach (DataSet ds in results)
     {
      string text = ScriptFromDataSet(task, ds);
      if (text != null)
       script = text;
     }
    }
    else if (StringHelper.HasValue(error))
     script = error;
   }
   catch (Exception e)
   {
    script = e.Message;
   }
   return script;
  }

  public void RunObjectTasks(ObjectType type, ObjectSet objects, string dbName)
  {
   SelectDatabase(dbName);
   RunObjectTasks(type, objects);
  }

  /// <summary>
  /// The DDL task comes before the object-set task in the batch, and a null task is left out. When
  /// the factory builds neither task, nothing runs.
  /// </summary>
  public void RunObjectTasks(ObjectType type, ObjectSet objects)
  {
   ObjectSetDdlTask ddlTask = StatementFactory.CreateObjectSetDdlTask(type, objects, this, TaskContext, this.ConnectionInfo);
   ObjectSetTask objectTask = StatementFactory.CreateObjectSetTask(type, objects, this, TaskContext, this.ConnectionInfo);
   ArrayList tasks = new ArrayList();

   if (ddlTask != null)
    tasks.Add(ddlTask);
   if (objectTask != null)
    tasks.Add(objectTask);
   if (tasks.Count == 0)
    return;

   BatchTask batch = StatementFactory.CreateBatchTask(tasks, this, TaskContext);
   batch.Run();
  }

  public void RefreshObjects(ObjectType type, ObjectSet objects, string dbName)
  {
   SelectDatabase(dbName);
   RefreshObjects(type, objects);
  }

  public void RefreshObjects(ObjectType type, ObjectSet objects)
  {
   RunObjectTasks(type, objects);
  }

  public void RunNamedTasks(string schema, string name, ObjectType type, string dbName)
  {
   SelectDatabase(dbName);
   RunNamedTasks(schema, name, type);
  }

  /// <summary>
  /// Here the named task goes before the DDL task, which is the reverse of the order in
  /// RunObjectTasks.
  /// </summary>
  public void RunNamedTasks(string schema, string name, ObjectType type)
  {
   NamedTask namedTask = StatementFactory.CreateNamedTask(type, schema, name, this, TaskContext, this.ConnectionInfo);
   NamedDdlTask ddlTask = StatementFactory.CreateNamedDdlTask(type, schema, name, this, TaskContext, this.ConnectionInfo);
   ArrayList tasks = new ArrayList();

   if (namedTask != null)
    tasks.Add(namedTask);
   if (ddlTask != null)
    tasks.Add(ddlTask);
   if (tasks.Count == 0)
    return;

   BatchTask batch = StatementFactory.CreateBatchTask(tasks, this, TaskContext);
   batch.Run();
  }

  public void RunNamedTask(string schema, string name, ObjectType type, string dbName, string text)
  {
   try
   {
    SelectDatabase(dbName);
    NamedTask task = StatementFactory.CreateNamedTask(type, schema, name, text, this, TaskContext, this.ConnectionInfo);
    if (task != null)
     task.Run();
   }
   catch (Exception)
   {
   }
  }

  /// <summary>
  /// The return value is true only on failure. An unsupported type or DATABASE returns false with
  /// no SQL. An unknown connection or an SQL error returns true. A successful drop returns false
  /// and removes the object from the cache. On platforms other than DB2 for z/OS, procedures and
  /// functions are dropped by specific name.
  /// </summary>
  public bool DropObject(string schema, string name, ObjectType type, string dbName, DbPlatformName platform)
  {
   bool hasError = false;
   string sql = null;
   string error = null;

   SelectDatabase(dbName);

   switch (type)
   {
    case ObjectType.TABLE:
     sql = "drop table ";
     break;
    case ObjectType.VIEW:
     sql = "drop view ";
     break;
    case ObjectType.PROCEDURE:
     if (platform != DbPlatformName.DBMS_DB2_ZOS)
      sql = "drop specific procedure ";
     else
      sql = "drop procedure ";
     break;
    case ObjectType.FUNCTION:
     if (platform != DbPlatformName.DBMS_DB2_ZOS)
      sql = "drop specific function ";
     else
      sql = "drop function ";
     break;
    case ObjectType.DATABASE:
     // DATABASE drops nothing. It only updates the cache, and the empty sql then makes the method
     // return false.
     cache.RemoveObject(null, null, type, dbName);
     break;
   }

   if (sql == null || sql.Length == 0)
    return hasError;
   // A connection that the cache doesn't hold, named or selected, drops nothing.
   if (CreateConnectionInfo(StringHelper.HasValue(dbName) ? dbName : DatabaseName) == null)
    return true;

   // The quoted copies go into the SQL, and the raw schema and name are used for the cache removal
   // after a successful drop.
   string quotedSchema = schema;
   string quotedName = name;
   IdentifierParser.QuoteIdentifier(ref quotedSchema);
   IdentifierParser.QuoteIdentifier(ref quotedName);
   // On z/OS the quoted parts are trimmed before they are joined with a dot.
   if (platform != DbPlatformName.DBMS_DB2_ZOS)
    sql = sql + quotedSchema + "." + quotedName;
   else
    sql = sql + quotedSchema.Trim() + "." + quotedName.Trim();

   SqlTask task = StatementFactory.CreateSqlTask(sql, "", null, TaskContext, this.ConnectionInfo);
   task.Execute(out error);
   if (error != null && error.Length != 0)
    hasError = true;
   else
    cache.RemoveObject(schema, name, type, StringHelper.HasValue(dbName) ? dbName : DatabaseName);

   return hasError;
  }

  /// <summary>
  /// Changes only the cache, by removing the DATABASE entry for dbName as DropObject's DATABASE
  /// case does. No SQL is sent.
  /// </summary>
  public void ExecuteBatch(string dbName)
  {
   SelectDatabase(dbName);
   cache.RemoveObject(null, null, ObjectType.DATABASE, dbName);
  }

  /// <summary>
  /// With cacheOnly, the object's cache entry is removed under dbName, or under the current name
  /// when dbName is empty. Otherwise a catalog task runs in the background with the handle passed
  /// through.
  /// </summary>
  public void RegisterObject(string schema, string name, ObjectType type, string dbName, DbPlatformName platform, IntPtr handle, bool cacheOnly)
  {
   SelectDatabase(dbName);
   if (cacheOnly)
   {
    cache.RemoveObject(schema, name, type, StringHelper.HasValue(dbName) ? dbName : DatabaseName);
    return;
   }

   CatalogTask task = StatementFactory.CreateCatalogTask(schema, name, type, dbName, platform, handle, "", null, TaskContext, this.ConnectionInfo);
   task.Run();
  }

  public void ClearDocument(string name)
  {
  }

  public string GetQualifiedScript(ObjectType type, string schema, string name, string dbName, bool cacheOnly, bool wait)
  {
   SelectDatabase(dbName);
   return GetSchemaObjectScript(type, schema, name, cacheOnly, wait);
  }

  /// <summary>
  /// Follows the same cache-then-task pattern as GetObjectScript. The lookup is by schema and name
  /// under the current ConnectionInfo, and a named DDL task is used.
  /// </summary>
  public string GetSchemaObjectScript(ObjectType type, string schema, string name, bool cacheOnly, bool wait)
  {
   string script = cache.GetObjectColumnsXml(type, schema, name, this.ConnectionInfo);
   if (script != null || cacheOnly)
    return script;

   NamedDdlTask task = StatementFactory.CreateNamedDdlTask(type, schema, name, this, TaskContext, this.ConnectionInfo);
   if (!wait)
   {
    task.Run();
    return script;
   }

   string error = null;
   ArrayList results = task.Execute(out error);
   if (error != null && error.Length != 0)
    return error;

   return ScriptFromResults(task, results);
  }

  public string GetTableScript(ObjectType type, ObjectSet objects, string dbName, bool cacheOnly, bool wait)
  {
   SelectDatabase(dbName);
   return GetObjectQuery(type, objects, cacheOnly, wait);
  }

  public ArrayList GetFirstNames(out string names)
  {
   names = null;
   return cache.GetConnectionsWithNames(out names);
  }

  /// <summary>
  /// There is no cache lookup here, so cacheOnly always returns null. Without wait, the object-set
  /// task runs in the background and null is returned.
  /// </summary>
  public string GetObjectQuery(ObjectType type, ObjectSet objects, bool cacheOnly, bool wait)
  {
   string script = null;
   if (cacheOnly)
    return script;

   ObjectSetTask task = StatementFactory.CreateObjectSetTask(type, objects, this, TaskContext, this.ConnectionInfo);
   if (!wait)
   {
    task.Run();
    return script;
   }

   string error = null;
   ArrayList results = task.Execute(out error);
   if (error != null && error.Length != 0)
    return error;

   return ScriptFromResults(task, results);
  }

  public string GetSourceScript(ObjectType type, string schema, string name, string text, string dbName)
  {
   SelectDatabase(dbName);
   return GetSourceText(type, schema, name, text);
  }

  /// <summary>
  /// The cache gives a stored file name. When it has none, a source task runs in the background and
  /// the null or empty value is returned.
  /// </summary>
  public string GetSourceText(ObjectType type, string schema, string name, string text)
  {
   string script = cache.GetObjectFileName(type, schema, name, this.ConnectionInfo);
   if (script == null || script.Length == 0)
   {
    SourceTask task = StatementFactory.CreateSourceTask(type, schema, name, text, this, TaskContext, this.ConnectionInfo);
    task.Run();
   }
   return script;
  }

  public string GetSourceOutput(ObjectType type, string schema, string name, string source, string dbName, out string error)
  {
   error = null;
   // The cache lookup and platform use the connection named dbName, or the current ConnectionInfo
   // when the cache has no such connection. The task runs on the current ConnectionInfo.
   ConnectionInfo connection = CreateConnectionInfo(dbName);
   if (connection == null)
    connection = this.ConnectionInfo;
   string script = cache.GetObjectFileName(type, schema, name, connection);
   if (script != null && script.Length != 0)
    return script;

   // Only this synchronous path fills error. A stored file name returns with error still null.
   SourceTask task = StatementFactory.CreateSourceTask(type, schema, name, this, TaskContext, this.ConnectionInfo);
   ArrayList results = task.Execute(out error);
   if (StringHelper.HasValue(error))
    return script;
   if (results == null || results.Count == 0)
    return script;

   // Writes the first DataSet as a DDL file for the resolved connection's platform and returns the
   // path that the cache reports.
   script = cache.WriteObjectDdlFile((DataSet)results[0], type, connection.GetPlatformName(), schema, name, source);
   return script;
  }

  /// <summary>
  /// A cached qualified script is tried first, and then a synchronous fetch. The source output is
  /// requested only when one of them yields text. That text serves only as the condition and is not
  /// returned; otherwise the result is null.
  /// </summary>
  public string GetOutputScript(ObjectType type, string schema, string source, string name, string dbName, out string error)
  {
   string result = null;
   error = null;

   SelectDatabase(dbName);

   string text = GetQualifiedScript(type, schema, name, dbName, true, false);
   if (!StringHelper.HasValue(text))
    text = GetQualifiedScript(type, schema, name, dbName, false, true);

   if (StringHelper.HasValue(text))
    result = GetSourceOutput(type, schema, name, source, dbName, out error);

   return result;
  }

  public XmlNode FindNode(string name)
  {
   return cache.FindProcedureNode(name);
  }

  public string GetDdlScript(ObjectType type, string schema, string name, bool wait, string dbName, string source)
  {
   SelectDatabase(dbName);
   return GetDdlText(type, schema, name, wait, source);
  }

  /// <summary>
  /// A non-empty cached DDL is returned at once. On a miss, the name is escaped and a command line
  /// for the db2look utility is built. The name goes between escaped quotes, \"name\".
  /// </summary>
  public string GetDdlText(ObjectType type, string schema, string name, bool wait, string source)
  {
   string script = cache.LoadObjectDdl(type, schema, name, this.ConnectionInfo, source);
   if (script != null && script.Length != 0)
    return script;

   string utility = DB2Utils.db2look.ToString();
   string args = "";
   string escapedName = name;
   int pos;
   int start = 0;

   // A trailing backslash is doubled; one followed by a quote or another backslash also gets a
   // backslash inserted in front. For example, a name of a\"b becomes a\\\"b.
   while ((pos = escapedName.IndexOf('\\', start)) >= 0)
   {
    // A backslash at the very end is doubled. start then lies past the end, so IndexOf returns -1
    // and the loop stops. For example, ab\ becomes ab\\.
    if (pos + 1 == escapedName.Length)
    {
     escapedName = escapedName.Insert(pos, "\\");
     start = pos + 2;
     continue;
    }

    // A backslash followed by any other character is left alone, and the search resumes right
    // after it.
    string next = escapedName.Substring(pos + 1, 1);
    if (next == "\"" || next == "\\")
    {
     escapedName = escapedName.Insert(pos, "\\");
     start = pos + 2;
    }
    else
     start = pos + 1;
   }

   start = 0;
   // Each single quote is doubled, so O'Neil becomes O''Neil. Moving start past both quotes keeps
   // the loop from finding the inserted quote again.
   while ((pos = escapedName.IndexOf('\'', start)) >= 0)
   {
    escapedName = escapedName.Insert(pos, "'");
    start = pos + 2;
   }

   start = 0;
   // Each double quote is prefixed with a backslash so it survives inside the \" delimiters built
   // below.
   while ((pos = escapedName.IndexOf('"', start)) >= 0)
   {
    // Moving start by two skips the inserted backslash and the quote, so the same quote isn't
    // matched again.
    escapedName = escapedName.Insert(pos, "\\");
    start = pos + 2;
   }

   // For table T in database SAMPLE with schema S, this gives  -d SAMPLE -t \"T\" -z "S" -a -e -l
   // -x -c . The view form passes no schema, and any other type leaves args empty apart from a
   // terminator.
   if (type == ObjectType.TABLE)
    args = " -d " + this.ConnectionInfo.GetDatabase() + " -t \\\"" + escapedName + "\\\" -z \"" + schema + "\" -a -e -l -x -c ";
   else if (type == ObjectType.VIEW)
    args = " -d " + this.ConnectionInfo.GetDatabase() + " -v \\\"" + escapedName + "\\\" -a -e -l -x -c ";

   string terminator = null;
   // The user's statement terminator, when one is stored and non-empty, is passed to the utility
   // as " -td \"<terminator>\"".
   if (UserSettingsStore.TryGetStatementTerminator(out terminator) && StringHelper.HasValue(terminator))
    args = args + " -td \"" + terminator + "\"";

   // With wait false, the utility task runs in the background and the null or empty cached value
   // is returned.
   DdlUtilityTask task = StatementFactory.CreateDdlUtilityTask(type, schema, name, this, TaskContext, this.ConnectionInfo, utility, args, DdlOutputSettings.DdlOutputFolder, source);
   if (!wait)
   {
    task.Run();
    return script;
   }

   string error = null;
   ArrayList results = task.Execute(out error);
   if (error != null && error.Length != 0)
    return error;

   // When the results give no text, the empty or null cached value is returned.
   string text = ScriptFromResults(task, results);
   return text != null ? text : script;
  }

  /// <summary>
  /// Mode 0 with useCache returns the cached value as it is, even null, without any request. Mode 1
  /// returns a non-empty cached value and otherwise requests one. Any other mode returns null and
  /// does nothing. When a task is started, listener observes it, requested becomes true and null is
  /// returned. For example, mode 1 with a cached "" returns null with requested true.
  /// </summary>
  public string RequestCacheValue(TaskResultListener listener, int mode, string key, bool useCache, out bool requested)
  {
   string value = null;
   requested = false;

   if (mode == 0)
   {
    if (useCache)
     return cache.GetCacheValueForMode(mode, key);
   }
   else if (mode == 1)
   {
    if (useCache)
     value = cache.GetCacheValueForMode(mode, key);
    if (value != null && value.Length != 0)
     return value;
   }
   else
    return value;

   CacheTask task = StatementFactory.CreateCacheTask(mode, key, this, TaskContext);
   task.AddObserver(listener);
   task.Run();
   requested = true;
   return value;
  }

  public string GetDatabaseName(string name)
  {
   return cache.GetConnectionOptionsXml(name);
  }

  public bool HasSchemaEntry(string name, string value)
  {
   return cache.ReplaceConnectionOptions(name, value);
  }

  public ConnectionInfo GetDataConnection()
  {
   return CreateConnectionInfo(DatabaseName);
  }

  /// <summary>
  /// Looks up a connection without changing the current selection. A null or empty name gives null.
  /// </summary>
  public ConnectionInfo CreateConnectionInfo(string name)
  {
   ConnectionInfo info;

   if (name == null || name.Length == 0)
    return null;

   cache.FindConnectionNode(name, out info);
   return info;
  }

  public string ResolveSchema(string name, bool value)
  {
   if (name == null || name.Length == 0)
    return null;

   return cache.ExportConnectionXml(name, value);
  }

  /// <summary>
  /// Builds a string with database, user id and password from the stored connection. An empty or
  /// unknown name gives null.
  /// </summary>
  public string BuildConnectionString(string name)
  {
   if (name == null || name.Length == 0)
    return null;

   ConnectionInfo info = CreateConnectionInfo(name);
   if (info == null)
    return null;

   return "database=" + info.GetDatabase() +
     ";user id=" + info.GetUserId() +
     ";password=" + info.GetPassword();
  }

  public void SaveConnection(ConnectionInfo info)
  {
   if (info == null)
    return;

   cache.GetConnectionXml(info);
  }

  public string GetConnectionName(string name, ConnectionInfo info)
  {
   string ret_str = null;

   // The connection XML is imported only when info is given and the name isn't empty. Otherwise
   // the result is null.
   if (info != null && name != null && name.Length != 0)
    ret_str = cache.ImportConnectionXml(name, info);

   return ret_str;
  }

  public ObjectSet GetObjectInfo(ObjectType type)
  {
   return GetObjectInfoNamed(type, DatabaseName);
  }

  /// <summary>
  /// Selecting the name here changes the current selection for later calls. An unknown name keeps
  /// the previous selection, and the object set is then loaded for that previous connection.
  /// </summary>
  public ObjectSet GetObjectInfoNamed(ObjectType type, string dbName)
  {
   if (dbName == null || dbName.Length == 0)
    return null;

   SetDatabaseName(dbName);
   return cache.LoadObjectSet(type);
  }

  public void UpdateObjectInfo(ObjectType type, ObjectSet objects)
  {
   UpdateObjectInfoNamed(type, objects, DatabaseName);
  }

  /// <summary>
  /// A null object set or an empty name changes nothing. Otherwise the name is selected and the
  /// stored set for type is replaced.
  /// </summary>
  public void UpdateObjectInfoNamed(ObjectType type, ObjectSet objects, string dbName)
  {
   if (dbName == null || dbName.Length == 0)
    return;
   if (objects == null)
    return;

   SetDatabaseName(dbName);
   cache.ReplaceObjectSet(type, objects);
  }

  public string GetObjectNameFor(ConnectionInfo info, ObjectSet objects)
  {
   return cache.ExportObjectXml(info, objects);
  }

  /// <summary>
  /// The connection is selected before it is removed, so DatabaseName and ConnectionInfo still
  /// refer to it afterwards.
  /// </summary>
  public void RemoveEntry(string name)
  {
   if (name == null || name.Length == 0)
    return;

   SetDatabaseName(name);
   cache.RemoveConnection(name);
  }

  public void SaveNames(string name, string value)
  {
   cache.SetConnectionAttribute(name, value);
  }

  public string GetDatabaseLabel()
  {
   return cache.BuildCacheXml();
  }

  public ArrayList GetObjectList()
  {
   return cache.GetConnections();
  }

  public ArrayList GetRoutineList()
  {
   return cache.ListConnectionNodes();
  }

  public bool FindObjects(string dbName, string schema, DbObjectType[] types, out ArrayList list)
  {
   return cache.FindDbObjects(dbName, schema, types, out list);
  }

  public bool TryFindObjects(string dbName, string schema, DbObjectType[] types, out ArrayList list)
  {
   return cache.FindObjectsBySchema(dbName, schema, types, out list);
  }

  public bool TryFindObjectsIn(string dbName, string schema, string name, DbObjectType[] types, out ArrayList list)
  {
   return cache.FindObjectsAcrossSchemas(dbName, schema, name, types, out list);
  }

  public bool TryFindRoutines(string dbName, string schema, RoutineType[] types, out ArrayList list)
  {
   return cache.FindRoutines(dbName, schema, types, out list);
  }

  public static bool ResolveOutput(string path, string name, out string value)
  {
   value = null;
   // These static helpers read and write values by path in the shared document without any
   // instance state.
   return XmlQueryHelper.TryGetValue(path, name, CacheManager.CacheDocument, out value);
  }

  public static bool TryResolveSingle(string path, out string value)
  {
   value = null;
   return XmlQueryHelper.TryGetValue(path, CacheManager.CacheDocument, out value);
  }

  /// <summary>
  /// The document is passed by ref, so the helper can replace the shared document.
  /// </summary>
  public static bool ResolveInto(string path, string name, string value)
  {
   return XmlQueryHelper.SetValue(path, name, value, ref CacheManager.CacheDocument);
  }

  public static bool ResolveNames(string path, string value)
  {
   return XmlQueryHelper.SetValue(path, value, ref CacheManager.CacheDocument);
  }

  /// <summary>
  /// Receives the results of tasks started with Run. The sender is cast to DbTask for the cache.
  /// The event is raised even when there was no data, in that case with null args. The method
  /// returns true in every case.
  /// </summary>
  public override bool HandleTaskResult(object sender, TaskResult result)
  {
   trace.TraceEntry("TaskResultSetAdded", Tracer.Level.Info, 1, "Model.cs", 10);
   ObjectEventArgs args = null;

   if (result.Data != null)
   {
    trace.TraceData(15, result.Data.GetXml());
    args = cache.StoreResult((DbTask)sender, result.Data);
   }

   OnModelResult(args);
   trace.TraceExit(20, 0);
   return true;
  }

  public virtual void OnModelResult(ObjectEventArgs args)
  {
   if (modelResultEvent != null)
    modelResultEvent(this, args);
  }

  /// <summary>
  /// The task reports to the caller's listener instead of this instance, so its rows are not stored
  /// in the cache here.
  /// </summary>
  public string BuildAndRun(string sql, string options, TaskResultListener listener)
  {
   string ret_str = "";
   try
   {
    SqlTask task = StatementFactory.CreateSqlTask(sql, options, listener, TaskContext, this.ConnectionInfo);
    task.Run();
   }
   catch (Exception)
   {
   }
   return ret_str;
  }

  /// <summary>
  /// The out value is the task's error text, an empty string when the factory returns no task, or
  /// an exception's message.
  /// </summary>
  public void BuildOutput(string sql, string options, TaskResultListener listener, out string output)
  {
   output = "";
   try
   {
    SqlTask task = StatementFactory.CreateSqlTask(sql, options, listener, TaskContext, this.ConnectionInfo);
    if (task != null)
     task.Execute(out output);
   }
   catch (Exception e)
   {
    output = e.Message;
   }
  }

  /// <summary>
  /// Uses the same return meaning as DropObject but handles only triggers and indexes, with no
  /// platform-specific syntax. A missing connection, a missing task, an SQL error or any exception
  /// returns true. Success removes the object from the cache under its parent table.
  /// </summary>
  public bool DropRelatedObject(string schema, string name, ObjectType type, ObjectType parentType, string dbName, string tableName, string tableSchema)
  {
   bool hasError = false;
   string sql = null;

   try
   {
    SelectDatabase(dbName);

    switch (type)
    {
     case ObjectType.TRIGGER:
      sql = "drop trigger ";
      break;
     case ObjectType.INDEX:
      sql = "drop index ";
      break;
    }

    if (sql == null || sql.Length == 0)
     return hasError;
    if (CreateConnectionInfo(StringHelper.HasValue(dbName) ? dbName : DatabaseName) == null)
     return true;

    string quotedSchema = schema;
    string quotedName = name;
    IdentifierParser.QuoteIdentifier(ref quotedSchema);
    IdentifierParser.QuoteIdentifier(ref quotedName);
    sql = sql + quotedSchema + "." + quotedName;

    SqlTask task = StatementFactory.CreateSqlTask(sql, "", null, TaskContext, this.ConnectionInfo);
    if (task == null)
     return true;

    string error = null;
    task.Execute(out error);
    if (error != null && error.Length != 0)
     return true;

    cache.RemoveRelatedObject(schema, name, type, parentType, this.ConnectionInfo, tableSchema, tableName);
   }
   catch (Exception)
   {
    hasError = true;
   }
   return hasError;
  }

  public string GetCombinedScript(ObjectType type, ObjectType relatedType, string schema, string name, ObjectSet objects, string nodeName, string dbName)
  {
   SelectDatabase(dbName);
   return GetCombinedText(type, relatedType, schema, name, objects, nodeName);
  }

  /// <summary>
  /// A cached node is used when present. Otherwise the related script is fetched synchronously for
  /// the current DatabaseName.
  /// </summary>
  public string GetCombinedText(ObjectType type, ObjectType relatedType, string schema, string name, ObjectSet objects, string nodeName)
  {
   string script = cache.GetNodeXml(type, objects, nodeName);
   if (script == null || script.Length == 0)
    script = GetRelatedScript(type, relatedType, schema, name, objects, DatabaseName);
   return script;
  }

  /// <summary>
  /// A missing task or an exception gives null, and a non-empty error text is returned in place of
  /// the script.
  /// </summary>
  public string GetRelatedScript(ObjectType type, ObjectType relatedType, string schema, string name, ObjectSet objects, string dbName)
  {
   string script = null;
   SelectDatabase(dbName);
   try
   {
    ObjectSetDdlTask task = StatementFactory.CreateObjectSetDdlTask(type, relatedType, schema, name, objects, this, TaskContext, this.ConnectionInfo);
    if (task == null)
     return script;

    string error = null;
    ArrayList results = task.Execute(out error);
    if (error != null && error.Length != 0)
     return error;

    script = ScriptFromResults(task, results);
   }
   catch (Exception)
   {
   }
   return script;
  }

  public void SaveDocumentFile(string name)
  {
   // The relative file name resolves against the process's current directory. For example, name
   // "A" saves to xmlA.xml.
   CacheManager.CacheDocument.Save("xml" + name + ".xml");
  }

  /// <summary>
  /// An empty wanted value matches only an empty actual value. Otherwise the two must match with
  /// case ignored, so "srv" equals "SRV".
  /// </summary>
  private static bool SameValue(string wanted, string actual)
  {
   if (!StringHelper.HasValue(wanted))
    return !StringHelper.HasValue(actual);

   return StringHelper.HasValue(actual) && string.Compare(wanted, actual, true) == 0;
  }

  /// <summary>
  /// Returns the first stored connection whose database matches with case ignored, where both
  /// database values must be non-empty, and whose server and user id pass SameValue. It is
  /// serialized as a DATACONNECTION element. On a false result, connection and xml stay null, and
  /// any exception also gives false.
  /// </summary>
  public bool FindConnection(string server, string database, string userId, out ConnectionInfo connection, out string xml)
  {
   connection = null;
   xml = null;
   bool found = false;

   try
   {
    ArrayList connections = GetObjectList();
    foreach (ConnectionInfo info in connections)
    {
     if (!StringHelper.HasValue(database) || !StringHelper.HasValue(info.GetDatabase()))
      continue;
     if (string.Compare(database, info.GetDatabase(), true) != 0)
      continue;
     if (!SameValue(server, info.GetServer()))
      continue;
     if (!SameValue(userId, info.GetUserId()))
      continue;

     XmlDocument doc = new XmlDocument();
     XmlNode node = doc.CreateElement(CacheElem.DATACONNECTION.ToString());
     ConnectionNodeMapper.FillNode(doc, info, ref node);
     if (node == null || !StringHelper.HasValue(node.OuterXml))
      continue;

     xml = node.OuterXml;
     found = true;
     connection = info;
     break;
    }
   }
   catch
   {
    found = false;
   }
   return found;
  }

  /// <summary>
  /// The static constructor runs before the first use of the class, so trace is ready before
  /// HandleTaskResult can be called.
  /// </summary>
  static ModelManager()
  {
   instance = null;
   trace = new Tracer();
  }
 }
}
