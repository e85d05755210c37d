/*
 * An entity mapped to the ActivityPlaces table. FiasId is its primary key, and PartnersService
 * uses it to find a place before removing it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities
{
    [Table("ActivityPlaces")]
    public class ActivityPlace
    {
        
        [Key]
        public string FiasId { get; set; }
        public string Name {get; set; }
        public string Address { get; set; }
        public string Kpp { get; set; }
    }
}
