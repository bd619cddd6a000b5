/*
 * Holds the id and name of the engineer doing remote maintenance, and is the payload of the
 * after-sales service's MasterChanged event.
 */
namespace FISLib.AfterSales
{
    /// <summary>
    /// 当前进行远程维护的工程师
    /// </summary>
    public class FISMasterInfo
    {
        public string UserId { get; set; }

        public string UserName { get; set; }

        public FISMasterInfo()
        {
        }

        public FISMasterInfo(string userId, string userName)
        {
            UserId = userId;
            UserName = userName;
        }
    }
}
