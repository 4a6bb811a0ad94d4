using IDManager.DataContracts;
using MinoTia.HL7.CDA;

namespace MinoTia.DocumentManagement
{
    public static class IDMContext
    {
        /// <summary>The values the ID Manager gets with a set-id request: the document's type code and the patient id.</summary>
        public static NameValuePair[] GetContext(ClinicalDocument document, DMContext context)
        {
            return new[]
                       {
                           new NameValuePair { Name = "DocumentType", Value = document.code.code },
                           new NameValuePair { Name = "PatientId", Value = context.PatientId.extension }
                       };
        }
    }
}
