using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Microsoft.VisualBasic.ApplicationServices;
using PeldaRixDll;
using Xunit;

namespace PeldaRix.Tests
{
    /// <summary>The client's main window as SingletonApplication creates it, on stand-in projects and vaults.</summary>
    public class ClientTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PeldaRixTests", Guid.NewGuid().ToString("N"));
        private readonly frmMain form;

        public ClientTests()
        {
            Write("Projects/Demo.ipj", "<Project><WorkspacePath>../Workspace</WorkspacePath></Project>");
            Write("Workspace/Machine.iam", "Ref: Frame.ipt\n");
            Write("Workspace/Frame.ipt", "");
            Write("Vaults/Demo/Designs/Pump.iam", "Ref: Housing.ipt\n");
            Write("Vaults/Demo/Designs/Housing.ipt", "");
            Write("Vaults/Demo/Drawings/Pump.idw", "Ref: ../Designs/Pump.iam\nSheet: A3 Landscape\n");
            Environment.SetEnvironmentVariable("PELDARIX_INVENTOR_PROJECTS", Path.Combine(folder, "Projects"));
            Environment.SetEnvironmentVariable("PELDARIX_VAULT_ROOT", Path.Combine(folder, "Vaults"));
            var app = new SingletonApplication(new string[0]);
            form = (frmMain)typeof(WindowsFormsApplicationBase).GetProperty("MainForm", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app);
        }

        public void Dispose()
        {
            form.Dispose();
            Directory.Delete(folder, true);
        }

        private void Write(string relativePath, string text)
        {
            string path = Path.Combine(folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private T Field<T>(string name) => (T)typeof(frmMain).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        private static bool Pump(Func<bool> done, int milliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        private void ShowForm() => Pump(() => { if (!form.Visible) form.Show(); return form.Visible && Field<ListView>("lvwProjects").Items.Count > 0; });

        [Fact]
        public void MainWindowListsTheDesignProjects()
        {
            ShowForm();
            ListViewItem project = Field<ListView>("lvwProjects").Items.Cast<ListViewItem>().Single();
            Assert.Equal("Demo", project.Text);
            Assert.Equal(Path.Combine(folder, "Projects", "Demo.ipj"), project.SubItems[1].Text);
            Assert.Contains("Machine.iam", Field<TORDARIX_Explorer.TORDARIX_Explorercontrol>("ctlProjectExplorer").lvwFiles.Items.Cast<ListViewItem>().Select(i => i.Text));
        }

        [Fact]
        public void VaultSearchHandsTheDrawingsModelToTheFileList()
        {
            ShowForm();
            form.SelectedTab = Field<TabPage>("tabVault");
            Assert.NotNull(form.Vault.Login("tester", "", "localhost", "Demo", (AuthenticationFlags)8));
            using (var search = new Dialogs.frmSearchVault(form, form.Vault.con.WebServiceManager))
            {
                search.Shown += (s, e) =>
                {
                    search.Controls.OfType<TextBox>().Single().Text = "pump";
                    search.Controls.OfType<Button>().Single(b => b.Name == "cmdSearch").PerformClick();
                    search.Controls.OfType<Button>().Single(b => b.Name == "cmdShow").PerformClick();
                };
                Assert.Equal(DialogResult.OK, search.ShowDialog(form));
            }
            ListView files = Field<ListView>("lvwFiles");
            Assert.True(Pump(() => files.Items.Count > 0));
            Assert.Equal(new[] { "Pump.iam" }, files.Items.Cast<ListViewItem>().Select(i => i.Text));
            ListView drawings = Field<ListView>("lvwDrawings");
            Assert.True(Pump(() => drawings.Items.Cast<ListViewItem>().Any(i => i.Text == "Pump.idw")));
        }

        [Fact]
        public void FinishedJobIsCopiedToTheTargetAndAnalysed()
        {
            ShowForm();
            string exchange = Path.Combine(folder, "Exchange"), jobs = Path.Combine(exchange, "Jobs"), target = Path.Combine(folder, "Target");
            foreach (string part in new[] { "Status", "JobLogs", "FailedJobs" }) Directory.CreateDirectory(Path.Combine(exchange, part));
            typeof(frmMain).GetField("_serverExchangeFolder", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, exchange);
            typeof(frmMain).GetField("useSubfolder", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, true);
            Field<FX64AutoConverterSettings>("_converterSettings").DefaultConverterTarget = target;

            // The job as the client sent it, and as the job server wrote it back with its output.
            var job = new Job { JobName = "Job_1", ServerJobDirectory = jobs, TargetDirectory = target + "\\Job_1\\" };
            Field<System.Collections.Generic.List<Job>>("oUnfinishedJobs").Add(job);
            string pdf = Path.Combine(jobs, "Job_1", "PDF", "Frame.pdf");
            Write(pdf.Substring(folder.Length + 1), "");
            var drawing = new InventorFile(Path.Combine(folder, "Workspace", "Frame.idw"), 1);
            drawing.ExportedFiles.Add(new FileAndStatus { File = pdf, Status = SuccessEnum.Success });
            var finished = new Job { JobName = "Job_1", ServerJobDirectory = jobs, TargetDirectory = job.TargetDirectory };
            finished.DrawingFiles.Add(drawing);
            finished.PDFSettings.Activated = true;
            FX64Serialization.writeXML(finished, Path.Combine(exchange, "JobLogs", "Job_1.xml"));

            MethodInfo read = typeof(frmMain).GetMethod("readMessageFile", BindingFlags.Instance | BindingFlags.NonPublic);
            string status = Path.Combine(exchange, "Status", "MessageFile.txt");
            foreach (string state in new[] { "Proceeding#u#d#0/1", "Finished#u#d#1/1" })
            {
                File.WriteAllText(status, System.Net.Dns.GetHostName() + ";Online%Job_1#" + state + "|" + jobs);
                read.Invoke(form, new object[] { status });
            }

            Assert.True(File.Exists(Path.Combine(target, "Job_1", "PDF", "Frame.pdf")));
            Assert.Equal(AnalysisResultEnum.FullSuccess, Field<Job>("oCurrentJob").JobSuccess);
            Assert.Empty(Field<System.Collections.Generic.List<Job>>("oUnfinishedJobs"));
            Assert.True(Pump(() => Field<ListView>("lvwFinishedJobs").Items.Cast<ListViewItem>().Any(i => i.Text.Contains("Job_1"))));
        }

        [Fact]
        public void JobViewerListsTheNewestLogsFirstWithinTheLimit()
        {
            string logs = Path.Combine(folder, "JobLogs"), failed = Path.Combine(folder, "FailedJobs");
            Directory.CreateDirectory(logs);
            Directory.CreateDirectory(failed);
            DateTime now = DateTime.Now;
            foreach (var log in new[] { Tuple.Create(logs, "Job_A", 3), Tuple.Create(failed, "Job_B", 1), Tuple.Create(logs, "Job_C", 2), Tuple.Create(logs, "Job_D", 4) })
            {
                string file = Path.Combine(log.Item1, log.Item2 + ".xml");
                FX64Serialization.writeXML(new Job { JobName = log.Item2 }, file);
                File.SetLastWriteTime(file, now.AddMinutes(-log.Item3));
            }
            using (var viewer = new PeldaRix_JobViewer.frmMain(logs, failed, "Job_C", form, 3))
            {
                ListView jobs = (ListView)typeof(PeldaRix_JobViewer.frmMain).GetField("lvwJobs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewer);
                Assert.Equal(new[] { "Job_B", "Job_C", "Job_A" }, jobs.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal("Job_C", jobs.Items.Cast<ListViewItem>().Single(i => i.Selected).Text);
            }
        }
    }
}
