// Stand-in for the vCloud terminal SDK (Alsaren.vCloud.Common.FIS): terminals of the old (IvCloudTerminal) and new (IvCloudTerminalV2)
// server, logged on to the in-process vCloudStandInServer, serving their features by TerminalFeatureType.
using System;
using System.Collections.Generic;
using System.Linq;
using FISLib;
using FISLib.Connect;
using Alsaren.vCloud.Common.FIS.AfterSales;
using Alsaren.vCloud.Common.FIS.Log;
using Alsaren.vCloud.Common.FIS.Remedicals;
using Alsaren.vCloud.Common.FIS.Teaching;
using Alsaren.vCloud.Common.FIS.Upgraders;

namespace Alsaren.vCloud.Common.FIS
{
    /// <summary>
    /// 终端功能类型
    /// </summary>
    public enum TerminalFeatureType
    {
        Gateway,
        EchoLink,
        MultiUser,
        Remedical,
        Teaching,
        AfterSales,
        Consultation,
        Log,
        Upgraders,
        LiveVideo
    }

    /// <summary>
    /// 账号信息
    /// </summary>
    public class AccountInfo
    {
        public string Name { get; set; }

        public string Password { get; set; }

        public bool IsUserDefined { get; set; }
    }

    /// <summary>
    /// 终端连接信息
    /// </summary>
    public class ConnectionInfo
    {
        public string ServerUrl { get; set; }

        public AccountInfo Account { get; set; }

        public string Organization { get; set; }

        public string DeviceMode { get; set; }

        public string SerialNumber { get; set; }

        public string USCPU { get; set; }

        public string USOS { get; set; }

        public string SoftwareVersion { get; set; }

        public IEnumerable<TerminalFeatureType> EnabledFeatures { get; set; }

        public string LoginSource { get; set; }

        public FISPlatform Platform { get; set; }

        public string LanguageName { get; set; }

        public string DeviceType { get; set; }

        public string FISFolder { get; set; }

        public int USScreenHeight { get; set; }

        public int USScreenWidth { get; set; }

        public Version FISIMPLVersion { get; set; }

        public bool IsOnlyUsedToRegister { get; set; }
    }

    /// <summary>
    /// 服务器地址
    /// </summary>
    public class ServerInfo
    {
        public ServerInfo(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; }

        public int Port { get; }
    }

    /// <summary>
    /// 直播推流状态参数
    /// </summary>
    public class LiveNotificationArgs : EventArgs
    {
        public LiveNotificationArgs(bool isLive, int liveWidth, int liveHeight)
        {
            IsLive = isLive;
            LiveWidth = liveWidth;
            LiveHeight = liveHeight;
        }

        public bool IsLive { get; }

        public int LiveWidth { get; }

        public int LiveHeight { get; }
    }

    /// <summary>
    /// 旧服务器终端
    /// </summary>
    public interface IvCloudTerminal : IDisposable
    {
        string UniqueId { get; }

        TerminalStatus Status { get; }

        string Url { get; }

        string DeviceCode { get; }

        event EventHandler StatusChanged;

        T GetFeature<T>(TerminalFeatureType featureType) where T : class;

        void UpdateFeatures(IEnumerable<TerminalFeatureType> features);

        void Disconnect();

        IEnumerable<string> GetOrganizations(string keyWord);

        bool UpdatelTerminalOrganizationName(string organizationName, bool createNewOrganization);

        string GetOrganizationName();
    }

    /// <summary>
    /// 新服务器终端
    /// </summary>
    public interface IvCloudTerminalV2 : IDisposable
    {
        string UniqueId { get; }

        TerminalStatus Status { get; }

        string Url { get; }

        string DeviceCode { get; }

        bool UseSSL { get; }

        event EventHandler StatusChanged;

        T GetFeature<T>(TerminalFeatureType featureType) where T : class;

        void UpdateFeatures(IEnumerable<TerminalFeatureType> features);

        void Disconnect();

        string GetOrganizationName();

        bool IsEncryptedShow();

        bool SetIsEncryptedShow(bool isEncryptedShow);
    }

    /// <summary>
    /// 终端功能基类（Gateway、EchoLink、MultiUser直接使用）
    /// </summary>
    public class TerminalFeature : IDisposable
    {
        public TerminalFeature(vCloudTerminalBase terminal, TerminalFeatureType featureType)
        {
            Terminal = terminal;
            FeatureType = featureType;
        }

        public vCloudTerminalBase Terminal { get; }

        public TerminalFeatureType FeatureType { get; }

        public bool IsDisposed { get; private set; }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }
    }

    /// <summary>
    /// 终端公共部分：登录到进程内的vCloud替身服务器，并按功能类型提供功能
    /// </summary>
    public abstract class vCloudTerminalBase : IDisposable
    {
        private readonly Dictionary<TerminalFeatureType, object> _features = new Dictionary<TerminalFeatureType, object>();
        private readonly object _lock = new object();

        protected vCloudTerminalBase(ConnectionInfo connectionInfo, bool isOldServer, bool useSSL)
        {
            ConnectionInfo = connectionInfo;
            IsOldServer = isOldServer;
            UseSSL = useSSL;
            Url = connectionInfo?.ServerUrl;
            Status = TerminalStatus.Offline;
        }

        public bool IsOldServer { get; }

        public ConnectionInfo ConnectionInfo { get; }

        public string AccountName => ConnectionInfo?.Account?.Name;

        public string UniqueId { get; private set; }

        public TerminalStatus Status { get; private set; }

        public string Url { get; }

        public bool UseSSL { get; }

        public string DeviceCode { get; private set; }

        public event EventHandler StatusChanged;

        /// <summary>
        /// 登录替身服务器（账号、密码、服务器地址都不为空才能登录）
        /// </summary>
        internal void Logon(string uniqueId)
        {
            var account = vCloudStandInServer.Instance.Logon(this, uniqueId);
            if (account == null)
            {
                SetStatus(TerminalStatus.Offline);
                return;
            }
            UniqueId = account.UniqueId;
            DeviceCode = account.DeviceCode;
            Status = TerminalStatus.Logon;
            UpdateFeatures(ConnectionInfo.EnabledFeatures);
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Disconnect()
        {
            vCloudStandInServer.Instance.Logoff(this);
            ClearFeatures();
            SetStatus(TerminalStatus.Offline);
        }

        public void UpdateFeatures(IEnumerable<TerminalFeatureType> features)
        {
            if (ConnectionInfo != null)
            {
                ConnectionInfo.EnabledFeatures = features?.ToList();
            }
            if (Status != TerminalStatus.Logon)
            {
                return;
            }
            var served = new HashSet<TerminalFeatureType>(features ?? Enumerable.Empty<TerminalFeatureType>())
            {
                TerminalFeatureType.Log, TerminalFeatureType.Upgraders, TerminalFeatureType.LiveVideo
            };
            lock (_lock)
            {
                foreach (var type in _features.Keys.Where(t => !served.Contains(t)).ToList())
                {
                    (_features[type] as IDisposable)?.Dispose();
                    _features.Remove(type);
                }
                foreach (var type in served.Where(t => !_features.ContainsKey(t)))
                {
                    var feature = CreateFeature(type);
                    if (feature != null)
                    {
                        _features.Add(type, feature);
                    }
                }
            }
        }

        public T GetFeature<T>(TerminalFeatureType featureType) where T : class
        {
            lock (_lock)
            {
                return _features.TryGetValue(featureType, out var feature) ? feature as T : null;
            }
        }

        public string GetOrganizationName()
        {
            return vCloudStandInServer.Instance.FindAccount(UniqueId)?.Organization;
        }

        public virtual void Dispose()
        {
            if (Status == TerminalStatus.Logon)
            {
                vCloudStandInServer.Instance.Logoff(this);
                Status = TerminalStatus.Offline;
            }
            ClearFeatures();
        }

        private object CreateFeature(TerminalFeatureType type)
        {
            switch (type)
            {
                case TerminalFeatureType.Remedical:
                    return new RemedicalFeature(this);
                case TerminalFeatureType.Teaching:
                    return new TeachingFeature(this);
                case TerminalFeatureType.AfterSales:
                    return new AfterSalesFeature(this);
                case TerminalFeatureType.Log:
                    return new LogFeature(this);
                case TerminalFeatureType.Upgraders:
                    return new UpgradersFeature(this);
                case TerminalFeatureType.LiveVideo:
                case TerminalFeatureType.Consultation:
                    return LiveFeatures.Create(type, this);
                default:
                    return new TerminalFeature(this, type);
            }
        }

        private void ClearFeatures()
        {
            lock (_lock)
            {
                foreach (var feature in _features.Values)
                {
                    (feature as IDisposable)?.Dispose();
                }
                _features.Clear();
            }
        }

        private void SetStatus(TerminalStatus status)
        {
            var changed = Status != status;
            Status = status;
            if (changed)
            {
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// 旧服务器终端
    /// </summary>
    public class vCloudTerminal : vCloudTerminalBase, IvCloudTerminal
    {
        public vCloudTerminal(ConnectionInfo connectionInfo) : base(connectionInfo, true, false)
        {
        }

        public IEnumerable<string> GetOrganizations(string keyWord)
        {
            return vCloudStandInServer.Instance.GetOrganizations(keyWord);
        }

        public bool UpdatelTerminalOrganizationName(string organizationName, bool createNewOrganization)
        {
            return vCloudStandInServer.Instance.UpdateOrganization(UniqueId, organizationName, createNewOrganization);
        }
    }

    /// <summary>
    /// 新服务器终端
    /// </summary>
    public class vCloudTerminalV2 : vCloudTerminalBase, IvCloudTerminalV2
    {
        public vCloudTerminalV2(ConnectionInfo connectionInfo, bool useSSL) : base(connectionInfo, false, useSSL)
        {
        }

        public bool IsEncryptedShow()
        {
            return vCloudStandInServer.Instance.FindAccount(UniqueId)?.IsEncryptedShow ?? false;
        }

        public bool SetIsEncryptedShow(bool isEncryptedShow)
        {
            var account = vCloudStandInServer.Instance.FindAccount(UniqueId);
            if (account == null || Status != TerminalStatus.Logon)
            {
                return false;
            }
            account.IsEncryptedShow = isEncryptedShow;
            return true;
        }
    }
}
