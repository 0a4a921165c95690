using System;
using System.Linq;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using HidLibrary;

namespace Talralor.DotNETLibrary.Communication.Serial.Driver.HidLibrary
{
  public class Connection : IConnection, IDisposable
  {
    internal const int CommandTimeout = 0;
    private HidDevice _hidDevice;
    private bool _disposed;
    public event EventHandler<DataReceivedEventArgs> DataReceived = delegate { };
    public event EventHandler<DataTransmittedEventArgs> DataTransmitted;
    public event EventHandler<EventArgs> Closed = delegate { };

    private HidDevice _device
    {
      get { return _hidDevice; }
      set { _hidDevice = value; }
    }

    public Connection(InterfaceHid interfaceHid) : this(interfaceHid.Device) { }
    public Connection(int vendorId, int productId) : this(FindDevice(vendorId, productId)) { }

    public Connection(HidDevice device)
    {
      this.PropagationDelay = 0;

      this._device = device;
      this._instanceName = GetConnectionString(device);
      this._log = LogManager.GetLogger(LogUtil.CreateLoggerName(typeof(Connection).FullName, this.InstanceName));
    }

    public static HidDevice FindDevice(int vendorId, int productId)
    {
      var devices = HidDevices.Enumerate(vendorId, productId).ToArray();

      if (devices.Length == 0)
        throw new Exception($"Device not found with VID 0x{vendorId:X4} / PID 0x{productId:X4}");
      else
        return devices[0];
    }

    public void Open()
    {
      lock (this)
      {
        this.CheckDisposed();

        // Reopening an open connection closes it first, so the device never gets a second read
        // loop on top of the first.
        if (IsOpen) { this.CloseHelper(); }
        this.OpenHelper();
      }
    }

    public void Close()
    {
      this.CheckDisposed();

      lock (this)
      {
        this.CloseHelper();
      }
    }

    public void TransmitData(byte[] buffer, int offset, int count)
    {
      this.CheckDisposed();

      if (!this.IsOpen)
        throw new ConnectionClosedException("Transmit data not possible over closed connection.");

      if (this.Log.Level >= LogLevel.Debug)
        this.Log.Debug("TX: " + BinaryString.ToString(buffer, offset, count));

      var startOffset = offset;
      var totalCount = count;

      // Each report holds at most OutputReportByteLength - 2 payload bytes, so a 100-byte send with
      // a 64-byte report goes out as 62 + 38 bytes. A count of zero writes no report but still
      // raises DataTransmitted.
      while (count > 0)
      {
        // A fresh buffer per report means the bytes after a short final chunk stay zero instead of
        // carrying the previous chunk's data.
        var data = new byte[_device.Capabilities.OutputReportByteLength];
        var datasize = Math.Min(data.Length - 2, count);
        data[0] = 0x00; // report ID
        // The length byte allows at most 255, so a report length above 257 would truncate it.
        data[1] = (byte)datasize;
        Array.Copy(buffer, offset, data, 2, datasize);
        _device.Write(data);
        count -= datasize;
        offset += datasize;
      }

      this.DataTransmitted?.Invoke(this, new DataTransmittedEventArgs(buffer, startOffset, totalCount));
    }

    private void CheckDisposed()
    {
      if (_disposed)
        throw new ObjectDisposedException("Connection");
    }

    /// <summary>
    /// The flag is set under the lock so only the first caller goes on to close the device and
    /// dispose the log; the device is closed under the same lock as Open, Close and the read callback.
    /// </summary>
    public void Dispose()
    {
      lock (this)
      {
        if (_disposed) return;
        _disposed = true;

        if (this.IsOpen)
          this.CloseHelper();
      }

      this.Log.Dispose();

      GC.SuppressFinalize(this);
    }

    ~Connection()
    {
      if (!_disposed)
        this.Dispose();
    }

    private string _instanceName;
    public string InstanceName { get { return _instanceName; } }

    private bool _isOpen;
    public bool IsOpen
    {
      get { return _isOpen; }
      private set { _isOpen = value; }
    }

    public int TransmitTimeout
    {
      get { return CommandTimeout; }
      set => throw new NotSupportedException();
    }

    public int PropagationDelay { get; set; }

    private readonly ILog _log;
    public ILog Log { get { return _log; } }

    public override string ToString()
    {
      try
      {
        // Any failure while reading the serial falls back to the plain VID/PID text, so logging in
        // the open-failure path cannot throw again.
        var serial = _device.GetSerialNumber();
        if (!string.IsNullOrWhiteSpace(serial))
        {
          return $"VID:0x{_device.Attributes.VendorId:X4} PID:0x{_device.Attributes.ProductId:X4} Serial:{serial}";
        }
      }
      catch (Exception) { }

      return $"VID:0x{_device.Attributes.VendorId:X4} PID:0x{_device.Attributes.ProductId:X4}";
    }

    private void OpenHelper()
    {
      try
      {
        _device.OpenDevice();
        // The read loop starts before IsOpen is set, so data can arrive while the device details
        // are still being logged.
        _device.Read(ReadProcess);

        var manufacturer = _device.GetManufacturer();
        Log.Info("Manufacturer: " + manufacturer);

        var serial = _device.GetSerialNumber();
        Log.Info("Serial: 0x" + serial);

        var productName = _device.GetProductName();
        Log.Info("Product: " + productName);

        IsOpen = true;

        this.Log.Info("Opened HID connection '" + this.ToString() + "'");
      }
      catch (Exception ex)
      {
        this.Log.Warn("Open HID connection '" + this.ToString() + "' failed", ex);
        // Closing after a failed open leaves IsOpen false before the exception is passed on to the
        // caller.
        this.CloseHelper();
        throw;
      }
    }

    private void CloseHelper()
    {
      try
      {
        _device.CloseDevice();
        if (this.IsOpen) this.Log.Info("HID connection closed");
      }
      catch (Exception ex)
      {
        this.Log.Warn("Close HID connection failed", ex);
      }

      // IsOpen is cleared even when CloseDevice throws, so a later Open will not try to close
      // again.
      IsOpen = false;
    }

    private static string GetConnectionString(HidDevice hidDevice)
    {
      try
      {
        var serial = hidDevice.GetSerialNumber();
        if (!string.IsNullOrWhiteSpace(serial))
        {
          return $"HID({hidDevice.Attributes.VendorId:X4}/{hidDevice.Attributes.ProductId:X4}/{serial})";
        }
      }
      catch (Exception) { }

      return $"HID({hidDevice.Attributes.VendorId:X4}/{hidDevice.Attributes.ProductId:X4})";
    }

    /// <summary>
    /// Reports here start with a one-byte length followed by the payload; a report shorter than its
    /// length byte is dropped.
    /// </summary>
    private void ReadProcessWorker(HidReport report)
    {
      lock (this)
      {
        try
        {
          if (report.Data.Length < 1) return; // No data
          byte size = report.Data[0];
          if (report.Data.Length < 1 + size) return; // No data

          if (this.Log.Level >= LogLevel.Debug)
            this.Log.Debug("RX: " + BinaryString.ToString(report.Data, 1, size));

          DataReceived(this, new DataReceivedEventArgs(report.Data, 1, size));
        }
        catch (Exception ex)
        {
          this.Log.Warn("Exception in handler of DataReceived event", ex);
        }

        // The next read is queued even after a handler fails, so one bad handler does not stop
        // reception; it is not queued once the connection is closed or the device is gone.
        if (IsOpen && report.ReadStatus != HidDeviceData.ReadStatus.NotConnected)
          _device.ReadReport(ReadProcessWorker);
      }
    }

    private void ReadProcess(HidDeviceData report)
    {
      lock (this)
      {
        try
        {
          // Byte 0 is the report ID and byte 1 the payload length, matching the layout
          // TransmitData writes.
          var reportID = report.Data[0];
          var size = report.Data[1];

          if (this.Log.Level >= LogLevel.Debug)
            this.Log.Debug("RX: " + BinaryString.ToString(report.Data, 2, size));

          DataReceived(this, new DataReceivedEventArgs(report.Data, 2, size));
        }
        catch (Exception ex)
        {
          this.Log.Warn("Exception in handler of DataReceived event", ex);
        }

        // The read is re-armed after each callback, including after a handler throws, to keep
        // receiving continuously; it is not re-armed once the connection is closed (a read on a
        // closed device would open it again) or the device is gone.
        if (IsOpen && report.Status != HidDeviceData.ReadStatus.NotConnected)
          _device.Read(ReadProcess);
      }
    }
  }
}
