/*
 * Decides whether the classroom device environment can run an AI strategy on a given device model.
 * Each method takes the discovered camera service endpoints and, except the first, the locally
 * enumerated capture devices. It returns an EnvironmentAvailabilityInfo that is Unavailable,
 * PartialAvailable or Available. The checks run as a fixed cascade, and the first failing check
 * decides the error code. A microphone check comes first where one applies. Then come both cameras
 * missing, the student camera missing and the teacher camera missing, in that order.
 */
using System.Collections.Generic;
using System.Linq;
using CalleLio.Device;
using CalleLio.Environment;
using CalleLio.ServiceDiscovery;

namespace CalleLio.Strategy
{
    /// <summary>
    /// Stateless helpers with no shared fields, so any method can be called on its own and in any
    /// order.
    /// </summary>
    internal static class AiStrategyAnalyser
    {
        /// <summary>
        /// Uses camera service endpoints only, with no microphone or local camera requirement, so a
        /// missing single camera type is reported as PartialAvailable rather than Unavailable.
        /// </summary>
        public static EnvironmentAvailabilityInfo CheckDf16LightStrategyAvailability(
            IList<ServiceEndPoint> cameraServiceInfos)
        {
            // The null-conditional with "== true" treats a null endpoint list the same as an empty
            // one: both flags become false and the result is CameraNotExist.
            var isExistTeacherCamera = cameraServiceInfos?.Any(x => x.IsTeacherCameraService()) == true;
            var isExistStudentCamera = cameraServiceInfos?.Any(x => x.IsStudentCameraService()) == true;
            // Because the both-missing case is tested first, the next two branches each see
            // exactly one camera type absent. For example, teacher present and student absent
            // gives StudentCameraException.
            if (!isExistStudentCamera && !isExistTeacherCamera)
            {
                return new EnvironmentAvailabilityInfo
                {
                    EnvironmentalState = EnvironmentAvailabilityType.Unavailable,
                    ErrorCode = ErrorCodes.CameraNotExist,
                    Message = "缺少摄像头",
                };
            }

            if (!isExistStudentCamera)
            {
                return new EnvironmentAvailabilityInfo
                {
                    EnvironmentalState = EnvironmentAvailabilityType.PartialAvailable,
                    ErrorCode = ErrorCodes.StudentCameraException,
                    Message = "缺少学生机，但是流程可以继续",
                };
            }

            if (!isExistTeacherCamera)
            {
                return new EnvironmentAvailabilityInfo
                {
                    EnvironmentalState = EnvironmentAvailabilityType.PartialAvailable,
                    ErrorCode = ErrorCodes.TeacherCameraException,
                    Message = "缺少教师机，但是流程可以继续",
                };
            }

            return new EnvironmentAvailabilityInfo
            {
                EnvironmentalState = EnvironmentAvailabilityType.Available,
                ErrorCode = ErrorCodes.Success,
                Message = "设备可用",
            };
        }

        /// <summary>
        /// Same cascade as the light variant, but a microphone among the local capture devices is
        /// required first. A local camera can also stand in for the student camera service.
        /// </summary>
        public static EnvironmentAvailabilityInfo CheckDf16StrategyAvailability(
            IList<ServiceEndPoint> cameraServiceInfos,IReadOnlyList<UniversalMediaDevice> mediaCaptureDeviceList)
        {
            // All() on an empty device list returns true, so an empty list ends here with
            // MicrophoneNotExist before any camera is examined.
            if (mediaCaptureDeviceList.All(x => x.Type != UniversalMediaDeviceType.Microphone))
            {
                return new EnvironmentAvailabilityInfo
                {
                    EnvironmentalState = EnvironmentAvailabilityType.Unavailable,
                    ErrorCode = ErrorCodes.MicrophoneNotExist,
                    Message = "麦克风不可用",
                };
            }
            
            var isExistTeacherCamera = cameraServiceInfos?.Any(x => x.IsTeacherCameraService()) == true;
            var isExistCamera = mediaCaptureDeviceList.Any(x => x.Type == UniversalMediaDeviceType.Camera);
            // The student side is satisfied by either a student camera service endpoint or any
            // local device of type Camera. So a list with only a local camera and a teacher
            // service yields Available.
            var isExistStudentCamera = cameraServiceInfos?.Any(x => x.IsStudentCameraService()) == true ||
                                       isExistCamera;
            if (!isExistStudentCamera && !isExistTeacherCamera)
            {
                return new EnvironmentAvailabilityInfo
                {
                    EnvironmentalState = EnvironmentAvailabilityType.Unavailable,
                    ErrorCode = ErrorCodes.CameraNotExist,
                    Message = "缺少摄像头",
                };
            }

            if (!isExistStudentCamera)
            {
                return new EnvironmentAvailabilityInfo
                {
                    EnvironmentalState = EnvironmentAvailabilityType.PartialAvailable,
                    ErrorCode = ErrorCodes.StudentCameraException,
                    Message = "缺少学生机，但是流程可以继续",
                };
            }

            if (!isExistTeacherCamera)
            {
                return new EnvironmentAvailabilityInfo
                {
                    EnvironmentalState = EnvironmentAvailabilityType.PartialAvailable,
                    ErrorCode = ErrorCodes.TeacherCameraException,
                    Message = "缺少教师机，但是流程可以继续",
                };
            }

            return new EnvironmentAvailabilityInfo
            {
                EnvironmentalState = EnvironmentAvailabilityType.Available,
                ErrorCode = ErrorCodes.Success,
                Message = "设备可用",
            };
        }
        
        /// <summary>
        /// On this model any camera service endpoint counts as the teacher camera, and the student
        /// camera comes only from local capture devices.
        /// </summary>
        public static EnvironmentAvailabilityInfo CheckDf15StrategyAvailability(
            IList<ServiceEndPoint> cameraServiceInfos,IReadOnlyList<UniversalMediaDevice> mediaCaptureDeviceList)
        {
            if (mediaCaptureDeviceList.All(x => x.Type != UniversalMediaDeviceType.Microphone))
            {
                return new EnvironmentAvailabilityInfo
                {
                    EnvironmentalState = EnvironmentAvailabilityType.Unavailable,
                    ErrorCode = ErrorCodes.MicrophoneNotExist,
                    Message = "麦克风不可用",
                };
            }
            
            // Any() is not filtered by service type, so a single endpoint of any kind marks the
            // teacher camera as present.
            var isExistTeacherCamera = cameraServiceInfos?.Any() == true;
            var isExistCamera = mediaCaptureDeviceList.Any(x => x.Type == UniversalMediaDeviceType.Camera);
            // Student presence mirrors isExistCamera directly; student camera service endpoints
            // play no part here.
            var isExistStudentCamera = isExistCamera;
            if (!isExistStudentCamera && !isExistTeacherCamera)
            {
                return new EnvironmentAvailabilityInfo
                {
                    EnvironmentalState = EnvironmentAvailabilityType.Unavailable,
                    ErrorCode = ErrorCodes.CameraNotExist,
                    Message = "缺少摄像头",
                };
            }

            if (!isExistStudentCamera)
            {
                return new EnvironmentAvailabilityInfo
                {
                    EnvironmentalState = EnvironmentAvailabilityType.PartialAvailable,
                    ErrorCode = ErrorCodes.StudentCameraException,
                    Message = "缺少学生机，但是流程可以继续",
                };
            }

            if (!isExistTeacherCamera)
            {
                return new EnvironmentAvailabilityInfo
                {
                    EnvironmentalState = EnvironmentAvailabilityType.PartialAvailable,
                    ErrorCode = ErrorCodes.TeacherCameraException,
                    Message = "缺少教师机，但是流程可以继续",
                };
            }

            return new EnvironmentAvailabilityInfo
            {
                EnvironmentalState = EnvironmentAvailabilityType.Available,
                ErrorCode = ErrorCodes.Success,
                Message = "设备可用",
            };
        }

        /// <summary>
        /// Only the microphone is required on this model; camera services are ignored, so the
        /// result is either unready or fully ready.
        /// </summary>
        public static EnvironmentAvailabilityInfo CheckFluxStrategyAvailability(
            IList<ServiceEndPoint> cameraServiceInfos,IReadOnlyList<UniversalMediaDevice> mediaCaptureDeviceList)
        {
            // As in the other microphone checks, an empty device list counts as having no
            // microphone and returns Unavailable.
            if (mediaCaptureDeviceList.All(x => x.Type != UniversalMediaDeviceType.Microphone))
            {
                return new EnvironmentAvailabilityInfo
                {
                    EnvironmentalState = EnvironmentAvailabilityType.Unavailable,
                    ErrorCode = ErrorCodes.MicrophoneNotExist,
                    Message = "麦克风不可用",
                };
            }
            
            return new EnvironmentAvailabilityInfo
            {
                EnvironmentalState = EnvironmentAvailabilityType.Available,
                ErrorCode = ErrorCodes.Success,
                Message = "设备可用",
            };
        }
    }
}
