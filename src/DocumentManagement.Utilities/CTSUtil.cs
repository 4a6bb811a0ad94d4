/*
 * Looks up clinical codes through a coding-system implementation found at run time. EVSFactory's
 * static constructor loads the assembly whose path is in the EVSPath app setting and keeps the
 * first type there that implements ICodingSystem. GetInstance creates one instance of that type on
 * first use and returns the same one afterward. CTSUtil's public methods go through that instance,
 * write failures to Trace, and return null or an empty list instead of throwing.
 */
using System;
using System.Collections.Generic;
using MinoTia.HL7.ITS;

using Behavior;
using System.Configuration;
using System.Reflection;
using System.Threading;


namespace MinoTia.DocumentManagement.Common.Utilities
{
    public class CTSUtil
    {
        /// <summary>
        /// The language string is wrapped as an ST and passed along with the concept. Any failure,
        /// including one from loading the coding system, gives null.
        /// </summary>
        public static CD GetDetailsForConcept(CD concept, string language)
        {
            try
            {
                ST st = new ST(language);
                return EVSFactory.GetInstance().getDetailsForConcept(concept, st);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("ClinicalNotes.Editor.CodingSystemUtil.GetDetailsForConcept():");
                System.Diagnostics.Trace.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Any failure, including the messages built by GetFavorites, is traced and becomes an
        /// empty list, so an error and a result with no codes look the same to the caller.
        /// </summary>
        public static List<CD> GetAllCodes(string vocabularyDomain, string userName)
        {
            try
            {
                Behavior.CodeFilterParameters filterParameters = CreateCodeFilterParameters(vocabularyDomain);
                return GetFavorites(filterParameters);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                return new List<CD>();
            }
        }

        /// <summary>
        /// Turns each coding-system exception into a plain Exception whose message names the
        /// failing value, such as the value set, vocabulary domain, context or language.
        /// </summary>
        private static List<CD> GetFavorites(Behavior.CodeFilterParameters parameters)
        {
            try
            {
                return EVSFactory.GetInstance().GetCodes(parameters);
            }
            catch (NoApplicableValueSet)
            {
                throw new Exception( string.Format("No Applicable ValueSet: {0}", parameters.ValueSet));
            }
            catch (UnknownVocabularyDomain)
            {
                throw new Exception(string.Format("Unknown VocabularyDomain {0}", parameters.VocabularyDomain));
            }
            catch (UnknownValueSet)
            {
                throw new Exception(string.Format("Unknown ValueSet {0}", parameters.ValueSet));
            }
            catch (UnknownApplicationContextCode ex)
            {
                throw new Exception(string.Format("Unknown Application ContextCode {0}", ex.Context));
            }
            catch (UnknowLanguage)
            {
                throw new Exception(string.Format("Unknown Language: {0}", parameters.Language));
            }
            catch (UnexpectedError ex)
            {
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// The filter covers a whole vocabulary domain. It sets no coding system, takes the
        /// language from the current thread culture's IETF tag (for example en-US), and matches
        /// display names with begins-with on empty match text. It also selects one code and uses
        /// lite mode.
        /// </summary>
        private static Behavior.CodeFilterParameters CreateCodeFilterParameters(string vocabularyDomain)
        {
            Behavior.CodeFilterParameters parameters = new Behavior.CodeFilterParameters();
            parameters.CodingSystem = null;
            parameters.VocabularyDomain = vocabularyDomain;
            parameters.Language = Thread.CurrentThread.CurrentCulture.IetfLanguageTag;
            parameters.MatchAlgorithm = Behavior.MatchAlgorithm.BeginsWith;
            parameters.MatchProperty = Behavior.MatchProperty.DisplayName;
            parameters.MaxSelectedCodes = 1;
            parameters.MatchText = "";
            parameters.LiteMode = true;
            return parameters;
        }
    }
    class EVSFactory
    {
        private EVSFactory() { }

        private static ICodingSystem _instance = null;
        private static Type _type = null;

        static EVSFactory()
        {
            // A missing or bad EVSPath makes this constructor throw, and every later use of
            // EVSFactory then fails with a TypeInitializationException. If no type implements
            // ICodingSystem, _type stays null and GetInstance fails when it creates the instance.
            string path = System.Configuration.ConfigurationManager.AppSettings["EVSPath"];

            Assembly assembly = Assembly.LoadFrom(path);

            foreach (Type type in assembly.GetTypes())
            {
                if (typeof(ICodingSystem).IsAssignableFrom(type))
                {
                    _type = type;
                    break;
                }
            }
        }

        public static ICodingSystem GetInstance()
        {
            if (_instance == null)
            {
                _instance = Activator.CreateInstance(_type) as ICodingSystem;
            }
            return _instance;
        }
    }
}
