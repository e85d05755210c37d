/*
 * Groups a device ID, purchase code, customer and product identifier into one request object, with
 * no validation here.
 */
namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Model
{
    public class LicenseRequest
    {
        #region Public Properties

        public string DeviceId { get; set; }
        public string PurchaseCode { get; set; }
        public LicenseCustomer Customer { get; set; }
        public ProductIdentifier Product { get; set; }

        #endregion Public Properties
    }
}
