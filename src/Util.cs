/*
 * Finds the install folders of two programs through the registry, falling back to a running
 * process named kp for the second one, and lists their subfolders whose names pass length and name
 * filters as PathInfo entries. GetPaths drives the search. GetJspPath and GetSkpPath each read one
 * string value through GetRegistryValue, which returns an empty string on any failure, so callers
 * only test for emptiness. FindSkpFile picks one file from a folder by its name length, and
 * CustomLoadDataTable copies an open data reader into a DataTable.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Data.SQLite;
using System.Windows.Forms;



namespace InvoiceExtraction
{
    /// <summary>
    /// 一些简单的函数
    /// </summary>
    public static class Util
    {
        //获取序列号路径
        public static List<PathInfo> GetPaths()
        {
            // The same variable is reused for both installs, and an empty string means that
            // install was not found.
            string path = string.Empty;
            List<PathInfo> lst = new List<PathInfo>();


            // Any exception outside a single process's lookup drops the remaining lookups, so
            // the list may hold only the first install's entries, or none.
            try
            {
                //优先JSP.net 
                path = GetJspPath();
                if (!string.IsNullOrEmpty(path))
                {
                    DirectoryInfo d = new DirectoryInfo(path);
                    if (d.Exists)
                    {
                        DirectoryInfo[] dirs = d.GetDirectories("*.*", SearchOption.TopDirectoryOnly);
                        foreach (DirectoryInfo dir in dirs)
                        {
                            // Keeps a folder whose name is longer than 15 characters, contains a
                            // dot and has no capital V. For example, "ABCDEFGHIJKLMNOP.1" has 18
                            // characters and gives sh "ABCDEFGHIJKLMNOP", the text before the
                            // first dot.
                            if (dir.Name.Contains(".") && dir.Name.Length > 15 && !dir.Name.Contains("V"))
                            {
                                PathInfo info = new PathInfo();
                                info.path = path;
                                info.sh = dir.Name.Split('.')[0];
                                lst.Add(info);
                            }
                        }
                    }
                }

                path = GetSkpPath();
                // The process fallback runs only when the registry lookup gave an empty string,
                // which GetSkpPath returns both for a missing value and on failure.
                if (path == string.Empty)
                {
                    Process[] processes = Process.GetProcessesByName("kp");
                    foreach (var item in processes)
                    {
                        try
                        {
                            // MainModule can throw for processes of another bitness or user; such
                            // a process is skipped.
                            string filepath = item.MainModule.FileName;
                            // Keeps the folder of the executable, e.g. "C:\Tax\kp.exe" gives
                            // "C:\Tax". When several processes match, the last one wins.
                            path = Path.GetDirectoryName(filepath);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                if (!string.IsNullOrEmpty(path))
                {
                    DirectoryInfo d = new DirectoryInfo(path);
                    if (d.Exists)
                    {
                        DirectoryInfo[] dirs = d.GetDirectories("*.*", SearchOption.TopDirectoryOnly);
                        foreach (DirectoryInfo dir in dirs)
                        {
                            // Unlike the first install, this keeps the whole folder name and
                            // accepts exactly 15 characters. Two fixed folder names are excluded.
                            if (dir.Name.Length >= 15 && dir.Name != "ThirdPartyPrograms" && dir.Name != "UpdateBackground")
                            {
                                PathInfo info = new PathInfo();
                                info.path = path;
                                info.sh = dir.Name;
                                lst.Add(info);
                            }

                        }
                    }
                }

            }
            catch (Exception)
            {

            }
            return lst;
        }

        public static string GetJspPath()
        {
            string path = string.Empty;
            try
            {
                path = GetRegistryValue(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe", "path");
                if (!string.IsNullOrEmpty(path) && path.Contains(@"\"))
                {
                    // Drops everything from the last backslash on. For example, "C:\A\B" becomes
                    // "C:\A", and "C:\A\B\" becomes "C:\A\B".
                    path = path.Substring(0, path.LastIndexOf(@"\"));
                }
            }
            catch (Exception)
            {

            }
            return path;
        }

        public static string GetJspVersion()
        {
            try
            {
                // Any failure gives an empty string, the same result as a missing or non-string
                // value.
                return GetRegistryValue(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe", "version");

            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetSkpPath()
        {
            try
            {
                 
                return GetRegistryValue(Registry.LocalMachine, @"SOFTWARE\skfpkprj\skfpkprj", "installdir");
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetRegistryValue(RegistryKey rootRegKey,
                                                      string subKeyName,
                                                      string strKeyName)
        {
            string keyValue = string.Empty;
            object obj = null;
            RegistryKey subRegKey = null;
            try
            {
                subRegKey = rootRegKey.OpenSubKey(subKeyName, false);
                RegistryValueKind rk = RegistryValueKind.Unknown;
                if (subRegKey != null)
                {
                    obj = subRegKey.GetValue(strKeyName);
                    // GetValueKind throws when the value does not exist, and the catch below then
                    // leaves the result empty. Only the plain String kind is accepted, so
                    // ExpandString or numeric values also give an empty string.
                    rk = subRegKey.GetValueKind(strKeyName);
                }
                if (rk == RegistryValueKind.String && obj != null)
                {
                    keyValue = obj.ToString();
                }
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                if (rootRegKey != null)
                    rootRegKey.Close();
                if (subRegKey != null)
                    subRegKey.Close();

            }

            return keyValue;
        }

        /// <summary>
        /// 取得p.dat  JSP.NET
        /// </summary>
        public static string FindSkpFile(DirectoryInfo directory, string pattern)
        {
            string filePath = string.Empty;
            // Both arguments must be non-null, because Exists and Trim are called on them
            // directly. A missing folder or a blank pattern returns an empty string.
            if (directory.Exists && pattern.Trim() != string.Empty)
            {
                foreach (FileInfo file in directory.GetFiles(pattern))
                {
                    // The first pass prefers a file whose name before the first dot is exactly 12
                    // characters, such as "123456789012.dat". The order is whatever GetFiles
                    // returns.
                    if (file.Name.Split('.')[0].Length == 12)
                    {
                        filePath = file.FullName;
                        break;
                    }
                }
                if (string.IsNullOrEmpty(filePath))
                {
                    // When no 12-character name matched, the first other match is taken, skipping
                    // the two fixed file names.
                    foreach (FileInfo file in directory.GetFiles(pattern))
                    {
                        if (file.Name != "log.dat" && file.Name != "system.dat")
                        {
                            filePath = file.FullName;
                            break;
                        }
                    }
                }
            }
            return filePath;
        }

        public static void CustomLoadDataTable(DataTable dataTable, IDataReader reader)
        {
            int nrOfFields = reader.FieldCount;
            for (int i = 0; i < nrOfFields; i++)
            {
                // Columns come from the reader's schema. An existing column with the same name
                // makes Columns.Add throw, so the table is expected to start without those
                // columns.
                dataTable.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
            }
            // BeginLoadData suspends notifications, index maintenance and constraint checks until
            // EndLoadData.
            dataTable.BeginLoadData();
            Object[] values = new Object[nrOfFields];
            while (reader.Read())
            {
                reader.GetValues(values);
                // Passing true accepts the changes, so loaded rows are marked Unchanged. Without a
                // primary key, each record adds a new row.
                dataTable.LoadDataRow(values, true);
            }
            // If Read or LoadDataRow throws, neither this Close nor EndLoadData runs.
            reader.Close();
            dataTable.EndLoadData();
        }
    }
}
