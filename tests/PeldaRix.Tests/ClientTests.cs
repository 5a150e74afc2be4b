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
