/*
 * Answers Feedback queries about the recording class. With only the module node it returns the
 * classroom info, both server endpoints and the camera and microphone stream lists; with a second
 * node it returns just one of those parts. Stream lists are gathered only on secure connections:
 * otherwise they are empty in the full answer, and a single stream query gets an SslProtocolOnly
 * error. Camera streams combine locally recorded cameras with forwardable webcams, which go
 * through the media proxy when its endpoint is known.
 */
using CalleLio.Device;
using CalleLio.Logging;
using CalleLio.ServiceDiscovery;
using CalleLio.WebSocket.Models;

// ReSharper disable SuggestVarOrType_Elsewhere

namespace CalleLio.WebSocket.Query.Handlers;

internal class VelsatecAiWebSocketFeedbackModuleQueryHandler(
	Classroom.IAiClassroomService classroomService,
	Media.IEdgeMediaProxyService mediaProxyService) : VelsatecAiWebSocketQueryHandler
{
	private readonly Classroom.IAiClassroomService _classroomService = classroomService;

	private readonly Media.IEdgeMediaProxyService _mediaProxyService = mediaProxyService;

	public override string ModuleName => "Feedback";

	public override async Task<VelsatecAiWebSocketQueryResultData> HandleAsync(string[] nodes, bool isSecure)
	{
		// Without a recording class no other lookup is made and the NotStarted code is returned.
		if (!_classroomService.HasRecordingClass)
		{
			return CreateResultData(VelsatecAiWebSocketErrorCodes.NotStarted);
		}

		var classInfo = _classroomService.GetClassroomInfo( out var garvifenEndPoint, out var mediaProxyEndPoint);

		// The info is copied into the query type, and the result is null when the classroom info
		// is null.
		AiClassroomQueryResult result = AiClassroomQueryResult.Create(classInfo);

		if (nodes.Length == 1)
		{
			var cameraStreams = isSecure ? await GetWebcamDeviceStreams() : new List<StreamMediaDeviceInfo>();

			var microphoneStreams = isSecure ? await GetMicrophoneDeviceStreams() : new List<StreamMediaDeviceInfo>();

			return SuccessfulResultData(new
			{
				Classroom = result,
				GarvifenServer = garvifenEndPoint,
				MediaProxyServer = mediaProxyEndPoint,
				CameraStreams = cameraStreams,
				MicrophoneStreams = microphoneStreams
			});
		}

		// Nodes beyond the second are ignored, e.g. Feedback/Classroom/x still returns the
		// classroom.
		var feedbackAction = nodes[1];

		return feedbackAction switch
		{
			"Classroom" => SuccessfulResultData(result),
			"GarvifenServer" => SuccessfulResultData(garvifenEndPoint),
			"MediaProxyServer" => SuccessfulResultData(mediaProxyEndPoint),
			"CameraStreams" => isSecure ? SuccessfulResultData(await GetWebcamDeviceStreams()) : CreateResultData(VelsatecAiWebSocketErrorCodes.SslProtocolOnly, new List<StreamMediaDeviceInfo>()),
			"MicrophoneStreams" => isSecure ? SuccessfulResultData(await GetMicrophoneDeviceStreams()) : CreateResultData(VelsatecAiWebSocketErrorCodes.SslProtocolOnly, new List<StreamMediaDeviceInfo>()),
			_ => CreateResultData(VelsatecAiWebSocketErrorCodes.NoMatchedQueryPath)
		};
	}

	private async Task<IList<StreamMediaDeviceInfo>> GetWebcamDeviceStreams()
	{
		List<StreamMediaDeviceInfo> result = [];

		var saveInfo = _classroomService.GetRecoverySaveInfo();

		if (saveInfo is null)
		{
			Log.Error($"[WebSocket] [{ModuleName}] 获取摄像头存储信息失败");
			return result;
		}

		// Local recording cameras are added first, so they stay in the result even when no webcams
		// are listed.
		result.AddRange(saveInfo.DeviceInfo?.LocalRecordingCameraInfos?.Values.ToList() ?? []);

		var webcamEndPoints = saveInfo.DeviceInfo?.Webcams?.Where(x => x.IsForwardableStreamService()).ToList();

		if (webcamEndPoints is null)
			return result;

		var mediaProxyServerEndPoint = saveInfo.MediaProxyServerInfo;

		// Without a proxy endpoint the webcams are converted as they are; with one, the forwarding
		// call supplies their streams, and a null list from it adds nothing.
		if (mediaProxyServerEndPoint is null)
		{
			var webcamDeviceInfos = webcamEndPoints.WebcamItemsToWebcamDeviceInfos();
			result.AddRange(webcamDeviceInfos);
			return result;
		}

		var forwardingResult = await _mediaProxyService.ForwardingWebcamStreams(mediaProxyServerEndPoint, webcamEndPoints);
		if (forwardingResult.StreamMediaDeviceInfos is not null)
		{
			result.AddRange(forwardingResult.StreamMediaDeviceInfos);
		}

		return result;
	}

	private Task<IList<StreamMediaDeviceInfo>> GetMicrophoneDeviceStreams()
	{
		List<StreamMediaDeviceInfo> result = [];

		var saveInfo = _classroomService.GetRecoverySaveInfo();

		if (saveInfo is null)
		{
			Log.Error($"[WebSocket] [{ModuleName}] 获取麦克风存储信息失败");
			return Task.FromResult<IList<StreamMediaDeviceInfo>>(result);
		}

		var microphoneDeviceInfos = saveInfo.DeviceInfo?.LocalRecordingMicrophoneInfos?.Values;

		// Null entries in the microphone map are skipped.
		if (microphoneDeviceInfos is not null)
			foreach (var microphoneDevice in microphoneDeviceInfos)
				if (microphoneDevice is not null)
					result.Add(microphoneDevice);

		return Task.FromResult<IList<StreamMediaDeviceInfo>>(result);
	}

	internal class AiClassroomQueryResult : Classroom.Models.AiClassroomInfo
	{
		public static AiClassroomQueryResult? Create(Classroom.Models.AiClassroomInfo? info)
		{
			// Copies only the listed fields into a new instance; null info gives null.
			return info is null ? null : new AiClassroomQueryResult
			{
				Token = info.Token,
				UserId = info.UserId,
				ClassId = info.ClassId,
				IsRecording = info.IsRecording,
				MaxDuration = info.MaxDuration,
				StartTime = info.StartTime,
				StrategyType = info.StrategyType
			};
		}
	}
}
