/*
 * Contract for reading the board vendor check and cached IoT service info.
 */
using System.Threading.Tasks;

namespace CalleLio.Platforms.Device;

public interface IPlatformImplIotInfoService
{
    bool CheckIsVelsatecMachine();

    Task<string> GetIotDeviceIdAsync();

    Task<CalleLio.Device.IotServiceInfo> GetIotServiceInfoAsync(bool canUseCache);
}
