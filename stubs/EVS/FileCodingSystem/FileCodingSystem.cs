// Stand-in for the terminology server: the coding system that CTSUtil's EVSFactory finds in the assembly
// named by appSettings "EVSPath" (this assembly, FileCodingSystem.dll). It answers from vocabulary.txt, shipped beside this assembly:
// a header line (domain, code system, code, then one language per column) and a line per concept.
using System;
using System.Collections.Generic;
using System.IO;
using MinoTia.HL7.ITS;

namespace Behavior
{
    public class FileCodingSystem : ICodingSystem
    {
        private const int DOMAIN = 0, CODE_SYSTEM = 1, CODE = 2, FIRST_LANGUAGE = 3;

        private readonly string[] _header;
        private readonly List<string[]> _concepts = new List<string[]>();

        public FileCodingSystem()
        {
            string folder = Path.GetDirectoryName(typeof(FileCodingSystem).Assembly.Location);
            string[] lines = File.ReadAllLines(Path.Combine(folder, "vocabulary.txt"));
            _header = lines[0].Split('\t');
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Length > 0)
                {
                    _concepts.Add(lines[i].Split('\t'));
                }
            }
        }

        /// <summary>The concepts of the vocabulary domain whose display name, in the parameters' language, begins with MatchText.</summary>
        public List<CD> GetCodes(CodeFilterParameters parameters)
        {
            int language = LanguageColumn(parameters.Language);
            List<string[]> domain = _concepts.FindAll(c => c[DOMAIN] == parameters.VocabularyDomain);
            if (domain.Count == 0)
            {
                throw new UnknownVocabularyDomain();
            }
            string matchText = parameters.MatchText ?? "";
            return domain.FindAll(c => c[language].StartsWith(matchText, StringComparison.CurrentCultureIgnoreCase))
                         .ConvertAll(c => ToCD(c, language));
        }

        /// <summary>The concept with its display name in the language; null for a concept the vocabulary lacks.</summary>
        public CD getDetailsForConcept(CD concept, ST language)
        {
            int column = LanguageColumn(language.text);
            string[] found = _concepts.Find(c => c[CODE_SYSTEM] == concept.codeSystem && c[CODE] == concept.code);
            return found == null ? null : ToCD(found, column);
        }

        // "en-US" reads the "en" column
        private int LanguageColumn(string language)
        {
            int column = Array.IndexOf(_header, (language ?? "").Split('-')[0]);
            if (column < FIRST_LANGUAGE)
            {
                throw new UnknowLanguage();
            }
            return column;
        }

        private static CD ToCD(string[] concept, int language)
        {
            return new CD
                       {
                           code = concept[CODE],
                           codeSystem = concept[CODE_SYSTEM],
                           codeSystemName = concept[DOMAIN],
                           displayName = concept[language]
                       };
        }
    }
}
