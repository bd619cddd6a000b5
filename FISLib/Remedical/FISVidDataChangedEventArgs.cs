/*
 * Event data telling listeners whether a scan data item was added, updated or deleted, together
 * with the item.
 */
using System;

namespace FISLib.Remedical
{
    /// <summary>
    /// 数据(VID文件)变化参数
    /// </summary>
    public class FISVidDataChangedEventArgs : EventArgs
    {
        public FISVidDataChangedType ChangeType { get; set; }

        public FISVidData VidData { get; set; }

        public FISVidDataChangedEventArgs()
        {
        }

        public FISVidDataChangedEventArgs(FISVidDataChangedType changeType, FISVidData vidData)
        {
            ChangeType = changeType;
            VidData = vidData;
        }

        public override string ToString()
        {
            // With VidData null the three item fields print empty, e.g.
            // "ChangeType:Delete,Id:,Status:,VidFilePath:".
            return $"ChangeType:{ChangeType},Id:{VidData?.Id},Status:{VidData?.Status},VidFilePath:{VidData?.VidFilePath}";
        }
    }
}
