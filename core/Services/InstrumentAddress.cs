using System;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Where the instrument is reached: a serial port name, or the simulator's port name.</summary>
    public class InstrumentAddress
    {
        /// <summary>The port name that reaches the simulated cycler in process (a setting; null or empty: no simulator).</summary>
        public static string SimulatorPortName { get; set; } = "SIM";

        InstrumentAddress(string address)
        {
            Address = address;
        }

        public string Address { get; }

        public bool IsSimulator
        {
            get { return !string.IsNullOrEmpty(SimulatorPortName) && string.Equals(Address, SimulatorPortName, StringComparison.OrdinalIgnoreCase); }
        }

        public static InstrumentAddress CreateSerialAddress(string portName)
        {
            if (string.IsNullOrWhiteSpace(portName)) throw new ArgumentException("No port name given.", "portName");
            return new InstrumentAddress(portName.Trim());
        }
    }
}
