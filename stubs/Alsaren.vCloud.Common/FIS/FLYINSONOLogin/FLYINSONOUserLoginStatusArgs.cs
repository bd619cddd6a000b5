// Stand-in for the vCloud terminal SDK (Alsaren.vCloud.Common.FIS.FLYINSONOLogin): the FLYINSONO user login status event argument.
using System;
using FISLib.Consultation;

namespace Alsaren.vCloud.Common.FIS.FLYINSONOLogin
{
    /// <summary>
    /// FLYINSONO用户登录状态
    /// </summary>
    public class FLYINSONOUserLoginStatusArgs : EventArgs
    {
        public FLYINSONOUserLoginStatusArgs(FISConsultationUserLoginStatus status, string userId, string userName, bool isScanLogin)
        {
            Status = status;
            UserId = userId;
            UserName = userName;
            IsScanLogin = isScanLogin;
        }

        public FISConsultationUserLoginStatus Status { get; }

        public string UserId { get; }

        public string UserName { get; }

        public bool IsScanLogin { get; }
    }
}
