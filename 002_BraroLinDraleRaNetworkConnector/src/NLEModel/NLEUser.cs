/*
 * Carries user account fields plus phone number and id; LastName starts as an empty string, while
 * the other strings start as null.
 */
namespace BraroLin.DraleRa.NetworkConnector.NLEModel
{
    public class NLEUser
    {


        public string FirstName { get; set; }
        public string LastName { get; set; } = string.Empty;
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string PhoneNumber { get; set; }
        
        public string Id { get; set; }
        public string UserName { get; set; }

    }
}
