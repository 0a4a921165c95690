/*
 * Groups the endpoints that the AiStrategyConfig constructor copies; the required init properties
 * make every initializer set all three.
 */
using System.Collections.Generic;
using CalleLio.ServiceDiscovery;

namespace CalleLio.Strategy.Models
{
    internal class AiStrategyServiceEndPoints
    {
        public required ServiceEndPoint GarvifenServer { get; init; }
        public required ServiceEndPoint MediaProxyServer { get; init; }
        public required IList<ServiceEndPoint> Webcams { get; init; }
    }
}
