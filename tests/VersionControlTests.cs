/*
 * Tests VersionControlHandler on the files in the version store, most of them written directly
 * through WriteVersion so that their times are known. CheckForNewVersion compares a backup with
 * the switch's stored versions, and CreateNewVersion stores the backup that the last check
 * accepted. The other tests cover listing a switch's versions, finding the version before a given
 * time, collecting versions stored since a time together with their predecessors, and deleting
 * versions.
 */
using System;
using System.IO;
using NeSCUS;
using Xunit;

namespace NeSCUS.Tests
{
	public class VersionControlTests : AppFolderTest
	{
		/// <summary>
		/// Rewrites the same backup.txt on each call; CreateNewVersion moves it away, so a later
		/// call creates it again.
		/// </summary>
		private static string Backup(string strText)
		{
			string strFilename = Path.Combine(AppFolder, "backup.txt");
			File.WriteAllText(strFilename, strText);
			return strFilename;
		}

		private static VersionControlHandler NewHandler()
		{
			return new VersionControlHandler(new ApplicationConfigHandler(), new SwitchConfigHandler());
		}

		[Fact]
		public void ChangedConfigurationBecomesAReadOnlyVersion()
		{
			VersionControlHandler vcHandler = NewHandler();
			string strBackup = Backup("hostname sw1\n");
			// With no stored version, any backup counts as new.
			Assert.True(vcHandler.CheckForNewVersion(1, strBackup));
			DateTime dtVersion = vcHandler.CreateNewVersion();

			// The version's name joins the switch id and the time returned by CreateNewVersion, to
			// the second.
			string strVersion = VersionControlHandler.VersionStore() + "1-" + dtVersion.ToString("yyyy-MM-dd-HH-mm-ss") + ".txt";
			Assert.Equal(new string[] { strVersion }, Directory.GetFiles(VersionControlHandler.VersionStore()));
			Assert.Equal("hostname sw1\n", File.ReadAllText(strVersion));
			Assert.True((File.GetAttributes(strVersion) & FileAttributes.ReadOnly) != 0);
			Assert.False(File.Exists(strBackup));

			Assert.False(vcHandler.CheckForNewVersion(1, Backup("hostname sw1\n")));
			// An unchanged backup is refused, and CreateNewVersion then throws FileLoadException
			// instead of storing anything.
			Assert.Throws<FileLoadException>(() => vcHandler.CreateNewVersion());
			Assert.True(vcHandler.CheckForNewVersion(1, Backup("hostname sw2\n")));
		}

		[Fact]
		public void OldestVersionIsDroppedAtVersionCount()
		{
			// With VersionCount 2 and two stored versions, the new version pushes out the oldest,
			// so the count stays at 2.
			new ApplicationConfigHandler().VersionCount = 2;
			string strOldest = WriteVersion(1, new DateTime(2026, 1, 1), "a\n");
			string strOlder = WriteVersion(1, new DateTime(2026, 2, 1), "b\n");
			VersionControlHandler vcHandler = NewHandler();

			Assert.True(vcHandler.CheckForNewVersion(1, Backup("c\n")));
			vcHandler.CreateNewVersion();
			Assert.False(File.Exists(strOldest));
			Assert.True(File.Exists(strOlder));
			Assert.Equal(2, Directory.GetFiles(VersionControlHandler.VersionStore()).Length);
		}

		[Fact]
		public void VersionsOfASwitchComeOldestFirstWithItsIPAndName()
		{
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			AddSwitch(switchConfig, 1, "10.0.0.1", "sw1", "admin", "en", "lo");
			string strNewer = WriteVersion(1, new DateTime(2026, 3, 1), "b");
			string strOlder = WriteVersion(1, new DateTime(2026, 2, 1), "a");
			WriteVersion(2, new DateTime(2026, 1, 1), "c");

			// The files are written newest first but come back oldest first by the time in their
			// names, and switch 2's file is left out.
			VersionOfConfiguration[] versions = NewHandler().GetVersionsOfSwitch(1);
			Assert.Equal(new string[] { strOlder, strNewer }, Array.ConvertAll(versions, v => v.Filename));
			Assert.Equal(new DateTime(2026, 2, 1), versions[0].Version);
			Assert.Equal(new object[] { 1, "10.0.0.1", "sw1" }, new object[] { versions[1].SwitchId, versions[1].IP, versions[1].SystemName });
		}

		[Fact]
		public void PreviousVersionIsTheClosestEarlierOne()
		{
			WriteVersion(1, new DateTime(2026, 1, 1), "a");
			string strPrevious = WriteVersion(1, new DateTime(2026, 2, 1), "b");
			WriteVersion(1, new DateTime(2026, 3, 1), "c");
			DateTime dtPrevious;

			// For the newest time it returns the file just before it, not the oldest; for the
			// earliest time it returns an empty name and the default early date.
			Assert.Equal(strPrevious, NewHandler().GetPreviousVersionOfConfiguration(1, new DateTime(2026, 3, 1), out dtPrevious));
			Assert.Equal(new DateTime(2026, 2, 1), dtPrevious);
			Assert.Equal("", NewHandler().GetPreviousVersionOfConfiguration(1, new DateTime(2026, 1, 1), out dtPrevious));
			Assert.Equal(new DateTime(1900, 1, 1), dtPrevious);
		}

		[Fact]
		public void UpdatedSwitchesGiveEveryVersionSinceADateWithTheOneBefore()
		{
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			AddSwitch(switchConfig, 1, "10.0.0.1", "sw1", "admin", "en", "lo");
			AddSwitch(switchConfig, 1, "10.0.0.2", "sw2", "admin", "en", "lo");
			switchConfig.getFirstSwitch();
			switchConfig.getNextSwitch();
			// Only switch 1 gets an update date, and switch 2's recent version does not appear in
			// the result.
			switchConfig.updateCurrentSwitch(new DateTime(2026, 3, 1));
			string strFirst = WriteVersion(1, new DateTime(2026, 1, 1), "a");
			string strSecond = WriteVersion(1, new DateTime(2026, 2, 10), "b");
			string strThird = WriteVersion(1, new DateTime(2026, 3, 1), "c");
			WriteVersion(2, new DateTime(2026, 3, 1), "d");

			VersionOfConfiguration[] versions = NewHandler().GetAllUpdatedSwitches(new DateTime(2026, 2, 1));
			// Each result pairs a version stored since the given time with the version just before
			// it, so the first file appears only as a predecessor.
			Assert.Equal(new string[] { strFirst, strSecond }, Array.ConvertAll(versions, v => v.Filename));
			Assert.Equal(new string[] { strSecond, strThird }, Array.ConvertAll(versions, v => v.UpdatedFilename));
			Assert.Equal(new DateTime(2026, 2, 10), versions[0].UpdatedVersion);
			Assert.Equal(new object[] { 1, "10.0.0.1", "sw1" }, new object[] { versions[1].SwitchId, versions[1].IP, versions[1].SystemName });
		}

		[Fact]
		public void OnlyTheNewestVersionsOfEachSwitchStay()
		{
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			AddSwitch(switchConfig, 1, "sw1");
			AddSwitch(switchConfig, 1, "sw2");
			WriteVersion(1, new DateTime(2026, 3, 1), "c");
			WriteVersion(1, new DateTime(2026, 1, 1), "a");
			string strKept = WriteVersion(1, new DateTime(2026, 4, 1), "d");
			WriteVersion(1, new DateTime(2026, 2, 1), "b");
			string strOnly = WriteVersion(2, new DateTime(2026, 1, 1), "e");

			// With 1 as the argument, one newest file per switch stays and the count of deleted
			// files comes back: three of switch 1, none of switch 2.
			Assert.Equal(3, NewHandler().DeleteOlderVersionsOfSwitchConfigurations(1));
			string[] strLeft = Directory.GetFiles(VersionControlHandler.VersionStore());
			// GetFiles gives no set order, so the names are sorted before they are compared.
			Array.Sort(strLeft);
			Assert.Equal(new string[] { strKept, strOnly }, strLeft);
		}

		[Fact]
		public void AllVersionsOfOneSwitchGo()
		{
			WriteVersion(1, new DateTime(2026, 1, 1), "a");
			WriteVersion(1, new DateTime(2026, 2, 1), "b");
			string strOther = WriteVersion(2, new DateTime(2026, 1, 1), "c");

			// Returns how many files were deleted and leaves the files of other switches.
			Assert.Equal(2, NewHandler().DeleteVersionsOfSwitch(1));
			Assert.Equal(new string[] { strOther }, Directory.GetFiles(VersionControlHandler.VersionStore()));
		}
	}
}
