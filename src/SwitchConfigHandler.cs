/*
 * Manages the switch list in configs\Switches.xml and the switch models in
 * configs\SwitchCommands.xml, and loads both in the constructor. Each lookup scans every
 * config/switch element again. Methods that change Switches.xml save it immediately. A switch
 * refers to its model by modelId, which is resolved to a name and to cloned backup and restore
 * command nodes. m_enumerator is a cursor over the switches: getFirstSwitch creates it,
 * getNextSwitch must be called before the first getCurrentSwitch, and updateCurrentSwitch and
 * checkCurrentSwitch stamp the node under the cursor.
 */
using System;
using System.Xml;
using System.Collections;

namespace NeSCUS
{
	public class SwitchConfigHandler
	{
		private XmlDataDocument m_switchConfigXml;
		private XmlDataDocument m_switchModelXml;
		/// <summary>
		/// Null until getFirstSwitch finds at least one switch; while it is null, getNextSwitch and
		/// the current-switch methods throw NullReferenceException.
		/// </summary>
		private IEnumerator m_enumerator;

		private static string m_strMainElement = "config/";
		/// <summary>
		/// Both files use config/switch for their entries; a model entry and a switch entry are
		/// both switch elements.
		/// </summary>
		private static string m_strSwitch = m_strMainElement + "switch";
		/// <summary>
		/// The names below are child elements of one switch element and are looked up relative to
		/// it.
		/// </summary>
		private static string m_strId = "ID";
		private static string m_strModelId = "modelId";
		private static string m_strModelName = "modelName";
		private static string m_strBackupCommand = "backupCommand";
		private static string m_strRestoreCommand = "restoreCommand";
		private static string m_strIP = "IP";
		private static string m_strSystemName = "systemName";
		private static string m_strSystemLocation = "systemLocation";
		private static string m_strCommunityName = "communityName";
		private static string m_strUserId = "userID";
		private static string m_strEnablePassword = "enablePassword";
		private static string m_strLoginPassword = "loginPassword";
		private static string m_strLastUpdate = "lastUpdate";
		private static string m_strLastCheck = "lastCheck";

		private static string m_strFilepaths = AppDomain.CurrentDomain.BaseDirectory + @"configs\";

		public SwitchConfigHandler()
		{
			m_switchConfigXml = new XmlDataDocument();
			// With no resolver, loading does not fetch external DTDs or entities.
			m_switchConfigXml.XmlResolver = null;
			m_switchConfigXml.Load(m_strFilepaths + "Switches.xml");

			m_switchModelXml = new XmlDataDocument();
			m_switchModelXml.XmlResolver = null;
			m_switchModelXml.Load(m_strFilepaths + "SwitchCommands.xml");
		}

		public void SaveConfig()
		{
			m_switchConfigXml.Save(m_strFilepaths + "Switches.xml");
		}

		public void SaveSwitchModels()
		{
			m_switchModelXml.Save(m_strFilepaths + "SwitchCommands.xml");
		}
		
		public string[] getListOfSwitchModels()
		{
			int[] iModelIdList = null;
			return getListOfSwitchModels(ref iModelIdList);
		}

		/// <summary>
		/// Returns names and ids in the same order, so index i of each refers to the same model.
		/// Returns null and leaves iModelIdList unchanged when there are no models; a non-numeric
		/// modelId throws FormatException.
		/// </summary>
		public string[] getListOfSwitchModels(ref int[] iModelIdList)
		{
			XmlNodeList xmlNodes = m_switchModelXml.SelectNodes(m_strSwitch);

			if (xmlNodes != null && xmlNodes.Count > 0)
			{
				string[] strRetVal = new string[xmlNodes.Count];
				iModelIdList = new int[xmlNodes.Count];

				for(int nCounter = 0; nCounter < xmlNodes.Count; nCounter++)
				{
					strRetVal[nCounter] = xmlNodes.Item(nCounter).SelectSingleNode(m_strModelName).InnerText;
					iModelIdList[nCounter] = Convert.ToInt32(xmlNodes.Item(nCounter).SelectSingleNode(m_strModelId).InnerText);
				}

				return strRetVal;
			}
			else
				return null;
		}

		public string getSwitchModelName(string strModelId)
		{
			XmlNode backupCommandNode = null;
			XmlNode restoreCommandNode = null;
			return getSwitchModelName(strModelId, ref backupCommandNode, ref restoreCommandNode);
		}

		/// <summary>
		/// Matches the modelId text exactly, so "07" does not match "7". XmlNode.Clone returns deep
		/// copies, so callers can change the command nodes without changing the model document.
		/// With no match it returns "" and leaves both ref nodes unchanged.
		/// </summary>
		public string getSwitchModelName(string strModelId, ref XmlNode nodeBackupCommand, ref XmlNode nodeRestoreCommand)
		{
			XmlNodeList xmlNodes = m_switchModelXml.SelectNodes(m_strSwitch);

			if (xmlNodes != null && xmlNodes.Count > 0)
			{
				for(int nCounter = 0; nCounter < xmlNodes.Count; nCounter++)
				{
					if (xmlNodes.Item(nCounter).SelectSingleNode(m_strModelId).InnerText == strModelId)
					{
						nodeBackupCommand = xmlNodes.Item(nCounter).SelectSingleNode(m_strBackupCommand).Clone();
						nodeRestoreCommand = xmlNodes.Item(nCounter).SelectSingleNode(m_strRestoreCommand).Clone();
						return xmlNodes.Item(nCounter).SelectSingleNode(m_strModelName).InnerText;
					}
				}
			}

			return "";
		}

		public string[] getListOfSwitches()
		{
			// Model id 0 means no filter, so every switch is listed.
			return getListOfSwitchesOfModel(0);
		}

		/// <summary>
		/// First pass keeps each matching switch name at its own index and puts "" for the rest;
		/// the second pass copies only the non-empty names. Example: A (model 1), "" (model 1), C
		/// (model 2) with filter 1 gives ["A"]. Returns null when there are no switch elements, but
		/// an empty array when none match.
		/// </summary>
		public string[] getListOfSwitchesOfModel(int nModelId)
		{
			XmlNodeList xmlNodes = m_switchConfigXml.SelectNodes(m_strSwitch);

			if (xmlNodes != null && xmlNodes.Count > 0)
			{
				int nValidCount = 0;
				string[] strRetVal = new string[xmlNodes.Count];
				for(int nCounter = 0; nCounter < xmlNodes.Count; nCounter++)
				{
					// Short-circuiting means a switch's modelId is parsed only when a filter is
					// given.
					if (nModelId == 0 || nModelId == Convert.ToInt32(xmlNodes.Item(nCounter).SelectSingleNode(m_strModelId).InnerText))
					{
						strRetVal[nCounter] = xmlNodes.Item(nCounter).SelectSingleNode(m_strSystemName).InnerText;
						if (strRetVal[nCounter].Length > 0)
							nValidCount++;
					}
					else
						strRetVal[nCounter] = "";
				}

				string[] strActualRetVal = new string[nValidCount];
				for(int nCounter = 0, nValidNumber = 0; nCounter < strRetVal.Length; nCounter++)
				{
					if (strRetVal[nCounter].Length > 0)
						strActualRetVal[nValidNumber++] = strRetVal[nCounter];
				}

				return strActualRetVal;
			}
			else
				return null;
		}

		/// <summary>
		/// Finds the first switch whose systemName equals strSearch exactly, including letter case,
		/// and reads its fields through handleSwitchConfiguration by its ID. Returns false and
		/// leaves the refs unchanged when no name matches.
		/// </summary>
		public bool  getSwitchWithSystemName(string strSearch, ref int iSwitchId, ref int iModelId, ref string strModelName, 
			ref string strIP, ref string strSystemName, ref string strSystemLocation, ref string strCommunityName, 
			ref string strUserID, ref string strEnablePassword, ref string strLoginPassword, 
			ref DateTime dtLastUpdate, ref DateTime dtLastCheck)
		{
			XmlNodeList xmlNodes = m_switchConfigXml.SelectNodes(m_strSwitch);

			if (xmlNodes != null && xmlNodes.Count > 0)
			{
				for(int nCounter = 0; nCounter < xmlNodes.Count; nCounter++)
				{
					if (xmlNodes.Item(nCounter).SelectSingleNode(m_strSystemName).InnerText == strSearch)
					{
						return handleSwitchConfiguration(false, xmlNodes.Item(nCounter).SelectSingleNode(m_strId).InnerText, 
								ref iSwitchId, ref iModelId, ref strModelName, ref strIP, ref strSystemName, ref strSystemLocation, 
								ref strCommunityName, ref strUserID, ref strEnablePassword, ref strLoginPassword, 
								ref dtLastUpdate, ref dtLastCheck);
					}
				}
			}

			return false;
		}

		public int getFirstSwitch()
		{
			XmlNodeList xmlNodes = m_switchConfigXml.SelectNodes(m_strSwitch);

			if (xmlNodes != null && xmlNodes.Count > 0)
			{
				// The new enumerator is positioned before the first switch, so getNextSwitch must
				// be called before reading.
				m_enumerator = xmlNodes.GetEnumerator();
				return xmlNodes.Count;
			}
			else
			{
				m_enumerator = null;
				return 0;
			}
		}

		public bool getNextSwitch()
		{
			// Returns false once the last switch has been passed.
			return m_enumerator.MoveNext();
		}

		public void getCurrentSwitch(ref int iSwitchId, ref string strModelName, ref string strIP, ref string strSystemName, 
			ref string strUserID, ref string strEnablePassword, ref string strLoginPassword, 
			ref XmlNode nodeBackupCommand, ref XmlNode nodeRestoreCommand, ref DateTime dtLastUpdate, ref DateTime dtLastCheck)
		{
			XmlNode currentNode = (XmlNode)m_enumerator.Current;
			iSwitchId = Convert.ToInt32(currentNode.SelectSingleNode(m_strId).InnerText);
			int iModelId = Convert.ToInt32(currentNode.SelectSingleNode(m_strModelId).InnerText);
			// If the model id has no match, the model name is "" and the command refs keep the
			// values the caller passed in.
			strModelName = getSwitchModelName(iModelId.ToString(), ref nodeBackupCommand, ref nodeRestoreCommand);
			strIP = currentNode.SelectSingleNode(m_strIP).InnerText;
			strSystemName = currentNode.SelectSingleNode(m_strSystemName).InnerText;
			strUserID = currentNode.SelectSingleNode(m_strUserId).InnerText;
			strEnablePassword = currentNode.SelectSingleNode(m_strEnablePassword).InnerText;
			strLoginPassword = currentNode.SelectSingleNode(m_strLoginPassword).InnerText;
			// Empty dates come back as 1 January 1900 through createDateTime.
			dtLastUpdate = createDateTime(currentNode.SelectSingleNode(m_strLastUpdate).InnerText);
			dtLastCheck = createDateTime(currentNode.SelectSingleNode(m_strLastCheck).InnerText);
		}

		public void updateCurrentSwitch(DateTime dtUpdateTime)
		{
			XmlNode currentNode = (XmlNode)m_enumerator.Current;
			// Written in the current culture's default format, which createDateTime reads back
			// with Convert.ToDateTime while that culture stays the same.
			currentNode.SelectSingleNode(m_strLastUpdate).InnerText = dtUpdateTime.ToString();
			SaveConfig();
		}

		public void checkCurrentSwitch(DateTime dtCheckTime)
		{
			XmlNode currentNode = (XmlNode)m_enumerator.Current;
			currentNode.SelectSingleNode(m_strLastCheck).InnerText = dtCheckTime.ToString();
			SaveConfig();
		}

		public bool deleteSwitch(ref int iSwitchId)
		{
			int iCurrentSwitchId = 0;
			XmlNodeList xmlNodes = m_switchConfigXml.SelectNodes(m_strSwitch);
			// Created before the search, so it is built even when no switch matches.
			VersionControlHandler vcHandler = new VersionControlHandler(null, this);

			if (xmlNodes != null && xmlNodes.Count > 0)
			{
				for(int nCounter = 0; nCounter < xmlNodes.Count; nCounter++)
				{
					iCurrentSwitchId = Convert.ToInt32(xmlNodes.Item(nCounter).SelectSingleNode(m_strId).InnerText);
					if (iCurrentSwitchId == iSwitchId)
					{
						// Removes only the first switch with this ID, then calls
						// DeleteVersionsOfSwitch and saves; it returns at once, so the node list
						// is not used after the removal.
						xmlNodes.Item(nCounter).ParentNode.RemoveChild(xmlNodes.Item(nCounter));
						vcHandler.DeleteVersionsOfSwitch(iSwitchId);
						SaveConfig();
						return true;
					}
				}
			}

			return false;
		}

		public void createNewSwitch(ref int iSwitchId, ref int iModelId, ref string strModelName, ref string strIP, ref string strSystemName, 
			ref string strSystemLocation, ref string strCommunityName, ref string strUserID, ref string strEnablePassword, 
			ref string strLoginPassword)
		{
			// The new ID is the highest existing ID plus one: IDs 1, 4 and 2 give 5, and no
			// switches give 1. Deleting the highest ID lets that ID be reused.
			int iCurrentSwitchId = 0;
			int iMaxSwitchId = 0;
			XmlNodeList xmlNodes = m_switchConfigXml.SelectNodes(m_strSwitch);

			if (xmlNodes != null && xmlNodes.Count > 0)
			{
				for(int nCounter = 0; nCounter < xmlNodes.Count; nCounter++)
				{
					iCurrentSwitchId = Convert.ToInt32(xmlNodes.Item(nCounter).SelectSingleNode(m_strId).InnerText);
					if (iCurrentSwitchId > iMaxSwitchId)
						iMaxSwitchId = iCurrentSwitchId;
				}
			}

			iMaxSwitchId++;
					
			// Reads look up children by name, so the order of the children does not matter.
			// lastUpdate and lastCheck start empty and read back as the 1900 date.
			XmlElement switchConfig = m_switchConfigXml.CreateElement("switch");
			XmlElement configSetting = m_switchConfigXml.CreateElement(m_strId);
			configSetting.InnerText = iMaxSwitchId.ToString();
			switchConfig.AppendChild(configSetting);
			configSetting = m_switchConfigXml.CreateElement(m_strModelId);
			configSetting.InnerText = iModelId.ToString();
			switchConfig.AppendChild(configSetting);
			configSetting = m_switchConfigXml.CreateElement(m_strIP);
			configSetting.InnerText = strIP;
			switchConfig.AppendChild(configSetting);
			configSetting = m_switchConfigXml.CreateElement(m_strSystemLocation);
			configSetting.InnerText = strSystemLocation;
			switchConfig.AppendChild(configSetting);
			configSetting = m_switchConfigXml.CreateElement(m_strSystemName);
			configSetting.InnerText = strSystemName;
			switchConfig.AppendChild(configSetting);
			configSetting = m_switchConfigXml.CreateElement(m_strCommunityName);
			configSetting.InnerText = strCommunityName;
			switchConfig.AppendChild(configSetting);
			configSetting = m_switchConfigXml.CreateElement(m_strUserId);
			configSetting.InnerText = strUserID;
			switchConfig.AppendChild(configSetting);
			configSetting = m_switchConfigXml.CreateElement(m_strEnablePassword);
			configSetting.InnerText = strEnablePassword;
			switchConfig.AppendChild(configSetting);
			configSetting = m_switchConfigXml.CreateElement(m_strLoginPassword);
			configSetting.InnerText = strLoginPassword;
			switchConfig.AppendChild(configSetting);
			configSetting = m_switchConfigXml.CreateElement(m_strLastUpdate);
			configSetting.InnerText = "";
			switchConfig.AppendChild(configSetting);
			configSetting = m_switchConfigXml.CreateElement(m_strLastCheck);
			configSetting.InnerText = "";
			switchConfig.AppendChild(configSetting);
			
			// Appended under the document root, so config/switch finds it only while the root
			// element is config.
			m_switchConfigXml.DocumentElement.AppendChild(switchConfig);
			SaveConfig();
		}

		/// <summary>
		/// Finds the first switch whose ID text equals strId. When bUpdate is true it writes every
		/// field except ID and the two dates, then saves. When bUpdate is false it fills all refs
		/// from the node. In both modes a missing ID resets every ref to zero or "" and returns
		/// false.
		/// </summary>
		public bool handleSwitchConfiguration(bool bUpdate, string strId, ref int iSwitchId, ref int iModelId, ref string strModelName, 
			ref string strIP, ref string strSystemName, ref string strSystemLocation, ref string strCommunityName, 
			ref string strUserID, ref string strEnablePassword, ref string strLoginPassword, 
			ref DateTime dtLastUpdate, ref DateTime dtLastCheck)
		{

			string dateString;
			XmlNodeList xmlNodes = m_switchConfigXml.SelectNodes(m_strSwitch);

			if (xmlNodes != null && xmlNodes.Count > 0)
			{
				for(int nCounter = 0; nCounter < xmlNodes.Count; nCounter++)
				{
					if (xmlNodes.Item(nCounter).SelectSingleNode(m_strId).InnerText == strId)
					{
						if (bUpdate)
						{
							xmlNodes.Item(nCounter).SelectSingleNode(m_strModelId).InnerText = iModelId.ToString();
							xmlNodes.Item(nCounter).SelectSingleNode(m_strIP).InnerText = strIP;
							xmlNodes.Item(nCounter).SelectSingleNode(m_strSystemName).InnerText = strSystemName;
							xmlNodes.Item(nCounter).SelectSingleNode(m_strSystemLocation).InnerText = strSystemLocation;
							xmlNodes.Item(nCounter).SelectSingleNode(m_strCommunityName).InnerText = strCommunityName;
							xmlNodes.Item(nCounter).SelectSingleNode(m_strUserId).InnerText = strUserID;
							xmlNodes.Item(nCounter).SelectSingleNode(m_strEnablePassword).InnerText = strEnablePassword;
							xmlNodes.Item(nCounter).SelectSingleNode(m_strLoginPassword).InnerText = strLoginPassword;
							SaveConfig();
						}
						else
						{
							// strId has already matched the stored ID text, but a non-numeric ID
							// still makes Convert throw FormatException.
							iSwitchId = Convert.ToInt32(strId);
							iModelId = Convert.ToInt32(xmlNodes.Item(nCounter).SelectSingleNode(m_strModelId).InnerText);
							// Uses the overload that drops the command nodes, so only the model
							// name is returned here.
							strModelName = getSwitchModelName(iModelId.ToString());
							strIP = xmlNodes.Item(nCounter).SelectSingleNode(m_strIP).InnerText;
							strSystemName = xmlNodes.Item(nCounter).SelectSingleNode(m_strSystemName).InnerText;
							strSystemLocation = xmlNodes.Item(nCounter).SelectSingleNode(m_strSystemLocation).InnerText;
							strCommunityName = xmlNodes.Item(nCounter).SelectSingleNode(m_strCommunityName).InnerText;
							strUserID = xmlNodes.Item(nCounter).SelectSingleNode(m_strUserId).InnerText;
							strEnablePassword = xmlNodes.Item(nCounter).SelectSingleNode(m_strEnablePassword).InnerText;
							strLoginPassword = xmlNodes.Item(nCounter).SelectSingleNode(m_strLoginPassword).InnerText;
							dateString = xmlNodes.Item(nCounter).SelectSingleNode(m_strLastUpdate).InnerText;
							dtLastUpdate = createDateTime(dateString);
							dateString = xmlNodes.Item(nCounter).SelectSingleNode(m_strLastCheck).InnerText;
							dtLastCheck = createDateTime(dateString);
						}
						return true;
					}
				}
			}

			iSwitchId = 0;
			iModelId = 0;
			strModelName = "";
			strIP = "";
			strSystemName = "";
			strSystemLocation = "";
			strCommunityName = "";
			strUserID = "";
			strEnablePassword = "";
			strLoginPassword = "";
			// A missing switch gets dates 100 years before now, not the 1900 date used for empty
			// stored dates.
			dtLastUpdate = DateTime.Now.AddYears(-100);
			dtLastCheck = DateTime.Now.AddYears(-100);
			return false;
		}

		/// <summary>
		/// Empty text gives midnight on 1 January 1900; any other text is parsed with the current
		/// culture, and text that cannot be parsed throws FormatException.
		/// </summary>
		private DateTime createDateTime(string strDateTime)
		{
			if (strDateTime != "")
				return Convert.ToDateTime(strDateTime);
			else
				return new DateTime(1900, 1, 1, 0, 0, 0);
		}
	}
}
