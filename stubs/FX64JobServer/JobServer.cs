// Stand-in for the PeldaRix job server FX64JobServer.exe, which converts drawings with Inventor. It
// speaks the client's protocol through the exchange folder named in Config/FX64.ini
// ([StatusFolder] LocalServerExchangeDirectory): jobs arrive as IncomingJobs/<JobName>.xml, the
// state goes to Status/MessageFile.txt, written anew for each change, finished jobs go to
// JobLogs/, failed ones to FailedJobs/. There is no renderer: each drawing is opened through the
// Inventor stand-in and gets a blank placeholder file per activated format under
// Jobs/<JobName>/<FORMAT>/. IncomingJobs/ForceShutdown.xml ends it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Inventor;
using PeldaRix;
using PeldaRixDll;

namespace FX64JobServer
{
    static class Program
    {
        private static readonly string host = Dns.GetHostName();
        private static readonly ApprenticeServerComponent apprentice = new ApprenticeServerComponentClass();
        private static string exchange, jobsFolder, logFile;

        /// <summary>Pause between two states of a job, so that the client sees each of them.</summary>
        private const int StepMilliseconds = 1500;

        static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(folder, "Log"));
            logFile = Path.Combine(folder, "Log", "PeldaRix_JobServer_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
            exchange = TORDARIX_Utility.getConfigKey("StatusFolder", "LocalServerExchangeDirectory", Path.Combine(folder, "Config", "FX64.ini"), "");
            if (exchange == "")
            {
                Log("No exchange folder in Config/FX64.ini ([StatusFolder] LocalServerExchangeDirectory).");
                return 1;
            }
            foreach (string part in new[] { "IncomingJobs", "Status", "JobLogs", "FailedJobs", "Jobs" })
                Directory.CreateDirectory(Path.Combine(exchange, part));
            jobsFolder = Path.Combine(exchange, "Jobs");
            string incoming = Path.Combine(exchange, "IncomingJobs");
            Log("Job server " + host + " started on " + exchange);
            WriteStatus(null);
            while (true)
            {
                string shutdown = Path.Combine(incoming, "ForceShutdown.xml");
                if (System.IO.File.Exists(shutdown))
                {
                    System.IO.File.Delete(shutdown);
                    WriteStatus(null, "Down");
                    Log("Shut down");
                    return 0;
                }
                string next = Directory.GetFiles(incoming, "*.xml").OrderBy(System.IO.File.GetLastWriteTime).FirstOrDefault();
                if (next != null)
                {
                    Run(next);
                    continue;
                }
                // The client deletes the message file when it looks for servers: answer at once.
                if (!System.IO.File.Exists(StatusFile)) WriteStatus(null);
                Thread.Sleep(500);
            }
        }

        private static string StatusFile { get { return Path.Combine(exchange, "Status", "MessageFile.txt"); } }

        private static void Log(string message)
        {
            System.IO.File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + message + Environment.NewLine);
        }

        /// <summary>A job's entry in the status line: name#state#owner#domain#done/total.</summary>
        private static string Entry(Job job, string state, int done, int total)
        {
            return job.JobName + "#" + state + "#" + job.ClientUser + "#" + Environment.UserDomainName + "#" + done + "/" + total;
        }

        /// <summary>"host;state%job#…|jobs folder", written anew so that the client's watcher sees a new file.</summary>
        private static void WriteStatus(string job, string state = "Online")
        {
            string message = host + ";" + state + (job == null ? "" : "%" + job) + "|" + jobsFolder;
            System.IO.File.Delete(StatusFile);
            System.IO.File.WriteAllText(StatusFile, message);
            Log("Status: " + message);
        }

        private static void Run(string jobFile)
        {
            Job job;
            try
            {
                job = FX64Serialization.readXML<Job>(jobFile);
            }
            catch (Exception ex)
            {
                // The client may still be writing it; a file that stays unreadable is set aside.
                if (DateTime.Now - System.IO.File.GetLastWriteTime(jobFile) < TimeSpan.FromSeconds(10))
                {
                    Thread.Sleep(300);
                    return;
                }
                Log("Unreadable job " + jobFile + ": " + ex.Message);
                System.IO.File.Copy(jobFile, Path.Combine(exchange, "FailedJobs", Path.GetFileName(jobFile)), true);
                System.IO.File.Delete(jobFile);
                return;
            }
            System.IO.File.Delete(jobFile);
            Log("Job " + job.JobName + " with " + job.DrawingFiles.Count + " drawings");

            List<InventorFile> drawings = job.DrawingFiles.OfType<InventorFile>().ToList();
            WriteStatus(Entry(job, "Proceeding", 0, drawings.Count));
            Thread.Sleep(StepMilliseconds);
            for (int i = 0; i < drawings.Count; i++)
            {
                Convert(job, drawings[i]);
                WriteStatus(Entry(job, "Proceeding", i + 1, drawings.Count));
                Thread.Sleep(StepMilliseconds);
            }
            if (job.DeleteTemporaryVaultDownloads && Directory.Exists(DownloadFolder(job)))
                Directory.Delete(DownloadFolder(job), true);

            List<SuccessEnum> results = drawings.Select(d => d.FileState.Status).ToList();
            bool any = results.Any(r => r == SuccessEnum.Success);
            job.JobStatus = any ? Job.EnumJobStatus.Success : Job.EnumJobStatus.Failed;
            job.JobSuccess = results.Count > 0 && results.All(r => r == SuccessEnum.Success) ? AnalysisResultEnum.conversionSuccessful
                : any ? AnalysisResultEnum.conversionIncomplete : AnalysisResultEnum.conversionFailed;
            FX64Serialization.writeXML(job, Path.Combine(exchange, any ? "JobLogs" : "FailedJobs", job.JobName + ".xml"));
            Log("Job " + job.JobName + ": " + job.JobSuccess);
            WriteStatus(Entry(job, any ? "Finished" : "Failed", drawings.Count, drawings.Count));
            Thread.Sleep(StepMilliseconds);
            WriteStatus(null);
        }

        private static string DownloadFolder(Job job)
        {
            return Path.Combine(jobsFolder, job.JobName, "VaultDownloads");
        }

        /// <summary>The job's output folders and extensions: each activated format, CAD formats by name, print files.</summary>
        private static IEnumerable<Tuple<string, string>> Outputs(Job job)
        {
            var formats = new[]
            {
                Tuple.Create((FX64FormatSettings)job.DWGSettings, "DWG", ".dwg"), Tuple.Create((FX64FormatSettings)job.DWFSettings, "DWF", ".dwf"),
                Tuple.Create((FX64FormatSettings)job.DXFSettings, "DXF", ".dxf"), Tuple.Create((FX64FormatSettings)job.PDFSettings, "PDF", ".pdf"),
                Tuple.Create((FX64FormatSettings)job.TIFFSettings, "TIFF", ".tiff"), Tuple.Create((FX64FormatSettings)job.JPEGSettings, "JPEG", ".jpg")
            };
            foreach (var format in formats.Where(f => f.Item1 != null && f.Item1.Activated))
                yield return Tuple.Create(format.Item2, format.Item3);
            if (job.CADSettings != null && job.CADSettings.Activated)
                foreach (FX64_CadFormat cad in job.CADSettings.ExportFormats)
                    yield return Tuple.Create(cad.DisplayName, cad.Extension);
            if (job.Printer.Activated && (job.PrintToFile || (job.Printer.Configurations.CurrentConfiguration != null && job.Printer.Configurations.CurrentConfiguration.PrintToFile)))
                yield return Tuple.Create("PrintToFile", ".prn");
        }

        /// <summary>Opens the drawing (a Vault drawing is fetched first) and writes its outputs; an error goes into its results.</summary>
        private static void Convert(Job job, InventorFile drawing)
        {
            try
            {
                if (drawing is VaultFile) Download(job, (VaultFile)drawing);
                string path = drawing.FileState.File;
                var document = (ApprenticeServerDrawingDocument)apprentice.Open(path);
                foreach (Tuple<string, string> output in Outputs(job))
                {
                    string file = Path.Combine(jobsFolder, job.JobName, output.Item1, Path.GetFileNameWithoutExtension(path) + output.Item2);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    System.IO.File.WriteAllBytes(file, new byte[0]);
                    drawing.ExportedFiles.Add(new FileAndStatus { File = file, Status = SuccessEnum.Success });
                }
                drawing.FileState.Status = SuccessEnum.Success;
                Log("Converted " + document.FullFileName + " (" + document.Sheets.Count + " sheets)");
            }
            catch (Exception ex)
            {
                drawing.FileState.Status = SuccessEnum.Failed;
                drawing.FileState.ErrorInfo = ex.Message;
                Log("Failed " + drawing.FileState.File + ": " + ex.Message);
            }
        }

        private static void Download(Job job, VaultFile vaultFile)
        {
            FX64VaultAccess access = job.VaultAccess;
            Connection connection = Connection.LogIn(access.ServerAdress, access.Vault,
                FX64SimpleEncryption.EncryptMessage(access.UserName, "a"), FX64SimpleEncryption.EncryptMessage(access.Password, "a"),
                access.WindowsAuthentication ? AuthenticationFlags.WindowsAuthentication | AuthenticationFlags.UserAuthentication
                                             : AuthenticationFlags.UserAuthentication);
            var documents = connection.WebServiceManager.DocumentService;
            string file = Path.Combine(DownloadFolder(job), documents.GetFileById(vaultFile.DrawingFileID).Name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            System.IO.File.WriteAllBytes(file, documents.DownloadFile(vaultFile.DrawingFileID));
            vaultFile.FileState.File = file;
        }
    }
}
