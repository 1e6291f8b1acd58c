using System;

namespace Ralvirix.Models.Data
{
    /// <summary>
    /// This model is used in service configuration.
    /// </summary>
    public class ServiceInfo
    {
        /// <summary>
        /// Upper limit on the number of concurrent service connections.
        /// </summary>
        public const int MAX_CONNECTIONS = 64;
        /// <summary>
        /// Timeout of fifteen minutes for service operations.
        /// </summary>
        public static readonly TimeSpan TIMEOUT = TimeSpan.FromMinutes(15);
    }
}
