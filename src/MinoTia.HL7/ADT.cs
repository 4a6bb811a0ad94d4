/*
 * Holds the encounter as it comes from the admission system, with Encounter as the root. Every
 * other class is a node below it, reached through subject, attender, consultant, referrer,
 * location, responsibleParty or reference. The people and organizations at the leaves are
 * CMET.Person and CMET.Organization; ids are II lists and codes are CE or CS. The classes are
 * plain property bags with no defaults or logic, so any member that isn't set stays null, and code
 * walking a path must check each step.
 */
using System.Collections.Generic;
using MinoTia.HL7.ITS;
using CMET = MinoTia.HL7.CMET;

namespace MinoTia.HL7.ITS.ADT
{
    /// <summary>
    /// Attenders, consultants, locations, responsible parties and references are lists, so an
    /// encounter can have several of each; subject and referrer are single.
    /// </summary>
    public class Encounter
    {
        public List<II> id { get; set; }
        public CE code { get; set; }
        public IVL_TS effectiveTime { get; set; }
        public List<CE> confidentialityCode { get; set; }
        public Subject subject { get; set; }
        public List<Attender> attender { get; set; }
        public List<Consultant> consultant { get; set; }
        public Referrer referrer { get; set; }
        public List<Location> location { get; set; }
        public List<ResponsibleParty> responsibleParty { get; set; }
        public List<Reference> reference { get; set; }
    }

    public class Subject
    {
        public Patient patient { get; set; }
    }

    /// <summary>
    /// The person's id, name, gender and birth time are on Item; the address and telecom lists sit
    /// on Patient itself.
    /// </summary>
    public class Patient
    {
        public CMET.Person Item { get; set; }
        public List<AD> addr { get; set; }
        public List<TEL> telecom { get; set; }
    }

    public class Attender
    {
        public ParticipationType typeCode { get; set; }
        public List<II> id { get; set; }
        public CS statusCode { get; set; }
        public IVL_TS time { get; set; }
        public AssignedPerson assignedPerson { get; set; }
    }

    public class AssignedPerson
    {
        public List<II> id { get; set; }
        public CE code { get; set; }
        public List<AD> addr { get; set; }
        public List<TEL> telecom { get; set; }
        public CMET.Person Item { get; set; }
        public CMET.Organization representedOrganization { get; set; }
    }

    public class Consultant
    {
        public AssignedPerson assignedPerson { get; set; }
    }

    /// <summary>
    /// Referral details: the reason as Observation text, the referring number and series as ST
    /// values, and the referring party as an AssignedEntity.
    /// </summary>
    public class Referrer
    {
        public IVL_TS time { get; set; }
        public ST referringNumber { get; set; }
        public ST referringSeries { get; set; }
        public Observation observation { get; set; }
        public AssignedEntity assignedEntity { get; set; }
    }

    public class Observation
    {
        public string text { get; set; }
    }

    public class AssignedEntity
    {
        public List<II> id { get; set; }
        public CMET.Person item { get; set; }
    }

    /// <summary>
    /// Pairs a service delivery location with its status; Encounter keeps a list of these.
    /// </summary>
    public class Location
    {
        public CS statusCode { get; set; }
        public ServiceDeliveryLocation serviceDeliveryLocation { get; set; }
    }

    public class ServiceDeliveryLocation
    {
        public RoleClassServiceDeliveryLocation classCode { get; set; }
        public List<II> id { get; set; }
        public CE code { get; set; }
        public LocationPlace location { get; set; }
    }

    public class LocationPlace
    {
        public EntityDeterminer determinerCode { get; set; }
        public TN name { get; set; }
    }

    public class ResponsibleParty
    {
        public CS statusCode { get; set; }
        public AssignedOrganization assignedOrganization { get; set; }
    }

    public class AssignedOrganization
    {
        public CMET.Organization Item { get; set; }
    }

    /// <summary>
    /// Contract and account are independent members; either or both may be set, and nothing here
    /// makes them exclusive.
    /// </summary>
    public class Reference
    {
        public Contract contract { get; set; }
        public Account account { get; set; }
    }

    public class Contract
    {
        public II id { get; set; }
        public ST name { get; set; }
    }

    public class Account
    {
        public List<II> id { get; set; }
        public CE code { get; set; }
        public ST name { get; set; }
    }
}
