using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Text.RegularExpressions;
using GalroRia.GalvatraVm.DatabaseHelpers;

namespace GalvatraVm.Tests
{
    /// <summary>A fresh database made from the shipped schema in its own temporary folder.</summary>
    public sealed class TestDatabase : IDisposable
    {
        public TestDatabase(string fileName = "LandaVoManager.sdf")
        {
            Folder = Path.Combine(Path.GetTempPath(), "galvatravm-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Folder);
            Properties = new DBProperties { DBName = Folder + fileName, DBAccessKey = "key", LogFileName = Folder + "test.log" };
            new SqlCeEngine(Properties.GetLabelsDBConnection()).CreateDatabase();
            string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LandaVoManager.sql"));
            using (SqlCeConnection cn = new SqlCeConnection(Properties.GetLabelsDBConnection()))
            {
                cn.Open();
                foreach (string statement in Regex.Split(Regex.Replace(schema, "--.*", ""), @";\s*\n"))
                    if (statement.Trim().Length > 0)
                        Execute(cn, statement);
            }
        }

        public string Folder { get; private set; }
        public DBProperties Properties { get; private set; }

        static void Execute(SqlCeConnection cn, string sql)
        {
            using (SqlCeCommand cmd = new SqlCeCommand(sql, cn))
                cmd.ExecuteNonQuery();
        }

        /// <summary>Runs one statement on the database and hands back its first value.</summary>
        public object Scalar(string sql)
        {
            using (SqlCeConnection cn = new SqlCeConnection(Properties.GetLabelsDBConnection()))
            using (SqlCeCommand cmd = new SqlCeCommand(sql, cn))
            {
                cn.Open();
                return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
