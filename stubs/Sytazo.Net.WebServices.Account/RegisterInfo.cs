// Stand-in for the maker's Sytazo.Net.WebServices.Account (the sign-in service and its client, not in this repo):
// what a new account is registered (or a password reset) with.
namespace Sytazo.Net.WebServices.Account;

/// <summary>
/// A phone number, the SMS validate code sent to it and the password to set.
/// </summary>
public class RegisterInfo
{
    public string Phone { get; set; } = "";

    public string ValidateCode { get; set; } = "";

    public string Password { get; set; } = "";
}
