// Stand-in for the maker's Sytazo.Net.WebServices.Account (the sign-in service and its client, not in this repo):
// an image captcha.
namespace Sytazo.Net.WebServices.Account;

/// <summary>
/// An image captcha. From the service <see cref="Content"/> is the image (PNG, Base64); sent back it is the text the
/// user read from it, with the same <see cref="Key"/>.
/// </summary>
public class Captcha
{
    public string Key { get; set; } = "";

    public string Content { get; set; } = "";
}
