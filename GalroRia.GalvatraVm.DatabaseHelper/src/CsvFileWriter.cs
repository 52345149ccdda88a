using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>Writes CSV lines; a cell holding a comma, quote or line break is quoted.</summary>
    internal class CsvFileWriter : StreamWriter
    {
        public CsvFileWriter(string FilePath) : base(FilePath, false, Encoding.UTF8)
        {
        }

        public void WriteRow(List<string> Cells)
        {
            List<string> line = new List<string>();
            foreach (string cell in Cells)
            {
                string text = cell ?? "";
                line.Add(text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text);
            }
            WriteLine(string.Join(",", line));
        }
    }
}
