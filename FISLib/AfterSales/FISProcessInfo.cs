/*
 * Reports how far a remote maintenance task has got: its percent, status and kind of step
 * (download, upload, install or execute). The after-sales service raises it through
 * ProcessChanged.
 */
namespace FISLib.AfterSales
{
    /// <summary>
    /// 远程维护任务的进度
    /// </summary>
    public class FISProcessInfo
    {
        public double Percent { get; set; }

        public FISProcessStatus Status { get; set; }

        public FISProcessDetailType DetailType { get; set; }

        public FISProcessInfo()
        {
        }

        public FISProcessInfo(double percent, FISProcessStatus status, FISProcessDetailType detailType)
        {
            Percent = percent;
            Status = status;
            DetailType = detailType;
        }
    }
}
