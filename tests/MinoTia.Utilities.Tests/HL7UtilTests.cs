/*
 * Tests HL7Util: building a CDA clinical document from a DMContext, listing and walking the
 * context paths the builder needs, drawing set ids from mapped ID Manager counters, and checking a
 * legal authenticator and a signature on serialized XML. It also covers reading registry metadata
 * from a document or a context, and the helpers that build, copy, serialize and convert HL7 values
 * and intervals. Most tests start from Program.ReferralContext or from FullContext, which adds
 * more encounter data and EIS traits. Built documents are navigated by section code through
 * Section. Tests that touch Trace listeners or ID Manager counters rely on the assembly running
 * tests one at a time and on counter names unique to each test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using IDManager.Proxy;
using MCC.Common;
using MinoTia.DocumentManagement;
using MinoTia.HL7.ITS;
using MinoTia.HL7.ITS.ADT;
using MinoTia.HL7.ITS.Extension.EIS;
using MinoTia.Types;
using MinoTia.Utilities;
using Referral;
using Xunit;
using CDA = MinoTia.HL7.CDA;
using CMET = MinoTia.HL7.CMET;
using RIM = MinoTia.HL7.RIM;

namespace MinoTia.Utilities.Tests
{
    public class HL7UtilTests
    {
        // the example's referral encounter, with a referring doctor, a consultant, the responsible
        // organization (a ward of a hospital) and a billing account
        internal static DMContext FullContext(string accountCode = "CA")
        {
            DMContext context = Program.ReferralContext();
            Encounter encounter = context.Encounter;
            // The referral time has only a start bound.
            encounter.referrer.time = new IVL_TS { DateStart = new DateTime(2026, 11, 30) };
            // The referrer's assigned entity carries the same id as the person it wraps.
            encounter.referrer.assignedEntity = new MinoTia.HL7.ITS.ADT.AssignedEntity
            {
                id = new List<II> { new II("1.2.40.0.34.99.7", "dr.matei") },
                item = Program.Person("1.2.40.0.34.99.7", "dr.matei", "Ion", "Matei")
            };
            // The consultant appears third among the encounter participants in the built document,
            // after the attender and the referrer.
            var consultant = new AssignedPerson
            {
                id = new List<II> { new II("1.2.40.0.34.99.8", "dr.radu") },
                Item = Program.Person("1.2.40.0.34.99.8", "dr.radu", "Elena", "Radu")
            };
            encounter.consultant = new List<Consultant> { new Consultant { assignedPerson = consultant } };
            var ward = new CMET.Organization { id = new List<II> { new II("1.2.40.0.34.99.9", "CARD") }, name = new List<ON> { new ON { text = "Cardiology" } } };
            // The ward is contained in the hospital through organizationContains. The built
            // document is expected to show the ward as the service provider and the hospital as
            // its wholeOrganization.
            var hospital = new CMET.Organization
            {
                id = new List<II> { new II("1.2.40.0.34.99.9", "HOSP-1") },
                name = new List<ON> { new ON { text = "County Hospital" } },
                organizationContains = new List<CMET.OrganizationContains> { new CMET.OrganizationContains { partOrganization = ward } }
            };
            encounter.responsibleParty = new List<ResponsibleParty>
            {
                new ResponsibleParty { statusCode = new CS { code = "active" }, assignedOrganization = new AssignedOrganization { Item = hospital } }
            };
            var account = new Account
            {
                id = new List<II> { new II("1.2.40.0.34.99.11", "A-1") },
                code = accountCode == null ? null : HL7Util.BuildCE(accountCode, "2.16.840.1.113883.5.4"),
                name = new ST("National Health Insurance")
            };
            var contract = new Contract { id = new II("1.2.40.0.34.99.10", "C-1"), name = new ST("Health plan") };
            encounter.reference = new List<Reference> { new Reference { contract = contract, account = account } };
            var certificate = new R_HealthCareProvider { CertificateText = new ST("PARAFA-123") };
            // A "PROV" trait whose certificate text becomes the attender's second id, after the
            // user id.
            context.Attender.TraitList.Add(new IdentifierValuePair { TraitIdentifier = "PROV", TraitValue = certificate });
            // These "UID" traits add a second id to the hospital and to the ward.
            context.HealthcareFacility.TraitList.Add(new IdentifierValuePair { TraitIdentifier = "UID", TraitValue = new II("1.2.40.0.34.99.12", "H-UID") });
            context.PracticeSetting.TraitList.Add(new IdentifierValuePair { TraitIdentifier = "UID", TraitValue = new II("1.2.40.0.34.99.12", "W-UID") });
            return context;
        }

        private static CDA.Section Section(CDA.ClinicalDocument document, string code)
        {
            // Finds a top-level body section by its code. The null-conditional operator gives null
            // when no section has that code.
            return document.component.structuredBody.componentCollection.Find(c => c.section.code.code == code)?.section;
        }

        [Fact]
        public void BuildClinicalDocumentCarriesTheEncounter()
        {
            CDA.ClinicalDocument document = HL7Util.BuildClinicalDocument(FullContext());

            CDA.PatientRole patient = document.recordTargetCollection[0].patient;
            Assert.Equal("P-4711", patient.idCollection[0].extension);
            Assert.Equal("Maria Popescu", HL7Util.GetENText(patient.patientPatient.nameCollection[0]));
            Assert.Equal("F", patient.patientPatient.administrativeGenderCode.code);
            Assert.Equal("19700214", patient.patientPatient.birthTime.value);
            Assert.Equal("Str. Lunga 12, Brasov", patient.addrCollection[0].text);
            Assert.Equal("tel:+40-268-123456", patient.telecomCollection[0].value);
            Assert.Equal("dr.ionescu", document.authorCollection[0].assignedAuthor.idCollection[0].extension);
            Assert.Equal("CLINIC-1", document.custodian.assignedCustodian.representedCustodianOrganization.idCollection[0].extension);

            CDA.EncompassingEncounter encounter = document.componentOf.encompassingEncounter;
            Assert.Equal("E-2026-17", encounter.idCollection[0].extension);
            Assert.Equal("AMB", encounter.code.code);
            Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), encounter.effectiveTime.DateStart);
            // Participant order in the built encounter: attender, referrer, consultant.
            Assert.Equal(new[] { "ATND", "REF", "CONS" }, encounter.encounterParticipantCollection.ConvertAll(p => p.typeCode));
            // The attender's ids: the user's id first, then the certificate text from the "PROV"
            // trait.
            Assert.Equal(new[] { "dr.ionescu", "PARAFA-123" }, encounter.encounterParticipantCollection[0].assignedEntity.idCollection.ConvertAll(i => i.extension));
            Assert.Equal("Elena Radu", HL7Util.GetENText(encounter.encounterParticipantCollection[2].assignedEntity.assignedPerson.nameCollection[0]));
            CDA.HealthCareFacility facility = encounter.location.healthCareFacility;
            Assert.Equal("CARD-AMB", facility.idCollection[0].extension);
            Assert.Equal("Cardiology outpatient clinic", facility.location.name.text);
            // The ward's own id comes first, followed by its "UID" trait.
            Assert.Equal(new[] { "CARD", "W-UID" }, facility.serviceProviderOrganization.idCollection.ConvertAll(i => i.extension));
            RIM.Organization hospital = facility.serviceProviderOrganization.playedOrganizationPartOf.wholeOrganization;
            Assert.Equal(new[] { "HOSP-1", "H-UID" }, hospital.idCollection.ConvertAll(i => i.extension));
            Assert.Equal("County Hospital", hospital.nameCollection[0].text);

            Assert.Equal("REF", document.participantCollection[0].typeCode);
            Assert.Equal("dr.ionescu", document.participantCollection[0].associatedEntity.idCollection[0].extension);
            CDA.Section referral = Section(document, "42349-1");
            Assert.Equal("Reason for referral", referral.title.text);
            Assert.Equal("Chest pain on exertion; please assess for angina.", referral.text.listCollection[0].itemCollection[0].paragraphCollection[0].Value);
            Assert.Equal("R-0815", referral.id.extension);
            // This is the section the payment-source theory reads.
            Assert.NotNull(Section(document, "48768-6"));

            DMContext noPlace = FullContext();
            // With no place on the service delivery location, the builder is still expected to
            // keep the facility's id. It produces a location with a null name rather than failing.
            noPlace.Encounter.location[0].serviceDeliveryLocation.location = null;
            facility = HL7Util.BuildClinicalDocument(noPlace).componentOf.encompassingEncounter.location.healthCareFacility;
            Assert.Equal("CARD-AMB", facility.idCollection[0].extension);
            Assert.Null(facility.location.name);
        }

        /// <summary>
        /// Each row maps an account code to the payer's role code. CA also names the account as the
        /// paying organization, while PA and GA name no organization, and a missing code falls back
        /// to GUAR.
        /// </summary>
        [Theory]
        [InlineData("CA", "PAYOR", "National Health Insurance")]
        [InlineData("PA", "PAT", null)]
        [InlineData("GA", "GUAR", null)]
        [InlineData(null, "GUAR", null)]
        public void PaymentSourceNamesThePayerByAccountKind(string accountCode, string roleCode, string payorName)
        {
            CDA.ClinicalDocument document = HL7Util.BuildClinicalDocument(FullContext(accountCode));

            CDA.Act act = Section(document, "48768-6").entryCollection[0].act;
            Assert.Equal(roleCode, act.performerCollection[0].assignedEntity.code.code);
            // The null-conditional read lets a missing representedOrganization match an expected
            // null name.
            Assert.Equal(payorName, act.performerCollection[0].assignedEntity.representedOrganization?.nameCollection[0].text);
            Assert.Equal("Maria Popescu", HL7Util.GetENText(act.participantCollection[0].participantRole.playingEntity.nameCollection[0]));
            Assert.Equal("Health plan", act.entryRelationshipCollection[0].act.text.text);
            // When the referral section is present, the payment section is the second body
            // section.
            Assert.Same(Section(document, "48768-6"), document.component.structuredBody.componentCollection[1].section);
        }

        [Fact]
        public void ReferralSectionNeedsBothReferringNumberAndSeries()
        {
            DMContext context = FullContext();
            // Removing only the referring series is enough to drop the referral section, so the
            // payment section moves to first place.
            context.Encounter.referrer.referringSeries = null;

            CDA.ClinicalDocument document = HL7Util.BuildClinicalDocument(context);

            Assert.Null(Section(document, "42349-1"));
            Assert.Same(Section(document, "48768-6"), document.component.structuredBody.componentCollection[0].section);
        }

        [Fact]
        public void AddressAndPhonesComeFromRecordTargetTraitsBeforeThePatient()
        {
            DMContext context = FullContext();
            // Replaces the record target with one that holds only these traits. The expected
            // address and phone then come from these traits, not from the patient.
            context.RecordTarget = new EISEntity();
            context.RecordTarget.TraitList.Add(new IdentifierValuePair { TraitIdentifier = "HOME_ADDRESS", TraitValue = new AD { text = "Bd. Eroilor 3, Cluj" } });
            context.RecordTarget.TraitList.Add(new IdentifierValuePair { TraitIdentifier = "CONTACT_MOBILE", TraitValue = new TEL { value = "tel:+40-722-000111" } });
            // A CONTACT_ trait that holds a string instead of a TEL is expected to be left out of
            // the telecom list.
            context.RecordTarget.TraitList.Add(new IdentifierValuePair { TraitIdentifier = "CONTACT_NOTE", TraitValue = "not a phone" });

            CDA.PatientRole patient = HL7Util.BuildClinicalDocument(context).recordTargetCollection[0].patient;

            // Only the trait's address is expected; the patient's own address is not added
            // alongside it.
            Assert.Equal(new[] { "Bd. Eroilor 3, Cluj" }, patient.addrCollection.ConvertAll(a => a.text));
            Assert.Equal(new[] { "tel:+40-722-000111" }, patient.telecomCollection.ConvertAll(t => t.value));
        }

        [Fact]
        public void CanBuildClinicalDocumentListsMissingFields()
        {
            DMContext context = Program.ReferralContext();
            // The unmodified referral context holds every path the builder checks, so the list of
            // missing fields is empty.
            Assert.Empty(HL7Util.CanBuildClinicalDocument(context));

            context.Encounter.attender = null;
            // There is one entry per missing path: the collection itself, then three paths under
            // its first item, each reported at its first broken link. So the same link can be
            // listed more than once.
            Assert.Equal(new[] { "Encounter.attender", "Encounter.attender[0]", "Encounter.attender[0]", "Encounter.attender[0]" },
                         HL7Util.CanBuildClinicalDocument(context));
        }

        [Fact]
        public void CheckExistStopsAtTheFirstBrokenLink()
        {
            DMContext context = Program.ReferralContext();

            // Null means every link of the path exists. An index such as [0] reads an item of a
            // list.
            Assert.Null(HL7Util.CheckExist(context, "Encounter.attender[0].assignedPerson.Item"));
            Assert.Equal("Encounter.consultant", HL7Util.CheckExist(context, "Encounter.consultant"));
            // An index past the list's end is reported with that index, because the referral
            // context's attender list has no second item.
            Assert.Equal("Encounter.attender[1]", HL7Util.CheckExist(context, "Encounter.attender[1].time"));
            // The walk stops at the first null property, and the later segments are not reported.
            Assert.Equal("Encounter.admission", HL7Util.CheckExist(context, "Encounter.admission.time"));
        }

        [Fact]
        public void BuildSetIdTakesSuccessiveIdsFromTheMappedCounter()
        {
            // The counter starts at 7, so successive BuildSetId calls get 7 and then 8.
            IDManagerClient.DefineCounter("SETID-TEST", 7);
            DMContext context = Program.ReferralContext();
            // Counters are mapped by the document's type code. That code is set after building,
            // because BuildSetId reads it from document.code.
            context.IdMapping[Program.REFERRAL_NOTE] = new ArrayList { "SETID-TEST" };
            CDA.ClinicalDocument document = HL7Util.BuildClinicalDocument(context);
            document.code = HL7Util.BuildCE(Program.REFERRAL_NOTE, HL7Util.LOINC_CODE_SYSTEM);

            Assert.Equal("7", HL7Util.BuildSetId(context, document).extension);
            II second = HL7Util.BuildSetId(context, document);
            // The root stays the same from call to call; only the extension advances.
            Assert.Equal("1.2.40.0.34.99", second.root);
            Assert.Equal("8", second.extension);
        }

        [Fact]
        public void BuildSetIdNamesAnUnmappedCodeOrAnUnknownCounter()
        {
            DMContext context = Program.ReferralContext();
            // The document's code has no entry in IdMapping, so the call fails before any counter
            // is read.
            var document = new CDA.ClinicalDocument { code = HL7Util.BuildCE("11488-4", HL7Util.LOINC_CODE_SYSTEM) };
            Assert.Equal("No ID Manager counter is mapped to the document's type code.",
                         Assert.Throws<Exception>(() => HL7Util.BuildSetId(context, document)).Message);

            // A mapped counter that the ID Manager never defined gives a different message, which
            // comes from the client's fault for an unknown counter.
            context.IdMapping["11488-4"] = new ArrayList { "NEVER-DEFINED" };
            Assert.Equal("The ID Manager does not know the counter mapped to the document's type code.",
                         Assert.Throws<Exception>(() => HL7Util.BuildSetId(context, document)).Message);
        }

        [Fact]
        public void SignedDocumentAnswersForItsLegalAuthenticator()
        {
            DMContext context = Program.ReferralContext();
            CDA.ClinicalDocument document = HL7Util.BuildClinicalDocument(context);
            // The authenticator and signature checks take the serialized XML string, not the
            // document object.
            string unsigned = HL7Util.SerializeString(document);
            Assert.False(HL7Util.HasLegalAuthenticator(unsigned));
            Assert.False(HL7Util.IsDocumentSigned(unsigned));

            // Adding the legal authenticator built from the context is the only change before both
            // checks turn true.
            document.legalAuthenticator = HL7Util.BuildLegalAuthenticator(context);
            string signed = HL7Util.SerializeString(document);
            // Load registers this document text, and a second Load of the same text throws until
            // Release is called. The finally block releases even when an assertion fails, which
            // lets the Load and Release pair after it succeed.
            HL7Util.Load(signed);
            try
            {
                Assert.True(HL7Util.HasLegalAuthenticator(signed));
                Assert.True(HL7Util.IsDocumentSigned(signed));
                string root, extension;
                HL7Util.GetLegalAuthenticatorID(signed, out root, out extension);
                // The authenticator's extension equals the author id seen in the other tests.
                Assert.Equal("1.2.40.0.34.99.3", root);
                Assert.Equal("dr.ionescu", extension);
                Assert.Equal("Document already loaded.", Assert.Throws<Exception>(() => HL7Util.Load(signed)).Message);
            }
            finally
            {
                HL7Util.Release(signed);
            }
            HL7Util.Load(signed);
            HL7Util.Release(signed);
            // XML whose root element is not a clinical document makes DeserializeString throw.
            Assert.Throws<Exception>(() => HL7Util.DeserializeString<CDA.ClinicalDocument>("<Encounter />"));
        }

        [Fact]
        public void RegistryMetadataIsReadFromTheDocumentAndTheContext()
        {
            DMContext context = FullContext();
            CDA.ClinicalDocument document = HL7Util.BuildClinicalDocument(context);
            document.code = HL7Util.BuildCE(Program.REFERRAL_NOTE, HL7Util.LOINC_CODE_SYSTEM);

            // Each getter takes a Requirement. With M a missing value throws
            // ClinicalDocumentNotValidException, and with O it returns null, as
            // MissingMetadataThrowsOnlyWhenMandatory shows.
            Assert.Equal(Program.REFERRAL_NOTE, HL7Util.GetCode(Requirement.M, document).code);
            Assert.Equal("N", HL7Util.GetConfidentialityCode(Requirement.M, document).code);
            Assert.Equal("CARD", HL7Util.GetPracticeSettingCode(Requirement.M, document).code);
            Assert.Equal("HOSP", HL7Util.GetHealthCareFacilityCode(Requirement.M, document).code);
            Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), HL7Util.GetEncompassingEncounterTime(Requirement.M, document).DateStart);
            Assert.Equal("E-2026-17", HL7Util.GetEncompassingEncounterFirstId(Requirement.M, document).extension);
            Assert.Equal("P-4711", HL7Util.GetPatientId(Requirement.M, document).extension);
            Assert.Equal("dr.ionescu", HL7Util.GetAuthorId(Requirement.M, document).extension);
            Assert.Equal("CLINIC-1", HL7Util.GetAuthorInsitutionId(Requirement.M, document).extension);

            // These overloads read the DMContext instead of the built document.
            Assert.Equal("E-2026-17", HL7Util.GetEncounterId(context).extension);
            // The encounter's effective time object itself is returned, not a copy.
            Assert.Same(context.Encounter.effectiveTime, HL7Util.GetServiceTime(context));
            Assert.Equal("HOSP", HL7Util.GetHealthCareFacilityTypeCode(context).code);
            Assert.Same(context.OrganizationId, HL7Util.GetAuthorInstitutionId(context));
            context.Encounter.confidentialityCode = new List<CE> { HL7Util.BuildCE("R", "2.16.840.1.113883.5.25") };
            // Once the encounter has a confidentiality code, that code replaces the "N" default.
            Assert.Equal("R", HL7Util.GetConfidentialityCode(context).code);
        }

        [Fact]
        public void MissingMetadataThrowsOnlyWhenMandatory()
        {
            var empty = new CDA.ClinicalDocument();
            // The exception message is the path of the missing value inside the document.
            Assert.Equal("document.recordTargetCollection[0].patient.idCollection[0]",
                         Assert.Throws<ClinicalDocumentNotValidException>(() => HL7Util.GetPatientId(Requirement.M, empty)).Message);
            Assert.Null(HL7Util.GetPatientId(Requirement.O, empty));

            // A context with no encounter gives null for the id and the service time, but still
            // returns the "N" and "HOSP" defaults.
            var noEncounter = new DMContext();
            Assert.Null(HL7Util.GetEncounterId(noEncounter));
            Assert.Null(HL7Util.GetServiceTime(noEncounter));
            Assert.Equal("N", HL7Util.GetConfidentialityCode(noEncounter).code);
            Assert.Equal("HOSP", HL7Util.GetHealthCareFacilityTypeCode(noEncounter).code);
        }

        [Fact]
        public void ValueHelpersBuildAndCopyHL7Values()
        {
            Assert.Equal("ext", HL7Util.BuildID("1.2", "ext").extension);
            // The extension is a newly generated GUID string.
            Assert.True(Guid.TryParse(HL7Util.BuildIIGuid("1.2").extension, out _));
            Assert.Equal("1.2", HL7Util.XmlClone(new II("1.2", null)).extension);
            // A null list gives a null collection.
            Assert.Null(HL7Util.BuildCollection<PN>(null));
            var name = new PN { givenName = "Maria", familyName = "Popescu" };
            Collection<PN> names = HL7Util.BuildCollection(new List<PN> { name });
            // The items are copied into the collection, not shared with the list.
            Assert.NotSame(name, names[0]);
            Assert.Equal("Maria Popescu", HL7Util.GetENText(names[0]));
            // A name with no parts gives an empty string, not null.
            Assert.Equal("", HL7Util.GetENText(new EN()));

            Assert.Equal("M", HL7Util.BuildCD("M", "2.16.840.1.113883.5.1").code);
            CV cv = HL7Util.BuildCV(new CE("M", "2.16.840.1.113883.5.1", "AdministrativeGender", null, "Male", new ED { text = "male" }, null, null));
            // The CV keeps the CE's code, code system name, display name and original text.
            Assert.Equal(new[] { "M", "AdministrativeGender", "Male", "male" }, new[] { cv.code, cv.codeSystemName, cv.displayName, cv.originalText.text });
            Assert.Null(HL7Util.BuildCV(null));
            Assert.Equal("2.16.840.1.113883.5.1", HL7Util.BuildCV("M", "2.16.840.1.113883.5.1").codeSystem);

            var time = new DateTime(2026, 12, 10, 15, 40, 47, 120);
            // A round trip through GetHL7Data and GetTSValue keeps the time down to the
            // millisecond.
            Assert.Equal(time, HL7Util.GetTSValue(new TS { value = HL7Util.GetHL7Data(time) }));
            // A date-only value parses to midnight of that day.
            Assert.Equal(new DateTime(2026, 12, 10), HL7Util.GetTSValue(new TS { value = "20261210" }));
            Assert.Null(HL7Util.GetTSValue(null));

            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            // LogXmlWrite writes the label, then " : ", then the value's XML to Trace.
            HL7Util.LogXmlWrite("the encounter id", new II("1.2", "E-1"));
            Trace.Listeners.Remove(listener);
            Assert.Contains("the encounter id : ", writer.ToString());
            Assert.Contains("extension=\"E-1\"", writer.ToString());
        }

        [Fact]
        public void DerivedTypesComeBackFromXml()
        {
            // The fields hold derived types, and the round trip must bring back the same derived
            // types.
            var act = new CDA.Act { code = HL7Util.BuildCV("C", "2.16.840.1.113883.5.25"), statusCode = new CS { code = "completed" } };
            var interval = new IVL_TS { DateStart = new DateTime(2026, 12, 1), DateEnd = new DateTime(2026, 12, 4) };
            // A TS collection whose second item is an IVL_TS; the interval type and its end bound
            // must survive XmlClone.
            var administration = new CDA.SubstanceAdministration { effectiveTimeCollection = new Collection<TS> { new TS { value = "20261201" }, interval } };

            CDA.Act actBack = HL7Util.DeserializeString<CDA.Act>(HL7Util.SerializeString(act));
            CDA.SubstanceAdministration administrationBack = HL7Util.XmlClone(administration);

            Assert.IsType<CV>(actBack.code);
            Assert.IsType<CS>(actBack.statusCode);
            Assert.Equal(new DateTime(2026, 12, 4), Assert.IsType<IVL_TS>(administrationBack.effectiveTimeCollection[1]).DateEnd);
            Assert.Equal("20261201", administrationBack.effectiveTimeCollection[0].value);
        }

        [Fact]
        public void EnsureConsistencyMovesAValueIntoTheLowBound()
        {
            // With only a value, both bounds are expected to be set to that time.
            var interval = new IVL_TS { value = "20261201093000" };
            HL7Util.EnsureConsistency(ref interval);
            Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), interval.DateStart);
            Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), interval.DateEnd);

            // An interval that already has both bounds keeps its end bound unchanged.
            var closed = new IVL_TS { DateStart = new DateTime(2026, 12, 1), DateEnd = new DateTime(2026, 12, 2) };
            HL7Util.EnsureConsistency(ref closed);
            Assert.Equal(new DateTime(2026, 12, 2), closed.DateEnd);

            // With neither a value nor bounds, both bounds stay null.
            var unbounded = new IVL_TS();
            HL7Util.EnsureConsistency(ref unbounded);
            Assert.Null(unbounded.DateStart);
            Assert.Null(unbounded.DateEnd);
        }
    }
}
