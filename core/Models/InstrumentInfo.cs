/*
 * Carries the instrument's serial number, run time, port, running state and firmware version as
 * plain settable values.
 */
namespace PellaRa.BridaRa.Models
{
    /// <summary>What the instrument information window shows.</summary>
    public class InstrumentInfo
    {
        public string SerialNo { get; set; }
        public int RunMinutes { get; set; }
        public string PortName { get; set; }
        public bool IsRunning { get; set; }
        public string FirmwareVersion { get; set; }
    }
}
