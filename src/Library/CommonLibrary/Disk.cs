/*
 * Holds small shared helpers: a file check that rejects null or empty paths, and the date limits
 * of SQL Server's datetime type.
 */
using System;
using System.IO;

namespace PELDEBEX.Library.CommonLibrary
{
    public static class Disk
    {
        public static bool IsValidFile(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }
    }

    public static class Constants
    {
        /// <summary>
        /// The dates a SQL Server datetime holds.
        /// </summary>
        public static readonly DateTime SqlMinimumDateTime = new DateTime(1753, 1, 1);
        /// <summary>
        /// The last value is .997 because datetime stores time in steps of about 3 ms.
        /// </summary>
        public static readonly DateTime SqlMaximumDateTime = new DateTime(9999, 12, 31, 23, 59, 59, 997);
    }
}
