// Stand-in for the instrument (the thermal cycler, a device): the plain data its commands carry, each with its wire text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Instrument
{
    /// <summary>
    /// One step: ramp to Temperature at Ramp °C/s (0: the device's own rate), hold Seconds (0 or less: until
    /// the stage is skipped or the run stopped), then read the plate when Scan is set. In a melt stage a
    /// scanning step reads every Increment °C on its ramp instead. Gradient spreads the block from left to
    /// right by that many °C (0: none). Each cycle after the 1-based FromCycle the step holds Touchdown °C
    /// more and Extension seconds longer than the cycle before (a hold of at least 1 s; an endless hold stays endless).
    /// </summary>
    public class SimStep
    {
        public double Temperature { get; set; }
        public int Seconds { get; set; }
        public double Ramp { get; set; }
        public bool Scan { get; set; }
        public double Increment { get; set; } = 0.5;
        public double Gradient { get; set; }
        public double Touchdown { get; set; }
        public int Extension { get; set; }
        public int FromCycle { get; set; } = 1;

        /// <summary>The temperature held in the zero-based cycle.</summary>
        public double TemperatureAt(int cycle)
        {
            return Temperature + Touchdown * CyclesAfterFrom(cycle);
        }

        /// <summary>The hold in the zero-based cycle.</summary>
        public int SecondsAt(int cycle)
        {
            return Seconds <= 0 ? Seconds : Math.Max(1, Seconds + Extension * CyclesAfterFrom(cycle));
        }

        int CyclesAfterFrom(int cycle)
        {
            return Math.Max(0, cycle + 1 - Math.Max(1, FromCycle));
        }

        public string Format()
        {
            return Wire.Join(",", Temperature, Seconds, Ramp, Scan ? 1 : 0, Increment, Gradient, Touchdown, Extension, FromCycle);
        }

        public static SimStep Parse(string text)
        {
            var v = Wire.Numbers(text, ',');
            return new SimStep { Temperature = v[0], Seconds = (int)v[1], Ramp = v[2], Scan = v[3] != 0, Increment = v[4], Gradient = v[5], Touchdown = v[6], Extension = (int)v[7], FromCycle = (int)v[8] };
        }
    }

    /// <summary>A stage: its steps run Cycles times; a melt stage reads the plate on its scanning ramps.</summary>
    public class SimStage
    {
        public int Cycles { get; set; } = 1;
        public bool Melt { get; set; }
        public List<SimStep> Steps { get; set; } = new List<SimStep>();

        public string Format()
        {
            return Cycles + "," + (Melt ? 1 : 0) + ":" + string.Join("/", Steps.Select(s => s.Format()));
        }

        public static SimStage Parse(string text)
        {
            var parts = text.Split(':');
            var head = Wire.Numbers(parts[0], ',');
            return new SimStage { Cycles = (int)head[0], Melt = head[1] != 0, Steps = parts[1].Split('/').Select(SimStep.Parse).ToList() };
        }
    }

    /// <summary>The program a run follows: the cover temperature and the stages in order.</summary>
    public class SimProgram
    {
        public double CoverTemperature { get; set; } = 105;
        public List<SimStage> Stages { get; set; } = new List<SimStage>();

        public string Format()
        {
            return Wire.Format(CoverTemperature) + string.Concat(Stages.Select(s => "|" + s.Format()));
        }

        public static SimProgram Parse(string text)
        {
            var parts = text.Split('|');
            return new SimProgram { CoverTemperature = Wire.Parse(parts[0]), Stages = parts.Skip(1).Select(SimStage.Parse).ToList() };
        }
    }

    /// <summary>
    /// A filled well: its index on the plate, the channels of its targets with a melting temperature for
    /// each (Tm, default 85 °C), and its template quantity in copies (0: none, as in a no-template control).
    /// </summary>
    public class SimWell
    {
        public const double DefaultTm = 85;
        public int Index { get; set; }
        public int[] Channels { get; set; } = new int[0];
        public double[] Tm { get; set; }
        public double Quantity { get; set; }

        public double GetTm(int target)
        {
            return Tm != null && target < Tm.Length ? Tm[target] : DefaultTm;
        }

        public string Format()
        {
            return Index + "," + Wire.Format(Quantity) + ":" + string.Join("/", Channels.Select((c, i) => c + "," + Wire.Format(GetTm(i))));
        }

        public static SimWell Parse(string text)
        {
            var parts = text.Split(':');
            var head = Wire.Numbers(parts[0], ',');
            var targets = parts[1].Length == 0 ? new double[0][] : parts[1].Split('/').Select(t => Wire.Numbers(t, ',')).ToArray();
            return new SimWell { Index = (int)head[0], Quantity = head[1], Channels = targets.Select(t => (int)t[0]).ToArray(), Tm = targets.Select(t => t[1]).ToArray() };
        }
    }

    /// <summary>The plate a run reads: its well count and its filled wells; the others are empty.</summary>
    public class SimPlate
    {
        public int WellCount { get; set; } = 96;
        public List<SimWell> Wells { get; set; } = new List<SimWell>();

        public string Format()
        {
            return WellCount + string.Concat(Wells.Select(w => "|" + w.Format()));
        }

        public static SimPlate Parse(string text)
        {
            var parts = text.Split('|');
            return new SimPlate { WellCount = (int)Wire.Parse(parts[0]), Wells = parts.Skip(1).Select(SimWell.Parse).ToList() };
        }
    }

    /// <summary>One reading of the plate: where in the program it was taken, the block temperature, and a
    /// fluorescence value per channel and well (Values[channel][well]).</summary>
    public class SimScan
    {
        public int Stage { get; set; }
        public int Step { get; set; }
        public int Cycle { get; set; }
        public double Temperature { get; set; }
        public double[][] Values { get; set; }

        public string Format()
        {
            return Wire.Join(",", Stage, Step, Cycle, Temperature) + ":" + string.Join(";", Values.Select(v => Wire.Join(",", v)));
        }

        public static SimScan Parse(string text)
        {
            var parts = text.Split(':');
            var head = Wire.Numbers(parts[0], ',');
            return new SimScan { Stage = (int)head[0], Step = (int)head[1], Cycle = (int)head[2], Temperature = head[3], Values = parts[1].Split(';').Select(v => Wire.Numbers(v, ',')).ToArray() };
        }

        public static List<SimScan> ParseList(string text)
        {
            return text.Length == 0 ? new List<SimScan>() : text.Split('|').Select(Parse).ToList();
        }
    }

    public enum SimRunState { Idle, CoverHeating, Running, Finished, Stopped }

    /// <summary>
    /// Where a run stands: stage, step and cycle (zero-based) and the stage's cycle count; block, cover and
    /// target temperature, the left and right block temperature under a gradient; elapsed and remaining
    /// seconds (an endless hold counts nothing); and how many scans the run has taken.
    /// </summary>
    public class SimStatus
    {
        public SimRunState State { get; set; }
        public int Stage { get; set; }
        public int Step { get; set; }
        public int Cycle { get; set; }
        public int CycleCount { get; set; }
        public double BlockTemp { get; set; }
        public double CoverTemp { get; set; }
        public double TargetTemp { get; set; }
        public double LeftTemp { get; set; }
        public double RightTemp { get; set; }
        public int ElapsedSeconds { get; set; }
        public int RemainingSeconds { get; set; }
        public int ScanCount { get; set; }

        public bool IsRunning
        {
            get { return State == SimRunState.CoverHeating || State == SimRunState.Running; }
        }

        public string Format()
        {
            return Wire.Join(" ", (int)State, Stage, Step, Cycle, CycleCount, BlockTemp, CoverTemp, TargetTemp, LeftTemp, RightTemp, ElapsedSeconds, RemainingSeconds, ScanCount);
        }

        public static SimStatus Parse(string text)
        {
            var v = Wire.Numbers(text, ' ');
            return new SimStatus
            {
                State = (SimRunState)(int)v[0], Stage = (int)v[1], Step = (int)v[2], Cycle = (int)v[3], CycleCount = (int)v[4],
                BlockTemp = v[5], CoverTemp = v[6], TargetTemp = v[7], LeftTemp = v[8], RightTemp = v[9],
                ElapsedSeconds = (int)v[10], RemainingSeconds = (int)v[11], ScanCount = (int)v[12]
            };
        }
    }

    /// <summary>Numbers on the wire: invariant culture, at most three decimals.</summary>
    static class Wire
    {
        public static string Format(double v)
        {
            return v.ToString("0.###", CultureInfo.InvariantCulture);
        }

        public static double Parse(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        public static string Join(string separator, params double[] values)
        {
            return string.Join(separator, values.Select(Format));
        }

        public static double[] Numbers(string text, char separator)
        {
            return text.Split(separator).Select(Parse).ToArray();
        }
    }
}
