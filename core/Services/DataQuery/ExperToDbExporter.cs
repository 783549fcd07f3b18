using System;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services.DataQuery
{
    /// <summary>
    /// Writes the analysed results of an experiment (one row per well and target) into the
    /// sample-result database; exporting the same run again replaces its rows.
    /// </summary>
    public class ExperToDbExporter
    {
        private readonly Experiment _exp;
        private readonly DataAccessor _accessor;

        public ExperToDbExporter(Experiment exp, DataAccessor accessor)
        {
            _exp = exp;
            _accessor = accessor;
        }

        public void Execute()
        {
            string name = _exp.Experiment_Property.Name ?? "";
            DateTime runDate = _exp.RunInfo.StartTime == DateTime.MinValue ? DateTime.Now : _exp.RunInfo.StartTime;
            _accessor.Replace(name, runDate, WellResult.Of(_exp).Select(r => new SampleResultRow
            {
                ExperimentName = name,
                ExperimentFile = _exp.FileName,
                RunDate = runDate,
                Well = r.Well.Name,
                SampleId = r.SampleId,
                SampleName = r.SampleName,
                Target = r.Target,
                Task = r.Task.GetEnumText(),
                Ct = r.Ct,
                Quantity = r.Quantity,
                Tm = r.Tm,
                Call = r.Call
            }).ToList());
        }
    }
}
