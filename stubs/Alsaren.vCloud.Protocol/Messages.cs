// Stand-in for the vCloud protocol library (Alsaren.vCloud.Protocol.Messages.*): the message DTOs the FIS terminal sends to the vCloud server.
using System;
using Alsaren.IUS.Common.IO;
using FISLib.AfterSales;

namespace Alsaren.vCloud.Protocol.Messages.Upgrade
{
    /// <summary>
    /// 升级包平台
    /// </summary>
    public enum UpgradePlatform
    {
        iOS,
        Windows,
        Android
    }

    /// <summary>
    /// 升级类型
    /// </summary>
    public enum UpgradeType
    {
        Full,
        Patch
    }
}

namespace Alsaren.vCloud.Protocol.Messages.Terminal.Remedical.TerminialLog
{
    /// <summary>
    /// 终端设备日志
    /// </summary>
    public class TerminalDeviceLogMessage
    {
        public DateTime DeviceLogTime { get; set; }

        public string LogContent { get; set; }
    }
}

namespace Alsaren.vCloud.Protocol.Messages.Live
{
    /// <summary>
    /// 会诊接收方
    /// </summary>
    public class RecipientInfo
    {
        public string Id { get; set; }

        public FISLib.Consultation.FISConsultationRoleType RoleType { get; set; }
    }
}

namespace Alsaren.vCloud.Protocol.Messages.Client.AfterSales
{
    /// <summary>
    /// 远程维护任务执行结果
    /// </summary>
    public class ProcessReslut
    {
        public string TargetId { get; set; }

        public FISProcessDetailType RunTaskType { get; set; }

        public FISProcessStatus RunTaskStatus { get; set; }

        public string Detail { get; set; }

        public double Percent { get; set; }

        public string Source { get; set; }

        public string FileToken { get; set; }
    }

    /// <summary>
    /// 远程维护请求的处理结果
    /// </summary>
    public class TerminalProcessResultRequest
    {
        public string TargetId { get; set; }

        public string Content { get; set; }

        public bool IsSuccess { get; set; }

        public string Result { get; set; }

        public FISRemoteMaintenanceType RemoteMaintenanceType { get; set; }

        public ByteBuffer FileData { get; set; }
    }
}
