/*
 * Builds HL7 CDA ClinicalDocument objects from a DMContext that carries an ADT encounter together
 * with patient, attender, location and organization data, and reads selected values back out of
 * clinical documents held as XML strings. BuildClinicalDocument drives construction. It checks a
 * fixed list of context paths with CheckExist, then fills the record target, author, custodian,
 * encompassing encounter, participants and up to two body sections through the Build* helpers.
 * Most source values reach the document through XmlClone or BuildCollection, so the document holds
 * its own instances. On the reading side, XML is parsed by DeserializeString, optionally kept in a
 * static cache by Load and Release, and the Get* accessors walk fixed paths, raising
 * ClinicalDocumentNotValidException only for a mandatory requirement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using MinoTia.DocumentManagement;
using MinoTia.HL7.CDA;
using MinoTia.HL7.ITS;
using MinoTia.HL7.ITS.ADT;
using MinoTia.HL7.RIM;
using IDManagerProxy=IDManager.Proxy;
using MCC.Common;
using System.Diagnostics;
using MinoTia.Types;
using MinoTia.DocumentManagement.Common.Properties;
using MinoTia.HL7.ITS.Extension.EIS;
using AssignedEntity=MinoTia.HL7.CDA.AssignedEntity;
using ITS=MinoTia.HL7.ITS;
using ADT=MinoTia.HL7.ITS.ADT;
using CDA=MinoTia.HL7.CDA;

namespace MinoTia.Utilities
{
    /// <summary>
    /// All members are static. The only shared state is the _documents cache, so the builders can
    /// be called in any order and each one reads the context afresh.
    /// </summary>
    public class HL7Util{

        /// <summary>
        /// Used as the codeSystem of both body section codes that BuildClinicalDocument creates:
        /// reason for referral and payment sources.
        /// </summary>
        public   const string LOINC_CODE_SYSTEM       = "2.16.840.1.113883.6.1";
        /// <summary>
        /// Root paired with a provider's certificate text in BuildAssignedEntity(context,
        /// assignedPerson).
        /// </summary>
        private  const string ROOT_PARAFA = "ConsultantRegNo";

        /// <summary>
        /// Shared by GetHL7Data, GetTSValue and BuildLegalAuthenticator. It yields 14 digits of
        /// date and time, a literal dot and 4 fractional-second digits, 19 characters in all.
        /// GetTSValue parses shorter values by taking prefixes of this pattern.
        /// </summary>
        public const string DATE_TIME_FORMAT = "yyyyMMddHHmmss.ffff";

        public static void DebugWrite(string fileName, object obj)
        {
        }

        /// <summary>
        /// Serializes obj with SerializeString, so obj must be non-null and usable by
        /// XmlSerializer. The text is written to the trace listeners between newlines, after the
        /// message and a colon.
        /// </summary>
        public static void LogXmlWrite(string message, object obj)
        {
            string msg="\n"+message+" : \n"+SerializeString(obj)+"\n";
            Trace.WriteLine(msg);
        }

        /// <summary>
        /// Either part may be null. BuildClinicalDocument passes a null extension when it builds
        /// the setId.
        /// </summary>
        public static ITS.II BuildID(string root, string extension)
        {
            return new ITS.II
                       {
                           root = root,
                           extension = extension
                       };
        }

        /// <summary>
        /// Each call yields a fresh GUID string as the extension, so two calls with the same root
        /// never produce equal ids. BuildClinicalDocument uses this for the document id.
        /// </summary>
        public static ITS.II BuildIIGuid(string root){
            return new ITS.II
            {
                root = root,
                extension = Guid.NewGuid().ToString()
            };
        }

        /// <summary>
        /// Returns null rather than an empty collection for a null list, so a caller that assigns
        /// the result ends up with a null collection; an empty list gives an empty collection. Each
        /// element is deep-copied through XmlClone, so a null element stays a null entry, and an II
        /// with a null extension comes back with its root copied into the extension.
        /// </summary>
        public static MinoTia.Types.Collection<T> BuildCollection<T>(List<T> list) where T : class
        {
            if (list == null)
            {
                return null;
            }
            MinoTia.Types.Collection<T> collection = new Types.Collection<T>();
           
            foreach (T item in list)
            {
                collection.Add(XmlClone(item));
            }
            return collection;
        }

        /// <summary>
        /// Only code and codeSystem are set; the six remaining constructor arguments are passed as
        /// null.
        /// </summary>
        public static ITS.CE BuildCE(string code, string codeSystem)
        {
            return new ITS.CE(code, codeSystem, null, null, null, null, null, null);
        }

        /// <summary>
        /// Maps the ADT patient into a CDA record target. Ids, the first name, gender and birth
        /// time come from patient.Item. Address and telecom come from the context's RecordTarget
        /// traits when that object is present, and otherwise from the patient's own addr and
        /// telecom lists, never from both. patient and patient.Item must be non-null and carry at
        /// least one name and one id, because they are dereferenced before any check.
        /// </summary>
        public static RecordTarget BuildRecordTarget(DMContext context, ITS.ADT.Patient patient)
        {
            RecordTarget recordTarget = new RecordTarget();
            PatientRole patientRole = new PatientRole();
            recordTarget.patient = patientRole;
            // Every patient id is cloned into the role. An id with a null extension gets its root
            // as its extension, as XmlClone does for II.
            foreach (ITS.II id in patient.Item.id)
            {
                    patientRole.idCollection.Add(XmlClone(id));
            }
            // The braces that follow only open a scope block; the method returns from inside it.
            patientRole.patientPatient = new MinoTia.HL7.RIM.Patient();
            {
                ITS.PN name = new ITS.PN();
                patientRole.patientPatient.nameCollection.Add(name);
                // Only the parts of the first name are copied, into a new PN. Further names are
                // not carried over.
                name.items = XmlClone(patient.Item.name[0].items);
                patientRole.patientPatient.administrativeGenderCode = XmlClone(patient.Item.administrativeGenderCode);
                patientRole.patientPatient.birthTime                = XmlClone(patient.Item.birthTime);
                // The player's single id is the first patient id, separate from the role's full id
                // list filled above.
                patientRole.patientPatient.id                       = XmlClone(patient.Item.id[0]);

                // Context traits take precedence here. The patient's own addresses and telecoms in
                // the else branch are used only when RecordTarget is null.
                if (context.RecordTarget != null)
                {
                    foreach (var trait in context.RecordTarget.TraitList)
                    {
                        // Each HOME_ADDRESS trait creates a new address collection, so with
                        // duplicate traits only the last address remains.
                        if (trait.TraitIdentifier == "HOME_ADDRESS")
                        {
                            recordTarget.patient.addrCollection = new Collection<AD>();
                            recordTarget.patient.addrCollection.Add(XmlClone(trait.TraitValue as AD));
                        }
                        // Any trait whose identifier begins with CONTACT and whose value is a TEL
                        // is appended. The collection is created only on the first match, so
                        // several contacts accumulate in trait order.
                        if (trait.TraitIdentifier.StartsWith("CONTACT") && trait.TraitValue is TEL)
                        {
                            if (recordTarget.patient.telecomCollection == null)
                            {
                                recordTarget.patient.telecomCollection = new Collection<TEL>();
                            }
                            recordTarget.patient.telecomCollection.Add(XmlClone(trait.TraitValue as TEL));
                        }
                    }
                }
                else
                    if (patient != null)
                    {

                        // Addresses and telecoms are copied only when the list has entries, and
                        // null entries are skipped. An empty list leaves the collection untouched.
                        if (patient.addr != null && patient.addr.Count > 0)
                        {
                            recordTarget.patient.addrCollection = new Collection<AD>();
                            foreach (ITS.AD addr in patient.addr)
                            {
                                if (addr != null)
                                {
                                    recordTarget.patient.addrCollection.Add(XmlClone(addr));
                                }
                            }
                        }
                        if (patient.telecom != null && patient.telecom.Count > 0)
                        {
                            recordTarget.patient.telecomCollection = new Collection<TEL>();
                            foreach (TEL tel in patient.telecom)
                            {
                                if (tel != null)
                                {
                                    recordTarget.patient.telecomCollection.Add(XmlClone(tel));
                                }
                            }
                        }
                    }
                return recordTarget;
            }
        }
        /// <summary>
        /// Deep-copies by an XmlSerializer round trip on the runtime type. The type must therefore
        /// be serializable by XmlSerializer, and members it ignores are not copied. A null input
        /// returns null before any serializer is built.
        /// </summary>
        public static T XmlClone<T>(T obj) where T : class
        {
            if (obj == null)
            {
                return null;
            }
            // II is copied by hand with a default: a null extension takes the root's value. For
            // example, root "1.2.3" with a null extension clones to root "1.2.3" and extension
            // "1.2.3". Only root and extension are copied on this path.
            if (obj is ITS.II)
            {
                var x = obj as ITS.II;
                var cloned = new MinoTia.HL7.ITS.II();
                cloned.root = x.root;
                cloned.extension = x.extension == null ? cloned.root : x.extension;
                return cloned as T;
            }
            // A new serializer is built on every call, for the actual type of obj rather than T. A
            // subclass passed as T is therefore copied with all its own serialized members.
            XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
            MemoryStream memoryStream = new MemoryStream();
            xmlSerializer.Serialize(memoryStream, obj);
            // Rewinds the stream so that Deserialize reads what was just written from its first
            // byte.
            memoryStream.Position = 0;
            return (T)xmlSerializer.Deserialize(memoryStream);
        }

        /// <summary>
        /// Runs CheckExist for each path below against the DMContext and returns the broken path
        /// prefixes; an empty list means every path resolved. Paths are checked independently. With
        /// Encounter null, for example, each of the 20 paths fails at its first segment and the
        /// list holds "Encounter" 20 times.
        /// </summary>
        public static List<string> CanBuildClinicalDocument(DMContext context)
        {
            List<string> messages = new List<string>();
            List<String> members = new List<string>
                                       {
                                           "Encounter",
                                           "Encounter.id",
                                           "Encounter.subject.patient",
                                           "Encounter.subject.patient.Item",
                                           "Encounter.subject.patient.Item.name",
                                           "Encounter.subject.patient.Item.name[0]",
                                           "Encounter.subject.patient.Item.administrativeGenderCode",
                                           "Encounter.subject.patient.Item.birthTime",
                                           "Encounter.code",
                                           "Encounter.effectiveTime",
                                           "Encounter.attender",
                                           "Encounter.attender[0].time",
                                           "Encounter.attender[0].assignedPerson",
                                           "Encounter.attender[0].assignedPerson.Item",
                                           "Encounter.location[0]",
                                           "Encounter.location[0].serviceDeliveryLocation",
                                           "Encounter.location[0].serviceDeliveryLocation.code",
                                           "Encounter.location[0].serviceDeliveryLocation.id",
                                           "Encounter.location[0].serviceDeliveryLocation.location",
                                           "Encounter.location[0].serviceDeliveryLocation.location.name"
                                       };

            foreach (String member in members)
            {
                String result=CheckExist(context, member);
                if (!string.IsNullOrEmpty(result))
                {
                    messages.Add(result);
                }
            }
            return messages;
        }

        /// <summary>
        /// This method allows to check the existence of the value of a given property of a given object.
        /// It prooceeds recursively with the path passed as "member" parameter.
        /// If the value is null, the method returns the child property path.
        /// If the value exists, it returns null.
        /// If an indexed value does not exist, the indexed property that does not exist is returned (the path stops at that element).
        /// </summary>
        /// <param name="source">An object</param>
        /// <param name="member">A path (eg. EIS.RecordTarget.Item.name[0].Type )</param>
        /// <returns></returns>
        public static string CheckExist(object source, String member)
        {
            // Walks one segment at a time while appending to result, so the returned value is the
            // path up to and including the first segment that failed. For example,
            // "Encounter.attender[0].time" with an empty attender list returns
            // "Encounter.attender[0]"; when everything is set, all segments are consumed and null
            // is returned. Lookup uses GetProperty, so fields and non-public properties count as
            // missing.
            String result = null;
            try
            {
                List<string> members = new List<String>(member.Split('.'));
                object curSource = source;

                while (members.Count > 0)
                {
                    string curMember = members[0];
                    object index = null;
                    // For "attender[0]", IndexOf("[") is 8 and the length is 11. The name is then
                    // "attender", and the index substring starts at 9 with length 11-2-8 = 1,
                    // giving "0".
                    if (curMember.EndsWith("]"))
                    { //collection element
                        curMember = members[0].Substring(0, members[0].IndexOf("["));
                        index = members[0].Substring(members[0].IndexOf("[") + 1,
                                                                 members[0].Length-2- members[0].IndexOf("["));
                    }
                    // result starts as null, and concatenating a string onto null yields just that
                    // string, so no leading text appears.
                    result += curMember;

                    System.Reflection.PropertyInfo property = curSource.GetType().GetProperty(curMember);
                    // A name that is not a property of the current object ends the walk. The path
                    // reported so far includes that name but not its index, because the index is
                    // appended only further down.
                    if (property == null)
                    {
                        //broken link (property not existant
                        return result;
                    }
                    int position;
                    if (index != null)
                    {
                        result += "[" + index + "]";
                        // A non-numeric index throws here and is handled by the catch, which still
                        // returns the partial path. The value must implement IList: arrays and
                        // List<T> do, while any other value counts as a missing element.
                        position = Int32.Parse((String)index);
                        System.Collections.IList collection = property.GetValue(curSource, null) as System.Collections.IList;
                        if (collection == null || collection.Count <= position)
                        {
                            //broken link index not existant
                            return result;
                        }
                        curSource = collection[position];
                    }
                    else
                    {
                        curSource = property.GetValue(curSource, null);
                    }
                    if (curSource == null)
                    {
                        //broken link value not set
                        return result;
                    }
                    // The dot is added only after a segment resolves, so a failing segment is
                    // never followed by a trailing dot.
                    result += '.';
                    members.RemoveAt(0);
                }
            }
            catch (Exception e)
            {
                // Any exception is traced, and the partial path is returned as if the member were
                // missing. This includes a null source, which throws on the first GetType after
                // "Encounter" has been appended.
                Trace.WriteLine(e.Message);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Builds a new document from the context. Missing paths found by CanBuildClinicalDocument
        /// are only traced: construction continues and may later fail on a null member. The try
        /// below has only a finally, so every exception propagates to the caller.
        /// </summary>
        public static ClinicalDocument BuildClinicalDocument(DMContext context)
        {            
            DebugWrite(@"d:\Encounter.xml",context.Encounter);              

            List<string> missingFields= CanBuildClinicalDocument(context);
            foreach (var missingField in missingFields)
            {
                Trace.WriteLine("Context validation error : " + missingField);
            }
            ClinicalDocument clinicalDocument = new ClinicalDocument();

            try
            {
                // The only explicit precondition. Without an encounter, an ApplicationException
                // with the ENCOUNTER_NOT_SET message is raised.
                if (context.Encounter == null)
                {
                    throw new ApplicationException("ENCOUNTER_NOT_SET");
                }

                // Falls back to the fixed N code when the encounter has no confidentiality code;
                // see GetConfidentialityCode(DMContext).
                clinicalDocument.confidentialityCode = GetConfidentialityCode(context);

                clinicalDocument.recordTargetCollection.Add(BuildRecordTarget(context, context.Encounter.subject.patient));
                clinicalDocument.authorCollection.Add(BuildAuthor(context));
                clinicalDocument.custodian = BuildCustodian(context);

                #region ServiceEvent
                // The encompassing encounter and the REF participant are added only when the
                // encounter has at least one id. Without ids the document has neither, and the
                // accessors that read componentOf.encompassingEncounter then find nothing.
                if (context.Encounter.id != null && context.Encounter.id.Count != 0)
                {

                    clinicalDocument.componentOf.encompassingEncounter = BuildEncompassingEncounter(context, context.Encounter);
                    if (clinicalDocument.participantCollection == null)
                    {
                        clinicalDocument.participantCollection = new Participant1Collection();
                    }
                    clinicalDocument.participantCollection.Add(BuildOrderingPhysicianParticipant(context.Encounter));
                }


                #endregion
                // The document id uses the domain root with a new GUID extension, while setId uses
                // the same root with no extension. context.DomainID must be set.
                clinicalDocument.id = BuildIIGuid(context.DomainID.root);
                clinicalDocument.effectiveTime              = new ITS.TS();
                clinicalDocument.effectiveTime.dateTimeValue = DateTime.Now;
                clinicalDocument.setId = BuildID(context.DomainID.root, null);

                clinicalDocument.versionNumber = new INT(1);

                #region Section


                // The reason-for-referral section is always built, but it is attached to the body
                // only when the referrer supplies both parts of the section id below.
                Component3 section = new Component3();
                

                section.section = new Section();

                ITS.CE sectionCode = new ITS.CE();
                sectionCode.code = "42349-1";
                sectionCode.codeSystem = LOINC_CODE_SYSTEM;
                sectionCode.codeSystemName = "LOINC";
                sectionCode.displayName = "REASON FOR REFERRAL";
                bool extSet = false;
                bool rootSet = false;

                section.section.code = sectionCode;
                // Without a referrer this whole block is skipped and the section is discarded.
                if (context.Encounter.referrer != null)
                {
                    if (context.Encounter.referrer.observation != null &&
                        !string.IsNullOrEmpty(context.Encounter.referrer.observation.text))
                    {

                        // Create a List object "<List>", and an Item Object "<List/Item>"
                        list list = new list();
                        item item = new item();
                        // Create a Paragraph "<List/Item/paragraph>"
                        paragraph p = new paragraph();

                        // The referral text becomes one paragraph in one list item, and the
                        // section title is taken from the Section_Title resource. The text alone
                        // does not attach the section.
                        p.Value = context.Encounter.referrer.observation.text;
                        // Add the paragraph to the items collection
                        item.paragraphCollection.Add(p);
                        // Add the item to the item list collection.
                        list.itemCollection.Add(item);
                        section.section.text.listCollection.Add(list);
                        section.section.title.text = Resource.Section_Title;

                    }
                    // The referring number becomes the id root and the referring series becomes
                    // the extension. Each one counts only when its text is non-empty.
                    II idSect = new II();
                    if (context.Encounter.referrer.referringNumber != null &&
                        !string.IsNullOrEmpty(context.Encounter.referrer.referringNumber.text))
                    {
                        idSect.root = context.Encounter.referrer.referringNumber.text;
                        rootSet = true;
                    }
                    if (context.Encounter.referrer.referringSeries != null &&
                        !string.IsNullOrEmpty(context.Encounter.referrer.referringSeries.text))
                    {
                        idSect.extension = context.Encounter.referrer.referringSeries.text;
                        extSet = true;
                    }
                    // Both flags must be set. A referrer with text and a number but no series, for
                    // example, produces no section. When the section is attached it goes to index
                    // 0, ahead of the payment section.
                    if(rootSet){                                          
                        if (extSet)
                        {
                            section.section.id = idSect;
                            clinicalDocument.component.structuredBody.componentCollection.Insert(0, section);
                        }
                    }
                }

                #endregion

                #region PaymentSource
                // The payment sources section is built only when the first reference has a
                // contract with a name and an id and an account with a name and an id. Later
                // references are ignored.
                var refs = context.Encounter.reference;
                if (refs != null && refs.Count != 0 && refs[0] != null && refs[0].contract != null &&
                    refs[0].contract.name != null && refs[0].contract.id != null && refs[0].account != null && 
                    refs[0].account.name!=null && refs[0].account.id != null)
                {
                    Component3 paymentSource = new Component3();
                    
                    paymentSource.section = new Section();

                    ITS.CE paymentSourceCode = new ITS.CE();
                    paymentSourceCode.code = "48768-6";
                    paymentSourceCode.codeSystem = LOINC_CODE_SYSTEM;
                    paymentSourceCode.codeSystemName = "LOINC";
                    paymentSourceCode.displayName = Resource.PAYMENT_SOURCES;

                    paymentSource.section.code = paymentSourceCode;
                    paymentSource.section.templateId = new Collection<ITS.II>();
                    paymentSource.section.templateId.Add(new II("1.3.6.1.4.1.19376.1.5.3.1.1.5.3.7",""));
                    Entry entry = new Entry();
                    entry.act = new Act();
                    entry.act.moodCode               = ITS.x_DocumentActMood.EVN;
                    ITS.II templateip1               = new ITS.II();
                    templateip1.root                 = "2.16.840.1.113883.10.20.1.26";
                    ITS.II templateip2               = new ITS.II();
                    templateip2.root                 = "1.3.6.1.4.1.19376.1.5.3.1.4.18";
                    entry.act.templateIdCollection.Add(templateip1);
                    entry.act.templateIdCollection.Add(templateip2);

                    // The act id uses the literal root Contract-id with the contract's id
                    // extension. The same pair is repeated on the entry relationship further down.
                    ITS.II id                        = new ITS.II();
                    id.root                          = "Contract-id";
                    id.extension                     = refs[0].contract.id.extension;
                    entry.act.idCollection.Add(id);
                    // The act code is set only when the account has a code, and its code system
                    // name is fixed to AccountType.
                    if (refs[0] != null)
                        if (refs[0].account != null)
                            if (refs[0].account.code != null)
                                entry.act.code = new CD(refs[0].account.code.code, refs[0].account.code.codeSystem, "AccountType", null, refs[0].account.code.displayName, null, null, null);
                    ITS.CS statusCodeAct             = new ITS.CS();
                    statusCodeAct.code               = "completed";
                    entry.act.statusCode             = statusCodeAct;
                    Performer2 performer             = new Performer2();
                    performer.typeCode               = ITS.ParticipationPhysicalPerformer.PRF;
                    performer.assignedEntity         = new AssignedEntity ();
                    performer.assignedEntity.classCode=MinoTia.HL7.ITS.RoleClassAssignedEntity.ASSIGNED;
                    id                               = new ITS.II();
                    // account.id must hold at least one element. An empty list throws here, and
                    // the exception leaves BuildClinicalDocument.
                    id.root                          = refs[0].account.id[0].root;
                    id.extension                     = refs[0].account.id[0].extension;
                    performer.assignedEntity.idCollection.Add(id);
                    // Chooses the role from the account code. CA or IA gives a PAYOR role with an
                    // organization named from account.name, and PA gives PAT. Every other value,
                    // including a null code, gives GUAR with no organization.
                    if(refs[0].account.code!=null&&(refs[0].account.code.code=="CA"||refs[0].account.code.code=="IA"))//if insured / cash only
                    {
                        performer.assignedEntity.code    = new ITS.CE("PAYOR", "2.16.840.1.113883.5.110", "RoleClass",null,Resource.PAYOR_DISPLAY_NAME,null,null,null);
                        performer.assignedEntity.representedOrganization = new Organization();
                        performer.assignedEntity.representedOrganization.classCode=MinoTia.HL7.ITS.EntityClassOrganization.ORG;
                        ITS.ON name                      = new ITS.ON();
                        name.text                        = refs[0].account.name.text;
                        performer.assignedEntity.representedOrganization.nameCollection.Add(name);
                    }
                    else if(refs[0].account.code!=null&&refs[0].account.code.code=="PA")//if self-pay
                    {
                        performer.assignedEntity.code    = new ITS.CE("PAT", "2.16.840.1.113883.5.110", "RoleClass",null,Resource.PAT_DISPLAY_NAME,null,null,null);
                    }
                    else//if guarantor
                    {
                        performer.assignedEntity.code    = new ITS.CE("GUAR", "2.16.840.1.113883.5.110", "RoleClass",null,Resource.GUAR_DISPLAY_NAME,null,null,null);
                    }
                    entry.act.performerCollection.Add(performer);
                    // Coverage participant for the subscriber, named from the patient's first
                    // name, so subject.patient.Item.name[0] must exist.
                    Participant2 participant         = new Participant2();
                    participant.typeCode             = ITS.ParticipationType.COV;
                    participant.contextControlCode   = ITS.ContextControl.OP;
                    participant.participantRole      = new ParticipantRole();
                    participant.participantRole.classCode=MinoTia.HL7.ITS.RoleClassRoot.PART;
                    participant.participantRole.playingEntity = new PlayingEntity();
                    ITS.PN playingName               = new ITS.PN();
                    playingName.givenName            = context.Encounter.subject.patient.Item.name[0].givenName;
                    playingName.familyName           = context.Encounter.subject.patient.Item.name[0].familyName;
                    participant.participantRole.playingEntity.nameCollection.Add(playingName);
                    id                               = new ITS.II();
                    // Here a null root or extension becomes an empty string. The performer id
                    // above copies nulls as they are.
                    id.root                          = refs[0].account.id[0].root!=null?refs[0].account.id[0].root:"";
                    id.extension                     = refs[0].account.id[0].extension!=null?refs[0].account.id[0].extension:"";
                    participant.participantRole.idCollection.Add(id);
                    participant.participantRole.code = new ITS.CE("SUBSCR","2.16.840.1.113883.5.111","RoleCode",null,"subscriber",null,null,null);
                    entry.act.participantCollection.Add(participant);
                    // A reference (REFR) relationship to a definition-mood act that carries the
                    // contract id and the contract name text.
                    EntryRelationship entryRelationship = new EntryRelationship();
                    entryRelationship.act               = new Act();
                    entryRelationship.typeCode          = ITS.x_ActRelationshipEntryRelationship.REFR;
                    entryRelationship.act.classCode     = ITS.x_ActClassDocumentEntryAct.ACT;
                    entryRelationship.act.moodCode      = ITS.x_DocumentActMood.DEF;
                    id                                  = new ITS.II();
                    id.root                             = "Contract-id";
                    id.extension                        = refs[0].contract.id.extension;
                    entryRelationship.act.idCollection.Add(id);
                    entryRelationship.act.text          = new ED();
                    entryRelationship.act.text.text     = refs[0].contract.name.text;
                    entry.act.entryRelationshipCollection.Add(entryRelationship);
                    paymentSource.section.entryCollection.Add(entry);
                    // Sets the order in the body. If the referral section was attached, Count is 1
                    // and the payment section goes to index 1, giving [referral, payment].
                    // Otherwise it becomes the only component, at index 0.
                    if(clinicalDocument.component.structuredBody.componentCollection.Count==0){
                        clinicalDocument.component.structuredBody.componentCollection.Insert(0,paymentSource);
                    } else {
                        clinicalDocument.component.structuredBody.componentCollection.Insert(1,paymentSource);
                    }
                }
                #endregion
            }
            finally{
                DebugWrite(@"d:\ClinicalDocument.xml", clinicalDocument);
            }
            return clinicalDocument;
        }

        /// <summary>
        /// Maps the document code to a counter id through context.IdMapping, using the first mapped
        /// value. It then asks the IDManager service for the next number under that counter, and
        /// the result is an II rooted at the domain root. doc.code must be set, and an unmapped
        /// code throws before the service is called.
        /// </summary>
        public static II BuildSetId(DMContext context, ClinicalDocument doc)
        {
            string id ;
            if (context.IdMapping.ContainsKey(doc.code.code))
            {
                id = context.IdMapping[doc.code.code][0].ToString();
            }
            else
            {
                throw new System.Exception(Resource.ERR_SET_CODE_NOT_FOUND);
            }
            try{
                // A client is created for each call and disposed by the using block, even when
                // GetNextID faults.
                using (IDManagerProxy.IDManagerClient idm = new IDManagerProxy.IDManagerClient())
                {
                    return new ITS.II(context.DomainID.root, idm.GetNextID(id, IDMContext.GetContext(doc, context)));
                }
            }
            catch(System.ServiceModel.FaultException<IDManager.ServiceImplementation.CounterDoesntExistException>)
            {
                // Only a missing-counter fault is turned into an exception with the
                // COUNTER_NOT_FOUND message. Other faults and communication errors propagate
                // unchanged.
                throw new System.Exception(Resource.COUNTER_NOT_FOUND);
            }
        }

        /// <summary>
        /// The custodian organization's only id is context.OrganizationId, added directly rather
        /// than through XmlClone.
        /// </summary>
        public static Custodian BuildCustodian(DMContext context)
        {
            Custodian custodian = new Custodian();
            custodian.assignedCustodian.representedCustodianOrganization.idCollection.Add(context.OrganizationId);
            return custodian;
        }

        /// <summary>
        /// encounter.code must be non-null because its fields are read directly. Ids are deep
        /// copies and effectiveTime is a clone. The location is built when either the location list
        /// or the responsibleParty list exists, even if no entry is active; the facility then
        /// carries only the practice setting code.
        /// </summary>
        public static EncompassingEncounter BuildEncompassingEncounter(DMContext context, ADT.Encounter encounter)
        {
            EncompassingEncounter encompassingEncounter     = new EncompassingEncounter();
            encompassingEncounter.idCollection              = BuildCollection(encounter.id);
            encompassingEncounter.code                      = BuildCE(encounter.code.code, encounter.code.codeSystem);
            encompassingEncounter.effectiveTime             = XmlClone(encounter.effectiveTime);
            encompassingEncounter.encounterParticipantCollection = BuildParticipantCollection(context, encounter);
            if (encounter.location != null || encounter.responsibleParty!=null)
            {
                encompassingEncounter.location = BuildLocation(context, encounter); 
            }
            return encompassingEncounter;
        }

        /// <summary>
        /// A referring (REF) participant built from the attender GetActiveAttender picks, or null
        /// when the encounter has no attenders.
        /// </summary>
        public static Participant1 BuildOrderingPhysicianParticipant(ADT.Encounter encounter)
        {
            Attender activeAttender = GetActiveAttender(encounter);

            if (activeAttender == null)
            {
                return null;
            }

            return new Participant1
                       {
                           time = XmlClone(activeAttender.time),
                           typeCode = "REF",
                           associatedEntity = BuildParticipantEntity(activeAttender)
                       };

        }

        /// <summary>
        /// attender.assignedPerson must be non-null. Its addresses, telecoms, person and
        /// represented organization are deep-copied, and a null organization gives a null
        /// scopingOrganization.
        /// </summary>
        private static AssociatedEntity BuildParticipantEntity(Attender attender)
        {
            if (attender == null)
            {
                return null;
            }

            return new AssociatedEntity
                       {
                           classCode = ITS.RoleClassAssociative.PROV,
                           idCollection = BuildCollection(attender.id),
                           addrCollection = BuildCollection(attender.assignedPerson.addr),
                           telecomCollection = BuildCollection(attender.assignedPerson.telecom),
                           associatedPerson = BuildPerson(attender.assignedPerson.Item),
                           scopingOrganization = BuildOrganization(attender.assignedPerson.representedOrganization)
                       };
        }

        /// <summary>
        /// Picks the first attender whose status code reads ACTIVE in any letter case. If none
        /// qualifies, it traces a line and uses the first attender; null is returned only for a
        /// null or empty list. BuildOrderingPhysicianParticipant and BuildParticipantCollection
        /// both call this, so they always use the same attender.
        /// </summary>
        private static Attender GetActiveAttender(ADT.Encounter encounter)
        {
            if (encounter.attender == null || encounter.attender.Count == 0)
            {
                return null;
            }

            Attender attender = null;

            foreach (Attender att in encounter.attender)
            {
                if (att.statusCode != null && att.statusCode.code.ToUpper() == "ACTIVE")
                {
                    attender = att;
                    break;
                }
            }

            if (attender == null)
            {
                Trace.WriteLine("BuildParticipantCollection : should gave an ACTIVE attender specified; using first attender found");
                attender = encounter.attender[0];
            }

            return attender;
        }
        /// <summary>
        /// Selects the first location and the first responsible party whose status code reads
        /// active in any case, and hands them, possibly null, to BuildHealthcareFacility. Unlike
        /// GetActiveAttender, there is no fallback to the first entry.
        /// </summary>
        public static CDA.Location BuildLocation(DMContext context, ADT.Encounter encounter)
        {
            if (encounter == null)
            {
                return null;
            }

            ADT.Location activeLocation = null;
            if (encounter.location != null)
            {
                foreach (ADT.Location loc in encounter.location)
                {
                    if (loc.statusCode != null && loc.statusCode.code.ToLower() == "active")
                    {
                        activeLocation = loc;
                        break;
                    }
                }
            }

            ADT.ResponsibleParty activeResponsibleParty = null;
            if (encounter.responsibleParty != null)
            {
                foreach (ADT.ResponsibleParty party in encounter.responsibleParty)
                {
                    if (party.statusCode != null && party.statusCode.code.ToLower() == "active")
                    {
                        activeResponsibleParty = party;
                        break;
                    }
                }
            }

            CDA.Location location = new CDA.Location();
            location.healthCareFacility = BuildHealthcareFacility(context, activeLocation, activeResponsibleParty);

            return location;
        }

        /// <summary>
        /// Copies the TN's fields into a new EN and then clones it, so the returned name shares
        /// neither the items array nor validTime with the source. tnSource must be non-null.
        /// </summary>
        private static ITS.EN BuildENFromTN(ITS.TN tnSource)
        {
            ITS.EN newEN = new ITS.EN();
            newEN.items  = tnSource.items;
            newEN.nullFlavor    = tnSource.nullFlavor;
            newEN.text          = tnSource.text;
            newEN.use           = tnSource.use;
            newEN.useSpecified  = tnSource.useSpecified;
            newEN.validTime     = tnSource.validTime;

            return XmlClone(newEN);
        }
        /// <summary>
        /// The context's practice setting code is always cloned in. Location data is added only
        /// when there is a service delivery location, and the provider organization only when there
        /// is a responsible party.
        /// </summary>
        public static HealthCareFacility BuildHealthcareFacility(DMContext context, ADT.Location location, ADT.ResponsibleParty responsibleParty)
        {
            HealthCareFacility healthCareFacility = new HealthCareFacility
                       {
                           code = XmlClone(context.PracticeSettingCode)
                       };

            if (location != null && location.serviceDeliveryLocation != null)
            {
                ServiceDeliveryLocation sdl = location.serviceDeliveryLocation;
                // Enum class and determiner codes are stored as their names through ToString.
                healthCareFacility.classCode = sdl.classCode.ToString();
                healthCareFacility.idCollection = BuildCollection( sdl.id);
                healthCareFacility.location = new Place
                                                  {
                                                      determinerCode = sdl.location != null ? sdl.location.determinerCode.ToString() : null
                                                  };
                if (sdl.location != null)
                    if (sdl.location.name != null)
                        healthCareFacility.location.name = BuildENFromTN(sdl.location.name);

            }

            if (responsibleParty != null)
            {
                healthCareFacility.serviceProviderOrganization = BuildServiceProviderOrganization(context, responsibleParty);
            }
            return healthCareFacility;
        }

        /// <summary>
        /// Returns either the whole organization or, when it contains parts, the first part
        /// organization with the whole attached through playedOrganizationPartOf. Any exception
        /// along the way is traced and yields null, and the facility is then left without a
        /// provider organization.
        /// </summary>
        private static MinoTia.HL7.RIM.Organization BuildServiceProviderOrganization(DMContext context, ADT.ResponsibleParty responsibleParty)
        {
            try
            {
                if (responsibleParty.assignedOrganization.Item == null)
                {
                    return null;
                }

                MinoTia.HL7.CMET.Organization sourceOrganization = responsibleParty.assignedOrganization.Item;
                MinoTia.HL7.RIM.Organization organization = new MinoTia.HL7.RIM.Organization();
                organization.idCollection = BuildCollection(sourceOrganization.id);
                // UID traits of the context's HealthcareFacility extend the id list, and each
                // PUBLIC_ADDRESS trait creates a new address list, so the last one wins. Trait
                // values are added as they are, without cloning.
                foreach (IdentifierValuePair trait in context.HealthcareFacility.TraitList)
                {
                    if (trait.TraitIdentifier == "UID")
                    {
                        organization.idCollection.Add(trait.TraitValue as II);
                    }
                    if (trait.TraitIdentifier == "PUBLIC_ADDRESS")
                    {
                        organization.addrCollection = new Collection<AD>();
                        organization.addrCollection.Add(trait.TraitValue as AD);
                    }
                }
                organization.nameCollection = BuildCollection(sourceOrganization.name);

                // Without contained organizations, the whole organization is the result.
                if (responsibleParty.assignedOrganization.Item.organizationContains == null)
                {
                    return organization;
                }

                // Only the first contained organization is used.
                MinoTia.HL7.CMET.Organization sourcePart = responsibleParty.assignedOrganization.Item.organizationContains[0].partOrganization;
                MinoTia.HL7.RIM.Organization partOrganization = new MinoTia.HL7.RIM.Organization();
                partOrganization.idCollection = BuildCollection(sourcePart.id);
                // UID traits of the practice setting go to the part organization, not to the
                // whole.
                foreach (IdentifierValuePair trait in context.PracticeSetting.TraitList)
                {
                    if (trait.TraitIdentifier == "UID")
                    {
                        partOrganization.idCollection.Add(trait.TraitValue as II);
                    }
                }
                partOrganization.nameCollection = BuildCollection(sourcePart.name);
                partOrganization.determinerCode = sourcePart.determinerCode;
                partOrganization.playedOrganizationPartOf = new OrganizationPartOf();
                // The part-of relation gets a clone of the context's facility type code, which
                // GetHealthCareFacilityCode later reads back from the document.
                partOrganization.playedOrganizationPartOf.code = XmlClone(context.HealthCareFacilityTypeCode);
                partOrganization.playedOrganizationPartOf.wholeOrganization = organization;
                return partOrganization;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Null in gives null out. Ids, names, addresses and telecoms are deep copies, and the
        /// determiner code is carried over directly.
        /// </summary>
        private static MinoTia.HL7.RIM.Organization BuildOrganization(MinoTia.HL7.CMET.Organization organization)
        {
            if (organization == null)
            {
                return null;
            }

            return new MinoTia.HL7.RIM.Organization
                       {
                           idCollection = BuildCollection(organization.id),
                           nameCollection = BuildCollection(organization.name),
                           addrCollection = BuildCollection(organization.addr),
                           determinerCode = organization.determinerCode,
                           telecomCollection = BuildCollection(organization.telecom)
                       };
        }

        /// <summary>
        /// Builds participants in a fixed order: the active attender first, then a REF participant
        /// for the referrer when referrer.assignedEntity.item exists, then one CONS entry per
        /// consultant. For example, an attender, a referrer and two consultants give four entries.
        /// With no attender the method returns null, and the referrer and consultants are dropped
        /// as well.
        /// </summary>
        public static EncounterParticipantCollection BuildParticipantCollection(DMContext context, ADT.Encounter encounter)
        {
            Attender attender = GetActiveAttender(encounter);

            if (attender == null)
            {
                return null;
            }

            EncounterParticipantCollection collection = new EncounterParticipantCollection();
            EncounterParticipant encounterParticipant = new EncounterParticipant();

            // The attender's typeCode enum is stored as its name.
            encounterParticipant.typeCode = attender.typeCode.ToString();
            encounterParticipant.time = XmlClone(attender.time);
            // Only this call adds the PROV certificate ids from context.Attender traits. The
            // referrer and consultant entities below are built without them.
            encounterParticipant.assignedEntity = BuildAssignedEntity(context, attender.assignedPerson);

            collection.Add(encounterParticipant);
            EncounterParticipant encounterParticipant2 = null;
            if(encounter.referrer != null&&encounter.referrer.assignedEntity!=null && 
                encounter.referrer.assignedEntity.item!=null)
            {
                encounterParticipant2 = new EncounterParticipant();
                encounterParticipant2.typeCode = "REF";
                encounterParticipant2.time = XmlClone(encounter.referrer.time);
                MinoTia.HL7.CDA.AssignedEntity assignedPerson = new MinoTia.HL7.CDA.AssignedEntity();
                assignedPerson.idCollection = BuildCollection(encounter.referrer.assignedEntity.id);
                assignedPerson.assignedPerson = BuildPerson(encounter.referrer.assignedEntity.item);
                encounterParticipant2.assignedEntity = assignedPerson;
             }
            if(encounterParticipant2 != null)
            {
                collection.Add(encounterParticipant2);
            }

            if(encounter.consultant != null)
            {
                EncounterParticipant encounterParticipant3 = null;
                // Each consultant's assignedPerson and its Item must be set. Its code is cloned
                // along with its ids.
                foreach(Consultant cons in encounter.consultant)
                {
                    encounterParticipant3 = new EncounterParticipant();
                    encounterParticipant3.typeCode = "CONS";
                    MinoTia.HL7.CDA.AssignedEntity assignedPerson = new MinoTia.HL7.CDA.AssignedEntity();
                    assignedPerson.idCollection = BuildCollection(cons.assignedPerson.id);
                    assignedPerson.code = XmlClone(cons.assignedPerson.code);
                    assignedPerson.assignedPerson = BuildPerson(cons.assignedPerson.Item);
                    encounterParticipant3.assignedEntity = assignedPerson;

                    collection.Add(encounterParticipant3);
                }
            }

            return collection;
        }

        /// <summary>
        /// Copies the ids and the person, then appends one ROOT_PARAFA id for each PROV trait of
        /// context.Attender that has non-empty certificate text. The certificate comes from the
        /// context, not from assignedPerson. context.Attender must be set.
        /// </summary>
        public static CDA.AssignedEntity BuildAssignedEntity(DMContext context, AssignedPerson assignedPerson)
        {
            if (assignedPerson == null)
            {
                return null;
            }

            MinoTia.HL7.CDA.AssignedEntity assignedEntity = new MinoTia.HL7.CDA.AssignedEntity();

            // must be there, or don't call this method and pass a null 'assignedPerson' argument
            assignedEntity.idCollection = BuildCollection(assignedPerson.id);

            assignedEntity.assignedPerson = BuildPerson(assignedPerson.Item);

            foreach (IdentifierValuePair trait in context.Attender.TraitList)
            {
                if (trait.TraitIdentifier == "PROV")
                {
                    R_HealthCareProvider prov = trait.TraitValue as R_HealthCareProvider;
                    if (prov.CertificateText != null && !string.IsNullOrEmpty(prov.CertificateText.text))
                    {
                        assignedEntity.idCollection.Add(new II(ROOT_PARAFA, prov.CertificateText.text));
                    }
                }
            }
            return assignedEntity;
        }

        /// <summary>
        /// person must be non-null. Class and determiner codes become enum names, and names are
        /// deep copies.
        /// </summary>
        public static MinoTia.HL7.RIM.Person BuildPerson(MinoTia.HL7.CMET.Person person)
        {
            return new MinoTia.HL7.RIM.Person
                       { 
                           classCode = person.classCode.ToString(), 
                           determinerCode = person.determinerCode.ToString(),
                           nameCollection = BuildCollection(person.name)
                       };
        }

        #region Author
        /// <summary>
        /// The author time is the current local time in DATE_TIME_FORMAT, and the author id is a
        /// clone of context.UserID.
        /// </summary>
        public static Author BuildAuthor(DMContext context)
        {
            var author                                     = new Author();
            author.time.value                              = GetHL7Data(DateTime.Now);
            author.assignedAuthor                          = new AssignedAuthor();
            author.assignedAuthor.idCollection.Add(XmlClone(context.UserID));
            author.assignedAuthor.representedOrganization = new Organization();
            II orgId                                       = context.OrganizationId;
            // With no OrganizationId a fixed fallback id is used. Otherwise the context's own II
            // instance is added without cloning.
            if (orgId == null)
            {
                orgId = new II();
                orgId.extension                            = "Northbrook";
                orgId.root                                 = "SAMPLEORG";
            }
            author.assignedAuthor.representedOrganization.idCollection.Add(orgId);

            PN name                                        = new PN();
            // A null or empty user name part is replaced by a fixed fallback, so the author always
            // has a family name and a given name.
            name.familyName                                = string.IsNullOrEmpty(context.CurrentUserFamilyName) ? "Doe" : context.CurrentUserFamilyName;
            name.givenName                                 = string.IsNullOrEmpty(context.CurrentUserGivenName) ? "Joe" : context.CurrentUserGivenName;
            author.assignedAuthor.assignedPerson.nameCollection.Add(name);

            return author;
        }
        #endregion

        /// <summary>
        /// Writes the DateTime as it stands, without any conversion to UTC, in the 19-character
        /// DATE_TIME_FORMAT.
        /// </summary>
        public static string GetHL7Data(DateTime dateTime)
        {
            return dateTime.ToString(DATE_TIME_FORMAT);
        }

        /// <summary>
        /// Parses ts.value with the prefix of DATE_TIME_FORMAT that matches its length, so partial
        /// precision is accepted: an 8-character value is read as yyyyMMdd and a 14-character one
        /// as yyyyMMddHHmmss. A value longer than 19 characters makes Substring throw, and a value
        /// that does not fit its prefix throws FormatException. A null TS returns null, and the
        /// null provider means the current culture.
        /// </summary>
        public static DateTime? GetTSValue(TS ts)
        {
            return ts == null ?
                (DateTime?) null :
                DateTime.ParseExact(ts.value, DATE_TIME_FORMAT.Substring(0, ts.value.Length), null);
        }

        /// <summary>
        /// Joins the text of each name part with single spaces: parts "A" and "B" give "A B". A
        /// null name or one without parts gives an empty string.
        /// </summary>
        public static string GetENText(EN en)
        {
            if (en == null || en.items == null || en.items.Length == 0)
            {
                return "";
            }
            string result = "";
            foreach (ITS.ENXP p in en.items)
            {
                if (result != "")
                {
                    result += " ";
                }
                result += p.text;
            }
            return result;
        }

        public static ITS.CD BuildCD(string code, string codeSystem)
        {
            return new ITS.CD
                       {
                           code = code,
                           codeSystem = codeSystem
                       };
        }

        /// <summary>
        /// Carries code, code system, system name, version and display name over, and clones
        /// originalText. Null in gives null out.
        /// </summary>
        public static CV BuildCV(CE ce)
        {
            if (ce == null)
            {
                return null;
            }
            return new CV(ce.code, ce.codeSystem, ce.codeSystemName, ce.codeSystemVersion, ce.displayName,XmlClone(ce.originalText));
        }

        /// <summary>
        /// Minimal CV that carries only code and code system.
        /// </summary>
        public static CV BuildCV(string code, string codeSystem)
        {
            return new CV(code, codeSystem, null, null, null, null);
        }

        /// <summary>
        /// Parses an XML string into T with XmlSerializer. Used for clinical documents by Load and
        /// GetClinicalDocument.
        /// </summary>
        public static T DeserializeString<T>(String str)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                StreamWriter writer = new StreamWriter(ms);

                writer.Write(str);
                writer.Flush();
                // Rewinds after writing so that XmlReader reads the serialized text from the
                // start.
                ms.Position = 0;

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

                // DTD processing is prohibited and no resolver is set, so input with a DOCTYPE
                // raises an XmlException and ends in the catch below.
                XmlReaderSettings settings = new XmlReaderSettings
                                                 {
                                                     DtdProcessing = DtdProcessing.Prohibit,
                                                     XmlResolver = null
                                                 };
                using (XmlReader reader = XmlReader.Create(ms, settings))
                {
                    return (T)xmlSerializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                // Every failure, including XML for a different root type, is traced and replaced
                // by a generic exception that names T. The original exception is not attached to
                // it.
                Trace.WriteLine("Exception : " + e.Message);
                throw new Exception("Could not deserialize type [" + typeof(T) + "]");
            }
        }



        /// <summary>
        /// Serializes with the runtime type of o, which must be non-null, and reads the whole
        /// stream back as text. The output includes the XML declaration that XmlSerializer writes.
        /// </summary>
        public static string SerializeString(Object o)
        {
            MemoryStream ms = new MemoryStream();
            XmlSerializer xmlSerializer = new XmlSerializer(o.GetType());
            xmlSerializer.Serialize(ms, o);
            ms.Position = 0;
            StreamReader reader = new StreamReader(ms);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Static cache of parsed documents, keyed by the full XML text and shared by every caller
        /// in the process. An entry lives until Release is called with the identical string.
        /// </summary>
        private static Dictionary<string, ClinicalDocument> _documents = new Dictionary<string, ClinicalDocument>();

        /// <summary>
        /// Load the ClinicalDocument in the cache so it will be used for any secondary search
        /// </summary>
        /// <param name="clinicalDocument">The XML string representing the ClinicalDocument</param>
        public static void Load(String clinicalDocument)
        {
            // The same XML string cannot be loaded twice without a Release in between. Parsing
            // happens before Add, so a parse failure leaves the cache unchanged.
            if (_documents.ContainsKey(clinicalDocument))
            {
                throw new Exception("Document already loaded.");
            }
            _documents.Add(clinicalDocument, HL7Util.DeserializeString<ClinicalDocument>(clinicalDocument));
        }

        /// <summary>
        /// Release the (cached) ClinicalDocument from the cache so it is not any longer used for any secondary search
        /// </summary>
        /// <param name="clinicalDocument">The XML string representing the ClinicalDocument</param>
        public static void Release(String clinicalDocument)
        {
            // Releasing a string that was never loaded does nothing.
            if (_documents.ContainsKey(clinicalDocument))
            {
                _documents.Remove(clinicalDocument);
            }
        }

        /// <summary>
        /// Returns the cached instance, which is shared with other callers, when this exact string
        /// was loaded. Otherwise it parses a fresh copy on every call and does not cache it.
        /// </summary>
        private static ClinicalDocument GetClinicalDocument(String clinicalDocument)
        {
            if (_documents.ContainsKey(clinicalDocument))
            {
                return _documents[clinicalDocument];
            }

            return HL7Util.DeserializeString<ClinicalDocument>(clinicalDocument);
        }

        /// <summary>
        /// Returns the ID of the legal authenticator corresponding to this document.
        /// </summary>
        /// <param name="clinicalDocument">A YXML representation of a clinical document</param>
        /// <param name="root">A reference parameter that will contain the root of the LegalAuthenticator</param>
        /// <param name="extension">A reference parameter that will contain the extension of the LegalAuthenticator</param>
        /// <exception cref="System.Exception">thrown if the clinicalDocument string does not represent the XML of a valid clinical Document</exception>
        public static void GetLegalAuthenticatorID(String clinicalDocument, out String root, out String extension)
        {
            // Reads the first id of the legal authenticator's assigned entity. Any failure, such
            // as a missing legal authenticator or an empty id list, is traced and rethrown as a
            // generic exception.
            Guard.IsNullOrEmpty(clinicalDocument, "Clinical Document is null");
            try
            {
                ClinicalDocument doc = GetClinicalDocument(clinicalDocument);
                root = doc.legalAuthenticator.assignedEntity.idCollection[0].root;
                extension = doc.legalAuthenticator.assignedEntity.idCollection[0].extension;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                throw new Exception("Could not get Legal Authenticator name.");
            }
        }

        /// <summary>
        /// Returns a boolean if there is a Legal authenticator assigned. 
        /// </summary>
        /// <param name="clinicalDocument">A YXML representation of a clinical document</param>
        public static Boolean HasLegalAuthenticator(String clinicalDocument)
        {
            // doc.legalAuthenticator and its assignedEntity must exist. The answer is false only
            // when the id collection is empty.
            Guard.IsNullOrEmpty(clinicalDocument, "Clinical Document is null");
            ClinicalDocument doc = GetClinicalDocument(clinicalDocument);
            if (doc.legalAuthenticator.assignedEntity.idCollection.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// A document counts as signed only with at least one authenticator id and signature code
        /// S, which is what BuildLegalAuthenticator writes. Any other code, in any case, gives
        /// false.
        /// </summary>
        public static Boolean IsDocumentSigned(String clinicalDocument)
        {
            Guard.IsNullOrEmpty(clinicalDocument, "Clinical Document is null");
            ClinicalDocument doc = GetClinicalDocument(clinicalDocument);
            if (doc.legalAuthenticator.assignedEntity.idCollection.Count == 0 || doc.legalAuthenticator.signatureCode.code != "S")
                return false;
            return true;
        }

        /// <summary>
        /// Stamps the current local time in DATE_TIME_FORMAT and signature code S, so
        /// IsDocumentSigned accepts the result once it is serialized. The assigned entity is the
        /// current user, through BuildAssignedEntity(context).
        /// </summary>
        public static LegalAuthenticator BuildLegalAuthenticator(DMContext context)
        {
            LegalAuthenticator legalAuthenticator = new LegalAuthenticator();
            legalAuthenticator.time = new ITS.TS();
            legalAuthenticator.time.value = DateTime.Now.ToString(DATE_TIME_FORMAT);
            legalAuthenticator.signatureCode = new ITS.CS();
            legalAuthenticator.signatureCode.code = "S";
            legalAuthenticator.assignedEntity = BuildAssignedEntity(context);
            return legalAuthenticator;
        }

        /// <summary>
        /// Overload used for the legal authenticator. It carries only a clone of context.UserID,
        /// with no person and no certificate ids.
        /// </summary>
        public static CDA.AssignedEntity BuildAssignedEntity(DMContext context)
        {
            CDA.AssignedEntity assignedEntity = new CDA.AssignedEntity();
            assignedEntity.idCollection.Add(XmlClone(context.UserID));
            return assignedEntity;
        }

        /// <summary>
        /// The Get* accessors that take a Requirement share one pattern. Each reads a fixed path,
        /// and if dereferencing throws, it calls EnsureRequirement with that path: a mandatory
        /// requirement raises ClinicalDocumentNotValidException and any other returns null. A path
        /// that resolves to a null final value returns null without that check, whatever the
        /// requirement. Here only a null document can throw.
        /// </summary>
        public static ITS.CE GetCode(Requirement requirement, ClinicalDocument document)
        {
            try
            {
                return document.code;
            }
            catch
            {
                EnsureRequirement(requirement, "document.code");
                return null;
            }
        }
        
        public static ITS.CE GetConfidentialityCode(Requirement requirement, ClinicalDocument document)
        {
            try
            {
                return document.confidentialityCode;
            }
            catch
            {
                EnsureRequirement(requirement, "document.confidentialityCode");
                return null;
            }
        }

        public static ITS.CE GetPracticeSettingCode(Requirement requirement, ClinicalDocument document)
        {
            try
            {
                // Throws into the catch as soon as any step of the chain is null.
                return document.componentOf.encompassingEncounter.location.healthCareFacility.code;
            }
            catch
            {
                EnsureRequirement(requirement, "document.componentOf.encompassingEncounter.location.healthCareFacility.code");
                return null;
            }
        }

        public static ITS.CE GetHealthCareFacilityCode(Requirement requirement, ClinicalDocument document)
        {
            try
            {
                // This is the facility type code set by BuildServiceProviderOrganization. It
                // exists only when the provider organization had a contained part.
                return document.componentOf.encompassingEncounter.location.healthCareFacility.serviceProviderOrganization.playedOrganizationPartOf.code;
            }
            catch
            {
                EnsureRequirement(requirement, "document.componentOf.encompassingEncounter.location.healthCareFacility.serviceProviderOrganization.playedOrganizationPartOf.code");
                return null;
            }
        }

        public static ITS.IVL_TS GetEncompassingEncounterTime(Requirement requirement, ClinicalDocument document)
        {
            try
            {
                // The encounter time cloned into the document by BuildEncompassingEncounter.
                return document.componentOf.encompassingEncounter.effectiveTime;
            }
            catch
            {
                EnsureRequirement(requirement, "document.componentOf.encompassingEncounter.effectiveTime");
                return null;
            }
        }

        /// <summary>
        /// Returns the first encounter id itself, not a copy, or null when there is none.
        /// </summary>
        public static ITS.II GetEncounterId(DMContext context)
        {
            ADT.Encounter encounter = context.Encounter;
            if (encounter == null || encounter.id == null || encounter.id.Count == 0)
            {
                return null;
            }
            return encounter.id[0];
        }

        /// <summary>
        /// Returns the encounter's own interval instance, or null when there is no encounter or no
        /// time.
        /// </summary>
        public static ITS.IVL_TS GetServiceTime(DMContext context)
        {
            ADT.Encounter encounter = context.Encounter;
            if (encounter == null || encounter.effectiveTime == null)
            {
                return null;
            }
            return encounter.effectiveTime;
        }

        /// <summary>
        /// Uses the encounter's first confidentiality code, converted by BuildCV. With no encounter
        /// or no codes it returns a fixed N code, so a built document always carries one.
        /// </summary>
        public static ITS.CV GetConfidentialityCode(DMContext context)
        {
            ADT.Encounter encounter = context.Encounter;
            if (encounter == null || encounter.confidentialityCode == null || encounter.confidentialityCode.Count == 0)
            {
                return new ITS.CV("N", "2.16.840.1.113883.5.25", null, null, null, null);
            }
            return BuildCV(encounter.confidentialityCode[0]);
        }

        /// <summary>
        /// Falls back to a fixed HOSP code labelled Hospital when the context has no facility type
        /// code.
        /// </summary>
        public static ITS.CV GetHealthCareFacilityTypeCode(DMContext context)
        {
            if (context.HealthCareFacilityTypeCode == null)
            {
                return new ITS.CV("HOSP", "2.16.840.1.113883.5.111",  "ServiceDeliveryLocationRoleType", null, "Hospital", null);
            }
            return BuildCV(context.HealthCareFacilityTypeCode);
        }

        /// <summary>
        /// An empty id list throws an index exception, which is handled like a null step.
        /// </summary>
        public static ITS.II GetEncompassingEncounterFirstId(Requirement requirement, ClinicalDocument document)
        {
            try
            {
                return document.componentOf.encompassingEncounter.idCollection[0];
            }
            catch
            {
                EnsureRequirement(requirement, "document.componentOf.encompassingEncounter.idCollection[0]");
                return null;
            }
        }

        public static ITS.II GetPatientId(Requirement requirement, ClinicalDocument document)
        {
            try
            {
                // Reads the first id of the first record target's patient role, which
                // BuildRecordTarget fills from the ADT patient's ids.
                return document.recordTargetCollection[0].patient.idCollection[0];
            }
            catch
            {
                EnsureRequirement(requirement, "document.recordTargetCollection[0].patient.idCollection[0]");
                return null;
            }
        }

        public static ITS.II GetAuthorId(Requirement requirement, ClinicalDocument document)
        {
            try
            {
                // Reads the first author id, which BuildAuthor fills with the cloned
                // context.UserID.
                return document.authorCollection[0].assignedAuthor.idCollection[0];
            }
            catch
            {
                EnsureRequirement(requirement, "document.authorCollection[0].assignedAuthor.idCollection[0]");
                return null;
            }
        }

        public static ITS.II GetAuthorInsitutionId(Requirement requirement, ClinicalDocument document)
        {
            try
            {
                // Reads the represented organization id that BuildAuthor sets, either the
                // context's organization id or the fixed fallback.
                return document.authorCollection[0].assignedAuthor.representedOrganization.idCollection[0];
            }
            catch
            {
                EnsureRequirement(requirement, "document.authorCollection[0].assignedAuthor.representedOrganization.idCollection[0]");
                return null;
            }
        }

        /// <summary>
        /// Context-side counterpart of GetAuthorInsitutionId. It returns context.OrganizationId as
        /// it is, without the fallback that BuildAuthor applies.
        /// </summary>
        public static ITS.II GetAuthorInstitutionId(DMContext context)
        {
            return context.OrganizationId;
        }

        private static void EnsureRequirement(Requirement requirement, String message)
        {
            // Only Requirement.M raises. Every other requirement value lets the caller return
            // null.
            if (requirement == Requirement.M)
            {
                throw new ClinicalDocumentNotValidException(message);
            }
        }

        /// <summary>
        /// Normalizes an interval in place. A bare value with no items becomes a single
        /// UN_LIMIT_LOW bound holding that value, and a missing DateEnd is set from DateStart. For
        /// example, a value with empty items and no end ends up with one low bound and an end equal
        /// to DateStart. ivlTS must be non-null.
        /// </summary>
        public static void EnsureConsistency(ref ITS.IVL_TS ivlTS)
        {
            if (!string.IsNullOrEmpty(ivlTS.value))
            {
                if (ivlTS.items == null || ivlTS.items.Length == 0)
                {
                    ITS.IVXB_TS newValue = new ITS.IVXB_TS { value = ivlTS.value };
                    ivlTS.items = new[] { newValue };
                    ivlTS.ItemsElementName = new[] { ItemsChoiceType2.UN_LIMIT_LOW };
                }
            }
            // This check runs even when value is empty, so an interval that already has items but
            // no end also gets its end from DateStart.
            if (!ivlTS.DateEnd.HasValue)
            {
                ivlTS.DateEnd = ivlTS.DateStart;
            }
        }
    }
}
