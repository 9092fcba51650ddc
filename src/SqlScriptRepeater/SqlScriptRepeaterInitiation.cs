/*
 * Checks the inputs for a repeated SQL script job and keeps what it reads for later callers.
 * SetAndValidateSqlSettings loads the script's lines, and SetAndValidateExcelSettings reads the
 * worksheet given to the constructor: row 1 gives column names and later rows give values. Either
 * method throws, with text from SqlScriptRepeaterSettings.ErrorMessages, for an empty script,
 * all-blank headers, no filled data cell under a named column, or repeated names. ScriptRead,
 * RowCount and ColumnIndicesAndNames are set only by these calls.
 */
using Microsoft.Office.Interop.Excel;
using SqlScriptRepeater.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlScriptRepeater
{
    class SqlScriptRepeaterInitiation
    {
        Worksheet inputSheet;
        /// <summary>
        /// Last used row number on the sheet, header row included.
        /// </summary>
        internal int RowCount { get; private set; }
        private int ColumnCount { get; set; }
        internal 
            Dictionary<int,string> ColumnIndicesAndNames { get; private set; }
        internal string[] ScriptRead { get; private set; }
        private bool NoValues { get; set; }

        internal SqlScriptRepeaterInitiation(Worksheet inputXlSheet)
        {
                inputSheet = inputXlSheet;
        }

        internal void SetAndValidateSqlSettings(string sqlPath)
        {
            ScriptRead = System.IO.File.ReadAllLines(sqlPath);
            // An empty file gives an empty array, and All is true for it, so an empty file is
            // rejected like a whitespace-only one.
            if (ScriptRead == null || ScriptRead.All(line => string.IsNullOrWhiteSpace(line)))
            {
                var appErrors = new SqlScriptRepeaterSettings.ErrorMessages();
                throw new ArgumentNullException(appErrors.emptySqlFile);
            }               
        }

        internal void SetAndValidateExcelSettings(string excelPath)
        {
            //Excel Object settings:
            // Cells are indexed from A1, so the counts run from A1 to the used range's last cell.
            Range usedRange = inputSheet.UsedRange;
            // For a used range starting at C2 that spans 3 columns, ColumnCount is 3 + 3 - 1 = 5,
            // so columns A to E are read.
            ColumnCount = usedRange.Column + usedRange.Columns.Count - 1;
            RowCount = usedRange.Row + usedRange.Rows.Count - 1;
            ColumnIndicesAndNames = new Dictionary<int, string>();
            for (int i = 1; ColumnCount > 0 && i <= ColumnCount; i++)
            {
                // Header names come from row 1; a numeric header cell is taken as its text.
                ColumnIndicesAndNames.Add(i, Convert.ToString(inputSheet.Cells[1, i].Value));
            }

            // When ColumnCount is 0 the dictionary is empty and All returns true, so this throws
            // too.
            if (ColumnIndicesAndNames.All(column => string.IsNullOrWhiteSpace(column.Value)))//Validate columns not empty
            {
                var appErrors = new SqlScriptRepeaterSettings.ErrorMessages();
                throw new ArgumentNullException(appErrors.emptyColumns);
            }

            // ToList copies the matches first, since removing keys while enumerating the
            // dictionary would throw.
            foreach (var column in ColumnIndicesAndNames.Where(column => string.IsNullOrWhiteSpace(column.Value)).ToList()) //Remove empty columns
            {
                ColumnIndicesAndNames.Remove(column.Key);
            }

            // A sheet with only a header row has no data to check, so it is rejected below.
            if(RowCount < 2)
                NoValues = true;

            // The scan stops at the first row that has any non-blank cell under a named column. A
            // sheet passes if one such cell exists, even if other rows are blank.
            for (int i = 2; RowCount > 1 && i <= RowCount; i++) //Validate columns does not have empty `rows` values
            {
                // Reset for each row, so the flag reflects only the row being scanned.
                NoValues = true;
                for (int j = 0; j < ColumnIndicesAndNames.Count; j++)
                {
                    // Keys stay the original 1-based column numbers, so after removing blank
                    // headers 1 and 3 from columns 1 to 4, columnIndex takes 2 then 4.
                    int columnIndex = ColumnIndicesAndNames.Keys.ElementAt(j);
                    if (!string.IsNullOrWhiteSpace(Convert.ToString(inputSheet.Cells[i, columnIndex].Value)))
                    {
                        NoValues = false;
                        break;
                    }
                }

                if (!NoValues)
                    break;
            }

            if (NoValues)
            {
                var appErrors = new SqlScriptRepeaterSettings.ErrorMessages();
                throw new ArgumentNullException(appErrors.emptyColumnValues);
            }

            // Names are compared with exact, case-sensitive equality, so "Id" and "ID" do not
            // count as duplicates.
            if (ColumnIndicesAndNames.Any(column => ColumnIndicesAndNames.Any(otherColumn => otherColumn.Key != column.Key && otherColumn.Value == column.Value))) //Columns Equal
            {
                var appErrors = new SqlScriptRepeaterSettings.ErrorMessages();
                throw new ArgumentException(appErrors.duplicateColumns);
            }
        }
    }
}
