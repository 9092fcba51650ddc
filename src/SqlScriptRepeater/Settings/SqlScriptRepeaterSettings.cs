/*
 * Holds the run-wide limits and texts, a success flag, and the console output that reports a run's
 * result. The nested ErrorMessages class builds the texts used as exception messages, some fixed
 * and some made from a path or the length limit.
 */
using System;

namespace SqlScriptRepeater.Settings
{
    internal class SqlScriptRepeaterSettings
    {
        internal bool IsSuccess { get; set; }

        internal readonly int allowedFilePathLength = 240;

        internal readonly string successMessage = "Processed Successfully! Please check Sql file/s.";

        /// <summary>
        /// Each constructor fills only its own fields. The parameterless one sets just the fixed
        /// texts, the int one adds filePathTooLong, and the string one adds fileNotFound and
        /// invalidFileFormat; a field its constructor did not set reads as null.
        /// </summary>
        internal class ErrorMessages
        {
            private readonly string fileInfo;

            internal readonly string possibleEmptyValues = "'ExcelPath', 'SqlPath', 'MaxLines' in App.config cannot be empty";

            internal readonly string invalidMaxLinesValue = "'MaxLines' in App.config is not valid";

            internal readonly string emptyColumns = "Column Names in Input Excel";

            internal readonly string duplicateColumns = "Column Names in Input Excel cannot have duplicate entries";

            internal readonly string emptyColumnValues = "Column Values in Input Excel";

            internal readonly string filePathTooLong;

            internal readonly string fileNotFound;

            internal readonly string invalidFileFormat;

            internal readonly string emptySqlFile = "Content in Input Sql";

            internal ErrorMessages()
            {

            }

            internal ErrorMessages(int allowedFilePathLength)
            {
                filePathTooLong = "'ExcelPath' and 'SqlPath' length should be less than or equal to " + allowedFilePathLength + " chars";
            }

            /// <summary>
            /// Program passes the full path when it builds fileNotFound and only the file name when
            /// it builds invalidFileFormat.
            /// </summary>
            internal ErrorMessages(string path)
            {
                fileInfo = path;

                fileNotFound = "Sorry, we couldn't find " + fileInfo + ". Is it possible it was moved, renamed or deleted?";

                invalidFileFormat = fileInfo + ": file format is not valid.";
            }
        }

        /// <summary>
        /// Colours only the message line, then resets the background to black and waits on ReadKey
        /// so the console stays open until a key is pressed.
        /// </summary>
        internal void ShowResult(string message, bool isSuccess)
        {
            Console.BackgroundColor = isSuccess ? ConsoleColor.DarkGreen : ConsoleColor.DarkRed;

            Console.WriteLine(message);

            Console.BackgroundColor = ConsoleColor.Black;

            Console.ReadKey();
        }
    }
}
