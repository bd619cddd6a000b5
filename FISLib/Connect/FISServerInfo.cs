/*
 * A vCloud server address with a flag telling whether it can be reached; GetFasterServer of the
 * connection service returns one.
 */
namespace FISLib.Connect
{
    /// <summary>
    /// vCloud服务器地址
    /// </summary>
    public class FISServerInfo
    {
        public string Host { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// 服务器是否可连接
        /// </summary>
        public bool IsConnectable { get; set; }

        public FISServerInfo()
        {
        }

        public FISServerInfo(string host, int port, bool isConnectable)
        {
            Host = host;
            Port = port;
            IsConnectable = isConnectable;
        }

        /// <summary>
        /// 服务器地址，格式为host:port
        /// </summary>
        public override string ToString()
        {
            // Nothing is checked: host "a" with port 443 gives "a:443", and a null Host with Port
            // 0 gives ":0".
            return $"{Host}:{Port}";
        }
    }
}
