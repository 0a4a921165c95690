/*
 * Reads the device's manufacturer, serial and product strings, and returns null when the device
 * read reports failure. Each method decodes the bytes as UTF-16, trims them and cuts the text at
 * the first NUL.
 */
using HidLibrary;
using System;
using System.Text;

namespace Talralor.DotNETLibrary.Communication.Serial.Driver.HidLibrary
{
  public static class MyExtensions
  {
    public static string GetManufacturer(this HidDevice hidDevice)
    {
      byte[] data;
      if (!hidDevice.ReadManufacturer(out data)) return null;
      string text = Encoding.Unicode.GetString(data).Trim();
      // IndexOf returns -1 when there is no NUL, and Math.Max clamps that to 0, so text with no
      // NUL comes back as an empty string.
      text = text.Substring(0, Math.Max(0, text.IndexOf('\0'))); // Strip trailing 0x0000 bytes
      return text;
    }

    public static string GetSerialNumber(this HidDevice hidDevice)
    {
      byte[] data;
      if (!hidDevice.ReadSerialNumber(out data)) return null;
      string text = Encoding.Unicode.GetString(data).Trim();
      text = text.Substring(0, Math.Max(0, text.IndexOf('\0')));
      return text;
    }

    public static string GetProductName(this HidDevice hidDevice)
    {
      byte[] data;
      if (!hidDevice.ReadProduct(out data)) return null;
      string text = Encoding.Unicode.GetString(data).Trim();
      text = text.Substring(0, Math.Max(0, text.IndexOf('\0'))); // Strip trailing 0x0000 bytes
      return text;
    }

  }
}
