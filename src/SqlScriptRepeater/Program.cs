/*
 * Reads two paths and a line limit from App.config, checks them, opens the workbook in a new Excel
 * instance and passes its active sheet on to SqlScriptRepeaterInitiation and then
 * SqlScriptRepeaterEngine, which writes the SQL output. Main runs these steps in a fixed order.
 * SetAndValidateConfigInput must finish first because the initiation object is built from
 * InputXlSheet. The engine then takes the script lines, column map and row count that initiation
 * exposes. Any exception stops the run and its message is shown in red through RunSettings, while
 * success shows the success message in green; CleanUpResources runs in finally on both paths.
 */
using Microsoft.Office.Interop.Excel;
using SqlScriptRepeater.Settings;
using System;
using System.Configuration;
using System.Runtime.InteropServices;

namespace SqlScriptRepeater
{
    class SqlScriptRepeater
    {
        internal string ExcelFilePath { get; private set; }

        internal string SqlFilePath { get; private set; }

        /// <summary>
        /// Raw MaxLines text; its parsed number is stored in maxAllowedLinesInFile by
        /// SetAndValidateConfigInput.
        /// </summary>
        internal string MaximumLinesAllowed { get; private set; }

        /// <summary>
        /// Application, Workbook and Worksheet are set in that order, and CleanUpResources relies
        /// on that order to tell how far opening got.
        /// </summary>
        internal Application InputXlApp { get; private set; }

        internal Workbook InputXlBook { get; private set; }

        internal Worksheet InputXlSheet { get; private set; }

        internal SqlScriptRepeaterSettings RunSettings { get; private set; }

        /// <summary>
        /// Stays 0 until SetAndValidateConfigInput parses MaxLines; the engine uses it as the line
        /// count at which output moves to a new file.
        /// </summary>
        internal uint maxAllowedLinesInFile = 0;

        /// <summary>
        /// A missing appSettings key leaves its property null, and SetAndValidateConfigInput
        /// rejects that rather than the constructor.
        /// </summary>
        internal SqlScriptRepeater()
        {
            ExcelFilePath = ConfigurationManager.AppSettings["ExcelPath"];
            SqlFilePath = ConfigurationManager.AppSettings["SqlPath"];
            MaximumLinesAllowed = ConfigurationManager.AppSettings["MaxLines"];
            RunSettings = new SqlScriptRepeaterSettings();
        }

        static void Main()
        {
            SqlScriptRepeater sqlScriptRepeater = new SqlScriptRepeater();

            try
            {
                // Must come first, because it opens the workbook whose sheet the initiation object
                // is built from.
                sqlScriptRepeater.SetAndValidateConfigInput();

                var sqlScriptRepeaterInitiation =
                    new SqlScriptRepeaterInitiation(sqlScriptRepeater.InputXlSheet);

                sqlScriptRepeaterInitiation.SetAndValidateSqlSettings(sqlScriptRepeater.SqlFilePath);

                sqlScriptRepeaterInitiation.SetAndValidateExcelSettings(sqlScriptRepeater.ExcelFilePath);

                var sqlScriptRepeaterEngine =
                    new SqlScriptRepeaterEngine(
                        sqlScriptRepeaterInitiation.ScriptRead,
                        sqlScriptRepeater.SqlFilePath,
                        sqlScriptRepeater.maxAllowedLinesInFile,
                        sqlScriptRepeater.InputXlSheet,
                        sqlScriptRepeaterInitiation.ColumnIndicesAndNames,
                        sqlScriptRepeaterInitiation.RowCount);

                sqlScriptRepeaterEngine.WriteToSql();

                sqlScriptRepeater.RunSettings.IsSuccess = true;

                // ShowResult blocks until a key is pressed, so the cleanup in finally runs only
                // after that.
                sqlScriptRepeater.RunSettings.ShowResult(sqlScriptRepeater.RunSettings.successMessage, sqlScriptRepeater.RunSettings.IsSuccess);
            }
            catch (Exception e)
            {
                sqlScriptRepeater.RunSettings.IsSuccess = false;
                sqlScriptRepeater.RunSettings.ShowResult(e.Message, sqlScriptRepeater.RunSettings.IsSuccess);
            }
            finally
            {
                // Runs after success and failure alike, so Excel is quit even when validation or
                // writing throws.
                sqlScriptRepeater.CleanUpResources();
            }
        }

        /// <summary>
        /// Checks run in order: empty values, the MaxLines parse, path lengths, then the SQL file's
        /// presence and extension. Excel is started only after all of them pass, so a failed check
        /// never opens a workbook.
        /// </summary>
        private void SetAndValidateConfigInput()
        {
            if (string.IsNullOrWhiteSpace(ExcelFilePath) ||
                string.IsNullOrWhiteSpace(SqlFilePath) ||
                string.IsNullOrWhiteSpace(MaximumLinesAllowed))
            {
                SqlScriptRepeaterSettings.ErrorMessages errorMessages =
                     new SqlScriptRepeaterSettings.ErrorMessages();

                throw new ArgumentNullException(errorMessages.possibleEmptyValues);
            }
            // TryParse rejects negative numbers, text and values above uint.MaxValue, and the <= 0
            // test then rejects zero: MaxLines "0" fails, while "500" gives 500.
            if (!uint.TryParse(MaximumLinesAllowed, out maxAllowedLinesInFile) || maxAllowedLinesInFile <= 0)
            {
                SqlScriptRepeaterSettings.ErrorMessages errorMessages =
                     new SqlScriptRepeaterSettings.ErrorMessages();

                throw new ArgumentException(errorMessages.invalidMaxLinesValue);
            }
            // Only the ErrorMessages(int) constructor fills filePathTooLong, so the limit must be
            // passed in here.
            if (ExcelFilePath.Length > RunSettings.allowedFilePathLength || SqlFilePath.Length > RunSettings.allowedFilePathLength)
            {
                SqlScriptRepeaterSettings.ErrorMessages errorMessages =
                     new SqlScriptRepeaterSettings.ErrorMessages(RunSettings.allowedFilePathLength);

                throw new ArgumentException(errorMessages.filePathTooLong);
            }
            // Only the SQL path is checked for existence here; a bad Excel path surfaces as
            // whatever exception Workbooks.Open throws.
            if (!System.IO.File.Exists(SqlFilePath))
            {
                SqlScriptRepeaterSettings.ErrorMessages errorMessages =
                     new SqlScriptRepeaterSettings.ErrorMessages(SqlFilePath);

                throw new COMException(errorMessages.fileNotFound);
            }
            // The comparison is exact and case-sensitive, so "script.sql" passes but "script.SQL"
            // fails.
            if (!System.IO.Path.GetExtension(SqlFilePath).Equals(".sql"))
            {
                SqlScriptRepeaterSettings.ErrorMessages errorMessages =
                     new SqlScriptRepeaterSettings.ErrorMessages(System.IO.Path.GetFileName(SqlFilePath));

                throw new COMException(errorMessages.invalidFileFormat);
            }

            InputXlApp = new Application();

            // Only the path is given; every optional argument is Type.Missing so Excel applies its
            // defaults.
            InputXlBook = InputXlApp.Workbooks.Open(ExcelFilePath, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            // Takes whichever sheet is active when the workbook opens, which is not necessarily
            // the first sheet.
            InputXlSheet = (Worksheet)InputXlBook.ActiveSheet;
        }

        /// <summary>
        /// Branches on the furthest object created: a sheet means the book and app exist too, and a
        /// book means the app exists. Each branch closes and quits before it releases the COM
        /// references.
        /// </summary>
        private void CleanUpResources()
        {
            if (InputXlSheet != null)
            {
                InputXlBook.Close(Type.Missing, Type.Missing, Type.Missing);

                InputXlApp.Quit();

                ReleaseComObject(InputXlSheet);
                ReleaseComObject(InputXlBook);
                ReleaseComObject(InputXlApp);
            }
            else if (InputXlBook != null)
            {
                InputXlBook.Close(Type.Missing, Type.Missing, Type.Missing);

                InputXlApp.Quit();

                ReleaseComObject(InputXlBook);
                ReleaseComObject(InputXlApp);
            }
            else if (InputXlApp != null)
            {
                InputXlApp.Quit();

                ReleaseComObject(InputXlApp);
            }
        }

        /// <summary>
        /// Releases only a real COM object, such as Excel's own; any other object is left to the
        /// garbage collector.
        /// </summary>
        private static void ReleaseComObject(object comObject)
        {
            if (Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }
    }
}
