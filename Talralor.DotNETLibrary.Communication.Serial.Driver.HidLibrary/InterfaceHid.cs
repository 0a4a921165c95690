/*
 * Wraps one HID device so it can be listed and identified, with GetList enumerating every attached
 * device and keeping those that match all the filters given. The Identifier, Description and
 * Serial properties have no cache, so each access queries the device again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HidLibrary;

namespace Talralor.DotNETLibrary.Communication.Serial.Driver.HidLibrary
{
  public class InterfaceHid : IInterface
  {
    /// <summary>
    /// Identifier and Description rebuild their text on every access, and each one reads the serial
    /// from the device once or twice.
    /// </summary>
    public string Identifier => this.CreateIdentifier();

    public string Description => this.CreateDescription();

    public int ProductId => Device.Attributes.ProductId;

    public int VendorId => Device.Attributes.VendorId;

    public string Serial => Device.GetSerialNumber();

    public HidDevice Device => _device;

    private readonly HidDevice _device;

    public InterfaceHid(HidDevice device)
    {
      this._device = device;
    }

    public override string ToString()
    {
      return Description;
    }

    public static IEnumerable<InterfaceHid> GetList(int? vendorId = null, int? productId = null, string serialnumber = null)
    {
      var devices = HidDevices.Enumerate().ToArray();

      var result = new List<InterfaceHid>();
      foreach (var dev in devices)
      {
        // The nested ifs keep a device only if it passes all three filters, and a null filter
        // matches anything. For example, vendorId 0x1234 with the other filters null keeps every
        // 0x1234 device. The serial comparison is ordinal and case-sensitive, and a device whose
        // serial read returns null never matches a given serial.
        if (vendorId == null || vendorId.Value == dev.Attributes.VendorId)
          if (productId == null || productId.Value == dev.Attributes.ProductId)
            if (serialnumber is null || serialnumber.Equals(dev.GetSerialNumber()))
              result.Add(new InterfaceHid(dev));
      }

      return result;
    }

    private string CreateDescription()
    {
      // An empty or null serial gives the shorter form, with no Serial part.
      if (string.IsNullOrEmpty(this.Serial))
        return $"HID - VID:0x{this.VendorId:X4} PID:0x{this.ProductId:X4}";
      else
      return $"HID - VID:0x{this.VendorId:X4} PID:0x{this.ProductId:X4} Serial:{this.Serial}";
    }

    private string CreateIdentifier()
    {
      if (string.IsNullOrEmpty(this.Serial))
        return $"HID(VID:0x{this.VendorId:X4},PID:0x{this.ProductId:X4})";
      else
      return $"HID(VID:0x{this.VendorId:X4},PID:0x{this.ProductId:X4},Serial:{this.Serial})";
    }
  }
}
