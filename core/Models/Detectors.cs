using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;

namespace PellaRa.BridaRa.Models
{
    /// <summary>A target: one or more assays (dyes), spread over one or more tubes.</summary>
    public class Detector
    {
        public string Name { get; set; }

        /// <summary>"Horizontal" or "Vertical": how the tubes of one target fill the wells.</summary>
        public string TubeArrangement { get; set; } = "Horizontal";

        public string Remark { get; set; }
        public List<Assay> Assays { get; set; } = new List<Assay>();

        [JsonIgnore]
        public int TubeCount => Assays.Select(a => a.TubeName).Distinct().Count();
    }

    public class DetectorCollection : List<Detector>
    {
    }

    public class Assay
    {
        /// <summary>Back-reference; not serialized, set again by Experiment.RestoreReferences.</summary>
        [JsonIgnore]
        public Detector Detector { get; set; }

        public string Name { get; set; }
        public string TubeName { get; set; }
        public Dye Dye { get; set; }

        [JsonIgnore]
        public string DyeName => Dye?.Name;

        /// <summary>0-based channel, from the dye's 1-based channel (ROX, channel 3, is index 2).</summary>
        [JsonIgnore]
        public byte ChannelIndex => Dye == null ? (byte)0 : (byte)(Dye.Channel - 1);

        public RenderSetting RenderSetting { get; set; } = new RenderSetting();

        /// <summary>Positive/negative rule of this assay; Default uses the experiment's default rule.</summary>
        public NegativeJudgementTargets Judgement { get; set; }
        public double? ReferenceCt { get; set; }
        public double? ReferenceConcentration { get; set; }

        /// <summary>Same target name, assay name, tube and channel.</summary>
        public bool AreEqual(Assay other)
        {
            return other != null && other.Name == Name && other.TubeName == TubeName
                && other.ChannelIndex == ChannelIndex && other.Detector?.Name == Detector?.Name;
        }
    }

    public class RenderSetting
    {
        public Color BackColor { get; set; }
    }

    /// <summary>Two dyes are equal when name and channel are equal, so lists find an assay's dye.</summary>
    public class Dye
    {
        public Dye() { }

        public Dye(string name, byte channel, bool isEmpty)
        {
            Name = name;
            Channel = channel;
            IsEmpty = isEmpty;
        }

        public string Name { get; set; }

        /// <summary>1-based channel.</summary>
        public byte Channel { get; set; }

        /// <summary>Marks a "none" entry of a choice list rather than a real dye.</summary>
        public bool IsEmpty { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Dye;
            return other != null && other.Name == Name && other.Channel == Channel;
        }

        public override int GetHashCode()
        {
            return (Name ?? "").GetHashCode() ^ Channel;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class DyeCollection : List<Dye>
    {
        /// <summary>The 1-based channel of the named dye, 0 when there is none.</summary>
        public byte GetChannelByDye(string dyeName)
        {
            var dye = this.FirstOrDefault(d => d.Name == dyeName);
            return dye == null ? (byte)0 : dye.Channel;
        }
    }

    public static class DyeHelper
    {
        private static DyeCollection _usedDyes;

        /// <summary>
        /// The dye of each channel. Starts as the default table; the program replaces it with the
        /// user's customized table, and the dye dialog edits it in place.
        /// </summary>
        public static DyeCollection UsedDyes
        {
            get { return _usedDyes ?? (_usedDyes = CreateDefaultDyes()); }
            set { _usedDyes = value; }
        }

        public static DyeCollection CreateDefaultDyes()
        {
            return new DyeCollection
            {
                new Dye("FAM", 1, false),
                new Dye("VIC", 2, false),
                new Dye("ROX", 3, false),
                new Dye("CY5", 4, false),
                new Dye("CY5.5", 5, false),
            };
        }
    }
}
