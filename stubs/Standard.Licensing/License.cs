// Stand-in for Standard.Licensing, which no registry here serves: the licence format the program
// reads and its checks. A licence is XML; its signature is ECDSA P-256 with SHA-256 over the
// licence XML without its Signature element, checked against a base64 SubjectPublicKeyInfo key.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Standard.Licensing.Validation;

namespace Standard.Licensing
{
    public enum LicenseType
    {
        Trial = 1,
        Standard = 2
    }

    public class Customer
    {
        public string Name { get; internal set; }
        public string Company { get; internal set; }
        public string Email { get; internal set; }
    }

    /// <summary>
    /// Named values of one licence section: Get returns the value, or null when it is absent.
    /// </summary>
    public class LicenseAttributes
    {
        private readonly XElement _section;
        private readonly string _itemName;

        internal LicenseAttributes(XElement section, string itemName)
        {
            _section = section;
            _itemName = itemName;
        }

        public string Get(string key)
        {
            return _section?.Elements(_itemName).FirstOrDefault(e => (string)e.Attribute("name") == key)?.Value;
        }
    }

    public class License
    {
        internal XElement Xml { get; }

        private License(XElement xml)
        {
            Xml = xml;
        }

        public static License Load(string xmlString)
        {
            return new License(XElement.Parse(xmlString, LoadOptions.None));
        }

        public LicenseType Type => (LicenseType)Enum.Parse(typeof(LicenseType), Xml.Element("Type")?.Value ?? "Trial");

        public int Quantity => int.Parse(Xml.Element("Quantity")?.Value ?? "0", CultureInfo.InvariantCulture);

        public DateTime Expiration => Xml.Element("Expiration") == null
            ? DateTime.MaxValue
            : DateTime.Parse(Xml.Element("Expiration").Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        public Customer Customer => new Customer
        {
            Name = Xml.Element("Customer")?.Element("Name")?.Value,
            Company = Xml.Element("Customer")?.Element("Company")?.Value,
            Email = Xml.Element("Customer")?.Element("Email")?.Value
        };

        public LicenseAttributes ProductFeatures => new LicenseAttributes(Xml.Element("ProductFeatures"), "Feature");

        public LicenseAttributes AdditionalAttributes => new LicenseAttributes(Xml.Element("LicenseAttributes"), "Attribute");

        public string Signature => Xml.Element("Signature")?.Value;

        /// <summary>
        /// The signed data: the licence XML without its Signature element, unformatted.
        /// </summary>
        internal byte[] SignedData()
        {
            var copy = new XElement(Xml);
            copy.Element("Signature")?.Remove();
            return System.Text.Encoding.UTF8.GetBytes(copy.ToString(SaveOptions.DisableFormatting));
        }

        public IStartValidationChain Validate()
        {
            return new ValidationChainBuilder(this);
        }
    }
}
