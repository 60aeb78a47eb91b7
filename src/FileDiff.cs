/*
 * Pairs the lines of two text files by position: line n of one file goes with line n of the other,
 * and inserted or removed lines are not aligned. LineDifference holds one such pair and whether it
 * counts as equal. FileDiff.Compare reads both files in step and returns one LineDifference per
 * line number, which HtmlFileDiffPresentation turns into a table.
 */
using System;
using System.IO;
using System.Collections;

namespace NeSCUS
{
		public struct LineDifference
		{
			private int m_nLine;
			private string m_strOriginal;
			private string m_strUpdated;
			private bool m_bLinesEqual;

			public LineDifference(int nLine, string strOriginal, string strUpdated, bool bFilesContinue)
			{
				m_nLine = nLine;
				m_strOriginal = strOriginal;
				m_strUpdated = strUpdated;
				// A row where neither file has any lines left counts as equal whatever its text;
				// Compare sets the flag through bFilesContinue.
				m_bLinesEqual = ((strOriginal == strUpdated) || (!bFilesContinue));
			}

			public int Line
			{
				get{return m_nLine;}
			}

			public string OriginalLine
			{
				get{return m_strOriginal;}
			}

			public string UpdatedLine
			{
				get{return m_strUpdated;}
			}

			public bool LinesEqual
			{
				get{return m_bLinesEqual;}
			}

		}



	public class FileDiff
	{
		public static LineDifference[] Compare(string strOriginalFile, string strUpdatedFile)
		{
			int nLineCounter = 0;
			string strOriginalLine;
			string strUpdatedLine;
			bool bOriginalFileExists = true;
			bool bUpdatedFileExists = true;
			StreamReader sReaderOriginalFile = null;
			StreamReader sReaderUpdatedFile = null;
			ArrayList alResults = new ArrayList();

			// An empty path, or a file that does not exist, is treated as a file with no lines, so
			// every row shows "" on that side.
			if (strOriginalFile == "")
				bOriginalFileExists = false;
			else
			{
				try	{sReaderOriginalFile = new StreamReader(strOriginalFile);}
				catch (FileNotFoundException) {bOriginalFileExists = false;}
			}
			
			if (strUpdatedFile == "")
				bUpdatedFileExists = false;
			else
			{
				try	{sReaderUpdatedFile = new StreamReader(strUpdatedFile);}
				catch (FileNotFoundException) {bUpdatedFileExists = false;}
				catch (Exception) {if (sReaderOriginalFile != null) sReaderOriginalFile.Close(); throw;}
			}


			while (bOriginalFileExists || bUpdatedFileExists)
			{
				nLineCounter++;

				if (bOriginalFileExists)
				{
					strOriginalLine = sReaderOriginalFile.ReadLine();
					if (strOriginalLine == null)
					{
						bOriginalFileExists = false;
						strOriginalLine = "";
					}
				}
				else
				{
					strOriginalLine = "";
				}


				if (bUpdatedFileExists)
				{
					strUpdatedLine = sReaderUpdatedFile.ReadLine();
					if (strUpdatedLine == null)
					{
						bUpdatedFileExists = false;
						strUpdatedLine = "";
					}
				}
				else
				{
					strUpdatedLine = "";
				}

				// The last argument is false only on the pass where the second file also reaches
				// its end.
				alResults.Add(new LineDifference(nLineCounter, strOriginalLine, strUpdatedLine, (bOriginalFileExists || bUpdatedFileExists)));
			}

			if (sReaderOriginalFile != null)
				sReaderOriginalFile.Close();

			if (sReaderUpdatedFile != null)
				sReaderUpdatedFile.Close();

			// If both files are absent, the loop never runs and an empty array is returned, never
			// null.
			return (LineDifference[])alResults.ToArray(typeof(LineDifference));
		}


	}																  
}
