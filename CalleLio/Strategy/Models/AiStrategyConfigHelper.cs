/*
 * Extension helpers that derive the Garvifen server URI and the list of external camera infos from
 * an AiStrategyConfig.
 */
using System;
using System.Collections.Generic;
using CalleLio.Device;
using CalleLio.Garvifen.Models;

namespace CalleLio.Strategy.Models
{
    internal static class AiStrategyConfigHelper
    {
        public static Uri GetServerHostUrl(this AiStrategyConfig strategyConfig)
        {
            return strategyConfig.GarvifenServer.GetServiceUri();
        }

        public static IReadOnlyList<GarvifenCameraInfo> GetExternalCameraInfo(this AiStrategyConfig strategyConfig)
        {
            var cameraInfos = new List<GarvifenCameraInfo>();

            // When Webcams is null, the new empty list is returned, and CreateAsync then fails
            // with CameraNotExist.
            if (strategyConfig.Webcams is {} cameraItems)
            {
                return DeviceConverter.WebcamItemsToGarvifenCameraInfos(cameraItems);
            }
            
            return cameraInfos;
        }
    }
}
