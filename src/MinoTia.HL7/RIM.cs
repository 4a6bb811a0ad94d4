/*
 * Holds the entities the CDA tree points to: a patient, a person and an organization, with their
 * lists in Collection<T>. Name and id collections start empty, while an organization's address and
 * telecom lists start null. An organization links to a parent through playedOrganizationPartOf,
 * whose wholeOrganization can link on in turn.
 */
using MinoTia.HL7.ITS;
using MinoTia.Types;

namespace MinoTia.HL7.RIM
{
    public class Patient
    {
        public II id { get; set; }
        public Collection<PN> nameCollection { get; set; } = new Collection<PN>();
        public CE administrativeGenderCode { get; set; }
        public TS birthTime { get; set; }
    }

    public class Person
    {
        /// <summary>
        /// classCode and determinerCode are plain strings here, while Organization's are enums.
        /// </summary>
        public string classCode { get; set; }
        public string determinerCode { get; set; }
        public Collection<PN> nameCollection { get; set; } = new Collection<PN>();
    }

    public class Organization
    {
        public EntityClassOrganization classCode { get; set; }
        public EntityDeterminer determinerCode { get; set; }
        public Collection<II> idCollection { get; set; } = new Collection<II>();
        public Collection<ON> nameCollection { get; set; } = new Collection<ON>();
        public Collection<AD> addrCollection { get; set; }
        public Collection<TEL> telecomCollection { get; set; }
        public OrganizationPartOf playedOrganizationPartOf { get; set; }
    }

    public class OrganizationPartOf
    {
        public CE code { get; set; }
        public Organization wholeOrganization { get; set; }
    }
}
