using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Instrument;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// The driver of the cycler. It speaks the cycler's line protocol (a command line answered by "OK [reply]"
    /// or "ERR message", see Instrument.SimCycler) over a serial port, or in process with the simulated cycler
    /// when the port is InstrumentAddress.SimulatorPortName. Reads and writes throw InstrumentException when no
    /// instrument is connected, when it does not answer, or when it refuses.
    /// </summary>
    public class PcrInstrument
    {
        const int FirmwareBlock = 512, MaxChannels = 8;
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static PcrInstrument Current { get; } = new PcrInstrument();

        readonly object sync = new object();
        Func<string, string> send;
        SerialPort port;
        bool answers;
        int busy;

        public InstrumentAddress ConnectedAddress { get; private set; }
        public RunContext RunContext { get; private set; }
        public string SerialNo { get; private set; }
        public string FirmwareVersion { get; private set; }
        public int ChannelCount { get; private set; }
        public int HasRunMinutes { get; private set; }
        public List<ChannelValue> PRT { get; private set; }
        public List<ChannelValue> PMT { get; private set; }
        public List<ChannelValue> CurrentInfo { get; private set; }

        /// <summary>True while the link to the instrument is open.</summary>
        public bool IsConnected
        {
            get { return send != null; }
        }

        /// <summary>True while the link is open and the instrument answered the last command.</summary>
        public bool IsInstrumentConnected()
        {
            return send != null && answers;
        }

        /// <summary>True while a run goes on, or an axis adjustment or firmware upload.</summary>
        public bool IsBusy
        {
            get { return busy > 0 || (RunContext != null && RunContext.IsRunning); }
        }

        /// <summary>Opens the link and identifies the instrument; throws InstrumentException, closed, when none answers.</summary>
        public void Connect(InstrumentAddress address)
        {
            lock (sync)
            {
                Close();
                try
                {
                    if (address.IsSimulator)
                    {
                        send = SimCycler.Instance.Handle;
                    }
                    else
                    {
                        var p = port = new SerialPort(address.Address, 115200, Parity.None, 8, StopBits.One) { NewLine = "\n", ReadTimeout = 3000, WriteTimeout = 3000 };
                        p.Open();
                        send = line =>
                        {
                            p.DiscardInBuffer();
                            p.WriteLine(line);
                            return p.ReadLine().Trim();
                        };
                    }
                    ChannelCount = int.Parse(Command("HELLO").Split(' ')[0], Invariant);
                    SerialNo = Command("GET SN");
                    FirmwareVersion = Command("GET FW");
                    // A run started before this connection is followed from here on.
                    var status = SimStatus.Parse(Command("STATUS"));
                    if (status.IsRunning) RunContext = new RunContext(null, null) { Status = status };
                    ConnectedAddress = address;
                }
                catch (Exception ex)
                {
                    Close();
                    throw ex as InstrumentException ?? new InstrumentException("No instrument answers on " + address.Address + ": " + ex.Message, ex);
                }
                try
                {
                    BuzzerAlarmSettingHelper.SendPending();
                }
                catch (InstrumentException)
                {
                    // It stays pending until the instrument takes it.
                }
            }
        }

        public void Close()
        {
            lock (sync)
            {
                if (port != null) port.Dispose();
                port = null;
                send = null;
                answers = false;
                ConnectedAddress = null;
                RunContext = null;
                SerialNo = FirmwareVersion = null;
                PRT = PMT = CurrentInfo = null;
            }
        }

        /// <summary>Sends one command line and returns the reply behind "OK".</summary>
        internal string Command(string line)
        {
            lock (sync)
            {
                if (send == null) throw new InstrumentException("The instrument is not connected.");
                string reply;
                try
                {
                    reply = send(line);
                }
                catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
                {
                    answers = false;
                    throw new InstrumentException("The instrument does not answer: " + ex.Message, ex);
                }
                answers = true;
                if (reply == "OK") return "";
                if (reply.StartsWith("OK ")) return reply.Substring(3);
                throw new InstrumentException(reply.StartsWith("ERR ") ? "The instrument refuses: " + reply.Substring(4) : "Unexpected reply from the instrument: " + reply);
            }
        }

        public void ReadRunMinutes()
        {
            HasRunMinutes = int.Parse(Command("GET MINUTES"), Invariant);
        }

        public void ResetRunTime()
        {
            Command("RESET MINUTES");
            HasRunMinutes = 0;
        }

        public void SetSerialNo(string serialNo)
        {
            Command("SET SN " + serialNo);
            SerialNo = Command("GET SN");
        }

        public void ReadPRTInfo()
        {
            PRT = ReadChannelValues("PRT");
        }

        public void SetProportion(List<ChannelValue> values)
        {
            PRT = WriteChannelValues("PRT", values);
        }

        public void ReadPMTInfo()
        {
            PMT = ReadChannelValues("PMT");
        }

        public void SetPMTInfo(List<ChannelValue> values)
        {
            PMT = WriteChannelValues("PMT", values);
        }

        public void ReadCurrentInfo()
        {
            CurrentInfo = ReadChannelValues("CUR");
        }

        public void SetCurrentInfo(List<ChannelValue> values)
        {
            CurrentInfo = WriteChannelValues("CUR", values);
        }

        List<ChannelValue> ReadChannelValues(string name)
        {
            return Command("GET " + name).Split(',').Select((v, i) => new ChannelValue { Channel = i, Value = double.Parse(v, Invariant) }).ToList();
        }

        List<ChannelValue> WriteChannelValues(string name, List<ChannelValue> values)
        {
            Command("SET " + name + " " + string.Join(",", values.OrderBy(v => v.Channel).Select(v => v.Value.ToString(Invariant))));
            return values;
        }

        /// <summary>Sets how the instrument's optical head passes over the plate; the instrument keeps it.</summary>
        public void SetScanMethod(ScanMethod method)
        {
            Command("SET SCAN " + ScanMethodHelper.AsString(method));
        }

        public void OpenCover()
        {
            Command("LID OPEN");
        }

        public void AdjustYAxis()
        {
            Command("AXIS Y");
        }

        /// <summary>
        /// Finds the edges of the chosen channels' (zero-based) light paths off the calling thread. done gets
        /// per channel [signal, left, signal, right], all zero for a channel not found or when the instrument fails
        /// (at least the program's eight channels, so a caller may loop to its valid channel count).
        /// </summary>
        public void AdjustXAxis(IEnumerable<int> channels, Action<int[,]> done)
        {
            if (!IsConnected) throw new InstrumentException("The instrument is not connected.");
            string line = "AXIS X " + string.Join(",", channels);
            int count = ChannelCount;
            Interlocked.Increment(ref busy);
            ThreadPool.QueueUserWorkItem(x =>
            {
                var result = new int[Math.Max(count, MaxChannels), 4];
                try
                {
                    var rows = Command(line).Split(';');
                    for (int ch = 0; ch < count; ch++)
                    {
                        var v = rows[ch].Split(',');
                        for (int k = 0; k < 4; k++) result[ch, k] = int.Parse(v[k], Invariant);
                    }
                }
                catch (Exception)
                {
                    // Positions not read stay zero: not found.
                }
                finally
                {
                    Interlocked.Decrement(ref busy);
                    InstrumentControlHelper.AdjustingXAxis = false;
                }
                done(result);
            });
        }

        /// <summary>Has the instrument read the empty block and keep a factor per channel and well that evens the wells out; returns them [channel][well].</summary>
        public double[][] AdjustWellDifference()
        {
            return Command("WELLDIFF").Split(';').Select(c => c.Split(',').Select(v => double.Parse(v, Invariant)).ToArray()).ToArray();
        }

        /// <summary>Uploads a firmware image in blocks, reporting percent done; the instrument checks it and answers its new version.</summary>
        public void UpgradeFirmware(byte[] image, Action<int> progress)
        {
            Interlocked.Increment(ref busy);
            try
            {
                Command("FW BEGIN " + image.Length);
                for (int offset = 0; offset < image.Length; offset += FirmwareBlock)
                {
                    int length = Math.Min(FirmwareBlock, image.Length - offset);
                    Command("FW DATA " + offset + " " + Convert.ToBase64String(image, offset, length));
                    if (progress != null) progress((int)(100L * (offset + length) / image.Length));
                }
                FirmwareVersion = Command("FW END " + image.Aggregate(0u, (sum, b) => sum + b));
            }
            finally
            {
                Interlocked.Decrement(ref busy);
            }
        }

        /// <summary>Sends the program and plate and starts the run, which RunContext follows from here.</summary>
        public void StartRun(SimProgram program, SimPlate plate)
        {
            Command("RUN " + program.Format() + " " + plate.Format());
            RunContext = new RunContext(program, plate);
        }

        /// <summary>Where the run stands; it also tells RunContext when the run has ended.</summary>
        public SimStatus ReadStatus()
        {
            var status = SimStatus.Parse(Command("STATUS"));
            var context = RunContext;
            if (context != null) context.Status = status;
            return status;
        }

        /// <summary>The scans the run has taken since the last read.</summary>
        public List<SimScan> ReadScans()
        {
            var context = RunContext;
            var scans = SimScan.ParseList(Command("SCANS " + (context == null ? 0 : context.ScanCount)));
            if (context != null) context.ScanCount += scans.Count;
            return scans;
        }

        public void Stop()
        {
            Command("STOP");
            ReadStatus();
        }

        public void SkipStage()
        {
            Command("SKIP");
        }

        public void PlusCycle()
        {
            Command("CYCLE +1");
        }

        public void MinusCycle()
        {
            Command("CYCLE -1");
        }
    }

    /// <summary>A run on the instrument: its program and plate (null for a run found at connect), the last status read, and how many scans were read.</summary>
    public class RunContext
    {
        public RunContext(SimProgram program, SimPlate plate)
        {
            Program = program;
            Plate = plate;
            StartTime = DateTime.Now;
        }

        public SimProgram Program { get; }
        public SimPlate Plate { get; }
        public DateTime StartTime { get; }
        public SimStatus Status { get; internal set; }
        public int ScanCount { get; internal set; }

        /// <summary>True from the start until a status read shows the run has ended.</summary>
        public bool IsRunning
        {
            get { return Status == null || Status.IsRunning; }
        }
    }

    /// <summary>A value the instrument keeps per channel (zero-based): proportion, PMT or LED current.</summary>
    public class ChannelValue
    {
        public int Channel { get; set; }
        public double Value { get; set; }
    }

    public class InstrumentException : Exception
    {
        public InstrumentException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
