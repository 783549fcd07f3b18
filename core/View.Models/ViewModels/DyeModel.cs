using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>A dye as a choice of a list.</summary>
    public class DyeModel
    {
        public DyeModel(Dye dye)
        {
            Dye = dye;
        }

        public Dye Dye { get; private set; }
        public string Name => Dye.Name;
    }
}
