using System;
using System.Xml;
using System.IO;

namespace FendeBex.CS
{
	/// <summary>
	/// Subclass of XmlCsvReader, this class SUPPORTS WRITE capability to the underlying CSV file.
	/// The class also supports outputting the changed contents to a new CSV file.
	/// </summary>
    public class XmlCsvReadWriter : XmlCsvReader
    {
		/// <summary>
		/// Output is first written to a temp file. On close, the temp file is copied over the input file.
		/// </summary>
        readonly string m_tempFileName = "__temp" + Guid.NewGuid().ToString("N") + ".csv";
        StreamWriter m_outputStream;
        /// <summary>
        /// Tracks whether the header line has already been copied to the temp file. It is set only
        /// once, on the first write.
        /// </summary>
        bool m_headerLineWritten = false;

		/// <summary>
		/// All outputs are written to the input file.
		/// </summary>
        public bool EnableOutput;

        #region constructors

        public XmlCsvReadWriter()
        {
            EnableOutput = false;
        }

        /// <summary>
        /// Reads a CSV file, assuming that the first row does not contain the mapping table for the
        /// column headers. No output is written to any other file.
        /// </summary>
        /// <param name="filename"></param>
        public XmlCsvReadWriter(string filename)
        {
            InitializeClass(filename, false, false);
        }

        /// <summary>
        /// Reads a CSV file. No output is written.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="hasColumnHeaders">Set to true if the first row of the CSV file contains the
        /// header mapping for the columns of the CSV file.</param>
        public XmlCsvReadWriter(string filename, bool hasColumnHeaders)
        {
            InitializeClass(filename, hasColumnHeaders, false);
        }

        /// <summary>
        /// Reads a CSV file.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="hasColumnHeaders">Set to true if the first row of the CSV file contains the
        /// header mapping for the columns of the CSV file.</param> 
        /// <param name="enableOutput">Set to true if the read values are to be written back to disk.</param>
        public XmlCsvReadWriter(string filename, bool hasColumnHeaders, bool enableOutput)
        {
            InitializeClass(filename, hasColumnHeaders, enableOutput);
        }

        #endregion constructors

        protected void InitializeClass(string filename, bool hasColumnHeaders, bool mustEnableOutput)
        {
            InitializeClass(filename, hasColumnHeaders);
            this.EnableOutput = mustEnableOutput;

            // The temp file name is relative, so it is created in the process's current directory.
            // Each writer makes a name of its own, so two writers in one directory never share it.
            if(this.EnableOutput)
                this.m_outputStream = new StreamWriter(m_tempFileName);
        }

        #region class properties
        /// <summary>
        /// If we are on an XmlNodeType.Attribute node, the Value property will resolve to the value of the
        /// current attribute. If we are on an XmlNodeType.Element node, the Value property will resolve to
        /// the current row of the CSV file.
        /// </summary>
        public new string Value
        {
            get { return base.Value; }

            set
            {
                // Setting Value on the element node is silently ignored. Only attribute values can
                // be changed.
                if (this.NodeType == XmlNodeType.Attribute)
                {
                    string key = m_tokenValues.Keys[this.m_currentAttributeIndex].ToString();
                    m_tokenValues[key] = value;
                }
            }
        }

        public new string this[int i]
        {
            get
            {
                return base[i];
            }
            set
            {
                string key = m_tokenValues.Keys[i].ToString();
                m_tokenValues[key] = value;
            }
        }

        public new string this[string name]
        {
            get
            {
                return m_tokenValues[name];
            }
            set
            {
                // When the name is not present, this adds a new column. That column is then
                // written out with the row but has no header line entry.
                m_tokenValues[name] = value;
            }
        }
        #endregion class properties

        #region XmlReader members
        public override bool Read()
        {
            if (EnableOutput == false)
                return base.Read();

            // Each Read writes out the previous row, including any edits made to it, before moving
            // on. The first call finds an empty collection and writes nothing. The last row is
            // flushed by the Read call that hits the end of the file, so callers must read until
            // Read returns false. A Read after that writes nothing more.
            if (m_tokenValues.Count > 0 && !EOF)
            {
                // The header line is rebuilt from the current keys, not copied from the file.
                // Duplicate header names collapse, and a column added through the indexer shows up
                // here.
                if (HasColumnHeaders && !m_headerLineWritten)
                {
                    m_headerLineWritten = true;
                    string columnHeaderValues = "";
                    foreach (string key in m_tokenValues)
                        columnHeaderValues = columnHeaderValues + key + ",";
                    this.m_outputStream.WriteLine(columnHeaderValues.Substring(0, columnHeaderValues.Length - 1));
                }

                string rowValues = "";

                foreach (string key in m_tokenValues)
                   rowValues = rowValues + this.m_tokenValues[key] + ",";

                m_outputStream.WriteLine(rowValues.Substring(0, rowValues.Length - 1));
            }

            return base.Read();
        }

        public override void Close()
        {
            // The base Close shuts the input file first. This must happen before the copy, or the
            // copy would find the original still open.
            base.Close();

            if (this.EnableOutput)
            {   
                // A file with only its header line has no row to write the header with.
                if (HasColumnHeaders && !m_headerLineWritten && m_headerValues != null)
                    this.m_outputStream.WriteLine(String.Join(",", m_headerValues));
                this.m_outputStream.Close();
                // The copy overwrites the original file with whatever the temp file holds. If the
                // rows were not all read, the rows not yet reached are lost from the original.
                System.IO.File.Copy(m_tempFileName, this.m_fileName, true);
                System.IO.File.Delete(m_tempFileName);
            }
        }
        #endregion XmlReader members
    }
}
