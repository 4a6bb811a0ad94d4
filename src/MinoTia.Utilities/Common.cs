/*
 * Holds one enterprise identity trait: the identifier that names it, and a value of any type.
 */
namespace MCC.Common
{
    public class IdentifierValuePair
    {
        public string TraitIdentifier { get; set; }
        public object TraitValue { get; set; }
    }
}
