/*
 * Searches cached XML descriptions of database objects for tables, views, procedures, functions
 * and their columns, and turns the matching elements into DbObjectInfo entries appended to a
 * caller-supplied ArrayList. The outer Collect methods loop over connection names and object or
 * routine types and hand each pair to a worker. Each worker builds an XPath from QueryRootPath, a
 * DBCONNNAME or DBPLATFORMNAME predicate and the type name. Most workers use starts-with as a
 * coarse filter, then keep only nodes whose schema or name child equals the requested text
 * exactly, via FindNodeByValue. The shared ObjectDocument is loaded on first use, and the
 * object-of-type and routine searches also query PlatformDocument by the connection's platform.
 */
using System;
using System.Collections;
using System.Xml;

using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.Model
{
  /// <summary>
  /// Every member except the empty constructor is static, so all searches share the three fields
  /// below.
  /// </summary>
  public class DbObjectSearch
  {
    /// <summary>
    /// Every query path starts by appending a bracketed attribute predicate to this value, so it
    /// must select the elements that carry DBCONNNAME or DBPLATFORMNAME attributes.
    /// </summary>
    internal static string QueryRootPath;
    /// <summary>
    /// Object cache for connection-scoped queries, filled from ModelManager's DomInstance by
    /// whichever search method runs first and reused from then on.
    /// </summary>
    internal static XmlDocument ObjectDocument;
    /// <summary>
    /// Document for platform-scoped queries; when it is null, QueryRoutinesByPrefix and
    /// QueryObjectsByPrefix return false at once.
    /// </summary>
    internal static XmlDocument PlatformDocument;

    public DbObjectSearch()
    {}

    // objects of the given types in all given connections
    internal static bool CollectObjectsForConnections(
      string schema,
      DbObjectType[] objectTypes,
      ArrayList connections,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;

      try
      {
        // For each connection, object entries are gathered per requested type; a null or empty
        // type array falls back to tables, views, procedures and functions.
        foreach (string connection in connections)
        {
          if (objectTypes != null && objectTypes.Length != 0)
          {
            for (int i = 0; i < objectTypes.Length; i++)
            {
              DbObjectType objtype = objectTypes[i];
              CollectObjectsOfType(schema, objtype, connection, ref objectInfos);
            }
          }
          else
          {
            CollectObjectsOfType(schema, DbObjectType.TABLE, connection, ref objectInfos);
            CollectObjectsOfType(schema, DbObjectType.VIEW, connection, ref objectInfos);
            CollectObjectsOfType(schema, DbObjectType.PROCEDURE, connection, ref objectInfos);
            CollectObjectsOfType(schema, DbObjectType.FUNCTION, connection, ref objectInfos);
          }
        }
        // A second pass with a null name appends column entries for the same schema through
        // CollectDbObjectNodes, so the list holds object entries followed by column entries. It
        // runs once, after all connections.
        CollectTypedObjects(schema, null, objectTypes, connections, ref objectInfos);
        retval = true;
      }
      catch
      {
        // The called workers catch their own errors, so false here comes from the loop itself,
        // such as a null connections list or an element that is not a string.
        retval = false;
      }
      return retval;
    }

    // get all user visible objects
    internal static bool CollectAllObjectTypes(
      string schema,
      string name,
      string connection,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;

      try {
        // Appends column entries of tables, views, procedures and functions for one connection, in
        // that order, all to the same list.
        CollectDbObjectNodes(schema, name, DbObjectType.TABLE, connection, ref objectInfos);
        CollectDbObjectNodes(schema, name, DbObjectType.VIEW, connection, ref objectInfos);
        CollectDbObjectNodes(schema, name, DbObjectType.PROCEDURE, connection, ref objectInfos);
        CollectDbObjectNodes(schema, name, DbObjectType.FUNCTION, connection, ref objectInfos);
      }
      catch
      { }
      return retval;
    }

    // get all user visible objects
    internal static bool CollectTypedObjects(
      string schema,
      string name,
      DbObjectType[] objectTypes,
      ArrayList connections,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;

      try
      {
        // Each requested type is searched for column entries under this connection; with no types
        // the four default types are searched.
        foreach (string connection in connections)
        {
          if (objectTypes != null && objectTypes.Length != 0)
          {
            for (int i = 0; i < objectTypes.Length; i++)
            {
              DbObjectType obj = objectTypes[i];
              CollectDbObjectNodes(schema, name, obj, connection, ref objectInfos);
            }
          }
          else
          {
            CollectAllObjectTypes(schema, name, connection, ref objectInfos);
          }
          // retval only turns true once a connection has been processed, so an empty connection
          // list returns false although nothing failed.
          retval = true;
        }
      }
      catch
      {
        retval = false;
      }
      return retval;
    }

    // get user visible procedures and functions
    internal static bool CollectRoutinesForConnections(
      string schema,
      string name,
      RoutineType[] routineTypes, // function & procedure types
      ArrayList connections,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;

      try
      {
        // Each requested routine type is searched in turn under this connection, appending to the
        // same list.
        foreach (string connection in connections)
        {
          if (routineTypes != null && routineTypes.Length != 0)
          {
            for (int i = 0; i < routineTypes.Length; i++)
            {
              RoutineType obj = routineTypes[i];
              CollectRoutineNodes(schema, name, obj, connection, ref objectInfos);
            }
          }
          else
          {
            // No routine types means both procedures and functions are searched.
            CollectRoutineGroups(schema, name, connection, ref objectInfos);
          }
          retval = true;
        }
      }
      catch
      {
        retval = false;
      }
      return retval;
    }

    // get user visible routines using cache and xpath
    internal static bool CollectRoutineNodes(
      string schema,
      string name,
      RoutineType routineType,
      string connection,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;
      string nameTag = null, schemaTag = null;

      DbPlatformName platform;
      string xpath;
      try {
        // The first query is scoped to one connection, e.g. connection SAMPLE gives QueryRootPath
        // followed by [@DBCONNNAME="SAMPLE"].
        xpath = string.Concat(QueryRootPath, "[@DBCONNNAME=\"", connection, "\"]");

        switch (routineType)
        {
          case RoutineType.PROCEDURE:
            schemaTag = "PROCSCHEMA";
            nameTag = "PROCNAME";
            break;

          case RoutineType.FUNCTION:
            schemaTag = "FUNCSCHEMA";
            nameTag = "FUNCNAME";
            break;

          default: // do nothing
            break;
        }

        // Entries from the connection cache are appended first; the platform query below adds to
        // the same list and its result replaces retval.
        retval = CollectRoutinesFromDefault(schema, name, routineType, schemaTag, nameTag, xpath, ref objectInfos);

        // The connection info is only used to learn the platform; a null result or the default
        // platform value skips the second query.
        ConnectionInfo connInfo = ModelManager.GetOrCreate(null).CreateConnectionInfo(connection);

        if (connInfo != null)
        {
          platform = connInfo.GetPlatformName();
          if (platform != default(DbPlatformName))
          {
            // The second query swaps the connection predicate for a platform predicate and runs
            // against PlatformDocument with the same schema, name and tags.
            xpath = string.Concat(QueryRootPath, "[@", CacheElem.DBPLATFORMNAME.ToString(), "=\"", platform.ToString(), "\"]");
            retval = QueryRoutinesByPrefix(PlatformDocument, schema, name, routineType, schemaTag, nameTag, xpath, ref objectInfos);
          }
        }
      }
      catch
      {
        retval = false;
      }
      return retval;
    }

    /// <summary>
    /// Picks the XPath string delimiter for text. The caller's default stays unchanged unless text
    /// contains a double quote, in which case it becomes a single quote, so a name ab"c is emitted
    /// as 'ab"c'. Text that StringHelper.HasValue rejects returns false and leaves the quote as it
    /// was.
    /// </summary>
    internal static bool ChooseQuoteChar(
      string text,
      ref string quote) // singlequote/doublequote
    {
      bool retval = false;
      try {
        if (!StringHelper.HasValue(text))
          return false;
        if (text.IndexOf("\"") >= 0)
          quote = "'";
        retval = true;
      } catch { retval = false; }
      return retval;
    }

    /// <summary>
    /// The xpath argument must already hold the root path and DBCONNNAME predicate; this method
    /// only supplies the shared object cache as the document.
    /// </summary>
    internal static bool CollectRoutinesFromDefault(
      string schema,
      string name,
      RoutineType routineType,
      string schemaTag,
      string nameTag,
      string xpath, // db connection name tag
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      // cache
      // The cached DOM is loaded lazily once and then shared by every caller through this static
      // field. It is not refreshed afterwards, and nothing here guards concurrent first use.
      if (ObjectDocument == null)
        ObjectDocument = ModelManager.GetOrCreate(null).DomInstance;
      return QueryRoutinesByPrefix(ObjectDocument, schema, name, routineType, schemaTag, nameTag, xpath, ref objectInfos);
    }

    // local cache
    internal static bool QueryRoutinesByPrefix(
      XmlDocument document,
      string schema,
      string name,
      RoutineType routineType,
      string schemaTag,
      string nameTag,
      string xpath, // db connection name tag
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      // A null document yields false without touching the list.
      bool retval = false;
      try {
        if (document == null)
          return retval;

        string nameQuote = "\"";
        string schemaQuote = "\"";

        // Each nameQuote starts as a double nameQuote and becomes a single nameQuote only if its own text
        // holds a double nameQuote.
        ChooseQuoteChar(schema, ref schemaQuote);
        ChooseQuoteChar(name, ref nameQuote);

        // The routine type names both the plural container and the element. For example, PROCEDURE
        // with name GET and schema ADMIN gives /PROCEDURES/PROCEDURE[starts-with(PROCNAME,"GET")
        // and starts-with(PROCSCHEMA,"ADMIN")]. Without a schema, only the name prefix is tested.
        if (!StringHelper.HasValue(schema))
          xpath = string.Concat(xpath, "/", routineType.ToString(), "S/", routineType.ToString(), "[starts-with(", nameTag, ",", nameQuote, name, nameQuote, ")]");
        else
          xpath = string.Concat(xpath, "/", routineType.ToString(), "S/", routineType.ToString(), "[starts-with(", nameTag, ",", nameQuote, name, nameQuote, ") and starts-with(", schemaTag, ",", schemaQuote, schema, schemaQuote, ")]");

        // The prefix test only narrows the candidates: QueryNodesByName keeps exact matches, so
        // GETDATA, selected above for name GET, is dropped there. With an empty name every routine
        // passes the prefix test but none passes the exact test.
        retval = QueryNodesByName(document, xpath, schema, name, schemaTag, nameTag, ref objectInfos);
      }
      catch
      {
        retval = false;
      }
      return retval;
    }

    /// <summary>
    /// Runs xpath on document and keeps each selected node whose tag children equal the requested
    /// values exactly, mapping it into a DbObjectInfo with nameTag.
    /// </summary>
    internal static bool QueryNodesByName(
      XmlDocument document,
      string xpath, // xpath string
      string schema,
      string name,
      string schemaTag,
      string nameTag,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;
      try {
        // Both the document and the output list are required; either being null returns false.
        if (document == null || objectInfos == null)
          return retval;

        XmlNodeList xmlnodelist = document.SelectNodes(xpath);
        if (xmlnodelist != null)
        {
          // loop through all found objects in connections
          foreach (XmlNode connxmlnode in xmlnodelist)
          {
            if (connxmlnode == null)
              continue;

            XmlNode xmlnode = null;

            // With no schema only the name must match; with a schema both must. A failed second
            // test clears the node set by the first, because FindNodeByValue sets foundNode on a
            // match but never resets it.
            if (!StringHelper.HasValue(schema))
            {
              FindNodeByValue(connxmlnode, nameTag, name, ref xmlnode);
            }
            else
            {
              // schema name and object name input
              if (!FindNodeByValue(connxmlnode, schemaTag, schema, ref xmlnode) || !FindNodeByValue(connxmlnode, nameTag, name, ref xmlnode))
                xmlnode = null;
            }

            if (xmlnode != null)
            {
              // A null mapping result skips the node without failing the search.
              DbObjectInfo oi = ConnectionNodeMapper.MapNode(xmlnode, nameTag);
              if (oi != null)
                objectInfos.Add(oi);
            }
          }
        }
        // true means the query ran, not that anything matched.
        retval = true;
      }
      catch
      {
        retval = false;
      }
      return retval;
    }

    internal static bool CollectRoutineGroups(
      string schema,
      string name,
      string connection,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;
      try {
        // Procedures are searched before functions for one connection, both appending to the same
        // list.
        CollectRoutineNodes(schema, name, RoutineType.PROCEDURE, connection, ref objectInfos);
        CollectRoutineNodes(schema, name, RoutineType.FUNCTION, connection, ref objectInfos);
      }
      catch
      { }
      return retval;
    }

    // columns of the matching objects
    internal static bool CollectDbObjectNodes(
      string schema,
      string name,
      DbObjectType objectType,
      string connection,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      // This search yields column entries, not object entries: the selected nodes are COLUMN
      // elements below matching objects and are mapped with the COLNAME tag.
      bool retval = false;
      string xpath;
      string schemaTag = null;
      string nameTag = null;
      string colName = "COLNAME";

      try {
        xpath = QueryRootPath + "[@DBCONNNAME=\"" + connection + "\"]";

        // TABLE and VIEW share the TABSCHEMA and TABNAME tags; any other type leaves both tags
        // null.
        switch (objectType)
        {
          case DbObjectType.TABLE:
          case DbObjectType.VIEW:
            schemaTag = "TABSCHEMA";
            nameTag = "TABNAME";
            break;

          case DbObjectType.PROCEDURE:
            schemaTag = "PROCSCHEMA";
            nameTag = "PROCNAME";
            break;

          case DbObjectType.FUNCTION:
            schemaTag = "FUNCSCHEMA";
            nameTag = "FUNCNAME";
            break;

          default: // do nothing
            break;
        }

        string schemaQuote = "\"";
        string nameQuote = "\"";
        ChooseQuoteChar(name, ref nameQuote);
        ChooseQuoteChar(schema, ref schemaQuote);

        // typeName gives both the container, with S appended, and the element, so TABLE gives
        // TABLES/TABLE and VIEW gives VIEWS/VIEW.
        string typeName = objectType.ToString();

        // With no name, the schema prefix alone is tested, and the selected nodes are COLUMN
        // elements below each matching object.
        if (!StringHelper.HasValue(name))
          xpath = string.Concat(xpath, "/", typeName, "S/", typeName, "[starts-with(", schemaTag, ",", schemaQuote, schema, schemaQuote, ")]/", CacheElem.COLUMNS.ToString(), "/", CacheElem.COLUMN.ToString());
        else
          xpath = string.Concat(xpath, "/", typeName, "S/", typeName, "[starts-with(", nameTag, ",", nameQuote, name, nameQuote, ") and starts-with(", schemaTag, ",", schemaQuote, schema, schemaQuote, ")]/", CacheElem.COLUMNS.ToString(), "/", CacheElem.COLUMN.ToString());

        // cache
        if (ObjectDocument == null)
          ObjectDocument = ModelManager.GetOrCreate(null).DomInstance;

        // The whole path is evaluated against the shared connection cache only; no platform query
        // follows.
        XmlNodeList xmlnodelist = ObjectDocument.SelectNodes(xpath);
        if (xmlnodelist != null && objectInfos != null)
        {
          foreach (XmlNode connxmlnode in xmlnodelist)
          {
            if (connxmlnode == null)
              continue;

            XmlNode xmlnode = null;

            // The exact filter runs on each COLUMN node itself, so a column is kept only when it
            // has its own schemaTag child equal to schema, plus a nameTag child equal to name when
            // a name is given. An empty schema keeps nothing, since FindNodeByValue rejects an
            // empty value.
            if (!StringHelper.HasValue(name))
            {
              FindNodeByValue(connxmlnode, schemaTag, schema, ref xmlnode);
            }
            else
            {
              // A failed name test must clear the node already set by a successful schema test.
              if (!FindNodeByValue(connxmlnode, schemaTag, schema, ref xmlnode) || !FindNodeByValue(connxmlnode, nameTag, name, ref xmlnode))
                xmlnode = null;
            }

            if (xmlnode != null)
            {
              DbObjectInfo oci = ConnectionNodeMapper.MapNode(xmlnode, colName);
              if (oci != null)
                objectInfos.Add(oci);
            }
          }
        }
        retval = true;
      }
      catch
      {
        retval = false;
      }
      return retval;
    }

    internal static bool CollectObjectsOfType(
      string schema,
      DbObjectType objectType,
      string connection,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;
      string xpath;
      string schemaTag = null;
      string nameTag = null;
      DbPlatformName platform;

      try {
        // get schema name and object name
        xpath = string.Concat(QueryRootPath, "[@DBCONNNAME=\"", connection, "\"]");

        switch (objectType)
        {
          case DbObjectType.TABLE:
          case DbObjectType.VIEW:
            schemaTag = "TABSCHEMA";
            nameTag = "TABNAME";
            break;

          case DbObjectType.PROCEDURE:
            schemaTag = "PROCSCHEMA";
            nameTag = "PROCNAME";
            break;

          case DbObjectType.FUNCTION:
            schemaTag = "FUNCSCHEMA";
            nameTag = "FUNCNAME";
            break;

          default: // do nothing
            break;
        }

        // Only the schema is used: every object of this type whose schema text equals schema
        // exactly is collected, first from the connection cache.
        retval = CollectObjectsFromDefault(schema, objectType, schemaTag, nameTag, xpath, ref objectInfos);

        // As in CollectRoutineNodes, a non-default platform adds a second query whose result
        // replaces retval.
        ConnectionInfo connInfo = ModelManager.GetOrCreate(null).CreateConnectionInfo(connection);

        if (connInfo != null)
        {
          platform = connInfo.GetPlatformName();
          if (platform != default(DbPlatformName))
          {
            // The platform predicate replaces the connection predicate, and PlatformDocument is
            // queried with the same schema and tags.
            xpath = string.Concat(QueryRootPath, "[@", CacheElem.DBPLATFORMNAME.ToString(), "=\"", platform.ToString(), "\"]");
            retval = QueryObjectsByPrefix(PlatformDocument, schema, objectType, schemaTag, nameTag, xpath, ref objectInfos);
          }
        }
      }
      catch
      {
        retval = false;
      }
      return retval;
    }

    internal static bool CollectObjectsFromDefault(
      string schema,
      DbObjectType objectType,
      string schemaTag,
      string nameTag,
      string xpath, // db connection name tag
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      // cache
      if (ObjectDocument == null)
        ObjectDocument = ModelManager.GetOrCreate(null).DomInstance;
      // The cache is loaded on first use, then the caller's connection path is queried with a
      // schema-only filter.
      return QueryObjectsByPrefix(ObjectDocument, schema, objectType, schemaTag, nameTag, xpath, ref objectInfos);
    }

    // local cache
    internal static bool QueryObjectsByPrefix(
      XmlDocument document,
      string schema,
      DbObjectType objectType,
      string schemaTag,
      string nameTag,
      string xpath, // db connection name tag
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;
      XmlNodeList xmlnodelist = null;

      try
      {
        if (document == null)
          return retval;

        string quote = "\"";
        // Only the schema quote is needed, since no name takes part in this query.
        ChooseQuoteChar(schema, ref quote);

        string typeName = objectType.ToString();

        // For example, VIEW with schema HR gives /VIEWS/VIEW[starts-with(TABSCHEMA,"HR")], which
        // also selects schema HRX; the exact test below drops it because HRX differs from HR.
        xpath = string.Concat(xpath, "/", typeName, "S/", typeName, "[starts-with(", schemaTag, ",", quote, schema, quote, ")]");
        xmlnodelist = document.SelectNodes(xpath);

        if (xmlnodelist != null && objectInfos != null)
        {
          foreach (XmlNode connxmlnode in xmlnodelist)
          {
            XmlNode xmlnode = null;
            // An empty schema matches every node by prefix but none here, so the list stays
            // unchanged while the method still returns true.
            FindNodeByValue(connxmlnode, schemaTag, schema, ref xmlnode);

            if (xmlnode != null)
            {
              // Kept nodes are mapped with the name tag, not the schema tag.
              DbObjectInfo oi = ConnectionNodeMapper.MapNode(xmlnode, nameTag);
              if (oi != null)
                objectInfos.Add(oi);
            }
          }
        }
        retval = true;
      }
      catch
      {
        retval = false;
      }
      return retval;
    }

    // node whose child element holds exactly the given value
    internal static bool FindNodeByValue(
      XmlNode node,
      string tag,
      string value,
      ref XmlNode foundNode)
    {
      // Returns true and sets foundNode to node itself, not to the child, when the first child
      // named tag has text equal to value once trailing spaces are removed. For example, a TABNAME
      // child holding "EMP   " matches value EMP. foundNode is left unchanged on any mismatch.
      bool retval = false;

      // An empty tag, an empty value or a null node returns false before any lookup, so an empty
      // search term never matches.
      if (!StringHelper.HasValue(tag))
        return retval;
      if (!StringHelper.HasValue(value))
        return retval;
      if (node == null)
        return retval;

      try
      {
        // tag is evaluated as a relative XPath, so only the first matching child is tested.
        XmlNode child = node.SelectSingleNode(tag);
        if (child != null && StringHelper.HasValue(child.InnerText))
        {
          // Only trailing blanks are removed; leading spaces and other trailing whitespace stay
          // and make the comparison fail.
          string text = child.InnerText.TrimEnd(new char[] { ' ' });
          // The two-argument string.Compare is case-sensitive and culture-sensitive, so emp does
          // not match EMP.
          if (string.Compare(text, value) == 0)
          {
            foundNode = node;
            retval = true;
          }
        }
      }
      catch
      {
        retval = false;
      }
      return retval;
    }

    internal static bool CollectObjectsForNames(
      string schema,
      string name,
      DbObjectType[] objectTypes,
      ArrayList connections,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;

      try
      {
        // For each connection, the requested types are searched for object entries by schema and
        // name.
        foreach (string connection in connections)
        {
          if (objectTypes != null && objectTypes.Length != 0)
          {
            for (int i = 0; i < objectTypes.Length; i++)
            {
              DbObjectType obj = objectTypes[i];
              // COLUMN entries in the type list are skipped, since the object search maps no tags
              // for them.
              if (obj == DbObjectType.COLUMN)
                continue;
              CollectDbObjectsOfType(schema, name, obj, connection, ref objectInfos);
            }
          }
          else
          {
            // No types means tables, views, procedures and functions are searched.
            CollectAllObjects(schema, name, connection, ref objectInfos);
          }
          // As in CollectTypedObjects, an empty connection list leaves retval false.
          retval = true;
        }
      }
      catch
      {
        retval = false;
      }
      return retval;
    }

    internal static bool CollectAllObjects(
      string schema,
      string name,
      string connection,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;
      try {
        // Searches tables, views, procedures and functions in order for one connection, each
        // appending to the same list.
        CollectDbObjectsOfType(schema, name, DbObjectType.TABLE, connection, ref objectInfos);
        CollectDbObjectsOfType(schema, name, DbObjectType.VIEW, connection, ref objectInfos);
        CollectDbObjectsOfType(schema, name, DbObjectType.PROCEDURE, connection, ref objectInfos);
        CollectDbObjectsOfType(schema, name, DbObjectType.FUNCTION, connection, ref objectInfos);
      }
      catch
      { }
      return retval;
    }

    internal static bool CollectDbObjectsOfType(
      string schema,
      string name,
      DbObjectType objectType,
      string connection,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;
      string xpath;
      string schemaTag = null;
      string nameTag = null;

      try {
        xpath = QueryRootPath + "[@DBCONNNAME=\"" + connection + "\"]";

        switch (objectType)
        {
          case DbObjectType.TABLE:
          case DbObjectType.VIEW:
            schemaTag = "TABSCHEMA";
            nameTag = "TABNAME";
            break;

          case DbObjectType.PROCEDURE:
            schemaTag = "PROCSCHEMA";
            nameTag = "PROCNAME";
            break;

          case DbObjectType.FUNCTION:
            schemaTag = "FUNCSCHEMA";
            nameTag = "FUNCNAME";
            break;

          default: // do nothing
            break;
        }

        // Only the connection cache is searched here; unlike CollectObjectsOfType, no platform
        // query follows.
        retval = CollectDbObjectsByFilter(schema, name, objectType, schemaTag, nameTag, xpath, ref objectInfos);
      }
      catch
      {
        retval = false;
      }
      return retval;
    }

    // local cache
    internal static bool CollectDbObjectsByFilter(
      string schema,
      string name,
      DbObjectType objectType,
      string schemaTag,
      string nameTag,
      string xpath, // db connection name tag
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      bool retval = false;

      try
      {
        string nameQuote = "\"";
        string schemaQuote = "\"";
        ChooseQuoteChar(schema, ref schemaQuote);
        ChooseQuoteChar(name, ref nameQuote);

        string typeName = objectType.ToString();

        // With a schema, both prefixes narrow the selection; without one, only the name prefix is
        // used, so objects of any schema whose name matches exactly are kept.
        if (!StringHelper.HasValue(schema))
          xpath = string.Concat(xpath, "/", typeName, "S/", typeName, "[starts-with(", nameTag, ",", nameQuote, name, nameQuote, ")]");
        else
          xpath = string.Concat(xpath, "/", typeName, "S/", typeName, "[starts-with(", nameTag, ",", nameQuote, name, nameQuote, ") and starts-with(", schemaTag, ",", schemaQuote, schema, schemaQuote, ")]");

        // cache
        if (ObjectDocument == null)
          ObjectDocument = ModelManager.GetOrCreate(null).DomInstance;

        // The path is evaluated against the shared connection cache, loaded just above on first
        // use.
        XmlNodeList xmlnodelist = ObjectDocument.SelectNodes(xpath);
        if (xmlnodelist != null && objectInfos != null)
        {
          foreach (XmlNode connxmlnode in xmlnodelist)
          {
            if (connxmlnode == null)
              continue;

            XmlNode xmlnode = null;

            // Same exact test as in QueryNodesByName: a failed name test clears the node set by
            // the schema test.
            if (!StringHelper.HasValue(schema))
            {
              FindNodeByValue(connxmlnode, nameTag, name, ref xmlnode);
            }
            else
            {
              if (!FindNodeByValue(connxmlnode, schemaTag, schema, ref xmlnode) || !FindNodeByValue(connxmlnode, nameTag, name, ref xmlnode))
                xmlnode = null;
            }

            if (xmlnode != null)
            {
              // Kept nodes are mapped with the name tag into object entries.
              DbObjectInfo oi = ConnectionNodeMapper.MapNode(xmlnode, nameTag);
              if (oi != null)
                objectInfos.Add(oi);
            }
          }
        }
        retval = true;
      }
      catch
      {
        retval = false;
      }
      return retval;
    }

    // columns by exact schema, object and column name
    internal static bool CollectColumnNodes(
      string schema,
      string name,
      string column,
      DbObjectType objectType,
      string connection,
      ref ArrayList objectInfos)  // OBJECT_INFO ArrayList
    {
      // Looks up one column by exact XPath equality rather than by prefix, and maps each selected
      // COLUMN node directly with COLNAME, without the FindNodeByValue step.
      bool retval = false;
      string xpath;
      string schemaTag = null;
      string nameTag = null;
      string colName = "COLNAME";

      try
      {
        xpath = QueryRootPath + "[@DBCONNNAME=\"" + connection + "\"]";

        switch (objectType)
        {
          case DbObjectType.TABLE:
          case DbObjectType.VIEW:
            schemaTag = "TABSCHEMA";
            nameTag = "TABNAME";
            break;

          case DbObjectType.PROCEDURE:
            schemaTag = "PROCSCHEMA";
            nameTag = "PROCNAME";
            break;

          case DbObjectType.FUNCTION:
            schemaTag = "FUNCSCHEMA";
            nameTag = "FUNCNAME";
            break;

          default: // do nothing
            break;
        }

        string namequote = "\"";
        string schemaquote = "\"";
        string colquote = "\"";
        ChooseQuoteChar(schema, ref schemaquote);
        ChooseQuoteChar(name, ref namequote);
        ChooseQuoteChar(column, ref colquote);

        string typeName = objectType.ToString();

        // A column name and an object name are required and the schema is optional; any other
        // combination returns false without querying. For example, schema ADMIN, name EMP and
        // column ID on TABLE give /TABLES/TABLE[TABNAME="EMP" and TABSCHEMA="ADMIN"], then the
        // CacheElem column path and [COLNAME="ID"]. XPath = compares the whole text, so trailing
        // spaces in cached values are not ignored here as they are in FindNodeByValue.
        if (StringHelper.HasValue(schema) && StringHelper.HasValue(name) && StringHelper.HasValue(column))
          xpath = string.Concat(xpath, "/", typeName, "S/", typeName, "[", nameTag, "=", namequote, name, namequote, " and ", schemaTag, "=", schemaquote, schema, schemaquote, "]/", CacheElem.COLUMNS.ToString(), "/", CacheElem.COLUMN.ToString(), "[", colName, "=", colquote, column, colquote, "]");
        else if (!StringHelper.HasValue(schema) && StringHelper.HasValue(name) && StringHelper.HasValue(column))
          xpath = string.Concat(xpath, "/", typeName, "S/", typeName, "[", nameTag, "=", namequote, name, namequote, "]/", CacheElem.COLUMNS.ToString(), "/", CacheElem.COLUMN.ToString(), "[", colName, "=", colquote, column, colquote, "]");
        else
          return retval;

        // cache
        if (ObjectDocument == null)
          ObjectDocument = ModelManager.GetOrCreate(null).DomInstance;

        // The shared connection cache is the only document queried for columns.
        XmlNodeList xmlnodelist = ObjectDocument.SelectNodes(xpath);
        if (xmlnodelist != null && objectInfos != null)
        {
          foreach (XmlNode colxmlnode in xmlnodelist)
          {
            if (colxmlnode == null)
              continue;

            // The XPath has already applied every filter, so each non-null mapping result is added
            // as is.
            DbObjectInfo oci = ConnectionNodeMapper.MapNode(colxmlnode, colName);
            if (oci != null)
              objectInfos.Add(oci);
          }
        }
        // true means the query ran; an empty result is not reported as a failure.
        retval = true;
      }
      catch
      {
        retval = false;
      }
      return retval;
    }
  }
}
