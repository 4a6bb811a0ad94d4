// Stand-in for the terminology server's client API (namespace Behavior), another product that is not here.
// Only the members CTSUtil uses; the coding system itself is in ../FileCodingSystem.
using System;
using System.Collections.Generic;
using MinoTia.HL7.ITS;

namespace Behavior
{
    public interface ICodingSystem
    {
        CD getDetailsForConcept(CD concept, ST language);
        List<CD> GetCodes(CodeFilterParameters parameters);
    }

    public enum MatchAlgorithm { BeginsWith }

    public enum MatchProperty { DisplayName }

    public class CodeFilterParameters
    {
        public string CodingSystem { get; set; }
        public string VocabularyDomain { get; set; }
        public string ValueSet { get; set; }
        public string Language { get; set; }
        public MatchAlgorithm MatchAlgorithm { get; set; }
        public MatchProperty MatchProperty { get; set; }
        public int MaxSelectedCodes { get; set; }
        public string MatchText { get; set; }
        public bool LiteMode { get; set; }
    }

    public class NoApplicableValueSet : Exception { }

    public class UnknownVocabularyDomain : Exception { }

    public class UnknownValueSet : Exception { }

    public class UnknownApplicationContextCode : Exception
    {
        public string Context { get; set; }
    }

    public class UnknowLanguage : Exception { }

    public class UnexpectedError : Exception { }
}
