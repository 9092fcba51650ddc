/*
 * Runs the built SqlScriptRepeater program as a separate process against a workbook, a script and
 * a config made for each test, then checks what it printed, its exit code and the .sql files it
 * left. Each test gets a fresh folder under the temp path, which is the process's working
 * directory, so the relative paths in the config resolve there. MakeWorkbook turns compact strings
 * into an .xlsx file. Run writes the config beside the executable, starts the program, answers its
 * input and collects the output.
 */
using ClosedXML.Excel;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SqlScriptRepeater.Tests
{
    /// <summary>
    /// Starts the built program as it is run, on a config, a workbook and a script made here. One
    /// class, so runs that share the program's config file never overlap.
    /// </summary>
    public class SqlScriptRepeaterTests : IDisposable
    {
        /// <summary>
        /// Two lines, so with the blank line the program puts after each copy, one copy takes three
        /// lines; the split test relies on this with MaxLines 3.
        /// </summary>
        private const string Script = "INSERT INTO People (Id, Name, City)\nVALUES (@Id, @Name, @City);\n";

        /// <summary>
        /// A first sheet that must not be read, then the active sheet, with an empty first column
        /// and a blank header over a column of values.
        /// </summary>
        private static readonly string[] People =
        {
            "@Id,@Name|99,Wrong sheet",
            ",@Id,@Name,,@City|,1,O'Neil,x,Paris|,2,  Smith ,y,   |,3,Lee,z,Oslo",
        };

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, and Dispose
        /// deletes it with everything inside.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void WritesOneQuotedCopyPerRowOfTheActiveSheet()
        {
            MakeWorkbook("people.xlsx", People);
            File.WriteAllText(Path.Combine(folder, "people.sql"), Script);

            // MaxLines 100 is far above the nine lines that three copies take, so all rows go to
            // one file, written over the input script itself.
            var (output, exitCode) = Run("people.xlsx", "people.sql", "100");

            Assert.Contains("Processed Successfully! Please check Sql file/s.", output);
            Assert.Equal(0, exitCode);
            // Traced from People: the Id numbers come out quoted, O'Neil's quote is doubled, "
            // Smith " is trimmed, the all-space city becomes CHAR(9), the x/y/z column under the
            // blank header is dropped, and "Wrong sheet" never appears.
            Assert.Equal(
                "INSERT INTO People (Id, Name, City)\nVALUES ('1', 'O''Neil', 'Paris');\n\n" +
                "INSERT INTO People (Id, Name, City)\nVALUES ('2', 'Smith', CHAR(9));\n\n" +
                "INSERT INTO People (Id, Name, City)\nVALUES ('3', 'Lee', 'Oslo');\n\n",
                File.ReadAllText(Path.Combine(folder, "people.sql")).Replace("\r\n", "\n"));
            // Fitting in one file means no numbered files may be created.
            Assert.Single(Directory.GetFiles(folder, "*.sql"));
        }

        [Fact]
        public void SplitsTheOutputIntoFreshNumberedFiles()
        {
            MakeWorkbook("people.xlsx", People);
            Directory.CreateDirectory(Path.Combine(folder, "output"));

            // out.sql is run twice, so the second run meets the numbered files left by the first.
            foreach (var sqlPath in new[] { "output/out.sql", "output/out.sql", "batch_1.sql" })
            {
                File.WriteAllText(Path.Combine(folder, sqlPath), Script);

                Assert.Contains("Processed Successfully!", Run("people.xlsx", sqlPath, "3").Output);
            }

            var values = new[] { "VALUES ('1', 'O''Neil', 'Paris');", "VALUES ('2', 'Smith', CHAR(9));", "VALUES ('3', 'Lee', 'Oslo');" };
            // The first file keeps its given name; later files take _2, _3, and a name already
            // ending in _1 becomes batch_2 rather than batch_1_2.
            foreach (var names in new[] { new[] { "output/out.sql", "output/out_2.sql", "output/out_3.sql" }, new[] { "batch_1.sql", "batch_2.sql", "batch_3.sql" } })
            {
                for (int i = 0; i < names.Length; i++)
                {
                    Assert.Equal("INSERT INTO People (Id, Name, City)\n" + values[i] + "\n\n", File.ReadAllText(Path.Combine(folder, names[i])).Replace("\r\n", "\n"));
                }
            }
            // Three files for each name: the repeated out.sql run must reuse out_2 and out_3
            // rather than adding more.
            Assert.Equal(6, Directory.GetFiles(folder, "*.sql", SearchOption.AllDirectories).Length);
        }

        [Theory]
        [InlineData("", "people.sql", "5", "'ExcelPath', 'SqlPath', 'MaxLines' in App.config cannot be empty")]
        [InlineData("people.xlsx", "people.sql", "0", "'MaxLines' in App.config is not valid")]
        [InlineData("people.xlsx", "people.sql", "ten", "'MaxLines' in App.config is not valid")]
        [InlineData("long", "people.sql", "5", "'ExcelPath' and 'SqlPath' length should be less than or equal to 240 chars")]
        [InlineData("people.xlsx", "missing.sql", "5", "Sorry, we couldn't find missing.sql. Is it possible it was moved, renamed or deleted?")]
        [InlineData("people.xlsx", "t.txt", "5", "t.txt: file format is not valid.")]
        public void RefusesABadConfigBeforeOpeningTheWorkbook(string excelPath, string sqlPath, string maxLines, string message)
        {
            // No workbook exists, so a check that came after opening it would fail on that instead.
            File.WriteAllText(Path.Combine(folder, "people.sql"), Script);
            File.WriteAllText(Path.Combine(folder, "t.txt"), Script);

            // 236 x's plus ".xlsx" make 241 characters, one past the 240 limit in the message.
            var (output, exitCode) = Run(excelPath == "long" ? new string('x', 236) + ".xlsx" : excelPath, sqlPath, maxLines);

            Assert.Contains(message, output);
            // A refusal is reported only as a message; the exit code stays 0.
            Assert.Equal(0, exitCode);
            Assert.Equal(Script, File.ReadAllText(Path.Combine(folder, "people.sql")));
        }

        [Theory]
        [InlineData("\n  \n", "@Id,@Name|1,Lee", "Content in Input Sql")]
        [InlineData(Script, " ,|1,Lee", "Column Names in Input Excel")]
        [InlineData(Script, "@Id,,@Name|,x,|, ,", "Column Values in Input Excel")]
        [InlineData(Script, "@Id,@Id|1,2", "Column Names in Input Excel cannot have duplicate entries")]
        [InlineData(Script, null, "missing.xlsx")]
        public void RefusesBadInputWithoutWriting(string script, string sheet, string message)
        {
            if (sheet != null)
            {
                MakeWorkbook("input.xlsx", sheet);
            }
            // Written even when blank, so the final assertion shows that the program left it
            // untouched.
            File.WriteAllText(Path.Combine(folder, "people.sql"), script);

            var (output, exitCode) = Run(sheet == null ? "missing.xlsx" : "input.xlsx", "people.sql", "5");

            Assert.Contains(message, output);
            Assert.DoesNotContain("Processed Successfully!", output);
            Assert.Equal(0, exitCode);
            Assert.Equal(script, File.ReadAllText(Path.Combine(folder, "people.sql")));
        }

        /// <summary>
        /// Each sheet is written as rows split by '|' and cells by ','; numbers are stored as
        /// numbers, and the last sheet is the active one.
        /// </summary>
        private void MakeWorkbook(string name, params string[] sheets)
        {
            using (var workbook = new XLWorkbook())
            {
                foreach (var sheet in sheets)
                {
                    var worksheet = workbook.AddWorksheet();
                    var rows = sheet.Split('|');
                    for (int row = 0; row < rows.Length; row++)
                    {
                        var cells = rows[row].Split(',');
                        for (int column = 0; column < cells.Length; column++)
                        {
                            // Empty cells are left unset so they stay blank; a cell of spaces is
                            // stored as text.
                            if (cells[column] != "")
                            {
                                // Only text that parses as a double is stored as a number, which
                                // is how "1" in People becomes a numeric Id.
                                worksheet.Cell(row + 1, column + 1).Value = double.TryParse(cells[column], out double number) ? number : (XLCellValue)cells[column];
                            }
                        }
                    }
                    worksheet.SetTabActive();
                }
                workbook.SaveAs(Path.Combine(folder, name));
            }
        }

        /// <summary>
        /// Writes the program's config, starts it in the test's folder with a key ready on its
        /// input, and returns what it printed and its exit code.
        /// </summary>
        private (string Output, int ExitCode) Run(string excelPath, string sqlPath, string maxLines)
        {
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlScriptRepeater.exe");
            // The one config file beside the executable is rewritten before each run.
            File.WriteAllText(program + ".config",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n" +
                $"    <add key=\"ExcelPath\" value=\"{excelPath}\" />\n    <add key=\"SqlPath\" value=\"{sqlPath}\" />\n    <add key=\"MaxLines\" value=\"{maxLines}\" />\n" +
                "  </appSettings>\n</configuration>\n");

            bool onMono = Type.GetType("Mono.Runtime") != null;
            // Under Mono the executable is run through the mono command with its path quoted as
            // the argument.
            var start = new ProcessStartInfo(onMono ? "mono" : program, onMono ? "\"" + program + "\"" : "")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(start))
            {
                // A line is written and input closed, so a wait for a key at the end is answered
                // at once.
                process.StandardInput.WriteLine();
                process.StandardInput.Close();
                // Output is read to the end before waiting, so a full output pipe cannot stall the
                // program.
                string output = process.StandardOutput.ReadToEnd();
                // Fails the test if the program is still running after sixty seconds.
                Assert.True(process.WaitForExit(60000), "the program did not exit");
                return (output, process.ExitCode);
            }
        }
    }
}
