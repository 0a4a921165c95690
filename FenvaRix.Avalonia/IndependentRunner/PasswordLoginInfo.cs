/*
 * Immutable holder for a user name, password and optional Capture value.
 */
namespace FenvaRix.Avalonia.IndependentRunner;

public class PasswordLoginInfo
{
    public required string UserName { get; init; }
    public required string Password { get; init; }
    /// <summary>
    /// Must be set at construction, though it may be null.
    /// </summary>
    public required string? Capture { get; init; }
}
