/*
 * Contract for an order record; the creation timestamp is held as a string.
 */
namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities
{
    public interface IOrder 
    {
        string OrderId { get; set; }
        string CreatedTimestamp { get; set; }
        string ServiceProviderId { get; set; }
        string OrderInfo { get; set; }
    }
}
