/*
 * Builds the default settings document in memory and writes it to the settings file only when that
 * file is missing. createMaster nests a DDLOPTIONS element under the USERSETTINGS root and fills
 * it with one child per option, and SaveToFileSystemSync then saves that document.
 */
using System;
using System.IO;
using System.Xml;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Model;

namespace VSCache
{
	/// <summary>
	/// The master settings document, USERSETTINGS/DDLOPTIONS with the default options, written to the
	/// settings file when there is none yet.
	/// </summary>
	public class Model
	{
		private XmlDocument master = new XmlDocument();

		public static Model createMaster()
		{
			Model model = new Model();
			XmlNode settings = model.master.AppendChild(model.master.CreateElement(UserSettings.USERSETTINGS.ToString()));
			XmlNode options = settings.AppendChild(model.master.CreateElement(UserSettings.DDLOPTIONS.ToString()));

			model.AddOption(options, UserSettingsStore.StatementTerminator, ";");
			model.AddOption(options, DdlOutputSettings.DdlOutputFolder, FileUtil.getDefaultCacheLocation(false) + "\\" + DdlOutputSettings.DdlOutputFolder);
			foreach (Options390 option in Enum.GetValues(typeof(Options390)))
			{
				// DB390OPTIONS is skipped; USEDEFAULTS starts as True and every other z/OS option
				// as an empty element.
				if (option != Options390.DB390OPTIONS)
					model.AddOption(options, option.ToString(), option == Options390.USEDEFAULTS ? "True" : "");
			}
			return model;
		}

		private void AddOption(XmlNode options, string name, string value)
		{
			XmlNode option = options.AppendChild(master.CreateElement(name));
			// An empty value leaves the element with no text, as <SQLID/>.
			if (value.Length != 0)
				option.InnerText = value;
		}

		public void SaveToFileSystemSync()
		{
			string file = FileUtil.getDefaultRegFileLocation(true);
			// An existing file is never overwritten, so later changes to these defaults do not
			// reach it.
			if (File.Exists(file))
				return;

			new CacheManager().EnsureCacheDirectories(false);
			master.Save(file);
		}
	}
}
