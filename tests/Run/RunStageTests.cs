using System;
using System.Linq;
using System.Threading;
using Instrument;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Controllers;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using PellaRa.BridaRa.View.Models.ViewModels;
using Xunit;

namespace Program.Tests.Run
{
    [Collection("Instrument")]
    public class RunStageTests : IDisposable
    {
        readonly PcrInstrument pcr = PcrInstrument.Current;
        readonly RunExperimentManager<Experiment> manager = new RunExperimentManager<Experiment>(e => e);
        readonly ManualResetEventSlim completed = new ManualResetEventSlim();

        public RunStageTests()
        {
            pcr.Connect(InstrumentAddress.CreateSerialAddress(InstrumentAddress.SimulatorPortName));
            RunExperimentController.PollInterval = 10;
            SimCycler.Instance.TimeScale = 1e6;
            manager.OnRunCompleted += e => completed.Set();
        }

        public void Dispose()
        {
            if (manager.IsRunning)
            {
                manager.RunExperimentController.Stop();
                completed.Wait(5000);
            }
            pcr.Close();
            SimCycler.Instance.TimeScale = 60;
            RunExperimentController.PollInterval = 500;
        }

        [Fact]
        public void AScannedStageInsertedAfterTheHoldLeavesTheCtOnTheCyclingStage()
        {
            // A new experiment with FAM standards of 10^6..10^2 copies in A01-A05.
            var exp = UIServiceDataProvider.GetNewExperiment(ExperimentType.STANDARD, PlateType.Pt96);
            var detector = new Detector { Name = "T1" };
            var assay = new Assay { Detector = detector, Name = "T1", TubeName = "1", Dye = exp.Dye_Collection[0] };
            detector.Assays.Add(assay);
            exp.Detector_Collection.Add(detector);
            for (int i = 0; i < 5; i++)
            {
                var task = new AssayTask { Assay = assay, TaskType = AssayTaskType.Standard, KnownConcentration = Math.Pow(10, 6 - i) };
                exp.Plate.Wells[i].Tasks.Add(new DetectorTask { DetectorName = "T1", AssayTasks = { task } });
            }
            var inserted = new RunStage { CycleCount = 5, Steps = { new RunStep { TargetTemp = 60, HoldSeconds = 10, IsScan = true } } };
            new RunMethodViewModel(exp).RunStages.Insert(1, new RunStageViewModel(inserted));

            manager.Start(exp, null);
            Assert.True(completed.Wait(10000), "the run did not end");

            Assert.All(Enumerable.Range(0, 5), w => Assert.True(exp.Analysis.Result.GetWcResult(w, 0).Ct > 0));
            Assert.NotEmpty(exp.Analysis.Result.StandardResults);
        }

        [Fact]
        public void ACtStageThatIsNotACyclingStageGivesWayToTheCyclingStage()
        {
            var exp = UIServiceDataProvider.GetNewExperiment(ExperimentType.MeltingCurve, PlateType.Pt96);
            var cycling = exp.Run_Program.Stages[1];
            // The hold deleted as the method editor did it before: the Ct stage (1) is now the melt stage.
            exp.Run_Program.Stages.RemoveAt(0);

            AnalysisHelper.PrepareAnalysisSetting(exp);

            Assert.Same(cycling, exp.Run_Program.Stages[exp.Analysis.Setting.CtSetting.UsedStages.Single()]);
        }
    }
}
