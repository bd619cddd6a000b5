/*
 * Contract for the machine's link to vCloud. It covers updating the ultrasound machine's info,
 * choosing a server and connecting with an account and feature settings. While connected it also
 * manages features, the organization, the encrypted-show flag and the Flutter page. Connect
 * returns the terminal's status, and in non-JsonRpc mode later changes arrive through
 * FISDeviceStatusChanged.
 */
using System;
using System.Collections.Generic;

namespace FISLib.Connect
{
    /// <summary>
    /// 连接服务：超声机信息、连接/断开vCloud服务器、功能、机构等
    /// </summary>
    public interface IConnectionService : IService, IDisposable
    {
        /// <summary>
        /// 终端状态变化（非JsonRpc模式）
        /// </summary>
        event EventHandler<FISDeviceStatusInfo> FISDeviceStatusChanged;

        UltrasoundMachineInfo UpdateUltrasoundMachineInfo(UltrasoundMachineInfo ultrasoundMachineInfo);

        /// <summary>
        /// The SDK choice and the unique and terminal ids are passed beside the connection info;
        /// the returned Status tells whether the terminal logged on.
        /// </summary>
        FISDeviceStatusInfo Connect(FISConnectionInfo fisConnectionInfo, bool isUseOldTerminalSdk, string uniqueId, string terminalId);

        FISServerInfo GetFasterServer(bool isOldServer);

        void Disconnect();

        void UpdateFeatures(FISFeatureSettings featureSettings);

        IEnumerable<string> GetOrganizations(string keyWord);

        bool UpdateDeviceOrganizationName(string organizationName, bool createNewOrganization);

        string GetOrganizationName();

        string GetCurrentFISPackageVersion();

        bool IsEncryptedShow();

        bool SetIsEncryptedShow(bool isEncryptedShow);

        /// <summary>
        /// 停止JsonRpc传输（停止FIS）
        /// </summary>
        void StopJsonRpcTransmission();

        string GetQRStringForVCloudLogin();

        bool GetCurrentDeviceStatusIsLogon();

        void SetIsSonopost(bool isSonopost);

        FISUSMachineInfoForFlutter GetUSMachineInfoForFlutter();

        void HideFlyinsonoPageForFlutter();

        void CloseFlyinsonoPageForFlutter();
    }
}
