/*
 * Writes an HTML page that shows two text files side by side. It runs FileDiff.Compare on the two
 * paths and builds a table: the header row holds the two captions, and each body row holds one
 * line number, with rows that differ shown in bold. The output file is overwritten and written in
 * windows-1252. bCompare chooses between the bare captions and the labels Current (...) and
 * Previous (...).
 */
using System;
using System.IO;
using System.Text;

namespace NeSCUS
{
	public class HtmlFileDiffPresentation
	{
		public static void WriteDifferences(string strFilename, string strOriginal, string strUpdated, string strOriginalCaption, string strUpdatedCaption, bool bCompare)
		{
			// Runs before the output file is opened, so an error from Compare leaves any existing
			// output file untouched.
			LineDifference[] results = FileDiff.Compare(strOriginal, strUpdated);
			StreamWriter sWriter = new StreamWriter(strFilename, false, Encoding.GetEncoding("windows-1252"));
			string strColor = "";
			string strHtmlLine = "";

			sWriter.WriteLine("<html>");
			sWriter.WriteLine("<body>");

			// Compare returns an empty array when neither file has content, and the page is then
			// just an empty body.
			if (results != null && results.Length > 0)
			{
				sWriter.WriteLine("<table border=\"1\" cellspacing=\"0\" cellpadding=\"0\">");
				sWriter.Write("<tr bgColor=\"#6666FF\"><td width=\"50\">&nbsp;</td>");
				sWriter.Write("<td>&nbsp;&nbsp;<font size=\"+2\" style=\"font: bold\">");
				// The caption of the first path is labelled Current and the caption of the second
				// path is labelled Previous.
				if (bCompare)
					sWriter.Write(HtmlEncode(strOriginalCaption));
				else
					sWriter.Write("Current (" + HtmlEncode(strOriginalCaption) + ")");
				sWriter.Write("</font>&nbsp;&nbsp;</td>");
				sWriter.Write("<td>&nbsp;&nbsp;<font size=\"+2\" style=\"font: bold\">");
				if (bCompare)
					sWriter.Write(HtmlEncode(strUpdatedCaption));
				else
					sWriter.Write("Previous (" + HtmlEncode(strUpdatedCaption) + ")");
				sWriter.Write("</font>&nbsp;&nbsp;</td></tr>");

				for (int nCounter = 0; nCounter < results.Length; nCounter++)
				{
					// Only rows whose LinesEqual is false are bold; the extra empty row Compare
					// adds at the end always shows in normal weight.
					if (results[nCounter].LinesEqual)
						strColor = "color=\"black\"";
					else
						strColor = "color=\"black\" style=\"font: bold\"";

					sWriter.WriteLine("<tr><td align=\"center\" bgColor=\"#6666FF\">");
					sWriter.WriteLine("<font " + strColor + ">Line ");
					sWriter.WriteLine(results[nCounter].Line + "</font></td><td>");

					sWriter.WriteLine("<font " + strColor + ">&nbsp;&nbsp;");
					// A tab becomes four spaces, and each leading space becomes &nbsp; so HTML
					// keeps the indentation. Spaces inside the line are passed through as they
					// are.
					strHtmlLine = results[nCounter].OriginalLine.Replace("\t", "    ");
					// Example: "\t  x" becomes six leading spaces after the tab is replaced, so
					// six &nbsp; are written before "x". Only leading spaces are converted.
					while (strHtmlLine.StartsWith(" "))
					{
						sWriter.WriteLine("&nbsp;");
						strHtmlLine = strHtmlLine.Substring(1);
					}

					// The trailing &nbsp; gives the cell content even when the line is empty.
					sWriter.WriteLine(HtmlEncode(strHtmlLine) + "&nbsp;</font></td><td>");

					sWriter.WriteLine("<font " + strColor + ">&nbsp;&nbsp;");
					strHtmlLine = results[nCounter].UpdatedLine.Replace("\t", "    ");
					while (strHtmlLine.StartsWith(" "))
					{
						sWriter.WriteLine("&nbsp;");
						strHtmlLine = strHtmlLine.Substring(1);
					}

					sWriter.WriteLine(HtmlEncode(strHtmlLine) + "&nbsp;</font>");
					
					sWriter.WriteLine("</td></tr>");
				}
				sWriter.WriteLine("</table>");
			}

			sWriter.WriteLine("</body>");
			sWriter.WriteLine("</html>");
			sWriter.Flush();
			sWriter.Close();
		}

		/// <summary>
		/// Replaces &amp; first, so the ampersands in entities added by later replacements are not
		/// escaped again; "a&lt;b" becomes "a&amp;lt;b" and not "a&amp;amp;lt;b". Null becomes "".
		/// </summary>
		private static string HtmlEncode(string strText)
		{
			if (strText == null)
				return "";
			return strText.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

	}																  
}
