using System;
using System.IO.Ports;
using System.Linq;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Connects the instrument on a port, or searches the port list for one that answers.</summary>
    public static class ConnectInstrumentHelper
    {
        /// <summary>This computer's serial ports, then the simulator's port.</summary>
        public static string[] GetPortNames()
        {
            var names = SerialPort.GetPortNames().ToList();
            if (!string.IsNullOrEmpty(InstrumentAddress.SimulatorPortName)) names.Add(InstrumentAddress.SimulatorPortName);
            return names.ToArray();
        }

        /// <summary>Connects on the given port, or with null on the first port of the list where an instrument answers; false when none does.</summary>
        public static bool ConnectInstrument(string portName)
        {
            foreach (var name in portName == null ? GetPortNames() : new[] { portName })
            {
                try
                {
                    PcrInstrument.Current.Connect(InstrumentAddress.CreateSerialAddress(name));
                    return true;
                }
                catch (Exception)
                {
                    // The next port is tried.
                }
            }
            return false;
        }

        /// <summary>A thread's start for ConnectInstrument: portName is a port name or null.</summary>
        public static void ConnectInstrumentTread(object portName)
        {
            ConnectInstrument(portName as string);
        }
    }

    public static class InstrumentControlHelper
    {
        /// <summary>Set while an X-axis adjustment is under way; the driver clears it when the adjustment ends.</summary>
        public static bool AdjustingXAxis { get; set; }
    }
}
