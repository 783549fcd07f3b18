using System;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Gene studies; partial, since the study analysis adds its checks in another file.</summary>
    public static partial class GeneStudyHelper
    {
        /// <summary>An empty study named after the time.</summary>
        public static GeneStudyInfo CreateStudy()
        {
            return new GeneStudyInfo { Name = I18nHelper.GetMessage("GeneStudy.NewStudyNameA", DateTime.Now.ToString("yyyyMMddHHmmss")) };
        }
    }
}
