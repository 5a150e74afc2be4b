using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace PeldaRixDll
{
    public enum SuccessEnum
    {
        NotProcessed,
        Success,
        PartialSuccess,
        Failed
    }

    /// <summary>
    /// A job's result: FullSuccess, PartialSuccess and Failed are the client's analysis of the
    /// copied output; the conversion names are the job server's names for the same results, and
    /// error is its own.
    /// </summary>
    public enum AnalysisResultEnum
    {
        FullSuccess,
        PartialSuccess,
        Failed,
        conversionSuccessful = FullSuccess,
        conversionIncomplete = PartialSuccess,
        conversionFailed = Failed,
        error
    }

    /// <summary>A file and what became of it.</summary>
    public class FileAndStatus
    {
        public string File { get; set; }
        public SuccessEnum Status { get; set; }
        public string ErrorInfo { get; set; } = "";
    }

    /// <summary>A drawing of a job: FileState is the drawing itself, ExportedFiles the server's output for it.</summary>
    public class InventorFile
    {
        public InventorFile()
        {
        }

        public InventorFile(string drawingPath, int numberOfCopies)
        {
            FileState.File = drawingPath;
            NumberOfCopies = numberOfCopies;
        }

        public FileAndStatus FileState { get; set; } = new FileAndStatus();
        public int NumberOfCopies { get; set; }
        public List<FileAndStatus> ExportedFiles { get; set; } = new List<FileAndStatus>();

        public override string ToString()
        {
            return FileState.File;
        }
    }

    /// <summary>A drawing in a Vault: the server fetches it by id (FileState.File is then its local copy).</summary>
    public class VaultFile : InventorFile
    {
        public VaultFile()
        {
        }

        public VaultFile(long componentFileId, long drawingFileId, long drawingFolderId, int numberOfCopies)
        {
            MasterFileID = componentFileId;
            DrawingFileID = drawingFileId;
            DrawingFolderID = drawingFolderId;
            NumberOfCopies = numberOfCopies;
        }

        public long MasterFileID { get; set; }
        public long DrawingFileID { get; set; }
        public long DrawingFolderID { get; set; }
    }

    /// <summary>The server output files of one drawing; equal to the path of any of them.</summary>
    public class PrintFileNames
    {
        private readonly List<string> files;

        internal PrintFileNames(IEnumerable<string> files)
        {
            this.files = files.Select(Normalize).ToList();
        }

        private static string Normalize(string path)
        {
            return (path ?? "").Replace('\\', '/');
        }

        public override bool Equals(object obj)
        {
            return obj is string && files.Contains(Normalize((string)obj), StringComparer.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return files.Count;
        }

        public override string ToString()
        {
            return string.Join(";", files);
        }
    }

    /// <summary>A conversion job: written to the job server's IncomingJobs, returned in JobLogs or FailedJobs.</summary>
    public class Job
    {
        public enum EnumJobType
        {
            FileJob,
            VaultJob
        }

        public enum EnumJobStatus
        {
            Waiting,
            Success,
            Failed,
            failedByEx
        }

        public string JobName { get; set; }
        public EnumJobType JobType { get; set; }
        public EnumJobStatus JobStatus { get; set; }
        public AnalysisResultEnum JobSuccess { get; set; }
        /// <summary>The machine that sent the job.</summary>
        public string ClientMachine { get; set; } = Environment.MachineName;
        public string ClientUser { get; set; } = Environment.UserName;
        public bool ForceRefreshing { get; set; }
        public string ServerJobDirectory { get; set; }
        public bool DeleteTemporaryVaultDownloads { get; set; }
        public bool DownloadVaultfilesToWorkspace { get; set; }
        public string TargetDirectory { get; set; }
        public FX64PlotterSettings Printer { get; set; } = new FX64PlotterSettings();
        public bool PrintWatermark { get; set; }
        public TORDARIX_WatermarkDefinition WaterMarkDefinition { get; set; }

        [XmlArrayItem(typeof(InventorFile)), XmlArrayItem(typeof(VaultFile))]
        public ArrayList DrawingFiles { get; set; } = new ArrayList();

        public bool CheckInConvertedFilesInVault { get; set; }
        public FX64DwgSettings DWGSettings { get; set; } = new FX64DwgSettings();
        public FX64DwfSettings DWFSettings { get; set; } = new FX64DwfSettings();
        public FX64DxfSettings DXFSettings { get; set; } = new FX64DxfSettings();
        public FX64PdfSettings PDFSettings { get; set; } = new FX64PdfSettings();
        public FX64TiffSettings TIFFSettings { get; set; } = new FX64TiffSettings();
        public FX64JpegSettings JPEGSettings { get; set; } = new FX64JpegSettings();
        public FX64CadSettings CADSettings { get; set; } = new FX64CadSettings();
        public string FileNameSchema { get; set; }
        public FX64NamingRule NamingRule { get; set; } = new FX64NamingRule();
        public bool PrintTimeStamp { get; set; }
        public bool PrintToFile { get; set; }
        public bool Immediately { get; set; }
        public DateTime ExecutionDate { get; set; }
        public string SelectedProjectPath { get; set; }
        public int RestartLimit { get; set; }
        public FX64VaultAccess VaultAccess { get; set; } = new FX64VaultAccess();
        public bool CreatedFromVaultJob { get; set; }
        private string[] comment;

        /// <summary>Null when there is none: an empty list (as some XML readers make) counts as none.</summary>
        public string[] Comment
        {
            get { return comment; }
            set { comment = value != null && value.Length > 0 ? value : null; }
        }

        /// <summary>A new job's name: its time and assembly, unique and safe as a file and folder name.</summary>
        public static string GetJobName(DateTime now, string assemblyFile)
        {
            string assembly = Path.GetFileNameWithoutExtension(assemblyFile ?? "");
            assembly = new string(assembly.Select(c => char.IsLetterOrDigit(c) || c == '-' ? c : '_').ToArray());
            return "Job_" + now.ToString("yyyyMMdd_HHmmss_fff") + (assembly == "" ? "" : "_" + assembly) + "_" + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        /// <summary>The job as the server wrote it back (JobLogs or FailedJobs).</summary>
        public static Job UpdateFromJobFile(string xmlPath)
        {
            return FX64Serialization.readXML<Job>(xmlPath);
        }

        /// <summary>"processed/total" drawings.</summary>
        public string GetJobProgress()
        {
            var drawings = DrawingFiles.OfType<InventorFile>().ToList();
            return drawings.Count(d => d.FileState.Status != SuccessEnum.NotProcessed) + "/" + drawings.Count;
        }

        /// <summary>The server output files of a drawing, as the job server recorded them.</summary>
        public PrintFileNames GetPrintFileName(InventorFile file)
        {
            return new PrintFileNames(file.ExportedFiles.Select(f => f.File));
        }
    }

    public static class FX64_JobAnalysis
    {
        /// <summary>
        /// FullSuccess when every output file (or, for a drawing without output, the drawing) is a
        /// success, Failed when none is, else PartialSuccess.
        /// </summary>
        public static void AnalyzeJob(ref Job job)
        {
            List<SuccessEnum> results = job.DrawingFiles.OfType<InventorFile>()
                .SelectMany(d => d.ExportedFiles.Count > 0 ? d.ExportedFiles.Select(f => f.Status) : new[] { d.FileState.Status }).ToList();
            int successes = results.Count(r => r == SuccessEnum.Success);
            job.JobSuccess = results.Count > 0 && successes == results.Count ? AnalysisResultEnum.FullSuccess
                : results.Any(r => r == SuccessEnum.Success || r == SuccessEnum.PartialSuccess) ? AnalysisResultEnum.PartialSuccess
                : AnalysisResultEnum.Failed;
        }
    }

    /// <summary>One job log file of the server's JobLogs or FailedJobs folder.</summary>
    public class JobLog
    {
        /// <summary>The log's file name.</summary>
        public string JobName { get; set; }
        public DateTime CreationTime { get; set; }
        /// <summary>A log that can't be read counts as this machine's, so that it is listed as invalid.</summary>
        public string ClientMachine { get { return FinishedJob == null ? Environment.MachineName : FinishedJob.ClientMachine ?? ""; } }
        /// <summary>The job read from the log; null when the log can't be read.</summary>
        public Job FinishedJob { get; set; }
        internal string Folder;
    }

    public class JobLogs
    {
        public JobLogs()
        {
        }

        /// <summary>Reads every log of the folder.</summary>
        public JobLogs(string folder)
        {
            SearchDirectory = folder;
            if (!Directory.Exists(folder)) return;
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                var log = new JobLog { JobName = Path.GetFileName(file), CreationTime = System.IO.File.GetLastWriteTime(file), Folder = folder };
                LoadInventorJobObject(log);
                JobCollection.Add(log);
            }
        }

        public List<JobLog> JobCollection { get; set; } = new List<JobLog>();
        public string SearchDirectory { get; } = "";

        public void LoadInventorJobObject(JobLog log)
        {
            try
            {
                log.FinishedJob = FX64Serialization.readXML<Job>(Path.Combine(log.Folder ?? SearchDirectory, log.JobName));
            }
            catch (Exception)
            {
                log.FinishedJob = null;
            }
        }

        /// <summary>Writes the log's job back into folder.</summary>
        public void UpdateInventorJobObject(JobLog log, string folder)
        {
            FX64Serialization.writeXML(log.FinishedJob, Path.Combine(folder, log.JobName));
        }
    }

    /// <summary>A job's report: its files and whether each was converted.</summary>
    public class FX64JobReport
    {
        public List<FX64JobReportFile> ReportFiles { get; set; } = new List<FX64JobReportFile>();
    }

    public class FX64JobReportFile
    {
        public string FileName { get; set; }
        public bool FileSucessfull { get; set; }
    }

    /// <summary>The finished jobs kept in the user settings.</summary>
    public class FX64FinishedJobs
    {
    }
}
