// Stand-in for the vCloud terminal SDK (Alsaren.vCloud.Common.FIS): terminal builders, server selection by TCP probe, the initializer
// and the device tester; terminals log on to the in-process vCloudStandInServer.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using FISLib.Connect;
using FISLib.Test;

namespace Alsaren.vCloud.Common.FIS
{
    /// <summary>
    /// 服务器探测结果
    /// </summary>
    public enum ServerTestResult
    {
        Invalid,
        Old,
        NewHttp,
        NewHttps,
        Success,
        Secured,
        ProxyRedirect,
        SuccessWithRedirect
    }

    /// <summary>
    /// 旧服务器终端构建
    /// </summary>
    public class vCloudTerminalBuilder
    {
        /// <summary>
        /// 连接旧服务器：服务器地址、账号、密码齐全时返回已登录的终端，否则返回未登录的终端
        /// </summary>
        public IvCloudTerminal Connect(ConnectionInfo connectionInfo, bool isUseOldTerminalSdk, string uniqueId, string terminalId)
        {
            vCloudStandInServer.Instance.AddKnownServer(connectionInfo?.ServerUrl, true);
            var terminal = new vCloudTerminal(connectionInfo);
            terminal.Logon(string.IsNullOrEmpty(uniqueId) ? terminalId : uniqueId);
            return terminal;
        }

        public static ServerInfo GetFasterServer(string fisFolder)
        {
            return vCloudStandInServer.Instance.GetFasterServer(true);
        }
    }

    /// <summary>
    /// 新服务器终端构建
    /// </summary>
    public class vCloudTerminalBuilderV2
    {
        public IvCloudTerminalV2 Connect(ConnectionInfo connectionInfo, bool useSSL, bool isUseOldTerminalSdk, string uniqueId, string terminalId)
        {
            vCloudStandInServer.Instance.AddKnownServer(connectionInfo?.ServerUrl, false);
            var terminal = new vCloudTerminalV2(connectionInfo, useSSL);
            terminal.Logon(string.IsNullOrEmpty(uniqueId) ? terminalId : uniqueId);
            return terminal;
        }

        public static ServerInfo GetFasterServer(string fisFolder)
        {
            return vCloudStandInServer.Instance.GetFasterServer(false);
        }
    }

    /// <summary>
    /// 探测host:port上的服务器：无应答为Invalid，回HTTP为NewHttp，能TLS握手为NewHttps，其它应答为Old
    /// </summary>
    public class vCloudServerSelector : IDisposable
    {
        private const int Timeout = 3000;
        private readonly string _host;
        private readonly int _port;

        public vCloudServerSelector(string host, int port)
        {
            _host = host;
            _port = port;
        }

        public ServerTestResult Select()
        {
            if (!CanConnect(_host, _port))
            {
                return ServerTestResult.Invalid;
            }
            if (Probe(stream =>
            {
                var request = Encoding.ASCII.GetBytes($"HEAD / HTTP/1.0\r\nHost: {_host}\r\n\r\n");
                stream.Write(request, 0, request.Length);
                var reply = new byte[5];
                var read = 0;
                int n;
                while (read < reply.Length && (n = stream.Read(reply, read, reply.Length - read)) > 0)
                {
                    read += n;
                }
                return Encoding.ASCII.GetString(reply, 0, read) == "HTTP/";
            }))
            {
                return ServerTestResult.NewHttp;
            }
            if (Probe(stream =>
            {
                using (var ssl = new SslStream(stream, true, (s, c, ch, e) => true))
                {
                    ssl.AuthenticateAsClient(_host);
                    return true;
                }
            }))
            {
                return ServerTestResult.NewHttps;
            }
            return ServerTestResult.Old;
        }

        public void Dispose()
        {
        }

        internal static bool CanConnect(string host, int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(host, port).Wait(Timeout) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool Probe(Func<Stream, bool> talk)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    if (!client.ConnectAsync(_host, _port).Wait(Timeout))
                    {
                        return false;
                    }
                    var stream = client.GetStream();
                    stream.ReadTimeout = Timeout;
                    stream.WriteTimeout = Timeout;
                    return talk(stream);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// SDK初始化
    /// </summary>
    public static class vCloudTerminalInitializer
    {
        public static bool IsInitialized { get; private set; }

        public static void Initialize(bool isDebugMode)
        {
            IsInitialized = vCloudStandInServer.Instance != null;
        }
    }

    /// <summary>
    /// 设备连接测试：服务器无应答为ConnectFail，账号或密码为空/错误为登录失败，否则成功
    /// </summary>
    public static class vCloudTerminalTester
    {
        public static FISDeviceTestResult Test(string host, int port, string account, string password)
        {
            if (!vCloudServerSelector.CanConnect(host, port))
            {
                return FISDeviceTestResult.ConnectFail;
            }
            var isOldServer = port == 9096;
            var info = new ConnectionInfo
            {
                ServerUrl = $"{host}:{port}",
                Account = new AccountInfo { Name = account, Password = password, IsUserDefined = true },
                EnabledFeatures = new TerminalFeatureType[0]
            };
            vCloudTerminalBase terminal = isOldServer ? (vCloudTerminalBase)new vCloudTerminal(info) : new vCloudTerminalV2(info, false);
            using (terminal)
            {
                terminal.Logon(null);
                return terminal.Status == TerminalStatus.Logon ? FISDeviceTestResult.Success : FISDeviceTestResult.LoginFail;
            }
        }
    }
}
