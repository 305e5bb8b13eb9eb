using System.Diagnostics;
using System.Text;

namespace IBM.Data.Tools.db2vutlx
{
	/// <summary>
	/// Writes trace lines to the trace listeners.
	/// </summary>
	public class Tracer
	{
		public enum Level
		{
			Info
		}

		public void TraceEntry(string method, Level level, int point, string file, int line)
		{
			Trace.WriteLine(file + "(" + line + ") " + method + " " + level + " " + point);
		}

		public void TraceData(int point, string data)
		{
			Trace.WriteLine(point + " " + data);
		}

		public void TraceExit(int point, int rc)
		{
			Trace.WriteLine(point + " exit " + rc);
		}
	}

	public class XmlUtil
	{
		public static string GetHeader()
		{
			return "<?xml version=\"1.0\" encoding=\"" + EncodingUtility.GetEncodingName() + "\"?>";
		}
	}

	/// <summary>
	/// The command-line utilities the tools run.
	/// </summary>
	public enum DB2Utils
	{
		db2look
	}

	public class EncodingUtility
	{
		/// <summary>
		/// The platform's encoding name.
		/// </summary>
		public static string GetEncodingName()
		{
			return Encoding.Default.WebName;
		}
	}

	public class UtilityContext
	{
	}
}
