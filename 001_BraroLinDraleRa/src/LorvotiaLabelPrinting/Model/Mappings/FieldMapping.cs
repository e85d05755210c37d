/*
 * Pairs a source field name with a model field name.
 */
namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Model.Mappings
{
  public class FieldMapping
  {
    public string SourceField { get; set; }
    public string ModelField { get; set; }
  }
}
