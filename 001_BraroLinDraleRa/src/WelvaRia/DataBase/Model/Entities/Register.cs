/*
 * Maps one named value in the Registers table, with Name as the string primary key, so each name
 * has at most one row and Value may be null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SQLite;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities
{
    [Table("Registers")]
    public class Register
    {
        [Key]
        public string Name { get; set; }

        public string Value { get; set; }


    }
}
