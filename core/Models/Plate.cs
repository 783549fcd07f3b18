using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;

namespace PellaRa.BridaRa.Models
{
    /// <summary>
    /// Plate geometry. Wells are numbered row-major from 0; a well's name is its row letter and
    /// its two-digit column number, so index 13 of a 12-column plate is "B02".
    /// </summary>
    public class PlateType
    {
        public PlateType() { }

        public PlateType(int rowCount, int columnCount)
        {
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        /// <summary>48 wells: rows A-D, columns 1-12.</summary>
        public static PlateType Pt48 => new PlateType(4, 12);

        /// <summary>96 wells: rows A-H, columns 1-12.</summary>
        public static PlateType Pt96 => new PlateType(8, 12);

        public int RowCount { get; set; }
        public int ColumnCount { get; set; }

        [JsonIgnore]
        public ushort WellCount => (ushort)(RowCount * ColumnCount);

        public bool AreEqual(PlateType other)
        {
            return other != null && other.RowCount == RowCount && other.ColumnCount == ColumnCount;
        }

        /// <summary>X is the column and Y the row, both from 0.</summary>
        public Point GetWellLocation(int wellIndex)
        {
            CheckIndex(wellIndex);
            return new Point(wellIndex % ColumnCount, wellIndex / ColumnCount);
        }

        public int GetWellIndex(int column, int row)
        {
            if (column < 0 || column >= ColumnCount || row < 0 || row >= RowCount)
                throw new ArgumentOutOfRangeException(nameof(column), "No well at column " + column + ", row " + row + ".");
            return row * ColumnCount + column;
        }

        public string GetWellName(int wellIndex)
        {
            var location = GetWellLocation(wellIndex);
            return (char)('A' + location.Y) + (location.X + 1).ToString("00");
        }

        private void CheckIndex(int wellIndex)
        {
            if (wellIndex < 0 || wellIndex >= WellCount)
                throw new ArgumentOutOfRangeException(nameof(wellIndex), "No well " + wellIndex + " on a " + WellCount + "-well plate.");
        }
    }

    public class Plate
    {
        public Plate() { }

        /// <summary>A plate with one empty well per position of the type.</summary>
        public Plate(PlateType plateType)
        {
            PlateType = plateType;
            for (int i = 0; i < plateType.WellCount; i++)
                Wells.Add(new Well(i) { Name = plateType.GetWellName(i), Plate = this });
        }

        public PlateType PlateType { get; set; }

        /// <summary>Wells[i].WellIndex is i.</summary>
        public List<Well> Wells { get; set; } = new List<Well>();

        public string GetWellName(int wellIndex)
        {
            return PlateType.GetWellName(wellIndex);
        }
    }

    public class Well
    {
        public Well() { }

        public Well(int wellIndex)
        {
            WellIndex = wellIndex;
        }

        public int WellIndex { get; set; }
        public string Name { get; set; }
        public bool Omit { get; set; }

        /// <summary>Wells filled together with one multi-tube target share a number above 0.</summary>
        public int GroupIndex { get; set; }

        public string SampleId { get; set; }
        public List<DetectorTask> Tasks { get; set; } = new List<DetectorTask>();

        /// <summary>Back-reference; not serialized, set again by Experiment.RestoreReferences.</summary>
        [JsonIgnore]
        public Plate Plate { get; set; }

        public AssayTask FindAssayTask(Assay assay)
        {
            return FindAssayTasks(t => t.Assay == assay).FirstOrDefault()
                ?? FindAssayTasks(t => t.Assay != null && t.Assay.AreEqual(assay)).FirstOrDefault();
        }

        public IEnumerable<AssayTask> FindAssayTasks(Func<AssayTask, bool> predicate)
        {
            return Tasks.SelectMany(t => t.AssayTasks).Where(predicate);
        }
    }

    /// <summary>The assays of one target (detector) placed in a well.</summary>
    public class DetectorTask
    {
        public string DetectorName { get; set; }
        public List<AssayTask> AssayTasks { get; set; } = new List<AssayTask>();

        [JsonIgnore]
        public List<Assay> Assays => AssayTasks.Select(t => t.Assay).ToList();
    }

    public class AssayTask
    {
        /// <summary>
        /// The assay of the experiment's Detector_Collection. Serialized as a copy; after loading,
        /// Experiment.RestoreReferences puts the collection's own instance back.
        /// </summary>
        public Assay Assay { get; set; }

        public AssayTaskType TaskType { get; set; }

        /// <summary>Standard quantity; 0 for other tasks.</summary>
        public double KnownConcentration { get; set; }

        [JsonIgnore]
        public byte ChannelIndex => Assay == null ? (byte)0 : Assay.ChannelIndex;
    }
}
