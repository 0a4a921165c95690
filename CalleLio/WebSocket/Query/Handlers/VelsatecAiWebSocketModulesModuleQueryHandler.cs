/*
 * Answers Modules queries with whether the ClassAi feature is usable: a compute service must exist
 * in either the DF15 or the DF16 set, and either a student camera or a supported local UHD camera
 * must be found.
 */
using CalleLio.Device;
using CalleLio.Environment;
using CalleLio.Logging;
using CalleLio.ServiceDiscovery;
using CalleLio.WebSocket.Models;

namespace CalleLio.WebSocket.Query.Handlers;

internal class VelsatecAiWebSocketModulesModuleQueryHandler(IDeviceService deviceService, IEnvironmentService environmentService) : VelsatecAiWebSocketQueryHandler
{
	private readonly IDeviceService _deviceService = deviceService;

	private readonly IEnvironmentService _environmentService = environmentService;

	public override string ModuleName => "Modules";

	public override async Task<VelsatecAiWebSocketQueryResultData> HandleAsync(string[] nodes, bool isSecure)
	{
		if (nodes.Length == 1)
		{
			var usableResult = await GetUsabilityQueryDataAsync();
			return SuccessfulResultData(new
			{
				ClassAI = usableResult
			});
		}

		var module = nodes[1];

		// Only the exact node "ClassAi" matches; the bare query returns the same value wrapped
		// under ClassAI.
		return module switch
		{
			"ClassAi" => SuccessfulResultData(await GetUsabilityQueryDataAsync()),
			_ => CreateResultData(VelsatecAiWebSocketErrorCodes.NoMatchedQueryPath)
		};
	}

	private async Task<object> GetUsabilityQueryDataAsync()
	{
		// 检查计算服务可用性
		var availabilitySet = await _environmentService.GetAvailableServicesAsync();

		var df15AvailabilitySet = availabilitySet.DF15;
		var df16AvailabilitySet = availabilitySet.DF16;

		var isComputingAvailable = df15AvailabilitySet.IsGarvifenExist || df16AvailabilitySet.IsGarvifenExist;

		// 检查设备可用性，先检查有学生摄像头的存在，再检查本机是否有UHD摄像头
		var isDeviceAvailable = (df16AvailabilitySet.IsGarvifenExist ? df16AvailabilitySet.Cameras?.Any(x => x.IsStudentCameraService()) : df15AvailabilitySet.Cameras?.Any(x => x.IsStudentCameraService())) ?? false;

		// The camera check above uses DF16's list when DF16 has a compute service and DF15's list
		// otherwise, and a null list counts as no camera; local devices are queried only when that
		// check fails.
		if (!isDeviceAvailable)
		{
			var devices = await _deviceService.GetLocalMediaDeviceListAsync();

			// Device names are compared with the supported UHD names ignoring case, and devices
			// without a name are skipped.
			isDeviceAvailable = devices.Any(device => device.Name != null && SupportDevices.FUhdCameraNames.Any(cameraName => cameraName.ToLower().Equals(device.Name.ToLower())));
		}

		Log.Message($"[WebSocket] [{ModuleName}] ClassAi可用性检测：计算服务可用性：{isComputingAvailable}，摄像头可用性：{isDeviceAvailable}");

		return new
		{
			Availability = isComputingAvailable && isDeviceAvailable
		};
	}
}
