/*
 * These tests check that XmlCsvReadWriter writes edited values back to its CSV file on Close only
 * when its third constructor argument is true. They also check that assigning a value to a column
 * missing from the header appends that column to the header and to every row. ChangeRows makes one
 * fixed set of edits through Value, the int indexer and the name indexer, and it reads until Read
 * returns false before calling Close. Each test gets a fresh file from XmlCsvReaderTests.WriteCsv.
 */
using System.IO;
using Xunit;

namespace FendeBex.CS.Tests
{
	/// <summary>
	/// Writing rows back through XmlCsvReadWriter.
	/// </summary>
    public class XmlCsvReadWriterTests
    {
        /// <summary>
        /// Changes one value through Value, one through the int indexer and one through the name
        /// indexer, then reads to the end and closes.
        /// </summary>
        private static void ChangeRows(XmlCsvReadWriter writer)
        {
            Assert.True(writer.Read());
            Assert.True(writer.MoveToAttribute("city"));
            // Value here is the city attribute selected by MoveToAttribute, so the first row's
            // city becomes Paris.
            writer.Value = "Paris";
            // Column 0 is name, so Ann becomes Anna on the same row.
            writer[0] = "Anna";
            Assert.True(writer.Read());
            // An empty string keeps the field, which is why the expected line is "Bob," with a
            // trailing comma.
            writer["city"] = "";
            Assert.False(writer.Read());
            // Calling Read again after the end still returns false.
            Assert.False(writer.Read());
            writer.Close();
        }

        [Fact]
        public void WritesChangedRowsBackOnlyWithOutputEnabled()
        {
            string fileName = XmlCsvReaderTests.WriteCsv("name,city\nAnn,Oslo\nBob,Rome\n");
            ChangeRows(new XmlCsvReadWriter(fileName, true, true));
            // ReadAllLines compares lines only, so the line endings written back are not checked
            // here.
            Assert.Equal(new[] { "name,city", "Anna,Paris", "Bob," }, File.ReadAllLines(fileName));

            fileName = XmlCsvReaderTests.WriteCsv("name,city\nAnn,Oslo\nBob,Rome\n");
            ChangeRows(new XmlCsvReadWriter(fileName, true));
            // Without the third argument the same edits leave the file's text unchanged, including
            // its line endings.
            Assert.Equal("name,city\nAnn,Oslo\nBob,Rome\n", File.ReadAllText(fileName));

            fileName = XmlCsvReaderTests.WriteCsv("name,city\n");
            XmlCsvReadWriter headerOnly = new XmlCsvReadWriter(fileName, true, true);
            Assert.False(headerOnly.Read());
            headerOnly.Close();
            // A file holding only a header keeps that header line after Close.
            Assert.Equal(new[] { "name,city" }, File.ReadAllLines(fileName));
        }

        [Fact]
        public void AddsANewColumnToHeaderAndRows()
        {
            string fileName = XmlCsvReaderTests.WriteCsv("name,city\nAnn,Oslo\nBob,Rome\n");
            XmlCsvReadWriter writer = new XmlCsvReadWriter(fileName, true, true);
            while (writer.Read())
            {
                // zip reads null on every row, including Bob's after zip was added while on Ann's
                // row, until the row assigns it.
                Assert.Null(writer["zip"]);
                writer["zip"] = "0150";
            }
            writer.Close();
            // The new column goes at the end of the header and of each row, and 0150 keeps its
            // leading zero as text.
            Assert.Equal(new[] { "name,city,zip", "Ann,Oslo,0150", "Bob,Rome,0150" }, File.ReadAllLines(fileName));
        }
    }
}
