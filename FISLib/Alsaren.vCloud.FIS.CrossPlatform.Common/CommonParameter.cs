namespace Alsaren.vCloud.FIS.CrossPlatform.Common
{
    /// <summary>
    /// Parameters of the running FIS that every part of it reads (machine id, Sonopost mode).
    /// </summary>
    public class CommonParameter
    {
        public static CommonParameter Instance { get; } = new CommonParameter();

        private CommonParameter()
        {
        }

        /// <summary>
        /// Id of the ultrasound machine FIS works for.
        /// </summary>
        public string MachineId { get; set; }

        /// <summary>
        /// Whether the machine is a Sonopost.
        /// </summary>
        public bool IsSonopost { get; private set; }

        public void SetIsSonopost(bool isSonopost)
        {
            IsSonopost = isSonopost;
        }
    }
}
