// Stand-in for the maker's Sytazo.Net.WebServices.Account (the sign-in service and its client, not in this repo):
// the answer to a registration, and an account's user data.
namespace Sytazo.Net.WebServices.Account;

/// <summary>
/// A registered account, already signed in: its token and its user data.
/// </summary>
public class RegisterAccountData
{
    public string TokenId { get; set; } = "";

    public AccountUser User { get; set; } = new();
}

/// <summary>
/// The user data of an account.
/// </summary>
public class AccountUser
{
    public string UserId { get; set; } = "";

    public string Phone { get; set; } = "";

    public string UserPhoto { get; set; } = "";

    public string Nickname { get; set; } = "";

    public string RealName { get; set; } = "";

    public string UnitId { get; set; } = "";

    public string UnitName { get; set; } = "";

    public string StageId { get; set; } = "";

    public string StageName { get; set; } = "";

    public string SubjectId { get; set; } = "";

    public string SubjectName { get; set; } = "";
}
