using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// Calibration parameter zips: each instrument's files sit in a folder named after its serial
    /// number, as they do in the config folder.
    /// </summary>
    public static class CalibrationParameterHelper
    {
        public const string CrosstalkFileName = ExperimentEditor.CrosstalkFileName;
        public const string ProportionFileName = ExperimentEditor.ProportionFileName;
        public const string BaseGainFileName = "basegain.ini";

        /// <summary>The files an instrument's folder may hold: corrections, base gain and the measurements' results.</summary>
        private static readonly string[] FileNames = { CrosstalkFileName, ProportionFileName, BaseGainFileName, ExperimentEditor.BaselineFileName,
            ExperimentEditor.ReferenceGainFileName, ExperimentEditor.CrosstalkGainFileName };

        /// <summary>
        /// Writes the experiment's enabled corrections (crosstalk.json, proportion.json) and the
        /// instrument's basegain.ini, when the config folder holds one, into a new zip.
        /// </summary>
        public static void ExportCalibrationParameters(string file, Experiment exp)
        {
            string serial = FileHelper.AsFileName(exp.RunInfo.SerialNo);
            if (serial.Length == 0)
            {
                throw new InvalidOperationException("The experiment names no instrument serial number.");
            }
            File.Delete(file);
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                if (exp.Calibration.CrosstalkEnabled)
                {
                    Write(zip, serial + "/" + CrosstalkFileName, exp.Calibration.Crosstalk);
                }
                if (exp.Calibration.FlrProportionEnabled)
                {
                    Write(zip, serial + "/" + ProportionFileName, exp.Calibration.FlrProportion);
                }
                var baseGain = Path.Combine(AppHelper.Config.GetConfigDir(), serial, BaseGainFileName);
                if (File.Exists(baseGain))
                {
                    zip.CreateEntryFromFile(baseGain, serial + "/" + BaseGainFileName);
                }
            }
        }

        /// <summary>
        /// The calibration files of the zips, by serial number: entries "serial/name" with a known
        /// file name; other entries are left out. A later zip's file replaces an earlier one's.
        /// </summary>
        public static List<InstrumentCalibrationParameters> ExtractInstrumentCalibrationParameters(IEnumerable<string> files)
        {
            var result = new List<InstrumentCalibrationParameters>();
            foreach (var file in files ?? new string[0])
            {
                using (var zip = ZipFile.OpenRead(file))
                {
                    foreach (var entry in zip.Entries)
                    {
                        var parts = entry.FullName.Replace('\\', '/').Split('/');
                        var name = parts.Length == 2 ? FileNames.FirstOrDefault(n => n.Equals(parts[1], StringComparison.OrdinalIgnoreCase)) : null;
                        if (name == null || parts[0].Trim('.').Length == 0 || FileHelper.AsFileName(parts[0]) != parts[0])
                        {
                            continue;
                        }
                        var item = result.FirstOrDefault(p => p.SerialNo == parts[0]);
                        if (item == null)
                        {
                            result.Add(item = new InstrumentCalibrationParameters { SerialNo = parts[0] });
                        }
                        using (var input = entry.Open())
                        using (var bytes = new MemoryStream())
                        {
                            input.CopyTo(bytes);
                            item.Files[name] = bytes.ToArray();
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>Writes each instrument's files into its serial number's folder of the config folder.</summary>
        public static void ImportInstrumentCalibrationParameters(IEnumerable<InstrumentCalibrationParameters> parameters)
        {
            foreach (var instrument in parameters)
            {
                var dir = Path.Combine(AppHelper.Config.GetConfigDir(), instrument.SerialNo);
                Directory.CreateDirectory(dir);
                foreach (var file in instrument.Files)
                {
                    File.WriteAllBytes(Path.Combine(dir, file.Key), file.Value);
                }
            }
        }

        private static void Write(ZipArchive zip, string entryName, object model)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(entryName).Open(), new UTF8Encoding(false)))
            {
                writer.Write(JsonConvert.SerializeObject(model, Formatting.Indented));
            }
        }
    }

    /// <summary>One instrument's calibration files: contents by file name.</summary>
    public class InstrumentCalibrationParameters
    {
        public string SerialNo { get; set; }
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();
    }
}
