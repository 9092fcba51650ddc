/*
 * Expands a SQL template once per worksheet row: each column name found in a template line is
 * replaced by that row's cell value, and the blocks are written to the SQL file. Once a line limit
 * is reached, output moves to numbered files. lineCount and fileCount carry state across rows:
 * lineCount decides when to roll over and whether to overwrite or append, and fileCount builds the
 * next name. sqlPath is rewritten in place, so a second WriteToSql call continues from the last
 * file.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SqlScriptRepeater
{
    class SqlScriptRepeaterEngine
    {
        /// <summary>
        /// Counts lines written to the current file, including the blank separator after each
        /// block.
        /// </summary>
        private int lineCount;

        private int fileCount;

        private string[] scriptRead;

        private Dictionary<int, string> columnIndicesAndNames;

        private string sqlPath;

        private uint maxLinesAllowed;

        private int rowCount;

        private Worksheet inputXlSheet;

        internal SqlScriptRepeaterEngine(
                string[] scriptRead,
                string sqlPath,
                uint maxLinesAllowed,
                Worksheet inputExcelSheet,
                Dictionary<int, string> columnIndicesAndNames,
                int rowCount)
        {
            lineCount = 0;

            fileCount = 1;

            this.sqlPath = sqlPath;

            this.columnIndicesAndNames = columnIndicesAndNames;

            this.maxLinesAllowed = maxLinesAllowed;

            this.scriptRead = scriptRead;

            this.rowCount = rowCount;

            inputXlSheet = inputExcelSheet;
        }

        internal void WriteToSql()
        {
            // Starts at row 2, so row 1 is never expanded; with rowCount of 1 or less nothing is
            // written and the SQL file is left as it was.
            for (int row = 2; rowCount > 1 && row <= rowCount; row++)
            {
                var scriptToInsert = new string[scriptRead.Length];

                // The check comes before writing, so a file can pass the limit by up to one block.
                // With a 3-line script (4 lines per block) and MaxLines 10, the counts go 4, 8,
                // 12, and only the fourth row starts a new file.
                if (lineCount >= maxLinesAllowed)
                {
                    // If the name already contains _<fileCount>.sql, that number is bumped;
                    // otherwise _<fileCount+1> is appended. So out.sql becomes out_2.sql and then
                    // out_3.sql, while report_1.sql becomes report_2.sql.
                    if (Path.GetFileName(sqlPath).Contains("_" + fileCount + Path.GetExtension(sqlPath)))
                    {
                        sqlPath = Path.Combine(Path.GetDirectoryName(sqlPath), Path.GetFileName(sqlPath).Replace("_" + fileCount + Path.GetExtension(sqlPath),
                            "_" + (fileCount + 1) + Path.GetExtension(sqlPath)));
                    }
                    else
                    {
                        sqlPath = Path.Combine(Path.GetDirectoryName(sqlPath), Path.GetFileNameWithoutExtension(sqlPath) +
                                        "_" + (fileCount + 1) + Path.GetExtension(sqlPath));
                    }

                    fileCount++;

                    lineCount = 0;
                }

                for (int i = 0; i < scriptRead.Length; i++)
                {
                    scriptToInsert[i] = scriptRead[i];

                    foreach (var columnName in columnIndicesAndNames.Values)
                    {
                        // Each column name is tried on the line as already changed by the earlier
                        // replacements in this loop.
                        if (scriptToInsert[i].Contains(columnName.Trim()))
                        {
                            int columnNameCellIndex =
                                    (columnIndicesAndNames.First(column => column.Value == columnName).Key)/*First exists because there could be duplicate column names*/;

                            // A null, empty or blank cell becomes the bare text CHAR(9); adding ""
                            // first turns a null value into an empty string. Any other value is
                            // trimmed and wrapped in single quotes with inner quotes doubled, so
                            // O'Brien becomes 'O''Brien'.
                            scriptToInsert[i] =
                                    scriptToInsert[i].Replace(columnName.Trim(), string.IsNullOrWhiteSpace
                                        (inputXlSheet.Cells[row, columnNameCellIndex].Value + "") ?
                                        "CHAR(9)" : "'" + (inputXlSheet.Cells[row, columnNameCellIndex].Value + "").Trim().Replace("'", "''") + "'");
                        }
                    }
                }

                // The first row of each file, numbered or not, overwrites any existing output; the
                // rows after it in that file append.
                if (lineCount == 0)
                {
                    File.WriteAllLines(sqlPath, scriptToInsert);
                }
                else
                {
                    File.AppendAllLines(sqlPath, scriptToInsert);
                }

                // WriteAllLines and AppendAllLines already end every line with a newline, so this
                // adds an empty line between blocks.
                File.AppendAllText(sqlPath, "\n");

                lineCount += scriptRead.Length + 1/*Includes New Line*/;
            }
        }
    }
}
