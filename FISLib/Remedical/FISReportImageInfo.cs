/*
 * Pairs the image addresses of a generated report with a link for sharing it; the constructor
 * keeps the given list reference rather than a copy.
 */
using System.Collections.Generic;

namespace FISLib.Remedical
{
    /// <summary>
    /// 报告图片
    /// </summary>
    public class FISReportImageInfo
    {
        /// <summary>
        /// 报告图片地址
        /// </summary>
        public List<string> ReportImages { get; set; }

        /// <summary>
        /// 报告分享地址
        /// </summary>
        public string ShareUrl { get; set; }

        public FISReportImageInfo()
        {
        }

        public FISReportImageInfo(List<string> reportImages, string shareUrl)
        {
            ReportImages = reportImages;
            ShareUrl = shareUrl;
        }
    }
}
