/*
 * Holds a customer's email, company name and CompanyINN as plain strings, carried in
 * LicenseRequest.Customer.
 */
namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Model
{
    public class LicenseCustomer
    {
        #region Public Properties

        public string Email { get; set; }

        public string CompanyName { get; set; }

        public string CompanyINN { get; set; }

        #endregion Public Properties
    }
}
