/*
 * Plain data holders for video dimensions: FISImageSize carries a width and height,
 * FISRemoteImageSize adds the id of the remote user that size belongs to, and
 * FISLiveNotificationArgs pairs a live flag with the live image size. No constructor checks its
 * values, so zero or negative sizes pass through unchanged.
 */
namespace FISLib.LiveVideo
{
    /// <summary>
    /// 图像尺寸
    /// </summary>
    public class FISImageSize
    {
        /// <summary>
        /// Leaves Width and Height at 0 for callers that set the properties afterwards.
        /// </summary>
        public FISImageSize()
        {
        }

        public FISImageSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    /// <summary>
    /// 远端用户视频的图像尺寸
    /// </summary>
    public class FISRemoteImageSize : FISImageSize
    {
        public FISRemoteImageSize()
        {
        }

        public FISRemoteImageSize(int width, int height, string userId)
            : base(width, height)
        {
            UserId = userId;
        }

        public string UserId { get; set; }
    }

    /// <summary>
    /// 直播状态通知参数
    /// </summary>
    public class FISLiveNotificationArgs
    {
        public FISLiveNotificationArgs()
        {
        }

        public FISLiveNotificationArgs(bool isLive, int liveWidth, int liveHeight)
        {
            IsLive = isLive;
            LiveWidth = liveWidth;
            LiveHeight = liveHeight;
        }

        public bool IsLive { get; set; }

        public int LiveWidth { get; set; }

        public int LiveHeight { get; set; }
    }
}
