/*
 * Four on/off switches for vCloud features, passed with Connect or through UpdateFeatures of the
 * connection service.
 */
namespace FISLib.Connect
{
    /// <summary>
    /// 启用的vCloud功能
    /// </summary>
    public class FISFeatureSettings
    {
        public bool RemedicalEnabled { get; set; }

        public bool TeachingEnabled { get; set; }

        public bool AfterSalesEnabled { get; set; }

        public bool ConsultationEnabled { get; set; }
    }
}
