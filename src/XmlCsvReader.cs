/*
 * Presents a comma-separated text file through the XmlReader interface, one row element per line
 * with each field as an attribute. InitializeClass opens the file and resets the state. Each Read
 * pulls the next line, consuming a header line first when asked to, splits it on commas and
 * refills a name-value collection. The name, value, indexer and attribute-navigation members all
 * read from that collection. A cursor of -1 puts the reader on the row element and 0 or more
 * selects an attribute, so NodeType, Name and Value all follow that one field. The collection,
 * header array, cursor and file name are protected, so a derived reader can edit rows and write
 * them back.
 */
using System;
using System.Xml;
using System.Collections.Specialized;
using System.Text;
using System.IO;

namespace FendeBex.CS
{
	/// <summary>
	/// Wraps a CSV file in an XmlReader. The reader class will traverse through the CSV file as if
	/// it were reading using an XMLReader.
	/// </summary>
    public class XmlCsvReader : XmlReader
    {
        /// <summary>
        /// Opened by InitializeClass and held open until Close; it is the only source of lines for
        /// Read.
        /// </summary>
        private StreamReader m_fileStream;
        /// <summary>
        /// Kept so NamespaceURI and BaseURI can report the file, and so a derived writer knows
        /// which file to replace after Close.
        /// </summary>
        protected string m_fileName;
        protected ReadState m_readState;
        /// <summary>
        /// Field values of the current row keyed by attribute name, in column order; cleared and
        /// refilled on each successful Read.
        /// </summary>
        protected NameValueCollection m_tokenValues;
        /// <summary>
        /// Header names split from the first line; stays null without column headers or before the
        /// first Read.
        /// </summary>
        protected string[] m_headerValues;
        protected bool m_hasColumnHeaders;
        /// <summary>
        /// -1 means the reader is on the row element; 0 or more indexes into the current row's
        /// attributes.
        /// </summary>
        protected int m_currentAttributeIndex;
        protected string m_currentLine;

        #region class properties

		/// <summary>
		/// Name for the row tag. Defaults to "row".
		/// </summary>
        public string CsvRowName = "row";
        /// <summary>
        /// Prefix for generated attribute names: column 0 becomes col0, column 2 becomes col2,
        /// unless a header name covers that position.
        /// </summary>
        public string CsvColumnPrefix = "col";

        #endregion class properties

        /// <summary>
        /// Leaves every field unset, so InitializeClass must run before any other member is used.
        /// </summary>
        public XmlCsvReader()
        {
        }

		/// <summary>
		/// Wraps a CSV file in an XmlReader. The reader class will traverse through the CSV file as if
		/// it were reading using an XMLReader.
		/// </summary>
        public XmlCsvReader(string filename)
        {
            InitializeClass(filename, false);
        }

		/// <summary>
		/// Wraps a CSV file in an XmlReader. The reader class will traverse through the CSV file as if
		/// it were reading using an XMLReader.
		/// </summary>
		/// <param name="hasColumnHeaders">If hasColumnHeaders is true, the first row of the CSV file
		/// will be read as the column header values that offers the mapping between the columns and 
		/// the resultant XML. If false, the first row is just simply another row of data.</param>
		public XmlCsvReader(string filename, bool hasColumnHeaders)
        {
            InitializeClass(filename, hasColumnHeaders);
        }

        /// <summary>
        /// Opens the file here, so a missing file fails at construction rather than at the first
        /// Read, and starts in the Initial state with an empty row and the cursor on the element.
        /// </summary>
        protected void InitializeClass(string filename, bool hasColumnHeaders)
        {
            m_hasColumnHeaders = hasColumnHeaders;

            m_fileName = filename;
            m_fileStream = new StreamReader(filename);
            m_readState = ReadState.Initial;
            m_tokenValues = new NameValueCollection();
            m_currentAttributeIndex = -1;
            m_currentLine = "";
        }

		/// <summary>
		/// Read only property indicating whether the reader is treating the first row of the CSV
		/// file as a header of column values, or as a normal row.
		/// </summary>
		public bool HasColumnHeaders
		{
			get{return m_hasColumnHeaders;}
		}

        #region XmlTextReader/XmlReader members

        public override string Name
        {
            get
            {
                // Outside the Interactive state there is no current row, so there is no name.
                if (m_readState != ReadState.Interactive)
                    return null;

                string ret = "";
                // Attribute nodes are named by their key in the collection, the row element by
                // CsvRowName.
                switch(this.NodeType)
                {
                    case XmlNodeType.Attribute:
                        ret = m_tokenValues.Keys[m_currentAttributeIndex].ToString();
                        break;
                    case XmlNodeType.Element:
                        ret = CsvRowName;
                        break;
                }
                return ret;
            }
        }

        public override string LocalName
        {
            get
            {
                return this.Name;
            }
        }

        public override bool IsEmptyElement
        {
            get
            {
                return false;
            }
        }

        public override XmlNodeType NodeType
        {
            get
            {
                // The node type comes only from the cursor, so the move methods are what switch
                // between element and attribute.
                if (m_currentAttributeIndex == -1)
                    return XmlNodeType.Element;
                else
                    return XmlNodeType.Attribute;
            }
        }

        public override ReadState ReadState
        {
            get
            {
                return m_readState;
            }
        }

        public override bool IsDefault
        {
            get
            {
                return false;
            }
        }

        public override int AttributeCount
        {
            get
            {
                // Counts distinct keys; NameValueCollection.Add merges values under a repeated
                // name, so a header with a duplicated name yields fewer attributes than fields.
                return m_tokenValues.Count;
            }
        }

        public override bool EOF
        {
            get
            {
                return (m_readState == ReadState.EndOfFile);
            }
        }

        public override string this[int i]
        {
            get
            {
                // Under a merged key NameValueCollection returns the values joined with commas.
                return m_tokenValues[i].ToString();
            }
        }

        public override string this[string name]
        {
            get
            {
                return m_tokenValues[name];
            }
        }

        public override int Depth
        {
            get
            {
                // Every row is a top-level element, so all rows report depth 0.
                if (m_readState == ReadState.Interactive)
                    return 0;
                else
                    return -1;
            }
        }

        public override bool HasValue
        {
            get
            {
                if (m_readState == ReadState.Interactive)
                    return true;
                else
                    return false;
            }
        }

        public override string Value
        {
            get{
                // Before the first Read and after the end there is no row, so Value is empty.
                if (m_readState != ReadState.Interactive)
                    return "";

                string ret = "";
                switch(this.NodeType)
                {
                    case XmlNodeType.Attribute:
                        // On an attribute this is the field text at the cursor, read through the
                        // positional indexer.
                        ret = this[m_currentAttributeIndex];
                        break;
                    case XmlNodeType.Element:
                        // On the element the whole unsplit line is returned, for example "1,Ann".
                        ret = m_currentLine;
                        break;
                }
                return ret;
           }
        }

        public override string NamespaceURI
        {
            get
            {
                return m_fileName;
            }
        }

        public override char QuoteChar
        {
            get
            {
                return '\"';
            }
        }

        public override string XmlLang
        {
            get
            {
                return "";
            }
        }

        public override XmlSpace XmlSpace
        {
            get
            {
                return XmlSpace.None;
            }
        }

        public override string BaseURI
        {
            get
            {
                return this.m_fileName;
            }
        }

        public override string Prefix
        {
            get
            {
                return "";
            }
        }

        public override string this[string name, string namespaceURI]
        {
            get
            {
                // Namespaces are not modelled, so namespace-qualified lookups throw.
                throw new NotSupportedException();
            }
        }

        public override XmlNameTable NameTable
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override bool Read()
        {
            // The header line is consumed only on the first Read, because every later call finds
            // the state already Interactive or EndOfFile.
            if (m_readState == ReadState.Initial && this.m_hasColumnHeaders)
            {
                string columnHeaderValues = m_fileStream.ReadLine();
                // An empty file ends here without ever reaching Interactive.
                if (columnHeaderValues == null)
                {
                    m_readState = ReadState.EndOfFile;
                    return false;
                }
                m_headerValues = columnHeaderValues.Split(',');
            }

            // With headers this reads the second physical line on the first call; without them,
            // the first.
            m_currentLine = m_fileStream.ReadLine();
            if (m_currentLine != null)
                m_readState = ReadState.Interactive;
            else
            {
                // Reaching the end returns before the clear below, so the previous row's values
                // stay in the collection.
                m_readState = ReadState.EndOfFile;
                return false;
            }

            this.m_tokenValues.Clear();
            // Each new row starts on its element, not on an attribute.
            m_currentAttributeIndex = -1;

            //Internal representation of state
            string[] tokenValues = m_currentLine.Split(',');
            // With headers, each data column takes the header at the same position. A column past
            // the last header name takes the numbered name instead.
            for (int cntr = 0; cntr < tokenValues.Length; cntr++)
            {
                string attributeName = "";
                // Example: header "id,name" and line "1,Ann,x" give id=1, name=Ann and col2=x; a
                // row shorter than the header simply has fewer attributes.
                if (this.m_hasColumnHeaders && cntr < m_headerValues.Length)
                    attributeName = m_headerValues[cntr];
                else 
                    attributeName = CsvColumnPrefix + cntr.ToString();

                // Every comma splits, so "a,,b" gives three values with an empty middle one, and
                // an empty line gives one empty value under col0 or the first header name.
                m_tokenValues.Add(attributeName, tokenValues[cntr]);
            }

            return true;
        }

        public override void Close()
        {
            // Releases the file, so a derived writer can overwrite it once this returns.
            m_fileStream.Close();
            // From here on, members that require the Interactive state return their empty results.
            m_readState = ReadState.Closed;
        }

        public override bool MoveToFirstAttribute()
        {
            m_currentAttributeIndex = 0;
            return true;
        }

        public override bool MoveToNextAttribute()
        {
            if (m_readState != ReadState.Interactive)
                return false;

            // At the last attribute the cursor stays put and false is returned, which ends the
            // usual MoveToNextAttribute loop.
            if (m_currentAttributeIndex < m_tokenValues.Count - 1)
                m_currentAttributeIndex++;
            else
                return false;

            return true;
        }

        public override string GetAttribute(int i)
        {
            if (m_readState != ReadState.Interactive)
                return null;

            return m_tokenValues[i].ToString();
        }

        public override string GetAttribute(string name)
        {
            if (m_readState != ReadState.Interactive)
                return null;

            return m_tokenValues[name];
        }

        public override void MoveToAttribute(int i)
        {
            if (m_readState != ReadState.Interactive)
                return;

            m_currentAttributeIndex = i;
        }

        public override bool MoveToAttribute(string name)
        {
            if (m_readState != ReadState.Interactive)
                return false;

            // Linear search using case-sensitive ordinal string equality; the first matching
            // position wins.
            for(int cntr = 0; cntr < this.AttributeCount; cntr++)
                if (m_tokenValues.Keys[cntr].ToString() == name)
                {
                    m_currentAttributeIndex = cntr;
                    return true;
                }
            return false;
        }

        public override bool MoveToElement()
        {
            if (m_readState != ReadState.Interactive)
                return false;

            // Returns from any attribute to the row element by resetting the cursor.
            m_currentAttributeIndex = -1;
            return true;
        }

        public override string ReadInnerXml()
        {
            if (m_readState != ReadState.Interactive)
                return null;

            // Rows carry no child content, so the inner XML of a row is empty.
            return "";
        }

        public override string ReadOuterXml()
        {
            if (m_readState != ReadState.Interactive)
                return null;

            // Builds a self-closing tag: id=1 and name=Ann give <row id="1" name="Ann" />, with a
            // space after each attribute.
            StringBuilder sb = new StringBuilder("");
            sb.Append("<");
            sb.Append(CsvRowName);
            sb.Append(" ");
            foreach(string key in m_tokenValues)
            {
                sb.Append(key);
                sb.Append("=");
                sb.Append(this.QuoteChar);
                sb.Append(m_tokenValues[key].ToString());
                sb.Append(this.QuoteChar);
                sb.Append(" ");
            }
            sb.Append("/>");
            return sb.ToString();
        }

        public override string ReadString()
        {
            if (m_readState != ReadState.Interactive)
                return null;

            // Yields the whole line on the element or the field on an attribute, following Value.
            return this.Value;
        }

        public override string GetAttribute(string name, string namespaceURI)
        {
            throw new NotSupportedException();
        }

        public override string LookupNamespace(string prefix)
        {
            throw new NotSupportedException();
        }

        public override bool MoveToAttribute(string name, string ns)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Attribute values can be read only through Value, GetAttribute or the indexers.
        /// </summary>
        public override bool ReadAttributeValue()
        {
            throw new NotSupportedException();
        }

        public override void ResolveEntity()
        {
            throw new NotSupportedException();
        }
        
        #endregion XmlReader members
    }
}
