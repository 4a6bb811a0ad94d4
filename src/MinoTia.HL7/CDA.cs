/*
 * Models the CDA ClinicalDocument as a tree of plain classes. Lists are typed as the Collection<T>
 * subclass of List<T>, and XmlText marks the places where a node's content is element text.
 * Several properties start with an empty instance so callers can add to them at once: the record
 * target and author collections, a legal authenticator already holding an assigned entity,
 * componentOf, and the body down to StructuredBody.componentCollection. Members without an
 * initializer, such as custodian, participantCollection and encompassingEncounter, stay null until
 * set. The body nests as Component2, StructuredBody, Component3 and Section; sections nest further
 * through Component5, and entries hang off a section.
 */
using System.Xml.Serialization;
using MinoTia.HL7.ITS;
using MinoTia.Types;
using RIM = MinoTia.HL7.RIM;

namespace MinoTia.HL7.CDA
{
    public class ClinicalDocument
    {
        public II id { get; set; }
        public CE code { get; set; }
        public TS effectiveTime { get; set; }
        public CE confidentialityCode { get; set; }
        public II setId { get; set; }
        public INT versionNumber { get; set; }
        public Collection<RecordTarget> recordTargetCollection { get; set; } = new Collection<RecordTarget>();
        public Collection<Author> authorCollection { get; set; } = new Collection<Author>();
        public Custodian custodian { get; set; }
        /// <summary>
        /// The assignedEntity made here has an empty id list, and its assignedPerson and
        /// representedOrganization are null.
        /// </summary>
        public LegalAuthenticator legalAuthenticator { get; set; } = new LegalAuthenticator { assignedEntity = new AssignedEntity() };
        public Participant1Collection participantCollection { get; set; }
        public ComponentOf componentOf { get; set; } = new ComponentOf();
        public Component2 component { get; set; } = new Component2();
    }

    public class RecordTarget
    {
        public PatientRole patient { get; set; }
    }

    /// <summary>
    /// idCollection starts empty while the address and telecom collections start null, so only ids
    /// can be added without creating a list first.
    /// </summary>
    public class PatientRole
    {
        public Collection<II> idCollection { get; set; } = new Collection<II>();
        public Collection<AD> addrCollection { get; set; }
        public Collection<TEL> telecomCollection { get; set; }
        public RIM.Patient patientPatient { get; set; }
    }

    public class Author
    {
        public TS time { get; set; } = new TS();
        public AssignedAuthor assignedAuthor { get; set; }
    }

    public class AssignedAuthor
    {
        public Collection<II> idCollection { get; set; } = new Collection<II>();
        /// <summary>
        /// A new AssignedAuthor already holds an empty person, so a name can go straight into
        /// assignedPerson.nameCollection.
        /// </summary>
        public RIM.Person assignedPerson { get; set; } = new RIM.Person();
        public RIM.Organization representedOrganization { get; set; }
    }

    public class Custodian
    {
        /// <summary>
        /// A new Custodian reaches an empty id list through
        /// assignedCustodian.representedCustodianOrganization.idCollection without any further
        /// objects being created.
        /// </summary>
        public AssignedCustodian assignedCustodian { get; set; } = new AssignedCustodian();
    }

    public class AssignedCustodian
    {
        public CustodianOrganization representedCustodianOrganization { get; set; } = new CustodianOrganization();
    }

    public class CustodianOrganization
    {
        public Collection<II> idCollection { get; set; } = new Collection<II>();
    }

    public class LegalAuthenticator
    {
        public TS time { get; set; }
        public CS signatureCode { get; set; }
        public AssignedEntity assignedEntity { get; set; }
    }

    /// <summary>
    /// Shared by the legal authenticator, encounter participants and performers. Unlike the ADT
    /// class of the same name, it keeps ids in a Collection and its person as a RIM.Person.
    /// </summary>
    public class AssignedEntity
    {
        public RoleClassAssignedEntity classCode { get; set; }
        public Collection<II> idCollection { get; set; } = new Collection<II>();
        public CE code { get; set; }
        public RIM.Person assignedPerson { get; set; }
        public RIM.Organization representedOrganization { get; set; }
    }

    /// <summary>
    /// A named subclass with no members of its own; unlike most document lists, it starts null on
    /// ClinicalDocument.
    /// </summary>
    public class Participant1Collection : Collection<Participant1>
    {
    }

    public class Participant1
    {
        public string typeCode { get; set; }
        public IVL_TS time { get; set; }
        public AssociatedEntity associatedEntity { get; set; }
    }

    public class AssociatedEntity
    {
        public RoleClassAssociative classCode { get; set; }
        public Collection<II> idCollection { get; set; }
        public Collection<AD> addrCollection { get; set; }
        public Collection<TEL> telecomCollection { get; set; }
        public RIM.Person associatedPerson { get; set; }
        public RIM.Organization scopingOrganization { get; set; }
    }

    public class ComponentOf
    {
        public EncompassingEncounter encompassingEncounter { get; set; }
    }

    /// <summary>
    /// Links the document to one encounter: its ids, code, time, participants and a single
    /// location.
    /// </summary>
    public class EncompassingEncounter
    {
        public Collection<II> idCollection { get; set; }
        public CE code { get; set; }
        public IVL_TS effectiveTime { get; set; }
        public EncounterParticipantCollection encounterParticipantCollection { get; set; }
        public Location location { get; set; }
    }

    public class EncounterParticipantCollection : Collection<EncounterParticipant>
    {
    }

    public class EncounterParticipant
    {
        public string typeCode { get; set; }
        public IVL_TS time { get; set; }
        public AssignedEntity assignedEntity { get; set; }
    }

    public class Location
    {
        public HealthCareFacility healthCareFacility { get; set; }
    }

    /// <summary>
    /// classCode here and determinerCode on Place are plain strings, while most class codes in this
    /// file are enums.
    /// </summary>
    public class HealthCareFacility
    {
        public string classCode { get; set; }
        public Collection<II> idCollection { get; set; }
        public CE code { get; set; }
        public Place location { get; set; }
        public RIM.Organization serviceProviderOrganization { get; set; }
    }

    public class Place
    {
        public string determinerCode { get; set; }
        public EN name { get; set; }
    }

    public class Component2
    {
        public StructuredBody structuredBody { get; set; } = new StructuredBody();
    }

    public class StructuredBody
    {
        public Collection<Component3> componentCollection { get; set; } = new Collection<Component3>();
    }

    public class Component3
    {
        public Section section { get; set; }
    }

    /// <summary>
    /// Same shape as Component3. Component3 holds sections in the structured body; Component5 holds
    /// sub-sections inside a Section.
    /// </summary>
    public class Component5
    {
        public Section section { get; set; }
    }

    /// <summary>
    /// A new Section has an empty title, empty text and empty entry and sub-section lists, while
    /// templateId, id and code start null.
    /// </summary>
    public class Section
    {
        public Collection<II> templateId { get; set; }
        public II id { get; set; }
        public CE code { get; set; }
        public ST title { get; set; } = new ST();
        public StrucDocText text { get; set; } = new StrucDocText();
        public Collection<Entry> entryCollection { get; set; } = new Collection<Entry>();
        public Collection<Component5> componentCollection { get; set; } = new Collection<Component5>();
    }

    /// <summary>
    /// Narrative text is nested as lists of items of paragraphs, and each paragraph's string is
    /// written as element text.
    /// </summary>
    public class StrucDocText
    {
        public Collection<list> listCollection { get; set; } = new Collection<list>();
    }

    public class list
    {
        public Collection<item> itemCollection { get; set; } = new Collection<item>();
    }

    public class item
    {
        public Collection<paragraph> paragraphCollection { get; set; } = new Collection<paragraph>();
    }

    public class paragraph
    {
        [XmlText] public string Value { get; set; }
    }

    /// <summary>
    /// Three alternative kinds of statement; the class does not stop more than one from being set.
    /// </summary>
    public class Entry
    {
        public Act act { get; set; }
        public Procedure procedure { get; set; }
        public SubstanceAdministration substanceAdministration { get; set; }
    }

    public class Act
    {
        public x_ActClassDocumentEntryAct classCode { get; set; }
        public x_DocumentActMood moodCode { get; set; }
        public Collection<II> templateIdCollection { get; set; } = new Collection<II>();
        public Collection<II> idCollection { get; set; } = new Collection<II>();
        public CD code { get; set; }
        public ED text { get; set; }
        public CS statusCode { get; set; }
        public Collection<Performer2> performerCollection { get; set; } = new Collection<Performer2>();
        public Collection<Participant2> participantCollection { get; set; } = new Collection<Participant2>();
        public Collection<EntryRelationship> entryRelationshipCollection { get; set; } = new Collection<EntryRelationship>();
    }

    public class Performer2
    {
        public ParticipationPhysicalPerformer typeCode { get; set; }
        public AssignedEntity assignedEntity { get; set; }
    }

    public class Participant2
    {
        public ParticipationType typeCode { get; set; }
        public ContextControl contextControlCode { get; set; }
        public ParticipantRole participantRole { get; set; }
    }

    public class ParticipantRole
    {
        public RoleClassRoot classCode { get; set; }
        public Collection<II> idCollection { get; set; } = new Collection<II>();
        public CE code { get; set; }
        public PlayingEntity playingEntity { get; set; }
    }

    public class PlayingEntity
    {
        public Collection<PN> nameCollection { get; set; } = new Collection<PN>();
    }

    /// <summary>
    /// Lets an Act refer to another Act, so acts can nest to any depth through
    /// entryRelationshipCollection.
    /// </summary>
    public class EntryRelationship
    {
        public x_ActRelationshipEntryRelationship typeCode { get; set; }
        public Act act { get; set; }
    }

    /// <summary>
    /// Procedure carries only its time and related acts; SubstanceAdministration carries only its
    /// times.
    /// </summary>
    public class Procedure
    {
        public IVL_TS effectiveTime { get; set; }
        public Collection<EntryRelationship> entryRelationshipCollection { get; set; } = new Collection<EntryRelationship>();
    }

    public class SubstanceAdministration
    {
        public Collection<TS> effectiveTimeCollection { get; set; }
    }
}
