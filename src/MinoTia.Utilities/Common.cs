using System.Collections.Specialized;

namespace MCC.Common
{
    public class IdentifierValuePair
    {
        public string TraitIdentifier { get; set; }
        public object TraitValue { get; set; }
    }
}

namespace Minotia.Configuration
{
    public static class ConfigurationManager
    {
        /// <summary>The application's appSettings.</summary>
        public static NameValueCollection AppSettings
        {
            get { return System.Configuration.ConfigurationManager.AppSettings; }
        }
    }
}
