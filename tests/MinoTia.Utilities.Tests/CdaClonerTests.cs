/*
 * Tests CdaCloner on documents that HL7Util builds from the contexts of HL7UtilTests and the
 * Referral program. CloneDates is expected to move every date it reaches to about the present: the
 * document header, the author, the encompassing encounter and its participants, and entries in
 * sections nested two levels deep. Each interval keeps its length when it moves. CloneParticipants
 * is expected to move encounter participants of one type code from one collection to another, by
 * reference.
 */
using System;
using MinoTia.HL7.CDA;
using MinoTia.HL7.ITS;
using MinoTia.Types;
using Referral;
using Xunit;

namespace MinoTia.Utilities.Tests
{
    public class CdaClonerTests
    {
        /// <summary>
        /// Every date in the test starts at this fixed past moment, so a date that was moved can be
        /// told apart from one that was not.
        /// </summary>
        private static readonly DateTime Then = new DateTime(2020, 1, 1, 8, 0, 0);

        /// <summary>
        /// Adds a top-level body section with a LOINC code and returns it, so the caller can hang
        /// entries or sub-sections on it.
        /// </summary>
        private static Section AddSection(ClinicalDocument document, string code, string displayName = null)
        {
            var section = new Section { code = new CE(code, HL7Util.LOINC_CODE_SYSTEM, "LOINC", null, displayName, null, null, null) };
            document.component.structuredBody.componentCollection.Add(new Component3 { section = section });
            return section;
        }

        private static void AssertNow(DateTime? date)
        {
            // Accepts any time within the last minute, because the cloner reads the clock before
            // this assertion does.
            Assert.InRange(date.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        // the cloner reads the clock once for each bound
        private static void AssertLasts(IVL_TS time, TimeSpan duration)
        {
            // For example, a two-hour interval passes if its new length is between 2:00:00 and
            // 2:00:01.
            Assert.InRange(time.DateEnd.Value - time.DateStart.Value, duration, duration.Add(TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void CloneDatesMovesTimesToNowAndKeepsDurations()
        {
            ClinicalDocument document = HL7Util.BuildClinicalDocument(HL7UtilTests.FullContext());
            document.effectiveTime.dateTimeValue = Then;
            document.authorCollection[0].time.dateTimeValue = Then;
            var prescribed = new IVL_TS { DateStart = Then, DateEnd = Then.AddDays(3) };
            // The first effective time is a plain TS and the second is an interval. Only the
            // interval is asserted, so the clone must get past a non-interval item in the same
            // collection.
            var administration = new SubstanceAdministration { effectiveTimeCollection = new Collection<TS> { new TS { value = "2020" }, prescribed } };
            AddSection(document, "29305-0").entryCollection.Add(new Entry { substanceAdministration = administration });
            var operated = new IVL_TS { DateStart = Then, DateEnd = Then.AddHours(2) };
            AddSection(document, "29554-3").entryCollection.Add(new Entry { procedure = new Procedure { effectiveTime = operated } });
            // An interval with only a single value and no bounds; the test expects that value to
            // become the present time.
            var imaged = new IVL_TS { value = "20200101" };
            AddSection(document, "18726-0").entryCollection.Add(new Entry { procedure = new Procedure { effectiveTime = imaged } });
            var analysed = new IVL_TS { value = "20200101" };
            // The procedure sits in a panel inside a battery inside the lab section, so this
            // checks that dates two section levels down are moved too.
            var panel = new Section();
            panel.entryCollection.Add(new Entry { procedure = new Procedure { effectiveTime = analysed } });
            var battery = new Section();
            battery.componentCollection.Add(new Component5 { section = panel });
            AddSection(document, "11502-2", "Laboratory Results").componentCollection.Add(new Component5 { section = battery });

            // The assertions below read the same objects that were passed in, such as prescribed
            // and operated, so the cloner must change them in place.
            CdaCloner.CloneDates(ref document);

            AssertNow(document.effectiveTime.dateTimeValue);
            AssertNow(document.authorCollection[0].time.dateTimeValue);
            EncompassingEncounter encounter = document.componentOf.encompassingEncounter;
            AssertNow(encounter.effectiveTime.DateStart);
            AssertNow(encounter.effectiveTime.DateEnd);
            AssertNow(encounter.encounterParticipantCollection[0].time.DateStart);
            AssertNow(prescribed.DateStart);
            AssertLasts(prescribed, TimeSpan.FromDays(3));
            AssertNow(operated.DateStart);
            AssertLasts(operated, TimeSpan.FromHours(2));
            AssertNow(imaged.dateTimeValue);
            AssertNow(analysed.dateTimeValue);
            // The nested procedure is expected to come out with an empty entryRelationship
            // collection.
            Assert.Empty(panel.entryCollection[0].procedure.entryRelationshipCollection);
        }

        [Fact]
        public void CloneParticipantsReplacesOrAddsTheParticipantOfAType()
        {
            // Built from the full context, this collection holds the attender, the referrer and
            // the consultant in that order, as BuildClinicalDocumentCarriesTheEncounter asserts.
            EncounterParticipantCollection original = HL7Util.BuildClinicalDocument(HL7UtilTests.FullContext()).componentOf.encompassingEncounter.encounterParticipantCollection;
            EncounterParticipantCollection copy = HL7Util.BuildClinicalDocument(Program.ReferralContext()).componentOf.encompassingEncounter.encounterParticipantCollection;

            // By the assertions, ATND replaces the copy's attender in place and CONS is appended.
            // SPRF, which the original lacks, adds nothing, so the copy ends with two entries.
            CdaCloner.CloneParticipants(original, copy, "ATND");
            CdaCloner.CloneParticipants(original, copy, "CONS");
            CdaCloner.CloneParticipants(original, copy, "SPRF");

            Assert.Equal(2, copy.Count);
            // Assert.Same shows that the participants are the original objects, not clones.
            Assert.Same(original[0], copy[0]);
            Assert.Same(original[2], copy[1]);
        }
    }
}
