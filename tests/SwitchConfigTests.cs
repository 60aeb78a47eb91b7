/*
 * Tests SwitchConfigHandler against the shipped model list and a switch inventory that starts
 * empty in each test. Most tests add switches through AddSwitch and then build a new handler to
 * show that the change was saved. The handleSwitchConfiguration and getSwitchWithSystemName tests
 * share the ref fields below, so a call's outputs can be checked after it and the next call starts
 * from them. The walk test covers the order getFirstSwitch, getNextSwitch, getCurrentSwitch.
 */
using System;
using System.IO;
using System.Xml;
using NeSCUS;
using Xunit;

namespace NeSCUS.Tests
{
	public class SwitchConfigTests : AppFolderTest
	{
		[Fact]
		public void ModelNamesAndIdsLineUpAndSurviveSave()
		{
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			int[] iModelIds = null;
			// The ref array gets the model ids in the same order as the returned names, so index 0
			// of both belongs to model 1.
			string[] strNames = switchConfig.getListOfSwitchModels(ref iModelIds);
			switchConfig.SaveSwitchModels();

			Assert.Equal(new int[] { 1 }, iModelIds);
			// The overload without the array must give the same names after SaveSwitchModels
			// rewrote the model list.
			Assert.Equal(strNames, new SwitchConfigHandler().getListOfSwitchModels());
			Assert.Equal(strNames[0], switchConfig.getSwitchModelName("1"));
		}

		[Fact]
		public void ModelCommandScriptsComeBackAsCopies()
		{
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			XmlNode nodeBackup = null, nodeRestore = null;
			switchConfig.getSwitchModelName("1", ref nodeBackup, ref nodeRestore);
			Assert.Equal("backupCommand", nodeBackup.Name);
			Assert.Equal("restoreCommand", nodeRestore.Name);
			Assert.Contains("%filename%", nodeBackup.InnerXml);

			// Emptying the returned node must leave the model unchanged: a second call still has
			// the placeholder, so each call gets its own copy.
			nodeBackup.InnerXml = "";
			XmlNode nodeSecond = null;
			switchConfig.getSwitchModelName("1", ref nodeSecond, ref nodeRestore);
			Assert.Contains("%filename%", nodeSecond.InnerXml);
		}

		[Fact]
		public void UnknownModelIdGivesEmptyNameAndKeepsTheNodes()
		{
			XmlNode nodeBackup = null, nodeRestore = null;
			// Ids are matched as text, so "01" finds no model although model 1 exists, and the ref
			// nodes keep their null values.
			Assert.Equal("", new SwitchConfigHandler().getSwitchModelName("01", ref nodeBackup, ref nodeRestore));
			Assert.Null(nodeBackup);
			Assert.Null(nodeRestore);
		}

		[Fact]
		public void SwitchesAreListedInInventoryOrderAndFilteredByModel()
		{
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			// With no switches the list is null rather than an empty array, while a model that has
			// no switches gives an empty array.
			Assert.Null(switchConfig.getListOfSwitches());
			AddSwitch(switchConfig, 1, "sw1");
			AddSwitch(switchConfig, 2, "sw2");
			AddSwitch(switchConfig, 1, "sw3");

			SwitchConfigHandler reread = new SwitchConfigHandler();
			Assert.Equal(new string[] { "sw1", "sw2", "sw3" }, reread.getListOfSwitches());
			Assert.Equal(new string[] { "sw1", "sw3" }, reread.getListOfSwitchesOfModel(1));
			Assert.Equal(new string[0], reread.getListOfSwitchesOfModel(3));
		}

		// The ref values of handleSwitchConfiguration and getSwitchWithSystemName.
		private int m_iSwitchId, m_iModelId;
		private string m_strModelName, m_strIP, m_strSystemName, m_strLocation, m_strCommunity, m_strUser, m_strEnable, m_strLogin;
		private DateTime m_dtLastUpdate, m_dtLastCheck;

		private bool Handle(SwitchConfigHandler switchConfig, bool bUpdate, string strId)
		{
			// With bUpdate true the ref values are stored into switch strId, and with false that
			// switch is read into them; an unknown id returns false.
			return switchConfig.handleSwitchConfiguration(bUpdate, strId, ref m_iSwitchId, ref m_iModelId, ref m_strModelName, ref m_strIP, ref m_strSystemName,
				ref m_strLocation, ref m_strCommunity, ref m_strUser, ref m_strEnable, ref m_strLogin, ref m_dtLastUpdate, ref m_dtLastCheck);
		}

		private bool FindByName(SwitchConfigHandler switchConfig, string strSystemName)
		{
			return switchConfig.getSwitchWithSystemName(strSystemName, ref m_iSwitchId, ref m_iModelId, ref m_strModelName, ref m_strIP, ref m_strSystemName,
				ref m_strLocation, ref m_strCommunity, ref m_strUser, ref m_strEnable, ref m_strLogin, ref m_dtLastUpdate, ref m_dtLastCheck);
		}

		private object[] Outputs()
		{
			// The two dates are left out and checked on their own.
			return new object[] { m_iSwitchId, m_iModelId, m_strModelName, m_strIP, m_strSystemName, m_strLocation, m_strCommunity, m_strUser, m_strEnable, m_strLogin };
		}

		[Fact]
		public void NewSwitchIdIsTheHighestPlusOne()
		{
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			AddSwitch(switchConfig, 1, "sw1");
			AddSwitch(switchConfig, 1, "sw2");
			// Deleting switch 1 leaves switch 2 as the highest id, so the next switch gets 3 and
			// not the freed 1.
			int iSwitchId = 1;
			Assert.True(switchConfig.deleteSwitch(ref iSwitchId));
			AddSwitch(switchConfig, 1, "sw3");

			Assert.True(FindByName(switchConfig, "sw3"));
			Assert.Equal(3, m_iSwitchId);
			Assert.Equal(new string[] { "sw2", "sw3" }, switchConfig.getListOfSwitches());
		}

		[Fact]
		public void SwitchIsReadUpdatedAndSaved()
		{
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			AddSwitch(switchConfig, 1, "10.0.0.5", "core", "admin", "en", "lo");

			Assert.True(Handle(switchConfig, false, "1"));
			// A switch that was never updated reads back the handler's default early update date.
			Assert.Equal(new object[] { 1, 1, switchConfig.getSwitchModelName("1"), "10.0.0.5", "core", "lab", "public", "admin", "en", "lo" }, Outputs());
			Assert.Equal(new DateTime(1900, 1, 1), m_dtLastUpdate);

			m_strIP = "10.0.0.6";
			m_strLogin = "new";
			Handle(switchConfig, true, "1");
			// Clearing the fields before reading through a fresh handler shows that the values
			// came from the saved inventory and not from the fields.
			m_strIP = m_strLogin = "";
			Handle(new SwitchConfigHandler(), false, "1");
			Assert.Equal("10.0.0.6", m_strIP);
			Assert.Equal("new", m_strLogin);
		}

		[Fact]
		public void UnknownSwitchResetsTheOutputs()
		{
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			AddSwitch(switchConfig, 1, "sw1");
			Assert.True(FindByName(switchConfig, "sw1"));

			// An unknown id returns false even with bUpdate true, and resets every output to zero,
			// empty text or a date far in the past.
			Assert.False(Handle(switchConfig, true, "9"));
			Assert.Equal(new object[] { 0, 0, "", "", "", "", "", "", "", "" }, Outputs());
			Assert.True(m_dtLastUpdate < DateTime.Now.AddYears(-99));
			Assert.False(FindByName(switchConfig, "sw9"));
		}

		[Fact]
		public void DeletingASwitchRemovesItsVersions()
		{
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			AddSwitch(switchConfig, 1, "sw1");
			AddSwitch(switchConfig, 1, "sw2");
			WriteVersion(1, new DateTime(2026, 1, 1), "a");
			string strKept = WriteVersion(2, new DateTime(2026, 1, 1), "b");

			int iSwitchId = 1;
			Assert.True(switchConfig.deleteSwitch(ref iSwitchId));
			// Only the deleted switch's versions go; switch 2's file stays.
			Assert.Equal(new string[] { strKept }, Directory.GetFiles(VersionControlHandler.VersionStore()));
			Assert.Equal(new string[] { "sw2" }, new SwitchConfigHandler().getListOfSwitches());
			// The id is set again because it is passed by ref; deleting an id that is gone returns
			// false.
			iSwitchId = 1;
			Assert.False(switchConfig.deleteSwitch(ref iSwitchId));
		}

		[Fact]
		public void WalkGivesEachSwitchWithItsModelsScriptsAndSavesItsDates()
		{
			SwitchConfigHandler switchConfig = new SwitchConfigHandler();
			AddSwitch(switchConfig, 1, "10.0.0.1", "sw1", "admin", "en", "lo");
			AddSwitch(switchConfig, 2, "sw2");
			DateTime dtUpdate = new DateTime(2026, 12, 1, 10, 0, 0), dtCheck = new DateTime(2026, 12, 2, 11, 0, 0);

			// getFirstSwitch returns the count, and getNextSwitch must come before every
			// getCurrentSwitch, the first included; it returns false after the last switch.
			Assert.Equal(2, switchConfig.getFirstSwitch());
			Assert.True(switchConfig.getNextSwitch());
			int iSwitchId = 0;
			string strModelName = "", strIP = "", strSystemName = "", strUser = "", strEnable = "", strLogin = "";
			XmlNode nodeBackup = null, nodeRestore = null;
			DateTime dtLastUpdate = DateTime.Now, dtLastCheck = DateTime.Now;
			switchConfig.getCurrentSwitch(ref iSwitchId, ref strModelName, ref strIP, ref strSystemName, ref strUser, ref strEnable, ref strLogin,
				ref nodeBackup, ref nodeRestore, ref dtLastUpdate, ref dtLastCheck);
			// The model name and the scripts come from the switch's model id, and the last check
			// starts at the default early date.
			Assert.Equal(new object[] { 1, switchConfig.getSwitchModelName("1"), "10.0.0.1", "sw1", "admin", "en", "lo", new DateTime(1900, 1, 1) },
				new object[] { iSwitchId, strModelName, strIP, strSystemName, strUser, strEnable, strLogin, dtLastCheck });
			Assert.Equal("backupCommand", nodeBackup.Name);
			Assert.Equal("restoreCommand", nodeRestore.Name);
			// Both dates go to the current switch and are saved, as the reread through a new
			// handler below shows.
			switchConfig.updateCurrentSwitch(dtUpdate);
			switchConfig.checkCurrentSwitch(dtCheck);

			Assert.True(switchConfig.getNextSwitch());
			Assert.False(switchConfig.getNextSwitch());

			SwitchConfigHandler reread = new SwitchConfigHandler();
			reread.getFirstSwitch();
			reread.getNextSwitch();
			reread.getCurrentSwitch(ref iSwitchId, ref strModelName, ref strIP, ref strSystemName, ref strUser, ref strEnable, ref strLogin,
				ref nodeBackup, ref nodeRestore, ref dtLastUpdate, ref dtLastCheck);
			Assert.Equal(dtUpdate, dtLastUpdate);
			Assert.Equal(dtCheck, dtLastCheck);
		}
	}
}
