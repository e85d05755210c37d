/*
 * Pairs a user name and password as public fields, not properties.
 */
namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Model
{
  public class UserModel
  {
    public string User;
    public string Password;
  }
}
