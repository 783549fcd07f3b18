// Stand-in for the instrument (the thermal cycler, a device): a simulated cycler that answers the program's own driver.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Instrument
{
    /// <summary>
    /// The simulated cycler. It answers one command line at a time with "OK [reply]" or "ERR message" (the
    /// commands are listed at Execute) and runs the program it is sent in accelerated time: device time runs
    /// TimeScale times faster than the clock, and the run is brought up to date whenever a command comes in.
    /// </summary>
    public class SimCycler
    {
        public static readonly SimCycler Instance = new SimCycler();

        public const int Channels = 6, MaxWells = 96;
        const double DefaultRamp = 4, CoverRate = 2, Plateau = 20000, DefaultPmt = 600, DefaultCurrent = 30;

        /// <summary>How many device seconds pass per second of the clock.</summary>
        public double TimeScale { get; set; } = 60;

        string serialNo = "SIM0001", firmware = "1.0.0", scanMethod = "ByRow,OneWay";
        double runMinutes = 1200;
        double[] prt = Fill(Channels, 1), pmt = Fill(Channels, DefaultPmt), current = Fill(Channels, DefaultCurrent);
        int[] alarm = { 1, 1, 10 };
        bool lidOpen;
        double[][] wellFactors = Enumerable.Range(0, Channels).Select(c => Fill(MaxWells, 1)).ToArray();
        MemoryStream upload;
        long uploadSize;

        SimProgram program;
        SimWell[] wells;
        SimRunState state;
        int stage, step, cycle;
        bool holding;
        double holdLeft, block = 25, cover = 25, elapsed, nextMeltTemp, lastClock;
        readonly List<SimScan> scans = new List<SimScan>();
        readonly Stopwatch clock = Stopwatch.StartNew();

        bool IsRunning
        {
            get { return state == SimRunState.CoverHeating || state == SimRunState.Running; }
        }

        public string Handle(string line)
        {
            lock (this)
            {
                Advance();
                try
                {
                    var words = line.Trim().Split(new[] { ' ' }, 3);
                    string reply = Execute(words[0], words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
                    return reply == null ? "OK" : "OK " + reply;
                }
                catch (Exception ex)
                {
                    return "ERR " + ex.Message.Replace('\n', ' ');
                }
            }
        }

        /// <summary>
        /// HELLO; GET SN|FW|MINUTES|PRT|PMT|CUR|ALARM|LID|SCAN; SET SN|PRT|PMT|CUR|ALARM|SCAN value; RESET MINUTES;
        /// LID OPEN|CLOSE; AXIS Y; AXIS X channels; WELLDIFF; FW BEGIN size, FW DATA offset base64,
        /// FW END checksum; RUN program plate; STATUS; SCANS from; STOP; SKIP; CYCLE +1|-1.
        /// While a run goes on only HELLO, GET and the run's own commands are taken.
        /// </summary>
        string Execute(string verb, string first, string rest)
        {
            switch (verb)
            {
                case "HELLO": return Channels + " " + MaxWells;
                case "GET": return Get(first);
                case "STATUS": return Status().Format();
                case "SCANS": return string.Join("|", scans.Skip(int.Parse(first)).Select(s => s.Format()));
                case "STOP":
                    if (IsRunning) state = SimRunState.Stopped;
                    return null;
                case "SKIP":
                    Require(IsRunning, "no run in progress");
                    NextStage();
                    return null;
                case "CYCLE":
                    Require(IsRunning && !program.Stages[stage].Melt, "no cycling stage in progress");
                    int cycles = program.Stages[stage].Cycles + int.Parse(first);
                    Require(cycles > cycle, "fewer cycles than already run");
                    program.Stages[stage].Cycles = cycles;
                    return null;
            }
            Require(!IsRunning, "busy: a run is in progress");
            switch (verb)
            {
                case "SET": Set(first, rest); return null;
                case "RESET": runMinutes = 0; return null;
                case "LID": lidOpen = first == "OPEN"; return null;
                case "AXIS": return first == "Y" ? null : AdjustXAxis(rest);
                case "WELLDIFF": return AdjustWellDifference();
                case "FW": return Firmware(first, rest);
                case "RUN": Start(SimProgram.Parse(first), SimPlate.Parse(rest)); return null;
            }
            throw new ArgumentException("unknown command " + verb);
        }

        string Get(string name)
        {
            switch (name)
            {
                case "SN": return serialNo;
                case "FW": return firmware;
                case "MINUTES": return ((int)runMinutes).ToString();
                case "PRT": return Wire.Join(",", prt);
                case "PMT": return Wire.Join(",", pmt);
                case "CUR": return Wire.Join(",", current);
                case "ALARM": return string.Join(" ", alarm);
                case "LID": return lidOpen ? "OPEN" : "CLOSED";
                case "SCAN": return scanMethod;
            }
            throw new ArgumentException("unknown value " + name);
        }

        void Set(string name, string value)
        {
            switch (name)
            {
                case "SN":
                    Require(value.Trim().Length > 0, "empty serial number");
                    serialNo = value.Trim();
                    return;
                case "SCAN": scanMethod = value; return;
                case "PRT": prt = ChannelValues(value); return;
                case "PMT": pmt = ChannelValues(value); return;
                case "CUR": current = ChannelValues(value); return;
                case "ALARM":
                    var v = value.Split(' ').Select(int.Parse).ToArray();
                    Require(v.Length == 3 && v[2] >= 0, "bad alarm setting");
                    alarm = v;
                    return;
            }
            throw new ArgumentException("unknown value " + name);
        }

        static double[] ChannelValues(string text)
        {
            var v = Wire.Numbers(text, ',');
            Require(v.Length == Channels && v.All(x => x > 0), "one positive value per channel expected");
            return v;
        }

        void Start(SimProgram newProgram, SimPlate plate)
        {
            Require(newProgram.Stages.Count > 0 && newProgram.Stages.All(s => s.Cycles > 0 && s.Steps.Count > 0 && s.Steps.All(x => x.Increment > 0)), "bad program");
            Require(plate.WellCount > 0 && plate.WellCount <= MaxWells && plate.Wells.All(w => w.Index >= 0 && w.Index < plate.WellCount), "bad plate");
            program = newProgram;
            wells = new SimWell[plate.WellCount];
            foreach (var w in plate.Wells) wells[w.Index] = w;
            scans.Clear();
            stage = step = cycle = 0;
            elapsed = 0;
            lidOpen = false;
            state = SimRunState.CoverHeating;
            BeginStep();
        }

        void Advance()
        {
            double now = clock.Elapsed.TotalSeconds, dt = (now - lastClock) * TimeScale;
            lastClock = now;
            while (dt > 1e-9 && IsRunning)
            {
                double left = Progress(dt);
                elapsed += dt - left;
                runMinutes += (dt - left) / 60;
                dt = left;
            }
        }

        /// <summary>Moves the run on by up to dt device seconds, to the end of the current phase at most; returns the time left over.</summary>
        double Progress(double dt)
        {
            if (state == SimRunState.CoverHeating)
            {
                double heat = Math.Max(program.CoverTemperature - cover, 0) / CoverRate;
                if (dt < heat)
                {
                    cover += dt * CoverRate;
                    return 0;
                }
                // With the lid heater off (target 0) the lid keeps its temperature.
                if (program.CoverTemperature > 0) cover = program.CoverTemperature;
                state = SimRunState.Running;
                return dt - heat;
            }
            var s = program.Stages[stage].Steps[step];
            double target = s.TemperatureAt(cycle);
            if (!holding)
            {
                double ramp = Math.Abs(target - block) / Rate(s);
                block += Math.Sign(target - block) * Math.Min(dt, ramp) * Rate(s);
                if (dt >= ramp)
                {
                    block = target;
                    holding = true;
                    holdLeft = s.SecondsAt(cycle);
                }
                if (program.Stages[stage].Melt && s.Scan)
                {
                    for (; nextMeltTemp <= block + 1e-6 && nextMeltTemp <= target + 1e-6; nextMeltTemp += s.Increment)
                        scans.Add(Scan(nextMeltTemp));
                }
                return Math.Max(dt - ramp, 0);
            }
            if (s.Seconds <= 0 || dt < holdLeft)
            {
                holdLeft -= dt;
                return 0;
            }
            if (s.Scan && !program.Stages[stage].Melt) scans.Add(Scan(block));
            double left = dt - holdLeft;
            NextStep();
            return left;
        }

        static double Rate(SimStep s)
        {
            return s.Ramp > 0 ? s.Ramp : DefaultRamp;
        }

        void BeginStep()
        {
            holding = false;
            nextMeltTemp = block;
        }

        void NextStep()
        {
            var st = program.Stages[stage];
            if (++step < st.Steps.Count)
            {
                BeginStep();
                return;
            }
            step = 0;
            if (++cycle < st.Cycles) BeginStep();
            else NextStage();
        }

        void NextStage()
        {
            step = cycle = 0;
            if (++stage < program.Stages.Count)
            {
                BeginStep();
                return;
            }
            stage--;
            state = SimRunState.Finished;
        }

        SimStatus Status()
        {
            var st = new SimStatus { State = state, Stage = stage, Step = step, Cycle = cycle, BlockTemp = Math.Round(block, 1), CoverTemp = Math.Round(cover, 1), ElapsedSeconds = (int)elapsed, ScanCount = scans.Count };
            st.LeftTemp = st.RightTemp = st.BlockTemp;
            if (program == null) return st;
            var s = program.Stages[stage].Steps[step];
            st.CycleCount = program.Stages[stage].Cycles;
            st.TargetTemp = s.TemperatureAt(cycle);
            if (holding) st.RightTemp = Math.Round(block + s.Gradient, 1);
            st.RemainingSeconds = (int)Remaining();
            return st;
        }

        /// <summary>Device seconds to the end of the run: the cover still to heat, then every ramp and hold left; an endless hold counts nothing.</summary>
        double Remaining()
        {
            if (!IsRunning) return 0;
            double t = state == SimRunState.CoverHeating ? Math.Max(program.CoverTemperature - cover, 0) / CoverRate : 0, temp = block;
            for (int si = stage; si < program.Stages.Count; si++)
            {
                var st = program.Stages[si];
                for (int c = si == stage ? cycle : 0; c < st.Cycles; c++)
                {
                    for (int k = si == stage && c == cycle ? step : 0; k < st.Steps.Count; k++)
                    {
                        var s = st.Steps[k];
                        bool now = si == stage && c == cycle && k == step;
                        t += now && holding ? (s.Seconds > 0 ? holdLeft : 0) : Math.Abs(s.TemperatureAt(c) - temp) / Rate(s) + Math.Max(s.SecondsAt(c), 0);
                        temp = s.TemperatureAt(c);
                    }
                }
            }
            return t;
        }

        SimScan Scan(double temperature)
        {
            bool melt = program.Stages[stage].Melt;
            var values = new double[Channels][];
            for (int ch = 0; ch < Channels; ch++)
            {
                values[ch] = new double[wells.Length];
                for (int w = 0; w < wells.Length; w++)
                    values[ch][w] = Math.Round(Reading(wells[w], ch, w, melt ? -1 : cycle + 1, temperature) * wellFactors[ch][w], 1);
            }
            return new SimScan { Stage = stage, Step = step, Cycle = cycle, Temperature = Math.Round(temperature, 2), Values = values };
        }

        /// <summary>
        /// What a well gives in a channel before the well factors: a background that dims as it warms; with a
        /// target and template, a sigmoid over the cycles whose threshold cycle falls by 3.32 per tenfold of
        /// template, or in a melt (cycleNo -1) a sigmoid fall around the target's Tm. Scaled by PMT, LED
        /// current and proportion, and by each well's own optics, with a little noise.
        /// </summary>
        double Reading(SimWell well, int ch, int w, int cycleNo, double temperature)
        {
            double signal = (1000 + 150 * ch) * (1 - 0.004 * (temperature - 60));
            int target = well == null ? -1 : Array.IndexOf(well.Channels, ch);
            if (target >= 0 && well.Quantity > 0)
            {
                signal += cycleNo < 0
                    ? Plateau / (1 + Math.Exp((temperature - well.GetTm(target)) / 0.8))
                    : Plateau / (1 + Math.Exp((42 - 3.32 * Math.Log10(well.Quantity) - cycleNo) / 1.5));
            }
            double optics = 1 + 0.05 * Math.Sin(w * 1.7 + ch), noise = 1 + 0.002 * Math.Sin(w * 12.9898 + ch * 78.233 + scans.Count * 37.719);
            return signal * pmt[ch] / DefaultPmt * current[ch] / DefaultCurrent * prt[ch] * optics * noise;
        }

        /// <summary>Finds the left and right edge of each chosen channel's light path: per channel "signal,left,signal,right", zeros for the others.</summary>
        static string AdjustXAxis(string channels)
        {
            var chosen = channels.Length == 0 ? new int[0] : channels.Split(',').Select(int.Parse).ToArray();
            Require(chosen.All(ch => ch >= 0 && ch < Channels), "no such channel");
            return string.Join(";", Enumerable.Range(0, Channels).Select(ch => chosen.Contains(ch) ? string.Join(",", 3000, 1180 + 850 * ch, 3000, 1580 + 850 * ch) : "0,0,0,0"));
        }

        /// <summary>Reads the empty block and keeps, per channel and well, the factor that brings each well to the channel's mean.</summary>
        string AdjustWellDifference()
        {
            for (int ch = 0; ch < Channels; ch++)
            {
                var raw = Enumerable.Range(0, MaxWells).Select(w => Reading(null, ch, w, 0, 60)).ToArray();
                double mean = raw.Average();
                wellFactors[ch] = raw.Select(r => mean / r).ToArray();
            }
            return string.Join(";", wellFactors.Select(f => Wire.Join(",", f)));
        }

        /// <summary>Takes a firmware image in order, checks its length and byte sum, and takes its version from the image's leading text.</summary>
        string Firmware(string part, string arg)
        {
            switch (part)
            {
                case "BEGIN":
                    uploadSize = long.Parse(arg);
                    upload = new MemoryStream();
                    return null;
                case "DATA":
                    var words = arg.Split(' ');
                    Require(upload != null && long.Parse(words[0]) == upload.Length, "firmware block out of order");
                    var bytes = Convert.FromBase64String(words[1]);
                    upload.Write(bytes, 0, bytes.Length);
                    return null;
                case "END":
                    var image = upload == null ? new byte[0] : upload.ToArray();
                    upload = null;
                    Require(image.Length == uploadSize && image.Aggregate(0u, (sum, x) => sum + x) == uint.Parse(arg), "firmware image damaged");
                    var version = new string(image.TakeWhile(x => x >= 32 && x < 127).Take(32).Select(x => (char)x).ToArray());
                    if (version.Length > 0) firmware = version;
                    return firmware;
            }
            throw new ArgumentException("unknown firmware command " + part);
        }

        static double[] Fill(int count, double value)
        {
            return Enumerable.Repeat(value, count).ToArray();
        }

        static void Require(bool condition, string message)
        {
            if (!condition) throw new InvalidOperationException(message);
        }
    }
}
