// Stand-in for the maker's Sytazo.Mcu library (not in this repo): tells the seventh-generation (F70/F90 series)
// product models apart by the model name the device reports.
using System.Text.RegularExpressions;

namespace Sytazo.Mcu;

/// <summary>
/// The seventh-generation product models; the "u" models are the flagship ones.
/// </summary>
public enum Generation7ProductModel
{
    Unknown,
    F70,
    F70u,
    F90,
    F90u,
}

public static class Generation7Helper
{
    /// <summary>
    /// Finds "F70" or "F90", optionally followed by "u", in the model name (case ignored), e.g. "DF-F90U-86" gives
    /// <see cref="Generation7ProductModel.F90u"/>; any other name gives <see cref="Generation7ProductModel.Unknown"/>.
    /// </summary>
    public static Generation7ProductModel GetGeneration7ProductModel(string? productModel)
    {
        var match = Regex.Match(productModel ?? string.Empty, @"F(70|90)(U?)(?![0-9A-Z])", RegexOptions.IgnoreCase);
        if (!match.Success)
            return Generation7ProductModel.Unknown;
        var isUltra = match.Groups[2].Length > 0;
        return match.Groups[1].Value == "70"
            ? isUltra ? Generation7ProductModel.F70u : Generation7ProductModel.F70
            : isUltra ? Generation7ProductModel.F90u : Generation7ProductModel.F90;
    }
}
