using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// Reads a preloaded list from a CSV file in the column layout that ExportToCsv writes, one
    /// record a call. The records come back new (ID 0), ready for the Create...Record calls.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class PreloadListImporterAgent : IPreloadListImporterAgent, IDisposable
    {
        /// <summary>A district: its category in OtherPreloadedLists and its name.</summary>
        public class DB
        {
            public byte DBCategoryID;
            public string DistrictName;
        }

        private readonly StreamReader m_Reader;
        private readonly short m_CategoryID;
        private readonly string m_LogFileName;
        private readonly DB[] m_Districts;
        private List<string> m_PendingRow;

        internal PreloadListImporterAgent(string CsvFilePath, short CategoryID, string LogFileName, string FileHeaderToValidate, DB[] Districts)
        {
            m_Reader = new StreamReader(CsvFilePath, Encoding.UTF8);
            m_CategoryID = CategoryID;
            m_LogFileName = LogFileName;
            m_Districts = Districts;
            m_PendingRow = ReadRow();
            if (!string.IsNullOrEmpty(FileHeaderToValidate))
            {
                List<string> header = FileHeaderToValidate.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (m_PendingRow == null || !m_PendingRow.SequenceEqual(header, StringComparer.OrdinalIgnoreCase))
                {
                    m_Reader.Dispose();
                    throw new InvalidDataException("The file does not start with the expected header.");
                }
                m_PendingRow = ReadRow();
            }
            // A title row, the column names or the export's own titles, has no EntryID number.
            int entryID;
            if (m_PendingRow != null && m_PendingRow.Count > 0 && !int.TryParse(m_PendingRow[0], out entryID))
                m_PendingRow = ReadRow();
            AvailableColumns = m_PendingRow == null ? 0 : m_PendingRow.Count;
        }

        public int AvailableColumns { get; private set; }
        public string LastError { get; private set; }

        /// <summary>One CSV line split into cells; quoted cells may hold commas, quotes and line breaks.</summary>
        private List<string> ReadRow()
        {
            string line = m_Reader.ReadLine();
            if (line == null)
                return null;
            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; ; i++)
            {
                if (i == line.Length)
                {
                    string next;
                    if (!quoted || (next = m_Reader.ReadLine()) == null)
                        break;
                    cell.Append('\n');
                    line = next;
                    i = -1;
                    continue;
                }
                char c = line[i];
                if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
                    cell.Append(line[++i]);
                else if (c == '"')
                    quoted = !quoted;
                else if (c == ',' && !quoted)
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else
                    cell.Append(c);
            }
            cells.Add(cell.ToString());
            return cells;
        }

        /// <summary>The next data row, or null at the end of the file.</summary>
        private List<string> NextRow(ref bool endOfFile)
        {
            List<string> row = m_PendingRow;
            m_PendingRow = row == null ? null : ReadRow();
            endOfFile = m_PendingRow == null;
            if (row != null && row.Count < AvailableColumns)
            {
                LastError = "A row has fewer columns than the first row.";
                GalvatraVmLibrary.LogError(m_LogFileName, "PreloadListImporterAgent", LastError);
                return null;
            }
            return row;
        }

        /// <summary>Fills the name and Field1 to Field8 from the columns starting at the first name.</summary>
        private static void FillRecord(PreloadedRecord record, List<string> row, int FirstNameColumn)
        {
            record.FirstName = row[FirstNameColumn];
            record.MiddleName = row[FirstNameColumn + 1];
            record.LastName = row[FirstNameColumn + 2];
            record.Field1 = row[FirstNameColumn + 3];
            record.Field2 = row[FirstNameColumn + 4];
            record.Field3 = row[FirstNameColumn + 5];
            record.Field4 = row[FirstNameColumn + 6];
            record.Field5 = row[FirstNameColumn + 7];
            record.Field6 = row[FirstNameColumn + 8];
            record.Field7 = row[FirstNameColumn + 9];
            record.Field8 = row[FirstNameColumn + 10];
        }

        /// <summary>A badge user: EntryID, LabelTypeID, RFCardID, names, Field1 to Field8, ...</summary>
        public ComRFIDUser NextComRFIDRecord(ref bool endOfFile)
        {
            List<string> row = NextRow(ref endOfFile);
            if (row == null)
                return null;
            ComRFIDUser user = new ComRFIDUser();
            user.LabelTypeID = row[1].Length > 0 ? Convert.ToByte(row[1]) : (byte)0;
            user.RFCardID = row[2];
            FillRecord(user.PreloadedRec, row, 3);
            // A Field8 of "scope,#text" names the district card's scope.
            int comma = user.PreloadedRec.Field8.IndexOf(',');
            byte scope;
            if (comma > 0 && byte.TryParse(user.PreloadedRec.Field8.Substring(0, comma), out scope) && m_Districts != null && m_Districts.Any(d => d.DBCategoryID == scope))
                user.ScopeType = scope;
            return user;
        }

        /// <summary>A student: EntryID, names, Field1 to Field8, StudentID, ...</summary>
        public ComPreloadedStudent NextComPreloadStudentRecord(ref bool endOfFile)
        {
            List<string> row = NextRow(ref endOfFile);
            if (row == null)
                return null;
            ComPreloadedStudent student = new ComPreloadedStudent();
            FillRecord(student.PreloadedRec, row, 1);
            student.StudentID = row[12];
            return student;
        }

        /// <summary>A record of another list: EntryID, names, Field1 to Field8, CategoryID, ...</summary>
        public PreloadedRecord GetNextPreloadedRecord(ref bool endOfFile)
        {
            List<string> row = NextRow(ref endOfFile);
            if (row == null)
                return null;
            PreloadedRecord record = new PreloadedRecord(m_CategoryID);
            FillRecord(record, row, 1);
            return record;
        }

        public void Dispose()
        {
            m_Reader.Dispose();
        }
    }
}
