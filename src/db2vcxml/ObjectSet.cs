using System.Collections;

namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// An option set: catalog column names with LIKE patterns, such as TABSCHEMA=ADMIN%, kept as the
	/// attributes of an option-set element.
	/// </summary>
	public class ObjectSet
	{
		private SortedList objects = new SortedList();

		public IDictionary GetObjects()
		{
			return objects;
		}
	}

	/// <summary>
	/// One hit of the object search.
	/// </summary>
	public class DbObjectInfo
	{
		private string name;

		public DbObjectInfo(string name)
		{
			this.name = name;
		}

		public string getName()
		{
			return name;
		}
	}

	/// <summary>
	/// Orders objects by the text of a parameterless member; "DSC" orders descending.
	/// </summary>
	public class PropertyComparer : IComparer
	{
		private string member;
		private bool descending;

		public PropertyComparer(string member, string direction)
		{
			this.member = member;
			this.descending = direction == "DSC";
		}

		public int Compare(object x, object y)
		{
			int result = string.CompareOrdinal(Value(x), Value(y));
			return descending ? -result : result;
		}

		private string Value(object item)
		{
			return System.Convert.ToString(item.GetType().GetMethod(member).Invoke(item, null));
		}
	}
}
