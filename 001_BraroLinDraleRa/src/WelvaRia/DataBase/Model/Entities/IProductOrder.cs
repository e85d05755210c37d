/*
 * Contract for one order line, linked to its order by OrderId, naming a product by GTIN with a
 * double quantity.
 */
namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities
{
    public interface IProductOrder 
    {
        string ProductOrderId { get; set; }

        string OrderId { get; set; }

        string Gtin { get; set; }

        double Quantity { get; set; }

        Product ProductInfo { get; set; }
        string ProductName { get; set; }
    }
}
