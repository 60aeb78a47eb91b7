using System;
using System.IO;
using System.Reflection;
using NeSCUS;
using Xunit;

// The tests share the application folder's configs, versions and log, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NeSCUS.Tests
{
	/// <summary>
	/// Each test starts from the shipped configuration files, an empty versions folder and no log.
	/// </summary>
	public abstract class AppFolderTest
	{
		internal static string AppFolder;

		/// <summary>
		/// An application's base directory ends in a separator, which the library's paths
		/// (BaseDirectory + "configs\\") rely on; under Mono the test runner's AppDomain lacks it.
		/// </summary>
		static AppFolderTest()
		{
			AppFolder = AppDomain.CurrentDomain.BaseDirectory;
			if (!AppFolder.EndsWith("/"))
			{
				AppFolder += "/";
				AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain, null);
				setup.ApplicationBase = AppFolder;
			}
		}

		protected AppFolderTest()
		{
			foreach (string strFile in Directory.GetFiles(Path.Combine(AppFolder, "shipped")))
				File.Copy(strFile, Path.Combine(AppFolder, "configs", Path.GetFileName(strFile)), true);
			foreach (string strFile in Directory.GetFiles(Path.Combine(AppFolder, "versions")))
			{
				File.SetAttributes(strFile, FileAttributes.Normal);
				File.Delete(strFile);
			}
			File.Delete(AppFolder + Logger.LogFile);
		}

		protected static void AddSwitch(SwitchConfigHandler switchConfig, int iModelId, string strIP, string strSystemName, string strUserID, string strEnablePassword, string strLoginPassword)
		{
			int iSwitchId = 0;
			string strModelName = "", strSystemLocation = "lab", strCommunityName = "public";
			switchConfig.createNewSwitch(ref iSwitchId, ref iModelId, ref strModelName, ref strIP, ref strSystemName,
				ref strSystemLocation, ref strCommunityName, ref strUserID, ref strEnablePassword, ref strLoginPassword);
		}

		protected static void AddSwitch(SwitchConfigHandler switchConfig, int iModelId, string strSystemName)
		{
			AddSwitch(switchConfig, iModelId, "127.0.0.1", strSystemName, "admin", "enablepw", "loginpw");
		}

		/// <summary>
		/// Writes a stored version of a switch's configuration as the version store names it.
		/// </summary>
		protected static string WriteVersion(int iSwitchId, DateTime dtVersion, string strText)
		{
			string strFilename = VersionControlHandler.VersionStore() + iSwitchId + "-" + dtVersion.ToString("yyyy-MM-dd-HH-mm-ss") + ".txt";
			File.WriteAllText(strFilename, strText);
			return strFilename;
		}
	}
}
