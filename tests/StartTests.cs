/*
 * Runs the program's entry point against a new settings folder with console output captured. It
 * then checks that the instance list and a task result were printed, and that the settings,
 * options and cache files exist with the DB2 instance cached.
 */
using System;
using System.IO;
using Xunit;

namespace ModelTests
{
	public class StartTests
	{
		[Fact]
		public void MainStartsTheModelAndTheCacheTask()
		{
			Fresh.Reset();
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				typeof(modelTest.ModelTester).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
			}
			finally
			{
				Console.SetOut(console);
			}

			string text = output.ToString();
			Assert.Contains("In Client: <DBINSTANCES", text);
			Assert.Contains("TaskTester client received result", text);
			Assert.Contains("<INSTNAME>DB2</INSTNAME>", text);
			foreach (string file in new string[] { "userSettings.xml", "userOptions.xml", "userCache.xml" })
				Assert.True(File.Exists(Fresh.File(file)), file);
			Assert.Contains("<INSTNAME>DB2</INSTNAME>", File.ReadAllText(Fresh.File("userCache.xml")));
		}
	}
}
