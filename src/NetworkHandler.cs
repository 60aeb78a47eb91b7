/*
 * Wraps one TcpClient for text exchanges, sending and reading ASCII. Connect must be called before
 * Send, Receive or ReceiveUntilMessage, and Close ends the connection.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NeSCUS
{
	public class NetworkHandler
	{
		private TcpClient m_tcpClient;

        public NetworkHandler()
        {
        }

		public void Connect(string strHost, int nPort)
		{
			m_tcpClient = new TcpClient(strHost, nPort);
			// Blocking reads and writes on the stream fail after 15 seconds.
			m_tcpClient.ReceiveTimeout = 15000;
			m_tcpClient.SendTimeout = 15000;
		}

		public void Close()
		{
			m_tcpClient.Close();
		}

		public void Send(string strMessage)
		{
			Send(Encoding.ASCII.GetBytes(strMessage));
		}

		public void Send(byte[] arrBuffer)
		{
			m_tcpClient.GetStream().Write(arrBuffer, 0, arrBuffer.Length);
		}
	
		public bool ReceiveUntilMessage(ref string strMessage)
		{
			return ReceiveUntilMessage(ref strMessage, 10000);
		}

		public bool ReceiveUntilMessage(ref string strMessage, double fMilliseconds)
		{
			DateTime dtEndTime = DateTime.Now.AddMilliseconds(fMilliseconds);
			string strRetVal = "";

			// Polls every 100 ms and collects whatever has arrived until the text contains
			// strMessage or the time runs out; the overload without a time waits 10000 ms.
			while (dtEndTime > DateTime.Now && strRetVal.IndexOf(strMessage) == -1)
			{
				strRetVal += Receive();
				Thread.Sleep(100);
			}

			// An empty strMessage is found at index 0, so the call returns true at once without
			// reading anything.
			return (strRetVal.IndexOf(strMessage) >= 0);
		}

		public string Receive()
		{
			StringBuilder strMessage = new StringBuilder(4096);
			byte[] arrBuffer = new byte[4096];
			int iBytesRead = 0;			

			// Reads only what has already arrived, so it returns "" instead of waiting when
			// nothing is pending.
			while(m_tcpClient.GetStream().DataAvailable)
			{
				iBytesRead = m_tcpClient.GetStream().Read(arrBuffer, 0, arrBuffer.Length);
				if (iBytesRead > 0)
				{
					for (int nCounter = 0; nCounter < iBytesRead; nCounter++)
					{
						// Bytes below 32, including CR and LF, and bytes above 250 become spaces,
						// so a match cannot rely on line breaks; ASCII decoding turns bytes 128 to
						// 250 into '?'.
						if (arrBuffer[nCounter] < 32 || arrBuffer[nCounter] > 250)
							arrBuffer[nCounter] = 32;
					}
					strMessage.Append(Encoding.ASCII.GetString(arrBuffer, 0, iBytesRead));
				}

			}
			
			return strMessage.ToString();
		}



	} // class NetworkHandler
} // namespace NeSCUS
