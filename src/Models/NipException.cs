/*
 * Custom exception with no extra members; the three constructors pass message and inner exception
 * to Exception unchanged.
 */
using System;

namespace JPK.Models
{
    public class NipException : Exception
    {
        public NipException()
        {
        }
        public NipException(string message) : base(message)
        {
        }
        public NipException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
