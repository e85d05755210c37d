/*
 * Maps one row of the Services table, keyed by the string ServiceId; address, port and name are
 * all stored as text, so the port is not checked as a number.
 */
using Newtonsoft.Json;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SQLite;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Entities
{
    [Table("Services")]
    public class ApiService
    {
        [Key]
        public string ServiceId { get; set; }

        public string Address { get; set; }

        public string Port { get; set; }

        public string Name { get; set; }

    }
}
