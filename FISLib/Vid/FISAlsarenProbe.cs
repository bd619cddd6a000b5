/*
 * Describes the probe an image set was taken with and the application it was set for. A
 * FISAlsarenProbe holds a name, a probe type, a frame rate and one FISAlsarenApplication. The
 * application carries an id, an original id, its name and category name, and whether the user
 * defined it.
 */
namespace FISLib.Vid
{
    /// <summary>
    /// 探头信息
    /// </summary>
    public class FISAlsarenProbe
    {
        /// <summary>
        /// Leaves Name and Application null, Type at Unknown and FrameRate at 0.
        /// </summary>
        public FISAlsarenProbe()
        {
        }

        public FISAlsarenProbe(string name, FISAlsarenProbeType type, FISAlsarenApplication application, double frameRate)
        {
            Name = name;
            Type = type;
            Application = application;
            FrameRate = frameRate;
        }

        public string Name { get; set; }

        public FISAlsarenProbeType Type { get; set; }

        public FISAlsarenApplication Application { get; set; }

        /// <summary>
        /// A double with no range check.
        /// </summary>
        public double FrameRate { get; set; }
    }

    /// <summary>
    /// 探头的应用（检查部位）信息
    /// </summary>
    public class FISAlsarenApplication
    {
        /// <summary>
        /// Leaves the strings null and IsUserDefined false.
        /// </summary>
        public FISAlsarenApplication()
        {
        }

        public FISAlsarenApplication(string applicationId, string applicationOriginalId, string applicationName, string applicationCategoryName, bool isUserDefined)
        {
            ApplicationId = applicationId;
            ApplicationOriginalId = applicationOriginalId;
            ApplicationName = applicationName;
            ApplicationCategoryName = applicationCategoryName;
            IsUserDefined = isUserDefined;
        }

        public string ApplicationId { get; set; }

        public string ApplicationOriginalId { get; set; }

        public string ApplicationName { get; set; }

        public string ApplicationCategoryName { get; set; }

        public bool IsUserDefined { get; set; }
    }
}
