/*
 * Carries six text and four double values with no logic; unset numbers read 0 and unset texts
 * null.
 */
namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Model
{
  public class PrintDataModel
  {
    public string Текст01 { get; set; }

    public string Текст02 { get; set; }

    public string Текст03 { get; set; }

    public string Текст04 { get; set; }

    public string Текст05 { get; set; }

    public string Текст06 { get; set; }

    public double Число01 { get; set; }

    public double Число02 { get; set; }

    public double Число03 { get; set; }

    public double Число04 { get; set; }
  }
}
