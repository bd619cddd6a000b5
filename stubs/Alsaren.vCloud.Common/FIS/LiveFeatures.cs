// Stand-in for the vCloud terminal SDK's feature creation (Alsaren.vCloud.Common.FIS): builds the live video and consultation
// features of a terminal logged on to the in-process vCloudStandInServer (the same classes serve the old and new server interfaces).
using Alsaren.vCloud.Common.FIS.Consultation;
using Alsaren.vCloud.Common.FIS.LiveVideos;

namespace Alsaren.vCloud.Common.FIS
{
    /// <summary>
    /// 实时视频和会诊功能的创建
    /// </summary>
    public static class LiveFeatures
    {
        public static object Create(TerminalFeatureType type, vCloudTerminalBase terminal)
        {
            switch (type)
            {
                case TerminalFeatureType.LiveVideo:
                    return new LiveVideoFeature(terminal);
                case TerminalFeatureType.Consultation:
                    return new ConsultationFeature(terminal);
                default:
                    return null;
            }
        }
    }
}
