namespace PellaRa.BridaRa.View.Models.Enums
{
    /// <summary>
    /// How curves are coloured. The pages name one mode several ways; each spelling of a mode
    /// has the same value (Default is the well colour, None one colour, Color the genotype).
    /// </summary>
    public enum GraphColorDisplayType
    {
        ByWell = 0,
        PerWell = 0,
        ColorForWell = 0,
        WellColor = 0,
        Default = 0,
        PerSample = 1,
        ColorForSample = 1,
        PerTarget = 2,
        ColorForDetector = 2,
        TargetGraph = 2,
        None = 3,
        Color = 4,
    }
}

namespace PellaRa.BridaRa.View.Models.Enums
{
    /// <summary>The home page, an experiment or gene study document, or not yet known.</summary>
    public enum PcrDocumentType
    {
        UNKNOW = 0,
        HOME,
        NORMAL,
    }
}
