/*
 * Prints the version from Util.GetJspVersion, then for each install returned by Util.GetPaths
 * looks through the subdirectories whose names start with its sh value. In each subdirectory it
 * picks one .dat file with Util.FindSkpFile, opens that file as an SQLite database and prints the
 * name of every table listed in sqlite_master.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace InvoiceExtraction.Example
{
    class Program
    {
        static void Main()
        {
            Console.WriteLine("Version: " + Util.GetJspVersion());
            foreach (PathInfo info in Util.GetPaths())
            {
                Console.WriteLine("Install: " + info.path + ", tax number: " + info.sh);
                foreach (DirectoryInfo dir in new DirectoryInfo(info.path).GetDirectories(info.sh + "*"))
                {
                    string file = Util.FindSkpFile(dir, "*.dat");
                    // FindSkpFile returns an empty string when no file fits, including for a
                    // missing directory, so such directories are skipped.
                    if (file == string.Empty)
                        continue;
                    using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file))
                    {
                        connection.Open();
                        DataTable tables = new DataTable();
                        // The table is filled from the reader, and the reader is closed
                        // afterwards, as the tests check.
                        Util.CustomLoadDataTable(tables, new SQLiteCommand("select name from sqlite_master where type = 'table'", connection).ExecuteReader());
                        foreach (DataRow row in tables.Rows)
                            Console.WriteLine("  " + file + ": " + row["name"]);
                    }
                }
            }
        }
    }
}
