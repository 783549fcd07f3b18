/*
 * Tests sample CSV export and import, and the generation of consecutive sample ids. Each test uses
 * a temporary file named by a new Guid, which Dispose removes. The round-trip test fills the file
 * by export, and the refusal cases write their own text to it.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using Xunit;

namespace Program.Tests.Services
{
    public class SampleHelperTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// Flattens a sample's values into key=value pairs sorted by key, so two samples compare
        /// equal whatever order their values were stored in.
        /// </summary>
        private static string Text(Sample sample)
        {
            return string.Join(";", sample.Values.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
        }

        [Fact]
        public void SamplesExportedToCsvAreImportedAgain()
        {
            var exp = new Experiment { ColumnSetting = ColumnSetting.CreateDefault() };
            var first = ExperimentEditor.CreateSample(exp, "S1");
            // The name holds a comma, quotes and a newline. The round trip only passes if export
            // quotes and escapes fields the way import reads them.
            first.Set(KnownColumns.SampleName, "a, \"b\"\nc");
            first.Set(KnownColumns.Age, "42");
            exp.Sample_Collection.Add(first);
            exp.Sample_Collection.Add(ExperimentEditor.CreateSample(exp, "S2"));

            SampleHelper.ExportSampleToCsv(exp, file);
            var samples = SampleHelper.GetSamplesFromCsv(exp.ColumnSetting.GetSampleColumns(), file);

            Assert.Equal(exp.Sample_Collection.Select(Text), samples.Select(Text));
            // A sample created without any values set is still expected to have a color after
            // import.
            Assert.NotNull(samples[1].Get(KnownColumns.Color));
        }

        /// <summary>
        /// Either text is expected to make the import throw InvalidDataException instead of
        /// returning samples.
        /// </summary>
        [Theory]
        [InlineData("名称,年龄\nx,1")]
        [InlineData("样本编号,年龄\nS1,old")]
        public void AnImportWithoutAnIdColumnOrWithABadValueIsRefused(string csv)
        {
            File.WriteAllText(file, csv);
            Assert.Throws<InvalidDataException>(() => SampleHelper.GetSamplesFromCsv(ColumnSetting.CreateDefault().GetSampleColumns(), file));
        }

        /// <summary>
        /// Ids continue the trailing number of the first id and keep its width, so S009 is followed
        /// by S010 and X99 by X100. An id with no trailing number is kept as is and followed by 1
        /// and 2.
        /// </summary>
        [Theory]
        [InlineData("S009", "S009,S010,S011")]
        [InlineData("X99", "X99,X100,X101")]
        [InlineData("A", "A,A1,A2")]
        public void GeneratedIdsStartAtTheGivenOne(string firstId, string expected)
        {
            Assert.Equal(expected, string.Join(",", SampleHelper.GenerateSampleId(firstId, 3)));
        }
    }
}
