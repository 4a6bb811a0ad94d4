/*
 * Sets the dates in a ClinicalDocument to the current time and copies encounter participants
 * between collections. CloneDates first updates the header, author and encounter times. It then
 * finds chosen body sections by their code and code-system pair through GetSectionByCode and moves
 * each entry's times to now, keeping an entry's start-to-end length where it has one. Every step
 * sits in its own try block with an empty catch, so a missing part of the document skips only that
 * step. CloneParticipants separately copies one encounter participant of a given type from one
 * collection into another.
 */
using System;
using MinoTia.HL7.ITS;
using MinoTia.HL7.CDA;

namespace MinoTia.Utilities
{
    public static class CdaCloner
    {

        /// <summary>
        /// Each section key below is a two-item array, code at [0] and code system at [1];
        /// CloneDates passes them to GetSectionByCode in that order.
        /// </summary>
        private static string LOINC = HL7Util.LOINC_CODE_SYSTEM;
        private static string[] _billingSectionCode = { "48768-6", LOINC };
        private static string[] _diagnosis = { "11496-7", LOINC };
        private static string[] _medicationPrescription = { "29305-0", LOINC }; //get the effective time
        private static string[] _medicationAdministration = { "29303-5", LOINC }; // get the effective time
        private static string[] _laboratoryOrder = { "11502-2", LOINC }; // get the effetive times
        /// <summary>
        /// This display name tells a laboratory results section from a laboratory order section,
        /// because _laboratoryOrder and _laboratoryResultCode hold the same code pair.
        /// </summary>
        private static string _laboratoryResult = "Laboratory Results";
        private static string[] _laboratoryResultCode = { "11502-2", LOINC }; // get effective times
        private static string[] _procedures = { "29554-3", LOINC }; // get effective times
        private static string[] _physicalExam = { "11384-5", LOINC };
        private static string[] _clinicalHitory = { "10153-2", LOINC };
        private static string[] _vitalSigns = { "8716-3", LOINC };
        private static string[] _radiology = { "18726-0", LOINC }; //get effective times
        private static string[] _nhp = { "HM3PNS", LOINC };
        private static string[] _reasonForVist = { "29299-6", LOINC };
        private static string[] _reasonForReferral = { "42349-1", LOINC };
        private static string[] _sickLeave = { "70000-3", LOINC };
        private static string[] _imunization = { "11369-6", LOINC };
        private static string[] _vitalSignChild = { "8716-3", LOINC };
        private static string[] _familyHistory = { "10157-2", LOINC };
        private static string[] _alergii = { "10155-0", LOINC };
        private static string[] _prenatalVisit = { "70000-2", LOINC };
        private static string[] _risk = { "11450-4", LOINC };
        private static string[] _complaints = { "10154-3", LOINC };
        private static string[] _estimatedDelivery = { "70000-1", LOINC };
        private static string[] _reviewOfSystems = { "10187-3", LOINC };
        private static string[] _powderMilk = { "iw-pwdmilk", LOINC };

        /// <summary>
        /// Returns the section of the first body component whose code and code system both match,
        /// or null. The inner catch treats a component with no section or code as a non-match, so
        /// the search goes on. The outer catch returns null when the document has no component,
        /// structured body or collection.
        /// </summary>
        static Section GetSectionByCode(ClinicalDocument cda, string code, string codeSystem)
        {
            try
            {
                Component3 component =
                    cda.component.structuredBody.componentCollection.Find(c3 =>
                    {
                        try
                        {
                            return c3.section.code.code == code && 
                                c3.section.code.codeSystem == codeSystem;
                        }
                        catch { return false; }
                    });

                if (component != null)
                    return component.section;

                else
                    return null;
            }
            catch { return null; }
        }
        
        /// <summary>
        /// Overwrites the dates of cda in place with DateTime.Now. Each assignment is tried
        /// separately, so a document without a componentOf still gets its effectiveTime and author
        /// time set. Only the first author and the first encounter participant are touched.
        /// </summary>
        public static void CloneDates(ref ClinicalDocument cda)
        {
            try
            {
                cda.effectiveTime.dateTimeValue = DateTime.Now;
            }
            catch
            {
            }
            try
            {
                cda.authorCollection[0].time.dateTimeValue = DateTime.Now;
            }
            catch
            {
            }
            try
            {
                cda.componentOf.encompassingEncounter.effectiveTime.DateEnd = DateTime.Now;
            }
            catch
            {
            }
            
            try
            {
                cda.componentOf.encompassingEncounter.effectiveTime.DateStart = DateTime.Now;
            }
            catch
            {
            }
            try
            {
                cda.componentOf.encompassingEncounter.encounterParticipantCollection[0].time.DateStart = DateTime.Now;
            }
            catch
            {
            }
            try
            {
                cda.componentOf.encompassingEncounter.encounterParticipantCollection[0].time.DateEnd = DateTime.Now;
            }
            catch
            {
            }
            try
            {
                cda.componentOf.encompassingEncounter.encounterParticipantCollection[0].time.dateTimeValue = DateTime.Now;
            }
            catch
            {
            }

            // Each lookup below reuses this variable and assigns it before use.
            Section section;
            try
            {
                section = GetSectionByCode(cda, _medicationPrescription[0], _medicationPrescription[1]);
                if (section != null)
                {
                    // The try wraps the whole loop, so an entry without a substanceAdministration
                    // throws and ends the loop for the rest of this section.
                    foreach (Entry entry in section.entryCollection)
                    {
                        // Only the first interval-typed effective time of each entry is changed;
                        // other kinds of time in the collection are left as they were.
                        IVL_TS ivlts = entry.substanceAdministration.effectiveTimeCollection.Find(sx => sx is IVL_TS) as IVL_TS;

                        if (ivlts != null)
                        {
                            // This keeps the length of the original interval so the new interval
                            // has the same span. For example, 08:00 to 20:00 gives 12 hours, so
                            // the new end is now plus 12 hours. If either end has no value, .Value
                            // throws, the catch leaves zero, and both ends become the current
                            // time.
                            TimeSpan timeSpan = TimeSpan.Zero;
                            try
                            {
                                timeSpan = ivlts.DateEnd.Value.Subtract(ivlts.DateStart.Value);
                            }
                            catch
                            {
                            }

                            ivlts.DateStart = DateTime.Now;
                            ivlts.DateEnd = DateTime.Now.Add(timeSpan);
                        }
                    }
                }
            }
            catch
            {
            }

            try
            {
                // This applies the same interval shift as the prescription section, here to the
                // administration section.
                section = GetSectionByCode(cda, _medicationAdministration[0], _medicationAdministration[1]);
                if (section != null)
                {
                    foreach (Entry entry in section.entryCollection)
                    {
                        IVL_TS ivlts = entry.substanceAdministration.effectiveTimeCollection.Find(sx => sx is IVL_TS) as IVL_TS;

                        if (ivlts != null)
                        {
                            TimeSpan timeSpan = TimeSpan.Zero;
                            try
                            {
                                timeSpan = ivlts.DateEnd.Value.Subtract(ivlts.DateStart.Value);
                            }
                            catch
                            {
                            }

                            ivlts.DateStart = DateTime.Now;
                            ivlts.DateEnd = DateTime.Now.Add(timeSpan);
                        }
                    }
                }
            }
            catch
            {
            }
            
            try
            {
                section = GetSectionByCode(cda, _laboratoryOrder[0], _laboratoryOrder[1]);
                // Laboratory orders and results share a code, so a match whose display name is the
                // results name is dropped here and handled by the next block.
                if (section != null && section.code.displayName == _laboratoryResult)
                    section = null;
                if (section != null)
                {
                    // Only two levels of nested sections are walked, and in each inner section
                    // only the first entry's procedure time is set. The inner try blocks let one
                    // malformed subsection be skipped without stopping the others.
                    foreach (Component5 comp5 in section.componentCollection)
                    {
                        try
                        {
                            foreach (Component5 compo5sec in comp5.section.componentCollection)
                            {
                                try
                                {
                                    compo5sec.section.entryCollection[0].procedure.effectiveTime.dateTimeValue = DateTime.Now;
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch
            {
            }

            try
            {
                section = GetSectionByCode(cda, _laboratoryResultCode[0], _laboratoryResultCode[1]);
                // This is the reverse test: only the section named as laboratory results is kept.
                if (section != null && section.code.displayName != _laboratoryResult)
                    section = null;
                if (section != null)
                {
                    try
                    {
                        foreach (Component5 comp5 in section.componentCollection)
                        {
                            try
                            {
                                foreach (Component5 compo5sec in comp5.section.componentCollection)
                                {
                                    try
                                    {
                                        // When the first entry's procedure has no entry
                                        // relationships, an empty one is added so the loop below
                                        // runs once, and it is removed after the loop. With n
                                        // relationships, the same effective time is set n times.
                                        EntryRelationship placeholder = null;
                                        if (compo5sec.section.entryCollection[0].procedure.entryRelationshipCollection.Count == 0)
                                            compo5sec.section.entryCollection[0].procedure.entryRelationshipCollection.Add(placeholder = new EntryRelationship());
                                        
                                        foreach (EntryRelationship entryRelationship in compo5sec.section.entryCollection[0].procedure.entryRelationshipCollection)
                                        {
                                            try
                                            {
                                                compo5sec.section.entryCollection[0].procedure.effectiveTime.dateTimeValue = DateTime.Now;
                                            }
                                            catch { }
                                        }
                                        if (placeholder != null)
                                            compo5sec.section.entryCollection[0].procedure.entryRelationshipCollection.Remove(placeholder);
                                    }
                                    catch { }
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
            catch
            {
            }

            try
            {
                // Procedure entries keep their span as the medication sections do. Start and end
                // are set in separate try blocks, so an entry without a procedure or effective
                // time is passed over and the loop goes on.
                section = GetSectionByCode(cda, _procedures[0], _procedures[1]);
                if (section != null)
                {
                    try
                    {
                        foreach (Entry entry in section.entryCollection)
                        {
                            TimeSpan timeSpan = TimeSpan.Zero;
                            try
                            {
                                timeSpan = entry.procedure.effectiveTime.DateEnd.Value.Subtract(entry.procedure.effectiveTime.DateStart.Value);
                            }
                            catch { }
                            try
                            {
                                entry.procedure.effectiveTime.DateStart = DateTime.Now;
                            }
                            catch { }
                            try
                            {
                                entry.procedure.effectiveTime.DateEnd = DateTime.Now.Add(timeSpan);
                            }
                            catch { }
                        }
                    }
                    catch { }
                }

            }
            catch
            {
            }

            try
            {
                // Radiology entries get a single point in time, not an interval, and an entry
                // without a procedure is skipped by its own catch.
                section = GetSectionByCode(cda, _radiology[0], _radiology[1]);
                if (section != null)
                {
                    foreach (Entry entry in section.entryCollection)
                    {
                        try
                        {
                            entry.procedure.effectiveTime.dateTimeValue = DateTime.Now;
                        }
                        catch { }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Puts the first participant of participantType from orginalParticipants into
        /// newParticipants. It replaces the first entry there of the same type, or is appended when
        /// none has that type or the list is empty. Nothing happens for an empty type or when the
        /// source has no such participant, and any exception is swallowed.
        /// </summary>
        public static void CloneParticipants(EncounterParticipantCollection orginalParticipants, EncounterParticipantCollection newParticipants, string participantType)
        {
            if (string.IsNullOrEmpty(participantType))
                return;
            try
            {
                EncounterParticipant encounterParticipant = orginalParticipants.
                    Find(epToFind => epToFind.typeCode == participantType);
                
                if (encounterParticipant == null)
                    return;

                if (newParticipants == null || newParticipants.Count == 0)
                {
                    if (newParticipants == null)
                        newParticipants = new EncounterParticipantCollection();
                    newParticipants.Add(encounterParticipant);
                    return;
                }

                for(int i = 0; i < newParticipants.Count; i++)
                    if (newParticipants[i].typeCode == participantType)
                    {
                        newParticipants[i] = encounterParticipant;
                        return;
                    }

                newParticipants.Add(encounterParticipant);

            }
            catch
            { }
        }


    }
}

namespace MinoTia.DocumentManagement.Common.Utilities
{
    public class CDAUtil
    {
    }
}
