/*
 * Splits a file name at its last dot.
 */
using System;

namespace MinoTia.Utilities
{
    public class FileUtil
    {
        /// <summary>
        /// Returns the text from the last dot on, dot included: "report.v2.pdf" gives ".pdf". It
        /// returns null for an empty name or one with no dot.
        /// </summary>
        public static string GetExtension(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            int index = name.LastIndexOf('.');
            if (index == -1)
                return null;
            return name.Substring(index);
        }

        /// <summary>
        /// Strips that ending, so "report.v2.pdf" becomes "report.v2"; a name without a dot comes
        /// back unchanged.
        /// </summary>
        public static string RemoveExtension(string name)
        {
            string extension = GetExtension(name);
            if (string.IsNullOrEmpty(extension))
                return name;
            return name.Substring(0, name.Length - extension.Length);
        }
    }
}
