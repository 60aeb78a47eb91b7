using System;
using System.IO;
using System.Xml;

namespace NeSCUS
{
	/// <summary>
	/// One pass of NeSCUS: adds a switch, backs up every switch, keeps each changed configuration as
	/// a new version and writes the differences of the new versions as HTML pages.
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 5)
			{
				Console.WriteLine("Usage: NeSCUS.Example IP SYSTEMNAME USER LOGINPASSWORD ENABLEPASSWORD");
				return 1;
			}

			DateTime dtRunStart = DateTime.Now;
			ApplicationConfigHandler appConfig = new ApplicationConfigHandler();
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			VersionControlHandler vcHandler = new VersionControlHandler(appConfig, switchConfig);

			int iSwitchId = 0;
			int iModelId = 1;
			string strModelName = "";
			string strIP = args[0];
			string strSystemName = args[1];
			string strSystemLocation = "";
			string strCommunityName = "";
			string strUserID = args[2];
			string strLoginPassword = args[3];
			string strEnablePassword = args[4];
			DateTime dtLastUpdate = DateTime.Now;
			DateTime dtLastCheck = DateTime.Now;

			if (!switchConfig.getSwitchWithSystemName(strSystemName, ref iSwitchId, ref iModelId, ref strModelName, ref strIP, ref strSystemName, 
				ref strSystemLocation, ref strCommunityName, ref strUserID, ref strEnablePassword, ref strLoginPassword, 
				ref dtLastUpdate, ref dtLastCheck))
			{
				switchConfig.createNewSwitch(ref iSwitchId, ref iModelId, ref strModelName, ref strIP, ref strSystemName, 
					ref strSystemLocation, ref strCommunityName, ref strUserID, ref strEnablePassword, ref strLoginPassword);
			}

			// Back up every switch; a changed configuration becomes a new version.
			int nCount = switchConfig.getFirstSwitch();
			for (int nCounter = 0; nCounter < nCount; nCounter++)
			{
				// Fresh for each switch: getCurrentSwitch leaves them as they are when no model matches,
				// and ReceiveFileFromSwitch fills the previous switch's values into its node.
				XmlNode nodeBackupCommand = null;
				XmlNode nodeRestoreCommand = null;
				switchConfig.getNextSwitch();
				switchConfig.getCurrentSwitch(ref iSwitchId, ref strModelName, ref strIP, ref strSystemName, ref strUserID, 
					ref strEnablePassword, ref strLoginPassword, ref nodeBackupCommand, ref nodeRestoreCommand, 
					ref dtLastUpdate, ref dtLastCheck);

				string strTransferFile = iSwitchId.ToString() + ".txt";
				bool bBackup = new SwitchConnectionHandler(strTransferFile).ReceiveFileFromSwitch(appConfig, strIP, strUserID, 
					strEnablePassword, strLoginPassword, nodeBackupCommand);
				switchConfig.checkCurrentSwitch(DateTime.Now);

				bool bNewVersion = bBackup && vcHandler.CheckForNewVersion(iSwitchId, Path.Combine(appConfig.TFTPRoot, strTransferFile));
				if (bNewVersion)
					switchConfig.updateCurrentSwitch(vcHandler.CreateNewVersion());

				Console.WriteLine(strSystemName + " (" + strIP + "): backup " + (bBackup ? "done" : "FAILED") + ", " 
					+ (bNewVersion ? "new version stored" : (bBackup ? "configuration unchanged" : "no version stored")));
			}

			// Write the differences of every version stored in this run to the version before it.
			foreach (VersionOfConfiguration voc in vcHandler.GetAllUpdatedSwitches(dtRunStart))
			{
				string strPage = AppDomain.CurrentDomain.BaseDirectory + voc.SwitchId.ToString() + "-" 
					+ voc.UpdatedVersion.ToString("yyyy-MM-dd-HH-mm-ss") + ".html";
				HtmlFileDiffPresentation.WriteDifferences(strPage, voc.UpdatedFilename, voc.Filename, 
					voc.UpdatedVersion.ToString(), voc.Version.ToString(), false);
				Console.WriteLine(voc.SystemName + " (" + voc.IP + "): differences written to " + strPage);
			}

			return 0;
		}
	}
}
