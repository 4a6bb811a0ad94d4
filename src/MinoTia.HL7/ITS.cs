/*
 * Defines the HL7 data types the document and encounter classes are built from: identifiers, text,
 * coded values, integers, time stamps, intervals, names, addresses, telecoms and code enums.
 * Simple values become XML attributes or element text. XmlInclude lets a property typed as a base,
 * such as ED, CD, TS or EN, hold a subclass. TS keeps its time as a string and converts it to
 * DateTime on demand. IVL_TS builds its low and high bounds on top of TS, and PN reads and writes
 * name parts by partType.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace MinoTia.HL7.ITS
{
    public class II
    {
        public II() { }

        public II(string root, string extension)
        {
            this.root = root;
            this.extension = extension;
        }

        /// <summary>
        /// root and extension are written as XML attributes, and a null extension is left out,
        /// giving an identifier with a root only.
        /// </summary>
        [XmlAttribute] public string root { get; set; }
        [XmlAttribute] public string extension { get; set; }
    }

    [XmlInclude(typeof(ST))]
    public class ED
    {
        [XmlText] public string text { get; set; }
    }

    public class ST : ED
    {
        public ST() { }

        public ST(string text)
        {
            this.text = text;
        }
    }

    /// <summary>
    /// CS derives from CV, CV from CE and CE from CD, so a CS can sit in any property typed as one
    /// of these.
    /// </summary>
    [XmlInclude(typeof(CE)), XmlInclude(typeof(CV)), XmlInclude(typeof(CS))]
    public class CD
    {
        public CD() { }

        public CD(string code, string codeSystem, string codeSystemName, string codeSystemVersion, string displayName,
                  ED originalText, CD[] qualifier, CD[] translation)
        {
            this.code = code;
            this.codeSystem = codeSystem;
            this.codeSystemName = codeSystemName;
            this.codeSystemVersion = codeSystemVersion;
            this.displayName = displayName;
            this.originalText = originalText;
        }

        [XmlAttribute] public string code { get; set; }
        [XmlAttribute] public string codeSystem { get; set; }
        [XmlAttribute] public string codeSystemName { get; set; }
        [XmlAttribute] public string codeSystemVersion { get; set; }
        [XmlAttribute] public string displayName { get; set; }
        public ED originalText { get; set; }
    }

    public class CE : CD
    {
        public CE() { }

        public CE(string code, string codeSystem, string codeSystemName, string codeSystemVersion, string displayName,
                  ED originalText, CD[] qualifier, CD[] translation)
            : base(code, codeSystem, codeSystemName, codeSystemVersion, displayName, originalText, qualifier, translation) { }
    }

    public class CV : CE
    {
        public CV() { }

        public CV(string code, string codeSystem, string codeSystemName, string codeSystemVersion, string displayName, ED originalText)
            : base(code, codeSystem, codeSystemName, codeSystemVersion, displayName, originalText, null, null) { }
    }

    public class CS : CV
    {
    }

    public class INT
    {
        public INT() { }

        public INT(int value)
        {
            this.value = value;
        }

        [XmlAttribute] public int value { get; set; }
    }

    [XmlInclude(typeof(IVL_TS)), XmlInclude(typeof(IVXB_TS))]
    public class TS
    {
        // the same layout as HL7Util.DATE_TIME_FORMAT; a shorter value reads with the format's beginning
        private const string DATE_TIME_FORMAT = "yyyyMMddHHmmss.ffff";

        /// <summary>
        /// value is the stored and serialized form; dateTimeValue only converts to and from it.
        /// </summary>
        [XmlAttribute] public string value { get; set; }

        /// <summary>
        /// The getter parses with the first value.Length characters of the format, so an
        /// 8-character value reads as yyyyMMdd and a 12-character one as yyyyMMddHHmm. The value
        /// must be non-null and at most 19 characters, or Substring or ParseExact throws. The
        /// setter always stores the full form: 14 digits, a dot and 4 fraction digits. In the
        /// getter, value is the string property; in the setter, it is the DateTime being set.
        /// </summary>
        [XmlIgnore]
        public DateTime dateTimeValue
        {
            get { return DateTime.ParseExact(value, DATE_TIME_FORMAT.Substring(0, value.Length), CultureInfo.InvariantCulture); }
            set { this.value = value.ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture); }
        }
    }

    public class IVXB_TS : TS
    {
    }

    public enum ItemsChoiceType2
    {
        [XmlEnum("low")] UN_LIMIT_LOW,
        [XmlEnum("high")] UN_LIMIT_HIGH
    }

    public class IVL_TS : TS
    {
        /// <summary>
        /// items and ItemsElementName are parallel arrays. The name at an index says whether the
        /// IVXB_TS at the same index is written as low or high.
        /// </summary>
        [XmlElement("low", typeof(IVXB_TS))]
        [XmlElement("high", typeof(IVXB_TS))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public IVXB_TS[] items { get; set; }

        [XmlIgnore] public ItemsChoiceType2[] ItemsElementName { get; set; }

        [XmlIgnore]
        public DateTime? DateStart
        {
            get { return GetBound(ItemsChoiceType2.UN_LIMIT_LOW); }
            set { SetBound(ItemsChoiceType2.UN_LIMIT_LOW, value); }
        }

        [XmlIgnore]
        public DateTime? DateEnd
        {
            get { return GetBound(ItemsChoiceType2.UN_LIMIT_HIGH); }
            set { SetBound(ItemsChoiceType2.UN_LIMIT_HIGH, value); }
        }

        /// <summary>
        /// Returns -1 when either array is null or the bound is absent; otherwise it returns the
        /// first index whose name matches.
        /// </summary>
        private int IndexOf(ItemsChoiceType2 bound)
        {
            return ItemsElementName == null || items == null ? -1 : Array.IndexOf(ItemsElementName, bound);
        }

        /// <summary>
        /// Gives null for a missing bound; a bound that is present but can't be parsed throws from
        /// dateTimeValue.
        /// </summary>
        private DateTime? GetBound(ItemsChoiceType2 bound)
        {
            int index = IndexOf(bound);
            return index < 0 ? (DateTime?)null : items[index].dateTimeValue;
        }

        private void SetBound(ItemsChoiceType2 bound, DateTime? date)
        {
            // Setting null leaves the interval unchanged, so a bound can't be removed through
            // DateStart or DateEnd.
            if (!date.HasValue)
            {
                return;
            }
            int index = IndexOf(bound);
            // For a missing bound, both arrays grow by one, and the new slot gets an empty IVXB_TS
            // and the bound's name. On a new IVL_TS, setting DateStart and then DateEnd gives the
            // names low, high; setting DateStart again then overwrites index 0.
            if (index < 0)
            {
                IVXB_TS[] newItems = items;
                ItemsChoiceType2[] names = ItemsElementName;
                index = newItems == null ? 0 : newItems.Length;
                Array.Resize(ref newItems, index + 1);
                Array.Resize(ref names, index + 1);
                newItems[index] = new IVXB_TS();
                names[index] = bound;
                items = newItems;
                ItemsElementName = names;
            }
            items[index].dateTimeValue = date.Value;
        }
    }

    public class ENXP
    {
        // the part's kind: "GIV" (given) or "FAM" (family)
        [XmlAttribute] public string partType { get; set; }
        [XmlText] public string text { get; set; }
    }

    [XmlInclude(typeof(PN)), XmlInclude(typeof(ON)), XmlInclude(typeof(TN))]
    public class EN
    {
        /// <summary>
        /// Each name part is written as its own part element.
        /// </summary>
        [XmlElement("part")] public ENXP[] items { get; set; }
        [XmlAttribute] public string nullFlavor { get; set; }
        public string text { get; set; }
        [XmlAttribute] public string use { get; set; }
        [XmlIgnore] public bool useSpecified { get; set; }
        public IVL_TS validTime { get; set; }
    }

    public class PN : EN
    {
        /// <summary>
        /// givenName and familyName are not serialized themselves; only the parts they create in
        /// items reach the XML.
        /// </summary>
        [XmlIgnore]
        public string givenName
        {
            get { return GetPart("GIV"); }
            set { SetPart("GIV", value); }
        }

        [XmlIgnore]
        public string familyName
        {
            get { return GetPart("FAM"); }
            set { SetPart("FAM", value); }
        }

        /// <summary>
        /// Takes the first part whose partType matches, and returns null when there are no parts or
        /// no match.
        /// </summary>
        private string GetPart(string partType)
        {
            ENXP part = items == null ? null : Array.Find(items, p => p.partType == partType);
            return part == null ? null : part.text;
        }

        /// <summary>
        /// Appends a part only when none of that type exists, so the XML order of parts follows the
        /// order in which the setters first ran. A later set only changes the text, and setting
        /// null keeps the part with null text.
        /// </summary>
        private void SetPart(string partType, string text)
        {
            ENXP part = items == null ? null : Array.Find(items, p => p.partType == partType);
            if (part == null)
            {
                ENXP[] parts = items;
                Array.Resize(ref parts, parts == null ? 1 : parts.Length + 1);
                parts[parts.Length - 1] = part = new ENXP { partType = partType };
                items = parts;
            }
            part.text = text;
        }
    }

    public class ON : EN
    {
    }

    public class TN : EN
    {
    }

    public class AD
    {
        [XmlText] public string text { get; set; }
    }

    public class TEL
    {
        [XmlAttribute] public string value { get; set; }
    }

    /// <summary>
    /// The serializer writes an enum by its member name, so these names are the code text that
    /// appears in the XML.
    /// </summary>
    public enum x_DocumentActMood { EVN, DEF }
    public enum x_ActClassDocumentEntryAct { ACT }
    public enum x_ActRelationshipEntryRelationship { REFR }
    public enum ParticipationPhysicalPerformer { PRF }
    public enum ParticipationType { ATND, COV }
    public enum ContextControl { OP }
    public enum RoleClassAssignedEntity { ASSIGNED }
    public enum RoleClassAssociative { PROV }
    public enum RoleClassRoot { PART }
    public enum RoleClassServiceDeliveryLocation { SDLOC }
    public enum EntityClassOrganization { ORG }
    public enum EntityClassPerson { PSN }
    public enum EntityDeterminer { INSTANCE }
}

namespace MinoTia.HL7.ITS.Extension.EIS
{
    public class R_HealthCareProvider
    {
        public MinoTia.HL7.ITS.ST CertificateText { get; set; }
    }
}
