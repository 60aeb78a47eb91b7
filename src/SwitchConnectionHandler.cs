/*
 * Runs a scripted telnet session on port 23 against a switch to back up or restore its
 * configuration through a TFTP server. Both public methods go through SwitchNetworkOperation. It
 * connects, substitutes placeholder tokens in the XML command node, and then walks the node's
 * child elements in document order: "send" and "br" write text, while "wait" and "ok" receive
 * until an expected value arrives. The TFTP server address is read from the config on first use
 * and kept in a field for later calls.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace NeSCUS
{
	public class SwitchConnectionHandler
	{
		private string  m_strServerIP = "";
		private string  m_strTransferFile = "";
		private NetworkHandler m_networkHandler = new NetworkHandler();

		public SwitchConnectionHandler(string strTransferFile)
		{
			m_strTransferFile = strTransferFile;
		}

		private void Connect(string strIP)
		{
			m_networkHandler.Connect(strIP, 23);
			// Pauses one second after connecting, before any command is sent or awaited.
			Thread.Sleep(1000);
		}

		private void ConvertCommand(System.Xml.XmlNode command, string strUserID, string strLoginPassword, string strEnablePassword)
		{
			// Edits the caller's node in place, so a second call on the same node finds no tokens
			// left. Credentials are XML-escaped so that a character such as & or < in a password
			// keeps InnerXml parseable. The server and filename are inserted unescaped.
			command.InnerXml = command.InnerXml.Replace(UserId, System.Security.SecurityElement.Escape(strUserID));
			command.InnerXml = command.InnerXml.Replace(EnablePassword, System.Security.SecurityElement.Escape(strEnablePassword));
			command.InnerXml = command.InnerXml.Replace(LoginPassword, System.Security.SecurityElement.Escape(strLoginPassword));
			command.InnerXml = command.InnerXml.Replace(Server, m_strServerIP);
			command.InnerXml = command.InnerXml.Replace(Filename, m_strTransferFile);
		}	

		/// <summary>
		/// Empty passwords are skipped because string.Replace throws on an empty search value. For
		/// example, "enable abc" with enable password "abc" becomes "enable ********".
		/// </summary>
		private static string MaskSecrets(string strText, string strLoginPassword, string strEnablePassword)
		{
			if(strText == null)
			{
				return strText;
			}
			if(strLoginPassword != null && strLoginPassword.Length > 0)
			{
				strText = strText.Replace(strLoginPassword, "********");
			}
			if(strEnablePassword != null && strEnablePassword.Length > 0)
			{
				strText = strText.Replace(strEnablePassword, "********");
			}
			return strText;
		}
		
		public bool ReceiveFileFromSwitch(ApplicationConfigHandler appConfig, string strIP, string strUserID, string strEnablePassword, string strLoginPassword, System.Xml.XmlNode nodeBackupCommand)
		{
			return SwitchNetworkOperation(true, appConfig, strIP, strUserID, strEnablePassword, strLoginPassword, nodeBackupCommand);
		}

		public bool SendFileToSwitch(ApplicationConfigHandler appConfig, string strIP, string strUserID, string strEnablePassword, string strLoginPassword, System.Xml.XmlNode nodeRestoreCommand)
		{
			return SwitchNetworkOperation(false, appConfig, strIP, strUserID, strEnablePassword, strLoginPassword, nodeRestoreCommand);
		}

		private bool SwitchNetworkOperation(bool bBackup, ApplicationConfigHandler appConfig, string strIP, string strUserID, string strEnablePassword, string strLoginPassword, System.Xml.XmlNode nodeCommand)
		{																						
			// The server address is set only once per instance, so later changes to TFTPServer are
			// not picked up.
			if(m_strServerIP == "")
			{
				m_strServerIP = appConfig.TFTPServer;
			}	

			bool bResult = false;
			bool bReceiveResult = false;
			string strMessage = "";
			double dWaitMS = 0;

			Connect(strIP);
			ConvertCommand(nodeCommand, strUserID, strLoginPassword, strEnablePassword);
			
			// Child nodes whose names match no case, including comments, fall to the default
			// branch and are ignored.
			System.Collections.IEnumerator ie = nodeCommand.GetEnumerator();

			while(ie.MoveNext())
			{
				System.Xml.XmlNode command = (System.Xml.XmlNode) ie.Current;
				switch(command.Name)
				{
					case "ok":
					case "wait":
						Logger.Log("Waiting (Tag: " + command.Name + ") for " + command.Attributes["value"].Value );
						try
						{
							strMessage = command.Attributes["value"].Value;
							
							// Without "until", the handler's default receive is used; with it, the
							// value is milliseconds. Any failed receive closes the connection and
							// returns false at once, skipping the rest of the script.
							if(command.Attributes["until"] == null)
							{
								bReceiveResult = m_networkHandler.ReceiveUntilMessage(ref strMessage);
								Logger.Log("Waited and result is " + bReceiveResult);
								if(bReceiveResult == false)
								{
									m_networkHandler.Close();
									return false;
								}
							}
							else
							{
								// A non-numeric value throws FormatException, which the
								// IOException handler does not catch.
								dWaitMS = Convert.ToDouble(command.Attributes["until"].Value);
								bReceiveResult = m_networkHandler.ReceiveUntilMessage(ref strMessage, dWaitMS);
								Logger.Log("Waited until " + dWaitMS + "ms and result is " + bReceiveResult );
								if(bReceiveResult == false)
								{
									m_networkHandler.Close();
									return false;
								}
							}
					
						
							Logger.Log("Server returned: " + strMessage);
						}
						catch(System.IO.IOException e)
						{
							Logger.Log("Exception occurred: " + e);
							m_networkHandler.Close();
							return false;
						}
				
						// An "ok" tag both waits and marks success. A backup also needs the
						// transferred file to exist under TFTPRoot, while a restore succeeds on
						// the wait alone. A script that never reaches "ok" returns false.
						if(command.Name=="ok")
						{
							if(bBackup == true)
							{
								Logger.Log("Ok-tag found. Does backup file exist in TFTP-folder!");
								if(System.IO.File.Exists(appConfig.TFTPRoot + "\\" + m_strTransferFile))
								{
									Logger.Log("Ok: File exists inf TFTP-folder!");
									bResult = true;
								}
								else
								{
									Logger.Log("Ok: File DOESN'T exist! Ensure that TFTP-Server is running! Checkout the switch commands if this happends a lot.");
								}
							}
							else
							{
								bResult = true;
							}
						}
						break;

						case "send":
							// Only the logged copy is masked; the real value is sent.
							Logger.Log("Sending \"" + MaskSecrets(command.Attributes["value"].Value, strLoginPassword, strEnablePassword) + "\" to switch.");
							m_networkHandler.Send(command.Attributes["value"].Value);
							break;

						case "br":
							m_networkHandler.Send("\r\n");
							break;
						
					default:
						break;
				}
			}
				
			m_networkHandler.Close();
			return bResult;
		}
		///////////////////////////////////////////////////////////////////////////////////////////////////////
		//API

		public static string UserId = "%userID%";
		/// <summary>
		/// Placeholder tokens that command scripts embed and ConvertCommand replaces.
		/// </summary>
		public static string EnablePassword = "%enablePassword%";
		public static string LoginPassword = "%loginPassword%";
		public static string Server = "%server%";
		public static string Filename = "%filename%";
	}
}
