using System.Collections;
using System.Collections.Generic;
using MCC.Common;
using MinoTia.HL7.ITS;
using ADT = MinoTia.HL7.ITS.ADT;

namespace MinoTia.DocumentManagement
{
    /// <summary>
    /// What the caller knows when a document is made: the encounter from the admission system,
    /// the enterprise identity records as trait lists, ids, codes and the ID Manager counters to use.
    /// </summary>
    public class DMContext
    {
        public ADT.Encounter Encounter { get; set; }

        public EISEntity RecordTarget { get; set; }
        public EISEntity HealthcareFacility { get; set; }
        public EISEntity PracticeSetting { get; set; }
        public EISEntity Attender { get; set; }

        public II DomainID { get; set; }
        public II PatientId { get; set; }
        public II OrganizationId { get; set; }
        public II UserID { get; set; }

        public string CurrentUserGivenName { get; set; }
        public string CurrentUserFamilyName { get; set; }

        public CE PracticeSettingCode { get; set; }
        public CE HealthCareFacilityTypeCode { get; set; }

        /// <summary>
        /// Document type code, or "DOC" for document unique ids, to a list whose first item is the ID Manager counter name.
        /// </summary>
        public Dictionary<string, ArrayList> IdMapping { get; set; } = new Dictionary<string, ArrayList>();
    }

    /// <summary>An enterprise identity record: its traits by identifier.</summary>
    public class EISEntity
    {
        public List<IdentifierValuePair> TraitList { get; set; } = new List<IdentifierValuePair>();
    }
}
