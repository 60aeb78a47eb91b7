/*
 * Runs backups and a restore through SwitchConnectionHandler against a local TFTP server and a
 * scripted switch, both started once for the whole class by SwitchFixture. Each test points
 * TFTPRoot at the server's folder before adding the switch, so a transfer arrives where the
 * handler looks for it unless a test moves TFTPRoot. The switch script keeps its configuration in
 * ConfigFile and accepts only the user and passwords given to it at start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using NeSCUS;
using Xunit;

namespace NeSCUS.Tests
{
	/// <summary>
	/// Starts Debian's in.tftpd on a folder of its own and the stand-in switch (stubs/switch.py) on
	/// 127.0.0.1, and ends both afterwards.
	/// </summary>
	public class SwitchFixture : IDisposable
	{
		/// <summary>
		/// Random names keep these paths from clashing with other runs or with folders left from
		/// earlier ones.
		/// </summary>
		public string TFTPFolder = Path.Combine(Path.GetTempPath(), "nescus-tftp-" + Guid.NewGuid().ToString("N"));
		public string ConfigFile = Path.Combine(Path.GetTempPath(), "nescus-switch-" + Guid.NewGuid().ToString("N") + ".txt");
		private Process m_switch;

		public SwitchFixture()
		{
			Directory.CreateDirectory(TFTPFolder);
			// Write access for every user lets the TFTP server create the uploaded files here,
			// which --create allows it to do.
			Process.Start("chmod", "777 " + TFTPFolder).WaitForExit();
			File.WriteAllText(ConfigFile, "hostname sw1\ninterface 1\n  description uplink\n");
			// With --secure the folder becomes the server's root, so clients name files relative
			// to it.
			Process.Start(new ProcessStartInfo("/usr/sbin/in.tftpd", "--foreground --listen --address 127.0.0.1:69 --secure --create " + TFTPFolder) { UseShellExecute = false });
			m_switch = Process.Start(new ProcessStartInfo("python3", AppFolderTest.AppFolder + "stubs/switch.py " + ConfigFile + " admin loginpw en<able&pw") { UseShellExecute = false });

			// The stand-in answers a connection on port 23; in.tftpd shows in the kernel's list of
			// UDP sockets on 127.0.0.1:69 (0100007F:0045).
			for (int nTry = 0; !(SwitchListens() && File.ReadAllText("/proc/net/udp").Contains("0100007F:0045")); nTry++)
			{
				// Gives up after 100 tries 100 ms apart, about ten seconds.
				Assert.True(nTry < 100, "The TFTP server or the stand-in switch does not listen.");
				Thread.Sleep(100);
			}
		}

		private static bool SwitchListens()
		{
			try
			{
				// A connection that is accepted and closed at once is enough to show that the port
				// listens.
				new TcpClient("127.0.0.1", 23).Close();
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public void Dispose()
		{
			m_switch.Kill();
			// Ends in.tftpd together with the children that it forked for each transfer.
			Process.Start("pkill", "-KILL -f " + TFTPFolder).WaitForExit();
			// The folder and its files are removed only after the server writing into it has
			// ended.
			Directory.Delete(TFTPFolder, true);
			File.Delete(ConfigFile);
		}
	}

	public class SwitchConnectionTests : AppFolderTest, IClassFixture<SwitchFixture>
	{
		private SwitchFixture m_fixture;
		private ApplicationConfigHandler m_appConfig;
		private string m_strIP = "", m_strUserID = "", m_strEnablePassword = "", m_strLoginPassword = "";
		private XmlNode m_nodeBackupCommand, m_nodeRestoreCommand;

		public SwitchConnectionTests(SwitchFixture fixture)
		{
			m_fixture = fixture;
			// Each test gets its own handler, built after AppFolderTest's constructor has restored
			// the shipped settings.
			m_appConfig = new ApplicationConfigHandler();
			m_appConfig.TFTPRoot = fixture.TFTPFolder;
		}

		/// <summary>
		/// Adds the stand-in switch to the inventory and reads it back as the walk through the
		/// switches gives it.
		/// </summary>
		private void UseSwitch(string strLoginPassword)
		{
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			// The enable password with < and & shows that such characters still log in; only the
			// login password varies between tests.
			AddSwitch(switchConfig, 1, "127.0.0.1", "sw1", "admin", "en<able&pw", strLoginPassword);
			switchConfig.getFirstSwitch();
			switchConfig.getNextSwitch();
			int iSwitchId = 0;
			string strModelName = "", strSystemName = "";
			DateTime dtLastUpdate = DateTime.Now, dtLastCheck = DateTime.Now;
			switchConfig.getCurrentSwitch(ref iSwitchId, ref strModelName, ref m_strIP, ref strSystemName, ref m_strUserID, ref m_strEnablePassword,
				ref m_strLoginPassword, ref m_nodeBackupCommand, ref m_nodeRestoreCommand, ref dtLastUpdate, ref dtLastCheck);
		}

		[Fact]
		public void BackupBringsTheSwitchsConfigurationIntoTheTFTPFolder()
		{
			// Logging is enabled so the test can check that both passwords are masked in the log,
			// while the user name and the command with its filled-in file name appear.
			m_appConfig.EnableLogging = true;
			UseSwitch("loginpw");

			Assert.True(new SwitchConnectionHandler("backup.txt").ReceiveFileFromSwitch(m_appConfig, m_strIP, m_strUserID, m_strEnablePassword, m_strLoginPassword, m_nodeBackupCommand));
			Assert.Equal(File.ReadAllText(m_fixture.ConfigFile), File.ReadAllText(Path.Combine(m_fixture.TFTPFolder, "backup.txt")));
			string strLog = File.ReadAllText(AppFolder + Logger.LogFile);
			Assert.Contains("Log: Sending \"admin\" to switch.", strLog);
			Assert.Contains("Log: Sending \"********\" to switch.", strLog);
			Assert.Contains("Log: Sending \"copy running-config tftp://127.0.0.1/backup.txt\" to switch.", strLog);
			Assert.DoesNotContain("loginpw", strLog);
			Assert.DoesNotContain("en<able&pw", strLog);
		}

		[Fact]
		public void BackupThatDoesNotArriveInTFTPRootFails()
		{
			// The server still writes into its own folder, but the handler reports failure because
			// the file is not found under the changed TFTPRoot.
			m_appConfig.TFTPRoot = Path.GetTempPath();
			UseSwitch("loginpw");

			Assert.False(new SwitchConnectionHandler("elsewhere.txt").ReceiveFileFromSwitch(m_appConfig, m_strIP, m_strUserID, m_strEnablePassword, m_strLoginPassword, m_nodeBackupCommand));
			Assert.True(File.Exists(Path.Combine(m_fixture.TFTPFolder, "elsewhere.txt")));
		}

		[Fact]
		public void WrongLoginPasswordFails()
		{
			UseSwitch("wrong");

			Assert.False(new SwitchConnectionHandler("refused.txt").ReceiveFileFromSwitch(m_appConfig, m_strIP, m_strUserID, m_strEnablePassword, m_strLoginPassword, m_nodeBackupCommand));
			// A refused login ends with no file reaching the server.
			Assert.False(File.Exists(Path.Combine(m_fixture.TFTPFolder, "refused.txt")));
		}

		[Fact]
		public void RestoreMakesTheFileTheSwitchsConfiguration()
		{
			// The file is placed in the server's folder first, and a successful restore leaves the
			// switch's configuration equal to it.
			File.WriteAllText(Path.Combine(m_fixture.TFTPFolder, "restore.txt"), "hostname sw1\ninterface 2\n");
			UseSwitch("loginpw");

			Assert.True(new SwitchConnectionHandler("restore.txt").SendFileToSwitch(m_appConfig, m_strIP, m_strUserID, m_strEnablePassword, m_strLoginPassword, m_nodeRestoreCommand));
			Assert.Equal("hostname sw1\ninterface 2\n", File.ReadAllText(m_fixture.ConfigFile));
		}
	}
}
