/*
 * Person and Organization as the encounter classes use them, with ids, names, addresses and
 * telecoms in List<T>. An organization can hold others through organizationContains, each entry
 * giving a partOrganization, so organizations can form a tree.
 */
using System.Collections.Generic;
using MinoTia.HL7.ITS;

namespace MinoTia.HL7.CMET
{
    public class Person
    {
        public EntityClassPerson classCode { get; set; }
        public EntityDeterminer determinerCode { get; set; }
        public List<II> id { get; set; }
        public List<PN> name { get; set; }
        public CE administrativeGenderCode { get; set; }
        public TS birthTime { get; set; }
    }

    public class Organization
    {
        public EntityDeterminer determinerCode { get; set; }
        public List<II> id { get; set; }
        public List<ON> name { get; set; }
        public List<AD> addr { get; set; }
        public List<TEL> telecom { get; set; }
        public List<OrganizationContains> organizationContains { get; set; }
    }

    public class OrganizationContains
    {
        public Organization partOrganization { get; set; }
    }
}
