// Stand-in for the vCloud terminal SDK (Alsaren.vCloud.Common.FIS.Test): the vCloud service test, whose items reach the server over TCP,
// log a test terminal on to the in-process vCloudStandInServer, upload a generated file and push a live stream, each result computed from
// what happened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using FISLib.Connect;
using FISLib.Test;
using FISLib.Vid;
using Alsaren.vCloud.Common.FIS.Remedicals;

namespace Alsaren.vCloud.Common.FIS.Test
{
    /// <summary>
    /// 测试项类型
    /// </summary>
    public enum VCloudServiceTestItemType
    {
        ServerConnection,
        TerminalLogon,
        RemedicalUpload,
        LiveUsPush
    }

    /// <summary>
    /// 测试项
    /// </summary>
    public class VCloudServiceTestItem
    {
        internal VCloudServiceTestItem(VCloudServiceTestItemType itemType)
        {
            Id = Guid.NewGuid();
            ItemType = itemType;
        }

        public Guid Id { get; }

        public VCloudServiceTestItemType ItemType { get; }

        public FISVCloudServiceTestStatus Status { get; internal set; }
    }

    /// <summary>
    /// 测试项结果
    /// </summary>
    public class VCloudServiceTestResult : EventArgs
    {
        public VCloudServiceTestResult(string testItemId, FISVCloudServiceTestStatus status, string errorMessage, string messageParam)
        {
            TestItemId = testItemId;
            Status = status;
            ErrorMessage = errorMessage;
            MessageParam = messageParam;
        }

        public string TestItemId { get; }

        public FISVCloudServiceTestStatus Status { get; }

        public string ErrorMessage { get; }

        public string MessageParam { get; }
    }

    /// <summary>
    /// 旧服务器直播测试推流通知
    /// </summary>
    public static class LiveUsServiceTest
    {
        public static event EventHandler<LiveNotificationArgs> LiveNotification;

        internal static void Notify(object sender, LiveNotificationArgs args)
        {
            LiveNotification?.Invoke(sender, args);
        }
    }

    /// <summary>
    /// 新服务器直播测试推流通知
    /// </summary>
    public static class LiveUsServiceTestV2
    {
        public static event EventHandler<LiveNotificationArgs> LiveNotification;

        internal static void Notify(object sender, LiveNotificationArgs args)
        {
            LiveNotification?.Invoke(sender, args);
        }
    }

    public interface IVCloudServiceTest
    {
        IEnumerable<VCloudServiceTestItem> Items { get; }

        event EventHandler<VCloudServiceTestResult> TestStatusChanged;

        event EventHandler TestFinished;

        void Execute(CancellationTokenSource cts, bool enableRemedicalService, bool enableLiveUsService, string terminalName);

        void Skip(CancellationTokenSource cts);

        void Retry(CancellationTokenSource cts);

        void Close();
    }

    /// <summary>
    /// vCloud服务测试：按顺序执行各测试项，某项失败时停在该项等待重试或跳过
    /// </summary>
    public class VCloudServiceTest : IVCloudServiceTest
    {
        private readonly object _lock = new object();
        private readonly List<VCloudServiceTestItem> _items;
        private readonly bool _isOldServer;
        private readonly string _server;
        private readonly int _port;
        private readonly string _workingFolder;
        private readonly string _terminalVersion;
        private readonly int _screenWidth;
        private readonly int _screenHeight;
        private readonly string _usModel;
        private readonly string _deviceType;
        private bool _enableRemedical;
        private bool _enableLiveUs;
        private string _terminalName;
        private int _currentIndex;
        private vCloudTerminalBase _terminal;

        public VCloudServiceTest(bool secured, string server, int port, string currentUSVersion, string workingFolder, string terminalVersion, int screenWidth, int screenHeight,
            string usModel, string deviceType, bool usePort80, bool useHostVideo)
        {
            _isOldServer = secured || port == 9096;
            _server = server;
            _port = port;
            _workingFolder = workingFolder;
            _terminalVersion = terminalVersion;
            _screenWidth = screenWidth;
            _screenHeight = screenHeight;
            _usModel = usModel;
            _deviceType = deviceType;
            _items = Enum.GetValues(typeof(VCloudServiceTestItemType)).Cast<VCloudServiceTestItemType>().Select(t => new VCloudServiceTestItem(t)).ToList();
        }

        public IEnumerable<VCloudServiceTestItem> Items => _items;

        public event EventHandler<VCloudServiceTestResult> TestStatusChanged;

        public event EventHandler TestFinished;

        public void Execute(CancellationTokenSource cts, bool enableRemedicalService, bool enableLiveUsService, string terminalName)
        {
            lock (_lock)
            {
                _enableRemedical = enableRemedicalService;
                _enableLiveUs = enableLiveUsService;
                _terminalName = terminalName;
                _currentIndex = 0;
                CloseTerminal();
                Run(cts);
            }
        }

        public void Skip(CancellationTokenSource cts)
        {
            lock (_lock)
            {
                if (_currentIndex < _items.Count)
                {
                    Report(_items[_currentIndex], FISVCloudServiceTestStatus.Skipped, null, null);
                    _currentIndex++;
                }
                Run(cts);
            }
        }

        public void Retry(CancellationTokenSource cts)
        {
            lock (_lock)
            {
                Run(cts);
            }
        }

        public void Close()
        {
            lock (_lock)
            {
                CloseTerminal();
            }
        }

        private void Run(CancellationTokenSource cts)
        {
            for (; _currentIndex < _items.Count; _currentIndex++)
            {
                if (cts.IsCancellationRequested)
                {
                    return;
                }
                var item = _items[_currentIndex];
                if ((item.ItemType == VCloudServiceTestItemType.RemedicalUpload && !_enableRemedical) || (item.ItemType == VCloudServiceTestItemType.LiveUsPush && !_enableLiveUs))
                {
                    Report(item, FISVCloudServiceTestStatus.Skipped, null, null);
                    continue;
                }
                Report(item, FISVCloudServiceTestStatus.Testing, null, null);
                string param = null;
                var error = RunItem(item.ItemType, ref param);
                if (cts.IsCancellationRequested)
                {
                    return;
                }
                Report(item, error == null ? FISVCloudServiceTestStatus.Passed : FISVCloudServiceTestStatus.Failed, error, param);
                if (error != null)
                {
                    return;
                }
            }
            TestFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 执行一个测试项，返回错误信息（成功为null）
        /// </summary>
        private string RunItem(VCloudServiceTestItemType itemType, ref string param)
        {
            switch (itemType)
            {
                case VCloudServiceTestItemType.ServerConnection:
                    param = $"{_server}:{_port}";
                    return vCloudServerSelector.CanConnect(_server, _port) ? null : $"Server {_server}:{_port} does not answer";
                case VCloudServiceTestItemType.TerminalLogon:
                    return Logon(ref param);
                case VCloudServiceTestItemType.RemedicalUpload:
                    return UploadTestFile(ref param);
                default:
                    return PushLive(ref param);
            }
        }

        private string Logon(ref string param)
        {
            CloseTerminal();
            if (string.IsNullOrWhiteSpace(_terminalName))
            {
                return "Terminal name is empty";
            }
            param = _terminalName;
            var password = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(_terminalName))).ToLower();
            var info = new ConnectionInfo
            {
                ServerUrl = $"{_server}:{_port}",
                Account = new AccountInfo { Name = _terminalName, Password = password, IsUserDefined = true },
                DeviceMode = _usModel,
                DeviceType = _deviceType,
                SoftwareVersion = _terminalVersion,
                FISFolder = _workingFolder,
                USScreenWidth = _screenWidth,
                USScreenHeight = _screenHeight,
                EnabledFeatures = new[] { TerminalFeatureType.Remedical }
            };
            _terminal = _isOldServer ? (vCloudTerminalBase)new vCloudTerminal(info) : new vCloudTerminalV2(info, false);
            _terminal.Logon(null);
            return _terminal.Status == TerminalStatus.Logon ? null : $"Terminal {_terminalName} could not log on";
        }

        private string UploadTestFile(ref string param)
        {
            var remedical = _terminal?.GetFeature<RemedicalFeature>(TerminalFeatureType.Remedical);
            if (remedical == null)
            {
                return "Terminal is not logged on";
            }
            var folder = string.IsNullOrEmpty(_workingFolder) ? Path.GetTempPath() : _workingFolder;
            Directory.CreateDirectory(folder);
            var filePath = Path.Combine(folder, $"vCloudTest_{DateTime.Now:yyyyMMddHHmmssfff}.dat");
            File.WriteAllBytes(filePath, Encoding.UTF8.GetBytes($"vCloud test {_terminalName} {DateTime.Now:O}"));
            try
            {
                var scanData = remedical.CreateScanData("vCloudTest", null, filePath, default(FISVidType), "vCloud test", null, UploadStatus.NotStarted);
                remedical.UploadScanData(scanData);
                param = Path.GetFileName(filePath);
                return scanData?.UploadStatus == UploadStatus.Uploaded ? null : "Upload failed";
            }
            finally
            {
                File.Delete(filePath);
            }
        }

        private string PushLive(ref string param)
        {
            if (_terminal?.Status != TerminalStatus.Logon)
            {
                return "Terminal is not logged on";
            }
            if (_screenWidth <= 0 || _screenHeight <= 0)
            {
                return $"Invalid live size {_screenWidth}x{_screenHeight}";
            }
            param = $"{_screenWidth}x{_screenHeight}";
            Action<LiveNotificationArgs> notify = args =>
            {
                if (_isOldServer)
                {
                    LiveUsServiceTest.Notify(this, args);
                }
                else
                {
                    LiveUsServiceTestV2.Notify(this, args);
                }
            };
            notify(new LiveNotificationArgs(true, _screenWidth, _screenHeight));
            Thread.Sleep(500);
            notify(new LiveNotificationArgs(false, _screenWidth, _screenHeight));
            return null;
        }

        private void Report(VCloudServiceTestItem item, FISVCloudServiceTestStatus status, string error, string param)
        {
            item.Status = status;
            TestStatusChanged?.Invoke(this, new VCloudServiceTestResult(item.Id.ToString(), status, error, param));
        }

        private void CloseTerminal()
        {
            _terminal?.Dispose();
            _terminal = null;
        }
    }
}
