/*
 * Describes a document file as its bytes, name, item type, MIME type, size and a Properties
 * dictionary of metadata; File implements it.
 */
using System.Collections.Generic;

namespace MinoTia.DocumentManagement
{
    public interface IFile
    {
        IDictionary<string, object> Properties { get; }
        byte[] Data { get; set; }
        string ItemType { get; set; }
        string MimeType { get; set; }
        string Name { get; set; }
        long Size { get; set; }
    }

    /// <summary>A document file with its registry metadata in Properties.</summary>
    public class File : IFile
    {
        /// <summary>
        /// Created once per instance and get-only, so Properties is never null. Size is set on its
        /// own and isn't worked out from Data.
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public byte[] Data { get; set; }
        public string ItemType { get; set; }
        public string MimeType { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
    }
}
