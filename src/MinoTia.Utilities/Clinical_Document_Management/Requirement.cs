using System;

namespace MinoTia.DocumentManagement
{
    /// <summary>Whether a registry value must be present: M (mandatory) or O (optional).</summary>
    public enum Requirement
    {
        M,
        O
    }

    public class ClinicalDocumentNotValidException : Exception
    {
        public ClinicalDocumentNotValidException(string message) : base(message) { }
    }
}
