/*
 * Holds one product's catalogue attributes as settable properties with no logic; unset strings
 * stay null.
 */
namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Model
{
  public class NomenclatureBase
  {
    public string Id { get; set; }

    public string GoodStatus { get; set; }

    public string Name { get; set; }

    public string Gtin { get; set; }

    public string Brand { get; set; }

    public string PackageType { get; set; }

    /// <summary>
    /// Value type, so it reads 0 when never assigned.
    /// </summary>
    public int InnerUnitCount { get; set; }

    public string Inn { get; set; }

    public string ProductGroupId { get; set; }

    /// <summary>
    /// This and the other bool flags read false unless assigned.
    /// </summary>
    public bool GoodSignedFlag { get; set; }

    public bool GoodMarkFlag { get; set; }

    public bool GoodTurnFlag { get; set; }

    public bool IsKit { get; set; }

    public bool IsTechGtin { get; set; }

    public string Explain { get; set; }

    public string StandardNumber { get; set; }

    public string Country { get; set; }

    public string Color { get; set; }

    public string FullName { get; set; }

    public string TnVedCode10 { get; set; }

    public string Structure { get; set; }

    public string TnVedCode { get; set; }

    public string TradeGtin { get; set; }

    /// <summary>
    /// Held as text rather than bool, so it carries whatever string is assigned and callers must
    /// interpret it.
    /// </summary>
    public string IsVarQuantity { get; set; }

    public string DeclNumber { get; set; }

    public string СonsumerPackageVolume { get; set; }

    public string VolumeFractionEthylAlcohol { get; set; }
  }
}
