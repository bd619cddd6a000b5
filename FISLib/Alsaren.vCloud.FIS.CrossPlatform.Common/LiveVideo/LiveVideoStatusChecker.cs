namespace Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo
{
    /// <summary>
    /// Whether a live consultation is going on and its code, kept by the consultation feature and read by the upload of scan data.
    /// </summary>
    public class LiveVideoStatusChecker
    {
        private readonly object _lock = new object();
        private bool _isConsultationLiving;
        private string _currentConsultationCode;

        public static LiveVideoStatusChecker Instance { get; } = new LiveVideoStatusChecker();

        private LiveVideoStatusChecker()
        {
        }

        public bool IsConsultationLiving
        {
            get
            {
                lock (_lock)
                {
                    return _isConsultationLiving;
                }
            }
        }

        public string CurrentConsultationCode
        {
            get
            {
                lock (_lock)
                {
                    return _currentConsultationCode;
                }
            }
        }

        /// <summary>
        /// Sets the live consultation status; the code is cleared when it is not living.
        /// </summary>
        public void SetConsultationStatus(bool isConsultationLiving, string consultationCode)
        {
            lock (_lock)
            {
                _isConsultationLiving = isConsultationLiving;
                _currentConsultationCode = isConsultationLiving ? consultationCode : null;
            }
        }
    }
}
