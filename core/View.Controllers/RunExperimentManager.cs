using System;
using System.ComponentModel;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.Controllers
{
    /// <summary>
    /// The one run of the program, for the document that started it. TDocument is the program's document
    /// class: the events hand it to handlers that take that class, so the program names it in its own
    /// RunExperimentManager (with Instance) derived from this one.
    /// </summary>
    public class RunExperimentManager<TDocument> : INotifyPropertyChanged where TDocument : class
    {
        readonly Func<TDocument, Experiment> experimentOf;

        public RunExperimentManager(Func<TDocument, Experiment> experimentOf)
        {
            this.experimentOf = experimentOf;
        }

        public RunExperimentController RunExperimentController { get; private set; }

        public RunExperimentContext RunExperimentContext
        {
            get { return RunExperimentController == null ? null : RunExperimentController.RunExperimentContext; }
        }

        public bool IsRunning
        {
            get { return RunExperimentContext != null && RunExperimentContext.IsRunning; }
        }

        /// <summary>The document of the current or last run.</summary>
        public TDocument OwnerDocument { get; private set; }

        /// <summary>Raised before a document's run is sent to the instrument.</summary>
        public event Action<TDocument> OnRunRequired;

        public event Action<TDocument> OnRunStarted;

        /// <summary>Raised when a run has ended: the experiment holds its data and end; its analysis is for the handlers.</summary>
        public event Action<TDocument> OnRunCompleted;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Starts the document's run (see RunExperimentController.Start); throws InstrumentException.</summary>
        public void Start(TDocument document, string autoGainWellName)
        {
            if (IsRunning) throw new InstrumentException("A run is in progress.");
            if (OnRunRequired != null) OnRunRequired(document);
            var controller = new RunExperimentController(experimentOf(document));
            controller.RunCompleted += (sender, e) =>
            {
                Changed("IsRunning");
                if (OnRunCompleted != null) OnRunCompleted(document);
            };
            RunExperimentController = controller;
            OwnerDocument = document;
            controller.Start(autoGainWellName);
            Changed("IsRunning");
            if (OnRunStarted != null) OnRunStarted(document);
        }

        void Changed(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    public enum StartRunCheckResult
    {
        Success,
        InstrumentNotConnected,
        InstrumentBusy,
        InvalidRunProgram,
        ChannelNotSupported,
    }

    /// <summary>Starts a document's run; the program's PcrRunHelper derives from this one with its document class.</summary>
    public class PcrRunHelper<TDocument> where TDocument : class
    {
        readonly RunExperimentManager<TDocument> manager;

        public PcrRunHelper(RunExperimentManager<TDocument> manager, TDocument document)
        {
            this.manager = manager;
            Document = document;
        }

        public TDocument Document { get; }

        public void StartRun(string autoGainWellName)
        {
            manager.Start(Document, autoGainWellName);
        }

        /// <summary>Whether the experiment can run now: a connected idle instrument with the channels its plate uses, and a program it can run.</summary>
        public static StartRunCheckResult CheckIsRunEnable(Experiment experiment)
        {
            var instrument = PcrInstrument.Current;
            if (!instrument.IsInstrumentConnected()) return StartRunCheckResult.InstrumentNotConnected;
            if (instrument.IsBusy) return StartRunCheckResult.InstrumentBusy;
            var stages = experiment.Run_Program.Stages;
            if (stages.Count == 0 || stages.Any(s => s.Steps.Count == 0 || s.CycleCount < 1)) return StartRunCheckResult.InvalidRunProgram;
            if (experiment.Plate.Wells.SelectMany(w => w.FindAssayTasks(t => t.Assay != null)).Any(t => t.ChannelIndex >= instrument.ChannelCount))
                return StartRunCheckResult.ChannelNotSupported;
            return StartRunCheckResult.Success;
        }

        public static string GetStartRunCheckErrorMsg(StartRunCheckResult result)
        {
            return result.GetEnumText();
        }
    }
}
