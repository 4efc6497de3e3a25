/*
 * Tests run the built import tool as a separate process against a fresh copy of a DBF table in a
 * temp folder, then query the resulting ORCL.db with sqlite3. A stubs folder is put first on PATH
 * for each run.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DBFImportConsole.Tests
{
    public class ImportTests
    {
        // Copies the test DBF into a new temp folder, where the import runs as a user runs it
        static string Copy(string strTable)
        {
            string strFolder = Directory.CreateTempSubdirectory().FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, strTable + ".DBF"), Path.Combine(strFolder, strTable + ".DBF"));
            return strFolder;
        }

        static string Import(string strFolder, string strTable)
        {
            return Run(strFolder, "dotnet", Path.Combine(AppContext.BaseDirectory, "DBFImportConsole.dll"), Path.Combine(strFolder, strTable + ".DBF"), "scott", "tiger", "ORCL");
        }

        // Runs a program in the folder with stubs/ first on PATH and returns its output
        static string Run(string strFolder, string strProgram, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(strProgram, args);
            info.WorkingDirectory = strFolder;
            info.RedirectStandardOutput = true;
            // Entries are joined with ":", the Unix-style PATH separator; the relative path climbs
            // five levels up from the test output folder.
            info.Environment["PATH"] = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs")) + ":" + info.Environment["PATH"];
            Process p = Process.Start(info);
            // Output is read to the end before WaitForExit, so a full pipe cannot stall the child
            // process.
            string strOutput = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return strOutput.Trim();
        }

        [Fact]
        public void ImportLoadsKeptRecordsOnce()
        {
            string strFolder = Copy("CUSTOMER");
            string strQuery = "select ID, NAME, BALANCE, JOINED, ACTIVE from CUSTOMER";
            // sqlite3 prints one row per line, with columns separated by "|". Only IDs 1 and 3 are
            // expected.
            string strRows = "1|Smith|12.5|20240115|T\n3|Brown Ltd|100|20221231|F";
            Assert.EndsWith("Import DONE.", Import(strFolder, "CUSTOMER"));
            Assert.Equal(strRows, Run(strFolder, "sqlite3", "ORCL.db", strQuery));

            // A second import into the same folder must leave exactly the same two rows, with no
            // duplicates.
            Import(strFolder, "CUSTOMER");
            Assert.Equal(strRows, Run(strFolder, "sqlite3", "ORCL.db", strQuery));
        }

        [Fact]
        public void ImportOfNoRecordsCreatesEmptyTable()
        {
            string strFolder = Copy("EMPTY");
            // An empty table must import without printing this message, yet still create a table
            // with zero rows.
            Assert.DoesNotContain("Fixing EMPTY.dat", Import(strFolder, "EMPTY"));
            Assert.Equal("0", Run(strFolder, "sqlite3", "ORCL.db", "select count(*) from EMPTY"));
        }
    }
}
