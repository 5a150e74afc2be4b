using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;
using PeldaRixDll;
using Xunit;

namespace PeldaRix.Tests
{
    /// <summary>
    /// The client's main window as SingletonApplication creates it, on stand-in projects and vaults. Dialogs the
    /// program opens are answered by a timer on the same thread; xdg-open and xdg-email are recording scripts.
    /// </summary>
    public class ClientTests : IDisposable
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PeldaRixTests", Guid.NewGuid().ToString("N"));
        private readonly string exchange, record, path = Environment.GetEnvironmentVariable("PATH"), directory = Environment.CurrentDirectory;
        private System.Windows.Forms.Timer watcher;
        private readonly List<Form> answered = new List<Form>();
        private readonly List<string> dialogs = new List<string>();
        private Action<Form> answer = dialog => dialog.Close();
        private frmMain form;

        public ClientTests()
        {
            Write("Projects/Demo.ipj", "<Project><WorkspacePath>../Workspace</WorkspacePath></Project>");
            Write("Workspace/Machine.iam", "Ref: Frame.ipt\nRef: Bolt.ipt reference\n");
            Write("Workspace/Frame.ipt", "");
            Write("Workspace/Bolt.ipt", "");
            Write("Workspace/Drawings/Machine.idw", "Ref: ../Machine.iam\nSheet: A3 Landscape\n");
            Write("Workspace/Drawings/Frame.idw", "Ref: ../Frame.ipt\nSheet: A4 Portrait\n");
            Write("Workspace/Drawings/Old/Bolt.idw", "Ref: ../../Bolt.ipt\nSheet: A4 Portrait\n");
            Write("Vaults/Demo/Designs/Pump.iam", "Ref: Housing.ipt\n");
            Write("Vaults/Demo/Designs/Housing.ipt", "");
            Write("Vaults/Demo/Drawings/Pump.idw", "Ref: ../Designs/Pump.iam\nSheet: A3 Landscape\n");
            Write("Vaults/Demo/Drawings/Pump.dwg", "Ref: ../Designs/Pump.iam\nSheet: A3 Landscape\n");
            record = Write("record.txt", "");
            foreach (string tool in new[] { "xdg-open", "xdg-email" })
                Process.Start("chmod", "+x " + Write("tools/" + tool, "#!/bin/sh\necho \"$(basename $0) $*\" >> " + record + "\n")).WaitForExit();
            exchange = Path.Combine(folder, "Exchange");
            foreach (string part in new[] { "IncomingJobs", "Status", "JobLogs", "FailedJobs" }) Directory.CreateDirectory(Path.Combine(exchange, part));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(folder, "tools") + ":" + path);
            Environment.SetEnvironmentVariable("PELDARIX_INVENTOR_PROJECTS", Path.Combine(folder, "Projects"));
            Environment.SetEnvironmentVariable("PELDARIX_VAULT_ROOT", Path.Combine(folder, "Vaults"));
            File.Delete(Path.Combine(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), "FX64VaultLogins.xml"));
            TORDARIX_Utility.VaultLoginList = new FX64VaultLoginList();
        }

        /// <summary>Answers the dialogs that the program opens; the timer ticks on the thread that runs the test.</summary>
        private void Watch()
        {
            watcher = new System.Windows.Forms.Timer { Interval = 50 };
            watcher.Tick += (s, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => !(f is frmMain) && !(f is frmSplash) && f.Visible && f.IsHandleCreated && !answered.Contains(f)).ToList())
                {
                    answered.Add(dialog);
                    FieldInfo text = dialog.GetType().GetField("msgbox_text", Any);
                    dialogs.Add(dialog.GetType().Name + ": " + dialog.Text + (text == null ? "" : " " + text.GetValue(dialog)));
                    // Answered after this tick, so that a dialog the answer opens gets its own tick.
                    dialog.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            answer(dialog);
                        }
                        catch (Exception ex)
                        {
                            dialogs.Add(ex.ToString());
                            dialog.Close();
                        }
                    }));
                }
            };
            watcher.Start();
        }

        public void Dispose()
        {
            if (watcher != null) watcher.Dispose();
            if (form != null) form.Dispose();
            Environment.SetEnvironmentVariable("PATH", path);
            Environment.CurrentDirectory = directory;
            Directory.Delete(folder, true);
        }

        private string Write(string relativePath, string text)
        {
            string file = Path.Combine(folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>bin/, where the client and explorer.exe lie; the client is started from there.</summary>
        private static string ProgramFolder
        {
            get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ClientTests).Assembly.Location), "../../../../bin")); }
        }

        private static frmMain NewForm(params string[] args)
        {
            var app = new SingletonApplication(args);
            return (frmMain)typeof(WindowsFormsApplicationBase).GetProperty("MainForm", Any).GetValue(app);
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Any).GetValue(owner);
        }

        private T Field<T>(string name)
        {
            return Field<T>(form, name);
        }

        private object Call(string method, params object[] args)
        {
            return typeof(frmMain).GetMethod(method, Any).Invoke(form, args);
        }

        private void Click(string handler)
        {
            Call(handler, null, EventArgs.Empty);
        }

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

        private void ShowForm()
        {
            if (form == null) form = NewForm();
            if (watcher == null) Watch();
            Pump(() => { if (!form.Visible) form.Show(); return form.Visible && Field<ListView>("lvwProjects").Items.Count > 0; });
            typeof(frmMain).GetField("_serverExchangeFolder", Any).SetValue(form, exchange);
        }

        private string[] Drawings()
        {
            return Field<ListView>("lvwDrawings").Items.Cast<ListViewItem>().Select(i => Path.GetFileName(i.Text)).ToArray();
        }

        private string Recorded()
        {
            Pump(() => File.ReadAllText(record) != "", 5000);
            return File.ReadAllText(record);
        }

        /// <summary>A job server on another machine, as its status line names it.</summary>
        private void ServerOnline()
        {
            string status = Path.Combine(exchange, "Status", "MessageFile.txt");
            File.WriteAllText(status, "jobhost;Online%|" + Path.Combine(exchange, "Jobs"));
            Call("readMessageFile", status);
            Field<ListView>("lvwServer").Items[0].Selected = true;
        }

        private static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        [Fact]
        public void StartRunsAsTrialWithANewLicenceFile()
        {
            File.Delete(TORDARIX_Utility.LicencePath);
            Watch();
            string trialLabel = null;
            Thread main = Thread.CurrentThread;
            EventHandler idle = null;
            idle = (s, e) =>
            {
                // The splash thread's loop raises Idle too.
                if (Thread.CurrentThread != main) return;
                frmMain started = Application.OpenForms.OfType<frmMain>().FirstOrDefault(f => f.Visible && f.Opacity >= 1);
                if (started == null) return;
                Application.Idle -= idle;
                ToolStripItem label = Field<ToolStripItem>(started, "lblDemo");
                trialLabel = label.Visible ? label.Text : "hidden";
                started.Close();
            };
            Application.Idle += idle;
            typeof(frmMain).Assembly.GetType("PeldaRix.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] });

            Assert.True(TORDARIX_Utility.bIsTrial);
            Assert.Equal("Trial Version", trialLabel);
            Assert.True(File.Exists(TORDARIX_Utility.LicencePath));
        }

        [Fact]
        public void ProjectAssemblyGivesItsComponentTreeAndDrawingsWithoutTheReferenceComponents()
        {
            ShowForm();
            form.SelectedTab = Field<TabPage>("tabProject");
            Assert.Equal("Demo", Field<ListView>("lvwProjects").Items.Cast<ListViewItem>().Single().Text);
            Field<TORDARIX_Explorer.TORDARIX_Explorercontrol>("ctlProjectExplorer").SetSelelectedPath(Path.Combine(folder, "Workspace", "Machine.iam"));
            Click("cmdNext_Click");

            TreeView tree = Field<TreeView>("trvAssembly");
            Assert.True(Pump(() => tree.Nodes.Count > 0 && Drawings().Length > 0));
            TreeNode machine = tree.Nodes[0];
            TreeNode frame = machine.Nodes.Cast<TreeNode>().Single(n => n.Text == "Frame.ipt"), bolt = machine.Nodes.Cast<TreeNode>().Single(n => n.Text == "Bolt.ipt");
            Assert.Contains("Bolt.idw", Drawings());

            Click("tspReferenzenDeselektieren_Click");
            Assert.False(bolt.Checked);
            Assert.True(frame.Checked);
            Assert.True(Pump(() => !Drawings().Contains("Bolt.idw")));
            Assert.Equal(new[] { "Frame.idw", "Machine.idw" }, Drawings().OrderBy(d => d));
        }

        [Fact]
        public void FolderTabSendsTheCheckedDrawingsOfTheFolderAndItsSubfoldersAsAJob()
        {
            ShowForm();
            ServerOnline();
            answer = dialog => { if (dialog is frmNoAccess) Field<Button>(dialog, "cmdContinue").PerformClick(); else dialog.Close(); };
            form.SelectedTab = Field<TabPage>("tabFolder");
            Field<CheckBox>("chkRecurse_Folder").Checked = true;
            var explorer = Field<TORDARIX_Explorer.TORDARIX_Explorercontrol>("ctlFolderExplorer");
            explorer.SetSelelectedPath(Path.Combine(folder, "Workspace", "Drawings"));
            foreach (ListViewItem item in explorer.lvwFiles.Items) item.Checked = !((string)item.Tag).EndsWith("Frame.idw");
            Click("cmdNext_Click");
            foreach (CheckBox output in Field<Panel>("pnlConfig").Controls.OfType<CheckBox>()) output.Checked = false;

            Click("cmdNext_Click");
            Assert.Empty(Directory.GetFiles(Path.Combine(exchange, "IncomingJobs")));
            Assert.Contains(dialogs, d => d.StartsWith("MessageBox"));

            Field<CheckBox>("chkPDF").Checked = true;
            Click("cmdNext_Click");
            string sent = Directory.GetFiles(Path.Combine(exchange, "IncomingJobs")).Single();
            Job job = FX64Serialization.readXML<Job>(sent);
            Assert.Equal(new[] { "Bolt.idw", "Machine.idw" }, job.DrawingFiles.Cast<object>().Select(d => Path.GetFileName(d.ToString())).OrderBy(d => d));
            Assert.True(job.PDFSettings.Activated);
            Assert.False(job.DXFSettings.Activated);
            Assert.EndsWith(job.JobName + "\\", job.TargetDirectory);
        }

        [Fact]
        public void FileListGivesItsInvalidDrawingsListsTheRestAndAppendsTheNextList()
        {
            ShowForm();
            List<string> invalid = null;
            answer = dialog =>
            {
                if (!(dialog is frmInvalidDrawings)) { dialog.Close(); return; }
                invalid = Field<ListView>(dialog, "lvwFiles").Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
                dialog.Close();
            };
            string missing = Path.Combine(folder, "Workspace", "Missing.idw"), part = Path.Combine(folder, "Workspace", "Frame.ipt");
            string list = Write("first.txt", string.Join(Environment.NewLine, Path.Combine(folder, "Workspace", "Drawings", "Machine.idw"), missing, part));
            var explorer = Field<TORDARIX_Explorer.TORDARIX_Explorercontrol>("ctlFilelistExplore");
            form.SetNewArgs(new[] { list });
            Assert.True(Pump(() => explorer.SelectedFiles.Contains(list)));
            Click("cmdNext_Click");
            Assert.True(Pump(() => Drawings().Length > 0 && invalid != null));
            Assert.Equal(new[] { "Machine.idw" }, Drawings());
            Assert.Equal(new[] { missing, part }, invalid);

            string second = Write("second.txt", Path.Combine(folder, "Workspace", "Drawings", "Frame.idw"));
            form.SetNewArgs(new[] { second, "append" });
            Assert.True(Pump(() => explorer.SelectedFiles.Contains(second)));
            Click("cmdNext_Click");
            Assert.True(Pump(() => Drawings().Length == 2));
            Assert.Equal(new[] { "Machine.idw", "Frame.idw" }, Drawings());
        }

        [Fact]
        public void CommandLineProjectAndAssemblyOpenTheProjectTabOnTheAssembly()
        {
            ShowForm();
            string assembly = Path.Combine(folder, "Workspace", "Machine.iam");
            form.SetNewArgs(new[] { Path.Combine(folder, "Projects", "Demo.ipj"), assembly });
            Assert.Same(Field<TabPage>("tabProject"), form.SelectedTab);
            Assert.Equal(assembly, Field<ToolStripStatusLabel>("tspLabel1").Text);
            Assert.Equal(new[] { assembly }, Field<TORDARIX_Explorer.TORDARIX_Explorercontrol>("ctlProjectExplorer").SelectedFiles);
        }

        [Fact]
        public void VaultLoginListsAFoldersFilesAndTheAssemblysDrawings()
        {
            ShowForm();
            form.SelectedTab = Field<TabPage>("tabVault");
            Field<CheckBox>("chkWinAuth").Checked = true;
            Field<ComboBox>("cmbServer").Text = "localhost";
            Field<ComboBox>("cmbVault").Text = "Demo";
            Assert.Equal("Login", Field<Button>("cmdLogIn").Text);
            Click("cmdLogIn_Click");
            TreeView folders = Field<TreeView>("trvFolders");
            Assert.Equal(new[] { "Designs", "Drawings" }, folders.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));

            Call("trvFolders_NodeMouseClick", folders, new TreeNodeMouseClickEventArgs(folders.Nodes[0].Nodes[0], MouseButtons.Left, 1, 0, 0));
            ListView files = Field<ListView>("lvwFiles");
            Assert.Equal(new[] { "Housing.ipt", "Pump.iam" }, files.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n));
            files.Items.Cast<ListViewItem>().Single(i => i.Text == "Pump.iam").Selected = true;
            Click("cmdNext_Click");
            Assert.True(Pump(() => Drawings().Length == 2));
            Assert.Equal(new[] { "Pump.dwg", "Pump.idw" }, Drawings().OrderBy(d => d));
        }

        [Fact]
        public void VaultSearchHandsItsDrawingsToTheFileListWithTheDwgChecked()
        {
            ShowForm();
            form.SelectedTab = Field<TabPage>("tabVault");
            Assert.NotNull(form.Vault.Login("tester", "", "localhost", "Demo", (Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections.AuthenticationFlags)8));
            answer = dialog => { if (!(dialog is Dialogs.frmSearchVault)) dialog.Close(); };
            using (var search = new Dialogs.frmSearchVault(form, form.Vault.con.WebServiceManager))
            {
                search.Shown += (s, e) =>
                {
                    All(search).OfType<TextBox>().Single().Text = "pump";
                    All(search).OfType<Button>().Single(b => b.Name == "cmdSearch").PerformClick();
                    All(search).OfType<Button>().Single(b => b.Name == "cmdShow").PerformClick();
                };
                Assert.Equal(DialogResult.OK, search.ShowDialog(form));
            }
            Assert.True(Pump(() => Drawings().Length == 2), string.Join("; ", dialogs));
            Assert.All(Field<ListView>("lvwFiles").Items.Cast<ListViewItem>(), i => Assert.Equal("Pump.iam", i.Text));
            Assert.Contains("Pump.dwg", Field<ListView>("lvwDrawings").CheckedItems.Cast<ListViewItem>().Select(i => i.Text));
        }

        [Fact]
        public void DrawingListKeepsTheTrialLimitAndWritesTheCheckedDrawingsToAList()
        {
            ShowForm();
            TORDARIX_Utility.bIsTrial = true;
            ListView drawings = Field<ListView>("lvwDrawings");
            for (int i = 1; i <= 5; i++) drawings.Items.Add(Path.Combine(folder, "D" + i + ".idw"));
            foreach (ListViewItem item in drawings.Items) item.Checked = true;
            Assert.Equal(4, drawings.CheckedItems.Count);
            Assert.Contains(dialogs, d => d.StartsWith("MessageBox"));

            string list = Path.Combine(folder, "checked.txt");
            answer = dialog =>
            {
                if (dialog.AcceptButton == null) { dialog.Close(); return; }
                All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = list;
                dialog.AcceptButton.PerformClick();
            };
            Environment.CurrentDirectory = ProgramFolder;
            Click("cmdSelectedFileLocationsToList_Click");
            Assert.Equal(drawings.CheckedItems.Cast<ListViewItem>().Select(i => i.Text), File.ReadAllLines(list));
        }

        [Fact]
        public void HelpMailsReachTheMailProgram()
        {
            ShowForm();
            // The log files are looked for beside the running program, here the test host.
            string logs = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Log"), log = Path.Combine(logs, "PeldaRix_Client_" + Guid.NewGuid().ToString("N") + ".txt");
            bool made = !Directory.Exists(logs);
            Directory.CreateDirectory(logs);
            File.WriteAllText(log, "");
            try
            {
                Click("tmiLogdateienSenden_Click");
                Assert.Equal("xdg-email --utf8 --subject Log files --body PLEASE ADD A SHORT ERROR DESCRIPTION HERE! --attach " + log + " info@plotvendor.example", Recorded().Trim());
            }
            finally
            {
                File.Delete(log);
                if (made) Directory.Delete(logs);
            }
            File.WriteAllText(record, "");
            Click("tmiKontakt_Click");
            Assert.Equal("xdg-email --utf8 --subject Support --body  info@plotvendor.example", Recorded().Trim());
        }

        [Fact]
        public void ClosingSavesTabAndOutputsAndTheNextStartRestoresThem()
        {
            ShowForm();
            form.SelectedTab = Field<TabPage>("tabFolder");
            Field<CheckBox>("chkPDF").Checked = true;
            Field<CheckBox>("chkDXF").Checked = false;
            form.Close();

            form = null;
            ShowForm();
            Assert.Same(Field<TabPage>("tabFolder"), form.SelectedTab);
            Assert.True(Field<CheckBox>("chkPDF").Checked);
            Assert.False(Field<CheckBox>("chkDXF").Checked);
        }

        [Theory]
        [InlineData(false, "Job_1/PDF/Frame.pdf")]
        [InlineData(true, "Job_1/Workspace/PDF/Frame.pdf")]
        public void FinishedJobIsCopiedToTheTargetAndAnalysed(bool directoryStructure, string copy)
        {
            ShowForm();
            string jobs = Path.Combine(exchange, "Jobs"), target = Path.Combine(folder, "Target");
            typeof(frmMain).GetField("useSubfolder", Any).SetValue(form, true);
            Field<FX64AutoConverterSettings>("_converterSettings").DefaultConverterTarget = target;

            // The job as the client sent it, and as the job server wrote it back with its output.
            var job = new Job { JobName = "Job_1", ServerJobDirectory = jobs, TargetDirectory = target + "\\Job_1\\" };
            Field<List<Job>>("oUnfinishedJobs").Add(job);
            string pdf = Write("Exchange/Jobs/Job_1/PDF/Frame.pdf", "");
            var drawing = new InventorFile(Path.Combine(folder, "Workspace", "Frame.idw"), 1);
            drawing.ExportedFiles.Add(new FileAndStatus { File = pdf, Status = SuccessEnum.Success });
            var finished = new Job { JobName = "Job_1", ServerJobDirectory = jobs, TargetDirectory = job.TargetDirectory };
            finished.DrawingFiles.Add(drawing);
            finished.PDFSettings.Activated = true;
            finished.PDFSettings.RebuildDirectoryStructure = directoryStructure;
            FX64Serialization.writeXML(finished, Path.Combine(exchange, "JobLogs", "Job_1.xml"));

            string status = Path.Combine(exchange, "Status", "MessageFile.txt");
            foreach (string state in new[] { "Proceeding#u#d#0/1", "Finished#u#d#1/1" })
            {
                File.WriteAllText(status, Dns() + ";Online%Job_1#" + state + "|" + jobs);
                Call("readMessageFile", status);
            }

            string copied = directoryStructure ? Path.Combine(target, "Job_1", folder.TrimStart('/'), copy.Substring(6)) : Path.Combine(target, copy);
            Assert.True(File.Exists(copied), copied);
            Assert.Equal(AnalysisResultEnum.FullSuccess, Field<Job>("oCurrentJob").JobSuccess);
            Assert.Empty(Field<List<Job>>("oUnfinishedJobs"));
        }

        private static string Dns()
        {
            return System.Net.Dns.GetHostName();
        }

        [Fact]
        public void FinishedJobsShowTheirResultAndOpenTheirFolder()
        {
            ShowForm();
            var success = new Job { JobName = "Job_1", TargetDirectory = Path.Combine(folder, "Target", "Job_1"), JobSuccess = AnalysisResultEnum.conversionSuccessful };
            var failed = new Job { JobName = "Job_2", JobSuccess = AnalysisResultEnum.conversionFailed };
            FX64Serialization.writeXML(success, Path.Combine(exchange, "JobLogs", "Job_1.xml"));
            FX64Serialization.writeXML(failed, Path.Combine(exchange, "FailedJobs", "Job_2.xml"));
            Call("SetFinishedJobsToList", new object[] { null });
            ListView finished = Field<ListView>("lvwFinishedJobs");
            // Mono tells the selected items only of a list that has its window.
            IntPtr window = finished.Handle;
            Assert.Equal(5, finished.Items.Cast<ListViewItem>().Single(i => i.Text == "Job_1").ImageIndex);
            Assert.Equal(7, finished.Items.Cast<ListViewItem>().Single(i => i.Text == "Job_2").ImageIndex);

            finished.Items.Cast<ListViewItem>().Single(i => i.Text == "Job_1").Selected = true;
            Environment.CurrentDirectory = ProgramFolder;
            Click("openJobFolderToolStripMenuItem_Click");
            Assert.Empty(dialogs);
            Assert.Equal("xdg-open " + success.TargetDirectory, Recorded().Trim());
        }

        [Fact]
        public void JobViewerListsTheNewestLogsFirstWithTheFailedOnes()
        {
            ShowForm();
            DateTime now = DateTime.Now;
            foreach (var log in new[] { Tuple.Create("JobLogs", "Job_A", 3), Tuple.Create("FailedJobs", "Job_B", 1), Tuple.Create("JobLogs", "Job_C", 2) })
            {
                string file = Path.Combine(exchange, log.Item1, log.Item2 + ".xml");
                FX64Serialization.writeXML(new Job { JobName = log.Item2 }, file);
                File.SetLastWriteTime(file, now.AddMinutes(-log.Item3));
            }
            string[] listed = null;
            answer = dialog =>
            {
                if (!(dialog is PeldaRix_JobViewer.frmMain)) { dialog.Close(); return; }
                listed = Field<ListView>(dialog, "lvwJobs").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                dialog.Close();
            };
            Click("cmdJobViewer_Click");
            Assert.Equal(new[] { "Job_B", "Job_C", "Job_A" }, listed);
        }

        [Fact]
        public void ConfigurationFromTheMenuIsReloadedOnOkAndKeepsTheCheckedDrawings()
        {
            ShowForm();
            string file = Path.Combine(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), "PeldaRixConfiguration.xml");
            string original = File.ReadAllText(file);
            try
            {
                form.SelectedTab = Field<TabPage>("tabFolder");
                var explorer = Field<TORDARIX_Explorer.TORDARIX_Explorercontrol>("ctlFolderExplorer");
                string drawing = Path.Combine(folder, "Workspace", "Drawings", "Frame.idw");
                explorer.SetSelelectedPath(drawing);
                answer = dialog =>
                {
                    if (!(dialog is PeldaRixConfiguration.frmMain)) { dialog.Close(); return; }
                    TabControl pages = dialog.Controls.OfType<TabControl>().Single();
                    var pdf = (FX64PdfSettings)All(pages.TabPages["6"]).OfType<PropertyGrid>().Single().SelectedObject;
                    pdf.CustomSavePath = "/out/pdf";
                    dialog.Controls.OfType<Button>().Single(b => b.Name == "cmdOK").PerformClick();
                };
                Click("tspConfig_Click");
                Assert.Equal("/out/pdf", Field<FX64AutoConverterSettings>("_converterSettings").PdfSettings.CustomSavePath);
                Assert.Equal(new[] { drawing }, explorer.SelectedFiles);
            }
            finally
            {
                File.WriteAllText(file, original);
            }
        }

        [Fact]
        public void PromptedWatermarkValuesFillEveryPromptOfALine()
        {
            ShowForm();
            var watermark = new TORDARIX_WatermarkDefinition { Text = new[] { "Order <prompt> for <PROMPT>!", "fixed" } };
            answer = dialog =>
            {
                if (!(dialog is frmPromptVars)) { dialog.Close(); return; }
                var inputs = Field<List<List<TextBox>>>(dialog, "inputs");
                inputs[0][0].Text = "4711";
                inputs[0][1].Text = "ACME";
                dialog.AcceptButton.PerformClick();
            };
            Assert.True((bool)Call("PromptWatermarkVariables", watermark));
            Assert.Equal(new[] { "Order 4711 for ACME!", "fixed" }, watermark.Text);
        }
    }
}
