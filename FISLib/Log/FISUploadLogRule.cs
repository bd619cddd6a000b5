/*
 * Describes a log upload rule: an on/off switch, whether uploads are manual or automatic, and
 * which log categories to send.
 */
using System.Collections.Generic;

namespace FISLib.Log
{
    /// <summary>
    /// 日志上传开关
    /// </summary>
    public enum FISUploadLogStatus
    {
        Disabled,
        Enabled,
    }

    /// <summary>
    /// 日志上传规则类型
    /// </summary>
    public enum FISUploadLogRuleType
    {
        Manual,
        Automatic,
    }

    /// <summary>
    /// 服务器下发的日志上传规则
    /// </summary>
    public class FISUploadLogRule
    {
        public FISUploadLogStatus UploadLogStatus { get; set; }

        public FISUploadLogRuleType RuleType { get; set; }

        /// <summary>
        /// 需要上传的日志类别
        /// </summary>
        public List<FISDeviceLogCategory> LogCategories { get; set; }

        /// <summary>
        /// A default-constructed rule is Disabled and Manual, the zero members of both enums, with
        /// LogCategories null.
        /// </summary>
        public FISUploadLogRule()
        {
        }

        public FISUploadLogRule(FISUploadLogStatus uploadLogStatus, FISUploadLogRuleType ruleType, List<FISDeviceLogCategory> logCategories)
        {
            UploadLogStatus = uploadLogStatus;
            RuleType = ruleType;
            // The list is stored by reference, so later changes by the caller show up in the rule.
            LogCategories = logCategories;
        }
    }
}
