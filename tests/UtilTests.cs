/*
 * Runs xUnit tests for Util that write values under HKEY_LOCAL_MACHINE, build directory trees
 * under a temporary root and assert on what GetPaths, the registry readers, FindSkpFile and
 * CustomLoadDataTable return. Helpers create directories and set or delete registry values, and
 * each test arranges its own state before asserting. GetPaths is checked twice: once through
 * registry values and once through a running process.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace InvoiceExtraction.Tests
{
    public class UtilTests
    {
        const string JspKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe";
        const string SkpKey = @"SOFTWARE\skfpkprj\skfpkprj";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own fresh GUID-named
        /// root directory.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        static UtilTests()
        {
            // Points Mono's file-based registry at a fresh scratch directory before any test
            // creates an instance and writes keys.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parents and accepts existing directories,
        /// so Dir("jsp", name) works after Dir("jsp").
        /// </summary>
        string Dir(params string[] parts)
        {
            return Directory.CreateDirectory(Path.Combine(root, Path.Combine(parts))).FullName;
        }

        static void SetValue(string key, string name, object value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                // A null value deletes the value, and false means no exception is thrown when it
                // is already absent.
                if (value == null) k.DeleteValue(name, false); else k.SetValue(name, value);
            }
        }

        [Fact]
        public void GetPathsFindsInstallsFromRegistryAndKpProcess()
        {
            string jsp = Dir("jsp");
            // For these four names, the assertion below expects the jsp install to report only sh
            // 123456789012345.
            foreach (string name in new[] { "123456789012345.1", "123456789012345V.1", "1234567890.1234", "1234567890123456" })
                Dir("jsp", name);
            string skp = Dir("skp");
            foreach (string name in new[] { "223456789012345", "22345678901234", "ThirdPartyPrograms", "UpdateBackground" })
                Dir("skp", name);
            // The value names fwkp.exe, but the expected path is its directory.
            SetValue(JspKey, "path", jsp + @"\fwkp.exe");
            SetValue(SkpKey, "installdir", skp);

            // The jsp install is expected first and the skp install second.
            string[] expected = { jsp + "|123456789012345", skp + "|223456789012345" };
            Assert.Equal(expected, Util.GetPaths().Select(i => i.path + "|" + i.sh));

            // With installdir removed, the same skp entry must now come from the running kp
            // process.
            SetValue(SkpKey, "installdir", null);
            string kp = Path.Combine(skp, "kp");
            // A copy of sleep named kp inside the skp directory runs for 60 seconds, long enough
            // for the second GetPaths call.
            File.Copy("/bin/sleep", kp);
            Process process = Process.Start(kp, "60");
            try
            {
                Assert.Equal(expected, Util.GetPaths().Select(i => i.path + "|" + i.sh));
            }
            finally
            {
                // Killed in finally so the process does not outlive a failed assertion.
                Process.GetProcessById(process.Id).Kill();
            }
        }

        [Fact]
        public void RegistryReadsGiveValuesOrEmpty()
        {
            SetValue(JspKey, "path", @"C:\Tax\Jsp\fwkp.exe");
            SetValue(JspKey, "version", "3.0.1");
            SetValue(SkpKey, "installdir", @"C:\Skp");
            // Stored as an integer, and the last assertion expects an empty string for it.
            SetValue(SkpKey, "count", 5);
            Assert.Equal(@"C:\Tax\Jsp", Util.GetJspPath());
            Assert.Equal("3.0.1", Util.GetJspVersion());
            Assert.Equal(@"C:\Skp", Util.GetSkpPath());
            Assert.Equal("", Util.GetRegistryValue(Registry.LocalMachine, @"SOFTWARE\none", "installdir"));
            Assert.Equal("", Util.GetRegistryValue(Registry.LocalMachine, SkpKey, "none"));
            Assert.Equal("", Util.GetRegistryValue(Registry.LocalMachine, SkpKey, "count"));
        }

        [Fact]
        public void FindSkpFilePrefersTwelveCharacterName()
        {
            DirectoryInfo dir = new DirectoryInfo(Dir("data"));
            foreach (string name in new[] { "log.dat", "system.dat" })
                File.WriteAllText(Path.Combine(dir.FullName, name), "");
            // With only log.dat and system.dat present, the result is an empty string.
            Assert.Equal("", Util.FindSkpFile(dir, "*.dat"));
            // Several other files, so that the 12-character name is seldom listed first.
            foreach (string name in "a b c d e f g h".Split())
                File.WriteAllText(Path.Combine(dir.FullName, name + ".dat"), "");
            // The result is a full path ending in one of the single-letter names.
            Assert.Matches("/[a-h][.]dat$", Util.FindSkpFile(dir, "*.dat"));
            File.WriteAllText(Path.Combine(dir.FullName, "123456789012.dat"), "");
            Assert.Equal(Path.Combine(dir.FullName, "123456789012.dat"), Util.FindSkpFile(dir, "*.dat"));
            Assert.Equal("", Util.FindSkpFile(dir, " "));
            Assert.Equal("", Util.FindSkpFile(new DirectoryInfo(Path.Combine(root, "none")), "*.dat"));
        }

        [Fact]
        public void CustomLoadDataTableLoadsRowsAndClosesReader()
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=:memory:"))
            {
                connection.Open();
                new SQLiteCommand("create table t(id integer, name text); insert into t values (1, 'a'), (2, 'b')", connection).ExecuteNonQuery();
                SQLiteDataReader reader = new SQLiteCommand("select id, name from t", connection).ExecuteReader();
                DataTable table = new DataTable();
                Util.CustomLoadDataTable(table, reader);
                // Column types follow the reader, so SQLite integer comes back as Int64.
                Assert.Equal(new[] { "id|System.Int64", "name|System.String" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName + "|" + c.DataType));
                Assert.Equal(new object[] { 2L, "b" }, table.Rows[1].ItemArray);
                // Loaded rows are accepted, so none is marked Added.
                Assert.All(table.Rows.Cast<DataRow>(), r => Assert.Equal(DataRowState.Unchanged, r.RowState));
                Assert.True(reader.IsClosed);
            }
        }
    }
}
