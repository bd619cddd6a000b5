/*
 * Bundles what the connection service's Connect needs: the server address, the account, the
 * organization name and which vCloud features to enable.
 */
namespace FISLib.Connect
{
    /// <summary>
    /// 连接vCloud服务器的信息
    /// </summary>
    public class FISConnectionInfo
    {
        public FISServerInfo Server { get; set; }

        public FISAccountInfo Account { get; set; }

        /// <summary>
        /// 机构名称
        /// </summary>
        public string Organization { get; set; }

        public FISFeatureSettings FISFeatureSettings { get; set; }
    }
}
