/*
 * Tests CTSUtil's code lists and concept lookups, which are answered by FileCodingSystem from
 * vocabulary.txt by vocabulary domain and language column. Each GetAllCodes call runs inside
 * InCulture with a chosen thread culture, and the display names it returns follow that culture.
 * GetDetailsForConcept is given its language as an argument instead. The tests cover a known
 * domain in two languages, a found and a missing concept, and an unknown domain or language.
 */
using System;
using System.Globalization;
using System.Threading;
using MinoTia.DocumentManagement.Common.Utilities;
using MinoTia.HL7.ITS;
using Xunit;

namespace MinoTia.Utilities.Tests
{
    public class CTSUtilTests
    {
        /// <summary>
        /// Runs the action with the thread's culture set to the given one. The finally block puts
        /// the previous culture back even when the action throws, so later tests on the same thread
        /// do not inherit it.
        /// </summary>
        private static T InCulture<T>(string culture, Func<T> action)
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            try
            {
                return action();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        [Fact]
        public void TerminologyServerListsCodesAndConceptDetailsInTheLanguage()
        {
            // Expects the codes in vocabulary order with English display names, because "en-US"
            // selects the file's "en" column.
            Assert.Equal(new[] { "F Female", "M Male", "UN Undifferentiated" },
                         InCulture("en-US", () => CTSUtil.GetAllCodes("AdministrativeGender", "user")).ConvertAll(c => c.code + " " + c.displayName));
            // The same domain under a Romanian culture gives the same concepts with the Romanian
            // column's names.
            Assert.Equal(new[] { "Feminin", "Masculin", "Nediferențiat" },
                         InCulture("ro-RO", () => CTSUtil.GetAllCodes("AdministrativeGender", "user")).ConvertAll(c => c.displayName));

            Assert.Equal("Restricționat", CTSUtil.GetDetailsForConcept(new CD { code = "R", codeSystem = "2.16.840.1.113883.5.25" }, "ro-RO").displayName);
            // The test expects null, not an exception, for a code the vocabulary does not hold.
            Assert.Null(CTSUtil.GetDetailsForConcept(new CD { code = "X", codeSystem = "2.16.840.1.113883.5.25" }, "en-US"));
        }

        [Fact]
        public void UnknownDomainOrLanguageGivesNoCodes()
        {
            // The test expects an empty list for a domain with no concepts and for a language with
            // no column, although FileCodingSystem itself throws UnknownVocabularyDomain or
            // UnknowLanguage in those cases.
            Assert.Empty(InCulture("en-US", () => CTSUtil.GetAllCodes("MaritalStatus", "user")));
            Assert.Empty(InCulture("de-DE", () => CTSUtil.GetAllCodes("AdministrativeGender", "user")));
        }
    }
}
