/*
 * Tests FileDiff.Compare and HtmlFileDiffPresentation.WriteDifferences on small text files written
 * into the application folder, which AppFolderTest's constructor resets before each test. The
 * compare tests check the row for each line pair, and the report tests read the written page back
 * and look for exact fragments of its markup.
 */
using System;
using System.IO;
using NeSCUS;
using Xunit;

namespace NeSCUS.Tests
{
	public class DiffTests : AppFolderTest
	{
		/// <summary>
		/// Overwrites any earlier file, so the tests can reuse the names a.txt and b.txt without
		/// deleting them first.
		/// </summary>
		private static string WriteFile(string strName, string strText)
		{
			string strFilename = Path.Combine(AppFolder, strName);
			File.WriteAllText(strFilename, strText);
			return strFilename;
		}

		[Fact]
		public void EqualAndChangedLinesEndWithAnEqualTrailingRow()
		{
			LineDifference[] results = FileDiff.Compare(WriteFile("a.txt", "one\ntwo\n"), WriteFile("b.txt", "one\nTWO\n"));

			// Two-line files give three rows, because a last equal row with empty text on both
			// sides follows the final newline.
			Assert.Equal(3, results.Length);
			Assert.True(results[0].LinesEqual);
			Assert.False(results[1].LinesEqual);
			Assert.Equal(new object[] { 2, "two", "TWO" }, new object[] { results[1].Line, results[1].OriginalLine, results[1].UpdatedLine });
			Assert.True(results[2].LinesEqual);
			Assert.Equal("", results[2].OriginalLine + results[2].UpdatedLine);
		}

		[Fact]
		public void LongerFileShowsItsExtraLinesAsChanged()
		{
			LineDifference[] results = FileDiff.Compare(WriteFile("a.txt", "one\n"), WriteFile("b.txt", "one\ntwo\nthree\n"));

			Assert.Equal(new bool[] { true, false, false, true }, Array.ConvertAll(results, r => r.LinesEqual));
			Assert.Equal("", results[2].OriginalLine);
			Assert.Equal("three", results[2].UpdatedLine);
		}

		[Fact]
		public void MissingFileMakesEveryLineChanged()
		{
			string strUpdated = WriteFile("b.txt", "one\ntwo\n");
			// A path that does not exist and an empty path are both treated as a missing file, so
			// each line of the other file becomes a changed row, still followed by the equal
			// trailing row.
			Assert.Equal(new bool[] { false, false, true }, Array.ConvertAll(FileDiff.Compare(Path.Combine(AppFolder, "none.txt"), strUpdated), r => r.LinesEqual));
			Assert.Equal(new bool[] { false, false, true }, Array.ConvertAll(FileDiff.Compare(strUpdated, ""), r => r.LinesEqual));
		}

		[Fact]
		public void ReportShowsChangedRowsInBoldWithIndentAndEncodedText()
		{
			string strPage = Path.Combine(AppFolder, "diff.html");
			HtmlFileDiffPresentation.WriteDifferences(strPage, WriteFile("a.txt", "same\n  a<b\n"), WriteFile("b.txt", "same\n  a&b\n"), "new", "old", false);
			string strHtml = File.ReadAllText(strPage);

			Assert.Contains("Current (new)", strHtml);
			Assert.Contains("Previous (old)", strHtml);
			// Carriage returns are removed first so the check holds for CRLF and LF pages; the two
			// leading spaces of the changed line show as separate nbsp entries.
			Assert.Contains("<font color=\"black\">&nbsp;&nbsp;\nsame&nbsp;", strHtml.Replace("\r", ""));
			Assert.Contains("<font color=\"black\" style=\"font: bold\">&nbsp;&nbsp;\n&nbsp;\n&nbsp;\na&lt;b&nbsp;", strHtml.Replace("\r", ""));
			Assert.Contains("a&amp;b", strHtml);
		}

		[Fact]
		public void ComparingReportUsesCaptionsAsGiven()
		{
			string strPage = Path.Combine(AppFolder, "diff.html");
			// With true as the last argument, the captions are the given texts, HTML-encoded, with
			// no Current or Line headings.
			HtmlFileDiffPresentation.WriteDifferences(strPage, WriteFile("a.txt", "x\n"), WriteFile("b.txt", "x\n"), "2026-01-01 <a>", "2026-01-02", true);
			string strHtml = File.ReadAllText(strPage);

			Assert.Contains(">2026-01-01 &lt;a&gt;</font>", strHtml);
			Assert.Contains(">2026-01-02</font>", strHtml);
			Assert.DoesNotContain("Current", strHtml);
			Assert.DoesNotContain("bold\">Line", strHtml);
		}
	}
}
