/*
 * Names the product kinds; None comes first, so it is the default value.
 */
namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Model
{
    public enum ProductIdentifier
    {
        None,
        Service,
        Designer,
        ManagementCenter,
        PrinterPack,
        OperatorWorkplace,
        DesignerScripts,
        MCArchiever
    }
}
