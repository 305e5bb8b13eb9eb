/*
 * Tests name search over cached catalog objects. Two connections, A and B, first get their tables,
 * views, procedures, functions and the columns of ADMIN.EMP cached. The finder methods are then
 * checked for exact matches with unquoted names upper-cased, and NameUtility is checked for how it
 * splits and normalizes names.
 */
using System.Collections;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Model;
using Xunit;
using IBM.Data.Tools.db2vcmui.nongui.utilities;

namespace ModelTests
{
	public class SearchTests
	{
		private static readonly DbObjectType[] Tables = new DbObjectType[] { DbObjectType.TABLE };

		/// <summary>
		/// Tables, views, routines and the columns of ADMIN.EMP cached for two connections.
		/// </summary>
		private static ModelManager Cached()
		{
			// Every type list and the EMP column list must come back as XML for both connections,
			// so both caches hold them before any search.
			ModelManager model = Fresh.Connected(null, "A", "B");
			foreach (string name in new string[] { "A", "B" })
			{
				foreach (ObjectType type in new ObjectType[] { ObjectType.TABLE, ObjectType.VIEW, ObjectType.PROCEDURE, ObjectType.FUNCTION })
					Assert.StartsWith("<" + type + "S>", model.GetScriptOrDefault(type, null, name, false, true));
				Assert.Contains("<COLUMNS>", model.GetQualifiedScript(ObjectType.TABLE, "ADMIN", "EMP", name, false, true));
			}
			return model;
		}

		private static string Names(ArrayList hits)
		{
			string names = "";
			foreach (DbObjectInfo hit in hits)
				names += hit.getName() + ",";
			return names;
		}

		[Fact]
		public void CachedObjectsAreFoundByName()
		{
			ModelManager model = Cached();
			ArrayList hits;

			// The unquoted name is upper-cased before matching. A three-part name with the unknown
			// connection X and no type filter finds EMP twice, once per cached connection.
			Assert.True(model.TryFindObjects("admin.emp", "A", Tables, out hits));
			Assert.Equal("EMP,", Names(hits));
			Assert.True(model.TryFindObjects("ADMIN.EMP.NAME", "X", null, out hits));
			Assert.Equal("EMP,EMP,", Names(hits));
			Assert.True(model.TryFindObjectsIn("ADMIN", "empv", "B", new DbObjectType[] { DbObjectType.VIEW }, out hits));
			Assert.Equal("EMPV,", Names(hits));
			Assert.True(model.TryFindRoutines("ADMIN.RAISE", "A", null, out hits));
			Assert.Equal("RAISE,", Names(hits));
			// A null connection searches both connections, so BONUS is found twice.
			Assert.True(model.TryFindRoutines("BONUS", null, new RoutineType[] { RoutineType.FUNCTION }, out hits));
			Assert.Equal("BONUS,BONUS,", Names(hits));
		}

		[Fact]
		public void OnePartNamesFindTheSchemaAndTwoPartNamesTheColumns()
		{
			ModelManager model = Cached();
			ArrayList hits;

			// One part is read as a schema and lists what is cached under it. A table name alone
			// finds nothing, and two parts list the table's columns.
			Assert.True(model.FindObjects("ADMIN", "A", Tables, out hits));
			Assert.Equal("NAME,EMPNO,EMPLOYEE,EMP,", Names(hits));
			Assert.True(model.FindObjects("EMP", "A", Tables, out hits));
			Assert.Empty(hits);
			Assert.True(model.FindObjects("ADMIN.EMP", "A", Tables, out hits));
			Assert.Equal("NAME,EMPNO,", Names(hits));
		}

		[Fact]
		public void MatchesAreExact()
		{
			ModelManager model = Cached();
			ArrayList hits;

			Assert.True(model.TryFindObjects("ADMIN.EMPL", "A", Tables, out hits));
			Assert.Empty(hits);
			// A quoted lower-case name keeps its case and so does not match EMP.
			Assert.True(model.TryFindObjects("ADMIN.\"emp\"", "A", Tables, out hits));
			Assert.Empty(hits);
			// Padding the cached name with spaces still lets ADMIN.EMP match, and the hit keeps
			// the stored padded name.
			Assert.True(ModelManager.ResolveNames("DATACONNECTIONS/DATACONNECTION[@DBCONNNAME='A']/TABLES/TABLE[TABNAME='EMP']/TABNAME", "EMP   "));
			Assert.True(model.TryFindObjects("ADMIN.EMP", "A", Tables, out hits));
			Assert.Equal("EMP   ,", Names(hits));

			// An empty name fails with an empty list, and TryFindObjects rejects a one-part name.
			Assert.False(model.FindObjects("", "A", Tables, out hits));
			Assert.Empty(hits);
			Assert.False(model.TryFindObjects("EMP", "A", Tables, out hits));
		}

		[Fact]
		public void NamesAreReadAsTheServerReadsIdentifiers()
		{
			// Unquoted parts are trimmed and upper-cased. Quoted parts keep their text, with a
			// doubled quote read as one. An unclosed quote gives null.
			Assert.Equal(new ArrayList { "ADMIN", "My.Tab" }, NameUtility.SplitName(" admin .\"My.Tab\""));
			Assert.Equal(new ArrayList { "a\"b" }, NameUtility.SplitName("\"a\"\"b\""));
			Assert.Null(NameUtility.SplitName("ADMIN.\"open"));
			Assert.Equal("EMP", NameUtility.NormalizeName("emp "));
		}
	}
}
