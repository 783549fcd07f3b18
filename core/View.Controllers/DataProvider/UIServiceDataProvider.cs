using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.Controllers.DataProvider
{
    /// <summary>
    /// New experiments and the experiment files, for the pages and windows; partial, so the
    /// analysis can add its entry in another file.
    /// </summary>
    public static partial class UIServiceDataProvider
    {
        private const double RampRate = 4;
        private const double MeltRampRate = 0.05;

        /// <summary>
        /// A new experiment of the type, ready to run once targets and wells are set: a new name,
        /// the login user, the plate, the dye table, the default sample columns, and a program of
        /// a 95 °C hold and 40 cycles of 95 °C / 60 °C with a scan at 60 °C; the melt types
        /// (HRM and the melt curve types) add a melt stage, SNP an end-point read at 60 °C. The
        /// analysis uses the cycling stage and the melt stage.
        /// </summary>
        public static Experiment GetNewExperiment(ExperimentType type, PlateType plateType)
        {
            var experiment = new Experiment { Plate = new Plate(plateType), ColumnSetting = ColumnSetting.CreateDefault() };
            var property = experiment.Experiment_Property;
            property.Name = ExperimentEditor.CreateExperimentName();
            property.ExperimentType = type;
            property.UserName = UserManager.Instance.LoginUser?.UserName;
            experiment.Dye_Collection.AddRange(DyeHelper.UsedDyes.Select(d => new Dye(d.Name, d.Channel, d.IsEmpty)));

            var program = experiment.Run_Program;
            program.IsCoverEnabled = true;
            program.CoverTemp = 105;
            program.TubeVolume = 20;
            program.RunMode = 2;
            program.Stages.Add(Stage(RunStageType.Normal, 1, Step(95, 120)));
            program.Stages.Add(DefaultStage(RunStageType.Normal));
            experiment.Analysis.Setting.CtSetting.UsedStages = new[] { 1 };
            if (type == ExperimentType.HRM || type == ExperimentType.HRM_TM || type == ExperimentType.MeltingCurve || type == ExperimentType.MultipleMelting)
            {
                program.Stages.Add(DefaultStage(RunStageType.MeltCurve));
                experiment.Analysis.Setting.MeltSetting.UsedStageIndex = 2;
            }
            else if (type == ExperimentType.SNP)
            {
                program.Stages.Add(Stage(RunStageType.Normal, 1, Step(60, 60, true)));
            }
            return experiment;
        }

        public static Experiment OpenExperiment(string path)
        {
            return ExperimentFileHelper.OpenExperiment(path);
        }

        public static AndroidExperiment OpenAndroidExperiment(string path)
        {
            return ExperimentFileHelper.OpenAndroidExperiment(path);
        }

        public static void SaveExperiment(Experiment experiment, string path)
        {
            ExperimentFileHelper.SaveExperiment(experiment, path);
        }

        /// <summary>A new stage of the type for the method editor (see DefaultStage).</summary>
        public static RunStageViewModel CreateDefalutRunStage(Experiment exp, RunStageType type)
        {
            return new RunStageViewModel(DefaultStage(type));
        }

        /// <summary>A new step for the method editor: a copy of the step it is given.</summary>
        public static RunStepViewModel CreataDefaultRunStep(Experiment exp, RunStep step)
        {
            return new RunStepViewModel(step.DeepClone());
        }

        /// <summary>
        /// The stage the method editor adds: 40 cycles of 95 °C 10 s and 60 °C 30 s with a scan;
        /// a melt from 60 °C to 95 °C read all the way; or an endless 4 °C hold.
        /// </summary>
        private static RunStage DefaultStage(RunStageType type)
        {
            switch (type)
            {
                case RunStageType.MeltCurve:
                    return Stage(type, 1, Step(95, 15), Step(60, 60), Step(95, 15, true, MeltRampRate));
                case RunStageType.Infinite:
                    return Stage(type, 1, Step(4, 0));
                default:
                    return Stage(type, 40, Step(95, 10), Step(60, 30, true));
            }
        }

        private static RunStage Stage(RunStageType type, int cycles, params RunStep[] steps)
        {
            return new RunStage { StageType = type, CycleCount = cycles, Steps = steps.ToList() };
        }

        private static RunStep Step(double temp, int seconds, bool scan = false, double rampRate = RampRate)
        {
            return new RunStep { TargetTemp = temp, HoldSeconds = seconds, IsScan = scan, RampRate = rampRate };
        }
    }
}
