/*
 * Custom exception type that adds nothing to Exception; its constructors forward an optional
 * message and inner exception unchanged.
 */
using System;

namespace JPK.Models
{
    public class ExcelWorksheetException : Exception
    {
        public ExcelWorksheetException()
        {
        }
        public ExcelWorksheetException(string message) : base(message)
        {
        }
        public ExcelWorksheetException(string message, Exception inner) : base(message, inner)
        {
        }
    }

}
