/*
 * Covers three parts of the job model: rolling export results up into a job result, loading and
 * rewriting job logs from XML files in a folder, and picking output file names by naming rule.
 * File-based tests each get a fresh temp folder that Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using PeldaRixDll;
using Xunit;

namespace PeldaRix.Tests
{
    public class JobModelTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PeldaRixTests", Guid.NewGuid().ToString("N"));

        public JobModelTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Builds a drawing whose own state is Success and which has one exported file per given
        /// status, named by path plus running index, such as "/p/A.idw.0". The expected job result
        /// therefore depends only on the export statuses.
        /// </summary>
        private static InventorFile Drawing(string path, params SuccessEnum[] outputs)
        {
            var drawing = new InventorFile(path, 1);
            drawing.FileState.Status = SuccessEnum.Success;
            foreach (SuccessEnum output in outputs)
                drawing.ExportedFiles.Add(new FileAndStatus { File = path + "." + drawing.ExportedFiles.Count, Status = output });
            return drawing;
        }

        /// <summary>
        /// One successful and one failed export give PartialSuccess; two failed exports give
        /// Failed.
        /// </summary>
        [Theory]
        [InlineData(AnalysisResultEnum.PartialSuccess, SuccessEnum.Success, SuccessEnum.Failed)]
        [InlineData(AnalysisResultEnum.Failed, SuccessEnum.Failed, SuccessEnum.Failed)]
        public void AnalysisFollowsTheOutputFiles(AnalysisResultEnum expected, SuccessEnum first, SuccessEnum second)
        {
            var job = new Job();
            job.DrawingFiles.Add(Drawing("/p/A.idw", first));
            job.DrawingFiles.Add(Drawing("/p/B.idw", second));
            // AnalyzeJob takes the job by ref and sets JobSuccess on it.
            FX64_JobAnalysis.AnalyzeJob(ref job);
            Assert.Equal(expected, job.JobSuccess);
        }

        [Fact]
        public void JobLogsKeepAnUnreadableLogWithoutItsJob()
        {
            var job = new Job { JobName = "Job_1" };
            FX64Serialization.writeXML(job, Path.Combine(folder, "Job_1.xml"));
            // Writes a truncated XML document, so this log cannot be deserialized.
            File.WriteAllText(Path.Combine(folder, "Job_2.xml"), "<Job><broken");

            // Log entries are named by file name including the extension. The broken file still
            // gets an entry, with a null FinishedJob, instead of being dropped or stopping the
            // load.
            var logs = new JobLogs(folder);
            JobLog good = logs.JobCollection.Single(l => l.JobName == "Job_1.xml");
            JobLog bad = logs.JobCollection.Single(l => l.JobName == "Job_2.xml");
            Assert.Null(bad.FinishedJob);

            good.FinishedJob.JobStatus = Job.EnumJobStatus.failedByEx;
            // Reading the folder again through a new JobLogs proves the changed status was written
            // to disk and is not only held in memory.
            logs.UpdateInventorJobObject(good, folder);
            Assert.Equal(Job.EnumJobStatus.failedByEx, new JobLogs(folder).JobCollection.Single(l => l.JobName == "Job_1.xml").FinishedJob.JobStatus);
        }

        [Fact]
        public void NamingRulesAddTheirSuffix()
        {
            string target = Path.Combine(folder, "A.pdf");
            File.WriteAllText(target, "");
            File.WriteAllText(Path.Combine(folder, "A_1.pdf"), "");
            // A.pdf and A_1.pdf both exist. NoSuffix returns the target unchanged even though it
            // exists. NumberSuffix skips the taken _1 and returns A_2. TimeStampSuffix appends an
            // eight-digit and a six-digit group.
            Assert.Equal(target, new FX64NamingRule { NamingRule = FX64NamingRulesEnum.NoSuffix }.applySuffixToFileName(target));
            Assert.Equal(Path.Combine(folder, "A_2.pdf"), new FX64NamingRule { NamingRule = FX64NamingRulesEnum.NumberSuffix }.applySuffixToFileName(target));
            Assert.Matches(@"A_\d{8}_\d{6}\.pdf$", new FX64NamingRule { NamingRule = FX64NamingRulesEnum.TimeStampSuffix }.applySuffixToFileName(target));
        }
    }
}
