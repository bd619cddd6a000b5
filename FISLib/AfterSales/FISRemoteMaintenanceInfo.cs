/*
 * Describes one remote maintenance command that arrives through the after-sales service's
 * RemoteMaintenanceEvent: its kind, who sent it and its extra parameters. Replies go back as
 * FISProcessResult or FISRemoteMaintenanceResult.
 */
using System.Collections.Generic;

namespace FISLib.AfterSales
{
    /// <summary>
    /// 工程师发来的远程维护命令
    /// </summary>
    public class FISRemoteMaintenanceInfo
    {
        public FISRemoteMaintenanceType RemoteMaintenanceType { get; set; }

        /// <summary>
        /// 发送者Id，回复结果时作为TargetId
        /// </summary>
        public string SenderId { get; set; }

        /// <summary>
        /// Null after the parameterless constructor; the constructor stores the list reference it
        /// is given.
        /// </summary>
        public List<FISAdditionParameter> Parameters { get; set; }

        public FISRemoteMaintenanceInfo()
        {
        }

        public FISRemoteMaintenanceInfo(FISRemoteMaintenanceType remoteMaintenanceType, string senderId, List<FISAdditionParameter> parameters)
        {
            RemoteMaintenanceType = remoteMaintenanceType;
            SenderId = senderId;
            Parameters = parameters;
        }
    }
}
