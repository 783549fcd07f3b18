using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PellaRa.BridaRa.Models.RealTimePCRModel;

namespace PellaRa.BridaRa.Models
{
    /// <summary>The thermal program: stages of steps, plus the lid and run-mode settings.</summary>
    public class RunProgram
    {
        public RunStageCollection Stages { get; set; } = new RunStageCollection();
        public bool IsCoverEnabled { get; set; }
        public double CoverTemp { get; set; }

        /// <summary>Reaction volume in µL.</summary>
        public int TubeVolume { get; set; }

        /// <summary>1 quick, 2 standard.</summary>
        public int RunMode { get; set; }

        public RunProgram DeepClone()
        {
            var clone = (RunProgram)MemberwiseClone();
            clone.Stages = new RunStageCollection();
            clone.Stages.AddRange(Stages.Select(s => s.DeepClone()));
            return clone;
        }

        /// <summary>Same settings and stage by stage the same stages.</summary>
        public bool AreEqual(RunProgram other)
        {
            return other != null && other.IsCoverEnabled == IsCoverEnabled && other.CoverTemp == CoverTemp
                && other.TubeVolume == TubeVolume && other.RunMode == RunMode
                && other.Stages.Count == Stages.Count && Stages.Zip(other.Stages, (a, b) => a.AreEqual(b)).All(x => x);
        }
    }

    public class RunStageCollection : List<RunStage>
    {
    }

    /// <summary>
    /// Value comparison is AreEqual, not Equals: the method editor puts copies of a step beside
    /// it, and list operations must still tell the copies apart.
    /// </summary>
    public class RunStage
    {
        public RunStageType StageType { get; set; }
        public int CycleCount { get; set; } = 1;
        public List<RunStep> Steps { get; set; } = new List<RunStep>();

        /// <summary>Steps that read fluorescence in each cycle.</summary>
        [JsonIgnore]
        public int ScanCount => Steps.Count(s => s.IsScan);

        public RunStage DeepClone()
        {
            var clone = (RunStage)MemberwiseClone();
            clone.Steps = Steps.Select(s => s.DeepClone()).ToList();
            return clone;
        }

        public bool AreEqual(RunStage other)
        {
            return other != null && other.StageType == StageType && other.CycleCount == CycleCount
                && other.Steps.Count == Steps.Count && Steps.Zip(other.Steps, (a, b) => a.AreEqual(b)).All(x => x);
        }
    }

    public class RunStep
    {
        public double TargetTemp { get; set; }
        public int HoldSeconds { get; set; }

        /// <summary>°C per second.</summary>
        public double RampRate { get; set; }

        public bool IsScan { get; set; }

        /// <summary>Temperature span of a block gradient across the columns; null for none.</summary>
        public double? GradTemp { get; set; }

        /// <summary>Change of the target temperature per cycle from ExtensionBeginCycle on (touchdown); null for none.</summary>
        public double? LadderTemp { get; set; }

        /// <summary>Change of the hold time per cycle from ExtensionBeginCycle on; null for none.</summary>
        public int? ExtensionSeconds { get; set; }

        /// <summary>1-based cycle at which LadderTemp and ExtensionSeconds start to apply.</summary>
        public int ExtensionBeginCycle { get; set; }

        public RunStep DeepClone()
        {
            return (RunStep)MemberwiseClone();
        }

        public bool AreEqual(RunStep other)
        {
            return other != null && other.TargetTemp == TargetTemp && other.HoldSeconds == HoldSeconds
                && other.RampRate == RampRate && other.IsScan == IsScan && other.GradTemp == GradTemp
                && other.LadderTemp == LadderTemp && other.ExtensionSeconds == ExtensionSeconds
                && other.ExtensionBeginCycle == ExtensionBeginCycle;
        }
    }

    /// <summary>What a run recorded: the instrument, times, the program actually run and the temperatures.</summary>
    public class RunInfo
    {
        public string SerialNo { get; set; }
        /// <summary>DateTime.MinValue before a run.</summary>
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>Total run time as shown to the user.</summary>
        public string totalTime { get; set; }

        /// <summary>The program sent to the instrument; null before a run.</summary>
        public RunProgram Program { get; set; }

        public List<TempRecord> Temps { get; set; } = new List<TempRecord>();
    }
}

namespace PellaRa.BridaRa.Models.RealTimePCRModel
{
    /// <summary>One temperature sample of a run; temperatures in tenths of °C.</summary>
    public class TempRecord
    {
        public int Seconds { get; set; }
        public int RealTemp { get; set; }
        public int CoverTemp { get; set; }
        public int TargetTemp { get; set; }
    }
}
