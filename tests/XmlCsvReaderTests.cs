/*
 * These tests check how XmlCsvReader shows a CSV file as a series of element nodes, one per line,
 * whose attributes are the line's fields. Without headers the columns are named by prefix plus
 * index (col0, col1). With headers they take the names from the first line. A field past the
 * header's width falls back to its numbered name. CsvRowName and CsvColumnPrefix rename the
 * element and the columns. WriteCsv is shared with the read-writer tests.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace FendeBex.CS.Tests
{
	/// <summary>
	/// Reading a CSV file through XmlCsvReader.
	/// </summary>
    public class XmlCsvReaderTests
    {
		/// <summary>
		/// Writes the CSV text to a file in a temp folder of its own and gives back its path.
		/// </summary>
        internal static string WriteCsv(string text)
        {
            // Each call uses its own GUID folder, so tests that all write data.csv never share a
            // file.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string fileName = Path.Combine(folder, "data.csv");
            File.WriteAllText(fileName, text);
            return fileName;
        }

        [Fact]
        public void ReadsRowsWithNumberedColumns()
        {
            XmlCsvReader reader = new XmlCsvReader(WriteCsv("a,b\nc,d\n"));
            Assert.True(reader.Read());
            Assert.Equal(XmlNodeType.Element, reader.NodeType);
            Assert.Equal("row", reader.Name);
            // The row element's Value is the whole line as text, without its line break.
            Assert.Equal("a,b", reader.Value);
            Assert.Equal("a", reader.GetAttribute(0));
            // Without headers the name indexer accepts the numbered column names.
            Assert.Equal("b", reader["col1"]);
            Assert.True(reader.Read());
            Assert.Equal("c", reader[0]);
            Assert.Equal("d", reader.GetAttribute("col1"));
            Assert.False(reader.Read());
            Assert.True(reader.EOF);
            reader.Close();
        }

        [Fact]
        public void NamesColumnsAfterTheHeaderLine()
        {
            XmlCsvReader reader = new XmlCsvReader(WriteCsv("name,city\nAnn,Oslo\nBob,Rome,\n"), true);
            Assert.True(reader.Read());
            Assert.Equal("Ann", reader.GetAttribute("name"));
            // An unknown column gives null from both GetAttribute and the indexer rather than
            // throwing.
            Assert.Null(reader.GetAttribute("zip"));
            Assert.Null(reader["zip"]);
            Assert.True(reader.MoveToAttribute("city"));
            // After MoveToAttribute, Name and Value describe that attribute instead of the row.
            Assert.Equal("city", reader.Name);
            Assert.Equal("Oslo", reader.Value);
            Assert.False(reader.MoveToAttribute("zip"));
            Assert.True(reader.Read());
            // Read leaves the city attribute and moves to Bob's row; the trailing comma there adds
            // a third, empty field, and with no header name for it, it is named col2.
            Assert.Equal("<row name=\"Bob\" city=\"Rome\" col2=\"\" />", reader.ReadOuterXml());
            Assert.False(reader.Read());
            reader.Close();

            // An empty file with headers has no header line to read, so Read returns false and EOF
            // is true.
            XmlCsvReader empty = new XmlCsvReader(WriteCsv(""), true);
            Assert.False(empty.Read());
            Assert.True(empty.EOF);
            empty.Close();
        }

        [Fact]
        public void RenamesRowAndColumnsInOuterXml()
        {
            XmlCsvReader reader = new XmlCsvReader(WriteCsv("a,b\n"));
            // Both names are set before the first Read and show up in Name and in ReadOuterXml.
            reader.CsvRowName = "item";
            reader.CsvColumnPrefix = "c";
            Assert.True(reader.Read());
            Assert.Equal("item", reader.Name);
            Assert.Equal("<item c0=\"a\" c1=\"b\" />", reader.ReadOuterXml());
            reader.Close();
        }

        [Fact]
        public void EachReadStartsOnTheNewRowElement()
        {
            XmlCsvReader reader = new XmlCsvReader(WriteCsv("a,b,c\nd,e,f\n"));
            StringBuilder sb = new StringBuilder();
            while (reader.Read())
            {
                sb.Append(reader.NodeType + " " + reader.Name + ":");
                // Starting from the row element, this steps through the fields in order and
                // returns false after the last one; the next Read then lands on the next row
                // element.
                while (reader.MoveToNextAttribute())
                    sb.Append(" " + reader.Name + "=" + reader.Value);
                sb.Append("\n");
            }
            reader.Close();
            Assert.Equal("Element row: col0=a col1=b col2=c\nElement row: col0=d col1=e col2=f\n", sb.ToString());
        }
    }
}
