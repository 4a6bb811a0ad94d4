/*
 * Converts between byte arrays and strings through a stream reader and writer with their default
 * encodings.
 */
using System.IO;

namespace MinoTia.Utilities
{
    public static class ConvertUtil
    {
        public static string GetString(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
                return new StreamReader(ms).ReadToEnd();
        }

        public static byte[] GetBytes(string data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                StreamWriter sw = new StreamWriter(ms);
                sw.Write(data);
                sw.Close();
                // Closing the writer flushes its buffer into ms first, and ToArray still works on
                // the closed stream.
                return ms.ToArray();
            }
        }
    }
}
