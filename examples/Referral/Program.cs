/*
 * Builds and prints one sample referral document. Main defines the ID Manager counter, gets a
 * filled DMContext from ReferralContext and writes to standard error each item
 * HL7Util.CanBuildClinicalDocument names as missing. It then builds the ClinicalDocument, sets its
 * code and set id, and writes the serialized XML to standard output. ReferralContext fills in the
 * encounter, ids and codes, and maps the document code to the counter name through IdMapping.
 * Person builds both the patient and the attender's person.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IDManager.Proxy;
using MinoTia.DocumentManagement;
using ClinicalDocument = MinoTia.HL7.CDA.ClinicalDocument;
using MinoTia.HL7.ITS;
using MinoTia.HL7.ITS.ADT;
using MinoTia.Utilities;
using CMET = MinoTia.HL7.CMET;

namespace Referral
{
    /// <summary>Builds the referral note of a made-up encounter, gives it a set id and prints its XML.</summary>
    public static class Program
    {
        /// <summary>
        /// The LOINC code given to the document, and also the IdMapping key, so both places use the
        /// same string.
        /// </summary>
        public const string REFERRAL_NOTE = "57133-1";
        /// <summary>
        /// Counter name, defined in Main and listed first in the IdMapping entry for REFERRAL_NOTE.
        /// </summary>
        public const string COUNTER = "REFERRAL";

        public static void Main()
        {
            // Must run before any id is requested from this counter, because IDManagerClient
            // throws a FaultException for a counter it doesn't hold. With 1000, the first
            // GetNextID call returns "1000" and leaves the counter at 1001.
            IDManagerClient.DefineCounter(COUNTER, 1000);
            DMContext context = ReferralContext();
            // Missing items are only reported; the document is built whatever this loop prints.
            foreach (string missing in HL7Util.CanBuildClinicalDocument(context))
            {
                Console.Error.WriteLine("missing: " + missing);
            }
            ClinicalDocument document = HL7Util.BuildClinicalDocument(context);
            // Set before BuildSetId, which gets the document; IDMContext.GetContext builds ID
            // Manager request values and reads document.code.code.
            document.code = HL7Util.BuildCE(REFERRAL_NOTE, HL7Util.LOINC_CODE_SYSTEM);
            document.setId = HL7Util.BuildSetId(context, document);
            Console.WriteLine(HL7Util.SerializeString(document));
        }

        /// <summary>
        /// Returns a new context on each call. Its identity records are EISEntity objects with
        /// empty trait lists, and its encounter carries the patient, attender, location and
        /// referrer.
        /// </summary>
        public static DMContext ReferralContext()
        {
            var context = new DMContext
            {
                DomainID = new II("1.2.40.0.34.99", null),
                PatientId = new II("1.2.40.0.34.99.1", "P-4711"),
                OrganizationId = new II("1.2.40.0.34.99.2", "CLINIC-1"),
                UserID = new II("1.2.40.0.34.99.3", "dr.ionescu"),
                CurrentUserGivenName = "Ana",
                CurrentUserFamilyName = "Ionescu",
                PracticeSettingCode = HL7Util.BuildCE("CARD", "2.16.840.1.113883.5.10588"),
                HealthCareFacilityTypeCode = HL7Util.BuildCE("HOSP", "2.16.840.1.113883.5.111"),
                HealthcareFacility = new EISEntity(),
                PracticeSetting = new EISEntity(),
                Attender = new EISEntity()
            };
            // The list's first item is the counter name for this document type; the key and the
            // counter share the constants above.
            context.IdMapping[REFERRAL_NOTE] = new ArrayList { COUNTER };

            CMET.Person patient = Person("1.2.40.0.34.99.1", "P-4711", "Maria", "Popescu");
            patient.administrativeGenderCode = HL7Util.BuildCE("F", "2.16.840.1.113883.5.1");
            patient.birthTime = new TS { value = "19700214" };
            // One start time is the low bound of both the attender's time and the encounter's
            // effectiveTime; each DateStart setter appends its own low IVXB_TS.
            var start = new DateTime(2026, 12, 1, 9, 30, 0);
            // The attender's id and the assigned person's id repeat UserID's root and extension.
            var attender = new Attender
            {
                id = new List<II> { new II("1.2.40.0.34.99.3", "dr.ionescu") },
                statusCode = new CS { code = "active" },
                time = new IVL_TS { DateStart = start },
                assignedPerson = new AssignedPerson
                {
                    id = new List<II> { new II("1.2.40.0.34.99.3", "dr.ionescu") },
                    Item = Person("1.2.40.0.34.99.3", "dr.ionescu", "Ana", "Ionescu")
                }
            };
            var clinic = new ServiceDeliveryLocation
            {
                id = new List<II> { new II("1.2.40.0.34.99.5", "CARD-AMB") },
                code = HL7Util.BuildCE("CARD", "2.16.840.1.113883.5.10588"),
                location = new LocationPlace { name = new TN { text = "Cardiology outpatient clinic" } }
            };
            context.Encounter = new Encounter
            {
                id = new List<II> { new II("1.2.40.0.34.99.4", "E-2026-17") },
                code = HL7Util.BuildCE("AMB", "2.16.840.1.113883.5.4"),
                effectiveTime = new IVL_TS { DateStart = start },
                subject = new Subject
                {
                    patient = new Patient
                    {
                        Item = patient,
                        addr = new List<AD> { new AD { text = "Str. Lunga 12, Brasov" } },
                        telecom = new List<TEL> { new TEL { value = "tel:+40-268-123456" } }
                    }
                },
                attender = new List<Attender> { attender },
                location = new List<Location> { new Location { statusCode = new CS { code = "active" }, serviceDeliveryLocation = clinic } },
                referrer = new Referrer
                {
                    observation = new Observation { text = "Chest pain on exertion; please assess for angina." },
                    referringNumber = new ST("1.2.40.0.34.99.6"),
                    referringSeries = new ST("R-0815")
                }
            };
            return context;
        }

        /// <summary>
        /// Builds a CMET.Person with one id and one name. Its parts come out given name first, then
        /// family name, in the order the PN setters add them.
        /// </summary>
        public static CMET.Person Person(string root, string extension, string givenName, string familyName)
        {
            return new CMET.Person
            {
                id = new List<II> { new II(root, extension) },
                name = new List<PN> { new PN { givenName = givenName, familyName = familyName } }
            };
        }
    }
}
