/*
 * Drives the client's main form end to end through reflection. Each test builds a temporary tree
 * of projects, workspace files, vault folders and a job exchange folder, points environment
 * variables and PATH at it, then calls private handlers by name and reads private fields. Work
 * that the form does on other threads or in queued calls is waited for with Pump, which runs the
 * message loop until a condition holds or a timeout passes. No user answers the dialogs: Watch
 * starts a timer that hands each newly visible form to the current answer delegate and records its
 * type and text in dialogs. Most helpers read the form field, so ShowForm must run before them;
 * Dispose restores PATH and the working directory and deletes the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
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
        /// <summary>
        /// Reflection flags used by every field and method lookup below, so private members of the
        /// forms are reached as easily as public ones.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// A fresh folder for each test instance, so tests that run one after another never see
        /// each other's files; Dispose deletes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PeldaRixTests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// path and directory keep the process-wide PATH and working directory as they were before
        /// the constructor changed them, so that Dispose can put them back.
        /// </summary>
        private readonly string exchange, record, path = Environment.GetEnvironmentVariable("PATH"), directory = Environment.CurrentDirectory;
        private System.Windows.Forms.Timer watcher;
        /// <summary>
        /// Forms already handed to answer; without this list, a dialog that is still open at the
        /// next tick would be answered twice.
        /// </summary>
        private readonly List<Form> answered = new List<Form>();
        /// <summary>
        /// One line per dialog seen (its type name, its title and, where the form has a msgbox_text
        /// field, that text), plus any exception an answer threw; assertions read these lines.
        /// </summary>
        private readonly List<string> dialogs = new List<string>();
        /// <summary>
        /// The default answer closes every dialog; tests replace it before the action that opens
        /// the dialog they care about.
        /// </summary>
        private Action<Form> answer = dialog => dialog.Close();
        private frmMain form;

        public ClientTests()
        {
            // The .iam and .idw texts name their components with Ref lines whose paths are
            // relative to the file. For example, Drawings/Old/Bolt.idw reaches Workspace/Bolt.ipt
            // through ../../. Machine.iam marks Bolt.ipt with the word reference and leaves
            // Frame.ipt unmarked, which is the difference the project test expects to see after it
            // deselects references.
            Write("Projects/Demo.ipj", "<Project><WorkspacePath>../Workspace</WorkspacePath></Project>");
            Write("Workspace/Machine.iam", "Ref: Frame.ipt\nRef: Bolt.ipt reference\n");
            Write("Workspace/Frame.ipt", "");
            Write("Workspace/Bolt.ipt", "");
            Write("Workspace/Drawings/Machine.idw", "Ref: ../Machine.iam\nSheet: A3 Landscape\n");
            Write("Workspace/Drawings/Frame.idw", "Ref: ../Frame.ipt\nSheet: A4 Portrait\n");
            Write("Workspace/Drawings/Old/Bolt.idw", "Ref: ../../Bolt.ipt\nSheet: A4 Portrait\n");
            // The vault root holds one vault, Demo, whose first-level folders Designs and Drawings
            // (with the subfolders Parts and Archive) are the tree the vault tests expect.
            // Pump.idw and Pump.dwg both refer to Pump.iam.
            Write("Vaults/Demo/Designs/Pump.iam", "Ref: Housing.ipt\n");
            Write("Vaults/Demo/Designs/Housing.ipt", "");
            Write("Vaults/Demo/Drawings/Pump.idw", "Ref: ../Designs/Pump.iam\nSheet: A3 Landscape\n");
            Write("Vaults/Demo/Drawings/Pump.dwg", "Ref: ../Designs/Pump.iam\nSheet: A3 Landscape\n");
            Write("Vaults/Demo/Designs/Parts/Gear.ipt", "");
            Write("Vaults/Demo/Drawings/Archive/Notes.txt", "");
            // record.txt collects every call of the two tool scripts, one line each: the tool's
            // name followed by its arguments. Recorded reads it.
            record = Write("record.txt", "");
            // Each script is made executable with chmod, and the test waits for chmod to finish,
            // so the script is ready before the PATH change below lets the form find it.
            foreach (string tool in new[] { "xdg-open", "xdg-email" })
                Process.Start("chmod", "+x " + Write("tools/" + tool, "#!/bin/sh\necho \"$(basename $0) $*\" >> " + record + "\n")).WaitForExit();
            exchange = Path.Combine(folder, "Exchange");
            // These are the four subfolders of the exchange folder that ShowForm gives the form.
            // The tests expect new jobs in IncomingJobs, and they write the status line to Status,
            // finished job logs to JobLogs and failed ones to FailedJobs.
            foreach (string part in new[] { "IncomingJobs", "Status", "JobLogs", "FailedJobs" }) Directory.CreateDirectory(Path.Combine(exchange, part));
            // tools is put in front of PATH, so a lookup of xdg-open or xdg-email finds the
            // recording scripts first.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(folder, "tools") + ":" + path);
            Environment.SetEnvironmentVariable("PELDARIX_INVENTOR_PROJECTS", Path.Combine(folder, "Projects"));
            Environment.SetEnvironmentVariable("PELDARIX_VAULT_ROOT", Path.Combine(folder, "Vaults"));
            // The logins file saved beside the program and the static login list are both reset,
            // so no test starts with the vault access that an earlier test left behind.
            File.Delete(Path.Combine(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), "FX64VaultLogins.xml"));
            TORDARIX_Utility.VaultLoginList = new FX64VaultLoginList();
        }

        /// <summary>Answers the dialogs that the program opens; the timer ticks on the thread that runs the test.</summary>
        private void Watch()
        {
            // A Windows Forms timer raises Tick on the thread that created it, so dialogs are seen
            // only while that thread runs a message loop: inside Pump, in a modal dialog's own
            // loop, or in an application's Main.
            watcher = new System.Windows.Forms.Timer { Interval = 50 };
            watcher.Tick += (s, e) =>
            {
                // The main form and the splash screen are never answered. The Visible and
                // IsHandleCreated checks leave out forms that are only constructed. ToList copies
                // the collection, because answering can open or close forms while it is being
                // walked.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => !(f is frmMain) && !(f is frmSplash) && f.Visible && f.IsHandleCreated && !answered.Contains(f)).ToList())
                {
                    answered.Add(dialog);
                    // msgbox_text is read only when the dialog's type has such a field; other
                    // dialogs are recorded by type name and title only.
                    FieldInfo text = dialog.GetType().GetField("msgbox_text", Any);
                    dialogs.Add(dialog.GetType().Name + ": " + dialog.Text + (text == null ? "" : " " + text.GetValue(dialog)));
                    // Answered after this tick, so that a dialog the answer opens gets its own tick.
                    dialog.BeginInvoke(new Action(() =>
                    {
                        // If an answer throws, for example when a Single finds no matching
                        // control, the exception is recorded in dialogs and the dialog is closed,
                        // so a modal dialog can't block the test forever. Assertions that print
                        // dialogs then show the exception.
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
            // The timer is disposed first, so no further tick answers dialogs while the form is
            // torn down. Then PATH and the working directory are restored and the whole temporary
            // folder is deleted.
            if (watcher != null) watcher.Dispose();
            if (form != null) form.Dispose();
            Environment.SetEnvironmentVariable("PATH", path);
            Environment.CurrentDirectory = directory;
            Directory.Delete(folder, true);
        }

        private string Write(string relativePath, string text)
        {
            // Writes text under the test folder, creating any missing parent folders, and returns
            // the full path. An empty text still gives a file that shows up in listings.
            string file = Path.Combine(folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>bin/, where the client and explorer.exe lie; the client is started from there.</summary>
        private static string ProgramFolder
        {
            // Goes four folders up from the test assembly's folder and then into bin, and makes
            // the path absolute. Tests whose actions start another program set the working
            // directory here first.
            get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ClientTests).Assembly.Location), "../../../../bin")); }
        }

        private static frmMain NewForm(params string[] args)
        {
            // The SingletonApplication constructor is relied on to create the main form. MainForm
            // is a protected property of WindowsFormsApplicationBase, so it is read by reflection,
            // and the application's message loop is never run.
            var app = new SingletonApplication(args);
            return (frmMain)typeof(WindowsFormsApplicationBase).GetProperty("MainForm", Any).GetValue(app);
        }

        private static T Field<T>(object owner, string name)
        {
            // A field name that doesn't exist on the runtime type makes GetField return null, and
            // the call then throws, so a renamed field fails the test at once. A field of another
            // type throws InvalidCastException.
            return (T)owner.GetType().GetField(name, Any).GetValue(owner);
        }

        private T Field<T>(string name)
        {
            return Field<T>(form, name);
        }

        private object Call(string method, params object[] args)
        {
            // Exceptions thrown inside the invoked method reach the test wrapped in
            // TargetInvocationException.
            return typeof(frmMain).GetMethod(method, Any).Invoke(form, args);
        }

        private void Click(string handler)
        {
            // Handlers are called with a null sender and empty arguments, as a click would call
            // them, but the control doesn't need to be visible or enabled.
            Call(handler, null, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the message loop in 20 ms steps until done holds or the time is up, then checks
        /// done once more. With the default 15000 ms it gives up after about 15 s and returns
        /// false, and the callers assert on that result.
        /// </summary>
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
            // A form that a test has already created is reused, so the test can change its
            // settings before the form is shown.
            if (form == null) form = NewForm();
            if (watcher == null) Watch();
            // Show is repeated inside the wait until the form is visible. The wait ends once the
            // project list has at least one item, which is Demo from the folder named in
            // PELDARIX_INVENTOR_PROJECTS. The result of the wait is not asserted.
            Pump(() => { if (!form.Visible) form.Show(); return form.Visible && Field<ListView>("lvwProjects").Items.Count > 0; });
            // Set once the form has loaded; from then on, the helpers that write job files and
            // status lines use the same folder that the form reads.
            typeof(frmMain).GetField("_serverExchangeFolder", Any).SetValue(form, exchange);
        }

        private string[] Drawings()
        {
            // Only file names are compared, because the list shows full paths under the random
            // test folder.
            return Field<ListView>("lvwDrawings").Items.Cast<ListViewItem>().Select(i => Path.GetFileName(i.Text)).ToArray();
        }

        private string Recorded()
        {
            // Waits up to 5 s, because the form may start the tool as a separate process. A test
            // that reads the record twice must empty record.txt in between.
            Pump(() => File.ReadAllText(record) != "", 5000);
            return File.ReadAllText(record);
        }

        /// <summary>A job server on another machine, as its status line names it.</summary>
        private void ServerOnline()
        {
            string status = Path.Combine(exchange, "Status", "MessageFile.txt");
            // Built in the same layout as the lines in ReturnJob: a host name, a semicolon, a
            // state ending in %, then | and the jobs folder. Here the host is not this machine,
            // and no job follows the %.
            File.WriteAllText(status, "jobhost;Online%|" + Path.Combine(exchange, "Jobs"));
            Call("readMessageFile", status);
            // The server list lies on the Job page, where the user sends; Mono tells the selected items only of a list
            // that has its window.
            IntPtr window = Field<ListView>("lvwServer").Handle;
            // The first row is selected so that the next send has a server to go to.
            Field<ListView>("lvwServer").Items[0].Selected = true;
        }

        /// <summary>
        /// The Vault tab's drawing list once the program's refresh, which a thread starts when the Files page opens,
        /// has ended with its image thread: no call of this form is left queued when the test ends.
        /// </summary>
        private bool VaultRefreshed(int count)
        {
            return Pump(() =>
            {
                // The refresh thread must exist and have finished, and the image thread, if there
                // is one, must have finished too. Only then is the count taken, so a list that is
                // still filling can't pass with a partial count.
                Thread refresh = Field<Thread>("tRefreshDrawingList"), images = Field<Thread>("tGetImageProperties");
                return refresh != null && !refresh.IsAlive && (images == null || !images.IsAlive) && Drawings().Length == count;
            });
        }

        /// <summary>Logs into the example vault through the login button, as a user does.</summary>
        private void LogIn()
        {
            // The Vault tab is selected first. Server localhost and vault Demo match the Demo
            // folder under PELDARIX_VAULT_ROOT.
            form.SelectedTab = Field<TabPage>("tabVault");
            Field<CheckBox>("chkWinAuth").Checked = true;
            Field<ComboBox>("cmbServer").Text = "localhost";
            Field<ComboBox>("cmbVault").Text = "Demo";
            Click("cmdLogIn_Click");
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Walks the whole control tree depth first, each parent before its children, so
            // controls on nested panels and tab pages are found too.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        [Fact]
        public void StartRunsAsTrialWithANewLicenceFile()
        {
            // Without a licence file, the test expects the start to run as a trial and to write a
            // new licence file.
            File.Delete(TORDARIX_Utility.LicencePath);
            Watch();
            string trialLabel = null;
            // Main runs the application's message loop on this thread and returns only when the
            // form closes, so the checks are made from an Idle handler inside that loop.
            Thread main = Thread.CurrentThread;
            EventHandler idle = null;
            idle = (s, e) =>
            {
                // The splash thread's loop raises Idle too.
                if (Thread.CurrentThread != main) return;
                // Only a visible form at full opacity counts, so the label is read after the form
                // has finished appearing.
                frmMain started = Application.OpenForms.OfType<frmMain>().FirstOrDefault(f => f.Visible && f.Opacity >= 1);
                if (started == null) return;
                // The handler is removed before the form closes, so a later Idle can't read a
                // closed form, and the static event doesn't keep the handler after the test.
                Application.Idle -= idle;
                ToolStripItem label = Field<ToolStripItem>(started, "lblDemo");
                trialLabel = label.Visible ? label.Text : "hidden";
                // Closing the main form ends Main's loop, which lets Invoke below return.
                started.Close();
            };
            Application.Idle += idle;
            // Program.Main is static and non-public. It gets an empty argument array, the same as
            // a start without arguments.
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
            // Select all before any assembly is loaded leaves the tree's check handler in place.
            Click("alleSelektierenToolStripMenuItem1_Click");
            // Only the project file that the constructor wrote is listed.
            Assert.Equal("Demo", Field<ListView>("lvwProjects").Items.Cast<ListViewItem>().Single().Text);
            // The assembly is chosen in the explorer as a user would choose it; Next then fills
            // the tree and the drawing list.
            Field<TORDARIX_Explorer.TORDARIX_Explorercontrol>("ctlProjectExplorer").SetSelelectedPath(Path.Combine(folder, "Workspace", "Machine.iam"));
            Click("cmdNext_Click");

            TreeView tree = Field<TreeView>("trvAssembly");
            // The tree and the drawing list fill later than the click returns, so the test waits
            // for both.
            Assert.True(Pump(() => tree.Nodes.Count > 0 && Drawings().Length > 0));
            TreeNode machine = tree.Nodes[0];
            TreeNode frame = machine.Nodes.Cast<TreeNode>().Single(n => n.Text == "Frame.ipt"), bolt = machine.Nodes.Cast<TreeNode>().Single(n => n.Text == "Bolt.ipt");
            // Bolt.idw lies in Drawings/Old, so its presence shows that the drawing search reaches
            // subfolders.
            Assert.Contains("Bolt.idw", Drawings());

            // After references are deselected, only the node that Machine.iam marks as a reference
            // loses its check. The test then waits for its drawing to leave the list, leaving
            // Frame.idw and Machine.idw.
            Click("tspReferenzenDeselektieren_Click");
            Assert.False(bolt.Checked);
            Assert.True(frame.Checked);
            Assert.True(Pump(() => !Drawings().Contains("Bolt.idw")));
            Assert.Equal(new[] { "Frame.idw", "Machine.idw" }, Drawings().OrderBy(d => d));
        }

        [Fact]
        public void FolderTabSendsTheCheckedDrawingsOfTheFolderAndItsSubfoldersAsAJob()
        {
            // The program starts on the folder tab.
            form = NewForm();
            // Only folder orientation is switched on before ShowForm shows the form, so the test
            // expects the folder tab to be selected.
            form.AppSettings.bFolderOriented = true;
            form.AppSettings.bProjectOriented = form.AppSettings.VaultProject = form.AppSettings.bFileList = false;
            ShowForm();
            ServerOnline();
            // frmNoAccess is passed with its continue button; every other dialog is closed.
            answer = dialog => { if (dialog is frmNoAccess) Field<Button>(dialog, "cmdContinue").PerformClick(); else dialog.Close(); };
            Assert.Same(Field<TabPage>("tabFolder"), form.SelectedTab);
            CheckBox recurse = Field<CheckBox>("chkRecurse_Folder");
            Assert.True(recurse.Visible);
            recurse.Checked = true;
            var explorer = Field<TORDARIX_Explorer.TORDARIX_Explorercontrol>("ctlFolderExplorer");
            explorer.SetSelelectedPath(Path.Combine(folder, "Workspace", "Drawings"));
            // Every drawing except Frame.idw is checked; each item's Tag holds the drawing's full
            // path.
            foreach (ListViewItem item in explorer.lvwFiles.Items) item.Checked = !((string)item.Tag).EndsWith("Frame.idw");
            Click("cmdNext_Click");
            // Next leaves the folder page and hides the recurse box; Back returns to the page and
            // shows the box again.
            Assert.False(recurse.Visible);
            Click("cmdBackTab_Click");
            Assert.True(recurse.Visible);
            Click("cmdNext_Click");
            // Every output format is cleared, so the next Next has nothing to produce: no job file
            // may appear, and a message box is expected.
            foreach (CheckBox output in Field<Panel>("pnlConfig").Controls.OfType<CheckBox>()) output.Checked = false;

            Click("cmdNext_Click");
            Assert.Empty(Directory.GetFiles(Path.Combine(exchange, "IncomingJobs")));
            Assert.Contains(dialogs, d => d.StartsWith("MessageBox"));

            // With PDF on, the job is written. It holds Bolt.idw, found in Old through recursion,
            // and Machine.idw, but not the unchecked Frame.idw.
            Field<CheckBox>("chkPDF").Checked = true;
            Click("cmdNext_Click");
            string sent = Directory.GetFiles(Path.Combine(exchange, "IncomingJobs")).Single();
            Job job = FX64Serialization.readXML<Job>(sent);
            Assert.Equal(new[] { "Bolt.idw", "Machine.idw" }, job.DrawingFiles.Cast<object>().Select(d => Path.GetFileName(d.ToString())).OrderBy(d => d));
            Assert.True(job.PDFSettings.Activated);
            Assert.False(job.DXFSettings.Activated);
            // The target directory ends in the job name followed by a backslash.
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
            // The first list holds a drawing, a file that doesn't exist and a part. The test
            // expects the last two in the invalid-drawings dialog and only the drawing in the
            // drawing list.
            string missing = Path.Combine(folder, "Workspace", "Missing.idw"), part = Path.Combine(folder, "Workspace", "Frame.ipt");
            string list = Write("first.txt", string.Join(Environment.NewLine, Path.Combine(folder, "Workspace", "Drawings", "Machine.idw"), missing, part));
            var explorer = Field<TORDARIX_Explorer.TORDARIX_Explorercontrol>("ctlFilelistExplore");
            // SetNewArgs takes the arguments that a second start of the program would pass; the
            // test waits until the explorer has selected the list file.
            form.SetNewArgs(new[] { list });
            Assert.True(Pump(() => explorer.SelectedFiles.Contains(list)));
            Click("cmdNext_Click");
            Assert.True(Pump(() => Drawings().Length > 0 && invalid != null));
            Assert.Equal(new[] { "Machine.idw" }, Drawings());
            Assert.Equal(new[] { missing, part }, invalid);

            string second = Write("second.txt", Path.Combine(folder, "Workspace", "Drawings", "Frame.idw"));
            // With append as the second argument, the second list's drawing is expected after
            // Machine.idw rather than in its place, as the order asserted below shows.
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
            // A project file followed by an assembly. The checks run at once, without Pump, so the
            // test expects SetNewArgs to have applied them before it returns.
            form.SetNewArgs(new[] { Path.Combine(folder, "Projects", "Demo.ipj"), assembly });
            Assert.Same(Field<TabPage>("tabProject"), form.SelectedTab);
            Assert.Equal(assembly, Field<ToolStripStatusLabel>("tspLabel1").Text);
            Assert.Equal(new[] { assembly }, Field<TORDARIX_Explorer.TORDARIX_Explorercontrol>("ctlProjectExplorer").SelectedFiles);
        }

        [Fact]
        public void VaultLoginListsAFoldersFilesAndTheAssemblysDrawings()
        {
            ShowForm();
            Assert.Equal("Login", Field<Button>("cmdLogIn").Text);
            // The folder saved at the last logout is gone: the walk back ends at its parent, and the other folders still expand.
            TORDARIX_Utility.VaultLoginList.LogInList.Add(new FX64VaultAccess("localhost", "Demo", false) { LastSelectedPath = @"$\Designs\Gone" });
            LogIn();
            TreeView folders = Field<TreeView>("trvFolders");
            // Both first-level folders are listed, and Drawings already shows Archive below it,
            // although the saved path ran only through Designs.
            Assert.Equal(new[] { "Designs", "Drawings" }, folders.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "Archive" }, folders.Nodes[0].Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text));

            // A left click on Designs lists its files; the folder Parts is not among them.
            Call("trvFolders_NodeMouseClick", folders, new TreeNodeMouseClickEventArgs(folders.Nodes[0].Nodes[0], MouseButtons.Left, 1, 0, 0));
            ListView files = Field<ListView>("lvwFiles");
            Assert.Equal(new[] { "Housing.ipt", "Pump.iam" }, files.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n));
            files.Items.Cast<ListViewItem>().Single(i => i.Text == "Pump.iam").Selected = true;
            // Next with Pump.iam selected looks up the drawings that refer to it; both Pump.idw
            // and Pump.dwg do.
            Click("cmdNext_Click");
            Assert.True(VaultRefreshed(2));
            Assert.Equal(new[] { "Pump.dwg", "Pump.idw" }, Drawings().OrderBy(d => d));
        }

        [Fact]
        public void VaultSearchHandsItsDrawingsToTheFileListWithTheDwgChecked()
        {
            ShowForm();
            LogIn();
            answer = dialog =>
            {
                if (!(dialog is Dialogs.frmSearchVault)) { dialog.Close(); return; }
                // The search dialog has a single text box. Searching for pump and then showing the
                // result is expected to put Pump.iam in the file list.
                All(dialog).OfType<TextBox>().Single().Text = "pump";
                All(dialog).OfType<Button>().Single(b => b.Name == "cmdSearch").PerformClick();
                All(dialog).OfType<Button>().Single(b => b.Name == "cmdShow").PerformClick();
            };
            Click("searchVaultToolStripMenuItem_Click");
            // The recorded dialogs, including any exception an answer threw, become the failure
            // message.
            Assert.True(VaultRefreshed(2), string.Join("; ", dialogs));
            Assert.All(Field<ListView>("lvwFiles").Items.Cast<ListViewItem>(), i => Assert.Equal("Pump.iam", i.Text));
            // The found files fill the same columns as a folder's: name, version, user, check-in date, locked or checked out.
            Assert.All(Field<ListView>("lvwFiles").Items.Cast<ListViewItem>(), i => Assert.Equal(Field<string>("_noString"), i.SubItems[4].Text));
            // The test expects the dwg among the found drawings to be checked.
            Assert.Contains("Pump.dwg", Field<ListView>("lvwDrawings").CheckedItems.Cast<ListViewItem>().Select(i => i.Text));
        }

        [Fact]
        public void DrawingListKeepsTheTrialLimitAndWritesTheCheckedDrawingsToAList()
        {
            ShowForm();
            // In trial mode, the test expects checking the fifth drawing to be refused with a
            // message box, leaving four of the five checked.
            TORDARIX_Utility.bIsTrial = true;
            ListView drawings = Field<ListView>("lvwDrawings");
            for (int i = 1; i <= 5; i++) drawings.Items.Add(Path.Combine(folder, "D" + i + ".idw"));
            foreach (ListViewItem item in drawings.Items) item.Checked = true;
            Assert.Equal(4, drawings.CheckedItems.Count);
            Assert.Contains(dialogs, d => d.StartsWith("MessageBox"));

            string list = Path.Combine(folder, "checked.txt");
            answer = dialog =>
            {
                // Only a dialog with an accept button is filled in: its first editable combo box
                // gets the list path, then the accept button is clicked.
                if (dialog.AcceptButton == null) { dialog.Close(); return; }
                All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = list;
                dialog.AcceptButton.PerformClick();
            };
            Environment.CurrentDirectory = ProgramFolder;
            Click("cmdSelectedFileLocationsToList_Click");
            // The test expects the file to hold one line per checked drawing, in the list's order.
            Assert.Equal(drawings.CheckedItems.Cast<ListViewItem>().Select(i => i.Text), File.ReadAllLines(list));
        }

        [Fact]
        public void HelpMailsReachTheMailProgram()
        {
            ShowForm();
            // The log files are looked for beside the running program, here the test host.
            string logs = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Log"), log = Path.Combine(logs, "PeldaRix_Client_" + Guid.NewGuid().ToString("N") + ".txt");
            // made records whether this test created the Log folder, so finally removes the folder
            // only in that case.
            bool made = !Directory.Exists(logs);
            Directory.CreateDirectory(logs);
            File.WriteAllText(log, "");
            try
            {
                Click("tmiLogdateienSenden_Click");
                // The recorded line joins the arguments with spaces, so the spaces inside the
                // subject and body can't be told from argument breaks. The attachment is the log
                // file just written.
                Assert.Equal("xdg-email --utf8 --subject Log files --body PLEASE ADD A SHORT ERROR DESCRIPTION HERE! --attach " + log + " info@plotvendor.example", Recorded().Trim());
            }
            finally
            {
                File.Delete(log);
                if (made) Directory.Delete(logs);
            }
            // record.txt is emptied so that Recorded waits for the contact mail instead of
            // returning the first line.
            File.WriteAllText(record, "");
            Click("tmiKontakt_Click");
            // The two spaces after --body come from an empty body argument: the script's $* joins
            // an empty argument with a space on each side.
            Assert.Equal("xdg-email --utf8 --subject Support --body  info@plotvendor.example", Recorded().Trim());
        }

        [Fact]
        public void ClosingSavesTabOutputsAndVaultFolderAndTheNextStartRestoresThem()
        {
            // The settings file outlives a run: what an earlier run saved is replaced by values that this test doesn't expect.
            new Properties.Settings { VaultProject = false, PDFActivated = true, DXFActivated = false }.Save();
            ShowForm();
            LogIn();
            TreeView folders = Field<TreeView>("trvFolders");
            TreeNode designs = folders.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Designs");
            // Designs is expanded so that its Parts child node exists and can be selected.
            designs.Expand();
            folders.SelectedNode = designs.Nodes.Cast<TreeNode>().Single(n => n.Text == "Parts");
            Field<CheckBox>("chkPDF").Checked = false;
            Field<CheckBox>("chkDXF").Checked = true;
            // The test expects the close to save the selected tab, the output checks and the
            // selected vault folder.
            form.Close();

            // As in a new process, the next start reads the Vault logins only from the file that the close wrote.
            TORDARIX_Utility.VaultLoginList = new FX64VaultLoginList();
            // With form cleared, ShowForm builds a new form through SingletonApplication.
            form = null;
            ShowForm();
            Assert.Same(Field<TabPage>("tabVault"), form.SelectedTab);
            Assert.False(Field<CheckBox>("chkPDF").Checked);
            Assert.True(Field<CheckBox>("chkDXF").Checked);
            // The login walks back to the saved folder; expanding the other first-level folders afterwards leaves it selected.
            LogIn();
            folders = Field<TreeView>("trvFolders");
            // FullPath joins node texts from the root $ with the tree's separator, which is a
            // backslash by default.
            Assert.Equal(@"$\Designs\Parts", folders.SelectedNode.FullPath);
            // Gear.ipt is the only file in Parts.
            Assert.Equal(new[] { "Gear.ipt" }, Field<ListView>("lvwFiles").Items.Cast<ListViewItem>().Select(i => i.Text));
        }

        /// <summary>
        /// With directoryStructure, the copy is expected under the job folder at the drawing's own
        /// folder path (Target/Job_1/, then the test folder without its leading slash, then
        /// Workspace/PDF/Frame.pdf). Without it, the copy is expected directly at
        /// Target/Job_1/PDF/Frame.pdf.
        /// </summary>
        [Theory]
        [InlineData(false, "Job_1/PDF/Frame.pdf")]
        [InlineData(true, "Job_1/Workspace/PDF/Frame.pdf")]
        public void FinishedJobIsCopiedToTheTargetAndAnalysed(bool directoryStructure, string copy)
        {
            ShowForm();
            // The server's report names a drawing that failed.
            FX64Serialization.writeXML(new FX64JobReport { ReportFiles = { new FX64JobReportFile { FileName = "Frame.idw" } } }, Write("Target/Job_1/Report.xml", ""));
            ReturnJob("Job_1", "Finished", directoryStructure);

            // This machine's server row carries its job rows in its Tag, and the job's row is
            // expected to have image index 6.
            var rows = (List<ListViewItem>)Field<ListView>("lvwServer").Items.Cast<ListViewItem>().Single(i => i.Text == Dns()).Tag;
            Assert.Equal(6, rows.Single(i => i.Text == "Job_1").ImageIndex);
            string target = Path.Combine(folder, "Target");
            // copy.Substring(6) drops "Job_1/", so Job_1/Workspace/PDF/Frame.pdf becomes
            // Workspace/PDF/Frame.pdf, placed below the test folder's path inside the job folder.
            string copied = directoryStructure ? Path.Combine(target, "Job_1", folder.TrimStart('/'), copy.Substring(6)) : Path.Combine(target, copy);
            Assert.True(File.Exists(copied), copied);
            // The test expects a full success although the report names Frame.idw and the DXF
            // folder can't be made, and it expects the job to leave the unfinished list.
            Assert.Equal(AnalysisResultEnum.FullSuccess, Field<Job>("oCurrentJob").JobSuccess);
            Assert.Empty(Field<List<Job>>("oUnfinishedJobs"));
        }

        [Fact]
        public void FinishedJobsNoticeOpensTheFolderOfItsFilesAndAFailedJobsNoticeOffersNoneOfThem()
        {
            ShowForm();
            var notices = new List<List<string>>();
            answer = dialog =>
            {
                if (!(dialog is frmPopup)) { dialog.Close(); return; }
                // allTargetFolders holds the folders a notice offers to open; it is recorded for
                // each notice seen.
                notices.Add(Field<List<string>>(dialog, "allTargetFolders"));
                // The first notice's link is clicked; it opens the folders and closes the notice.
                if (notices.Count == 1) dialog.GetType().GetMethod("labLink_LinkClicked", Any).Invoke(dialog, new object[] { null, null });
                else dialog.Close();
            };
            // xdg-open is expected to be called with the job's PDF folder under the target.
            Environment.CurrentDirectory = ProgramFolder;
            ReturnJob("Job_1", "Finished", false);
            Assert.True(Pump(() => notices.Count == 1));
            Assert.NotEmpty(notices[0]);
            Assert.Equal("xdg-open " + Path.Combine(folder, "Target", "Job_1", "PDF"), Recorded().Trim());

            // A failed job's notice is expected to offer no folder.
            ReturnJob("Job_2", "Failed", false);
            Assert.True(Pump(() => notices.Count == 2));
            Assert.Empty(notices[1]);
        }

        [Fact]
        public void NoticesStackUpTheScreenAndGoOnInANewColumnWithoutCoveringEachOther()
        {
            ShowForm();
            answer = dialog => { if (!(dialog is frmPopup)) dialog.Close(); };
            Rectangle area = Screen.GetWorkingArea(form.Location);
            var shown = new List<frmPopup>();
            try
            {
                // Counting 120 pixels per notice, the loop shows one notice more than fit one
                // above another. A working area 1040 pixels high gives 1040 / 120 = 8, so the loop
                // shows 9 notices and the last one needs a second column.
                while (shown.Count <= area.Height / 120)
                {
                    Call("ShowPopupNotification", "Job", 60000, Properties.Resources.back_success1);
                    // The newest notice is the last open frmPopup that is not yet in shown.
                    shown.Add(Application.OpenForms.OfType<frmPopup>().Last(popup => !shown.Contains(popup)));
                }
                // Every notice must lie vertically inside the working area, and no two notices may
                // share a location.
                Assert.All(shown, popup => Assert.InRange(popup.Top, area.Top, area.Bottom - popup.Height));
                Assert.Equal(shown.Count, shown.Select(popup => popup.Location).Distinct().Count());
            }
            finally
            {
                // Each notice was shown for 60000 ms, so it is disposed here rather than left open
                // after the test.
                foreach (frmPopup popup in shown) popup.Dispose();
            }
        }

        /// <summary>
        /// A job as the client sent it, given back by the job server: a finished one with its PDF in JobLogs, a failed
        /// one without output in FailedJobs; the client reads its states from the status line.
        /// </summary>
        private void ReturnJob(string name, string state, bool directoryStructure)
        {
            string jobs = Path.Combine(exchange, "Jobs"), target = Path.Combine(folder, "Target");
            // useSubfolder and the default converter target are set before the status lines are
            // read.
            typeof(frmMain).GetField("useSubfolder", Any).SetValue(form, true);
            Field<FX64AutoConverterSettings>("_converterSettings").DefaultConverterTarget = target;
            // The job that the client waits for. The returned copy written as the server's log
            // below carries the same name and target directory.
            var job = new Job { JobName = name, ServerJobDirectory = jobs, TargetDirectory = target + "\\" + name + "\\" };
            Field<List<Job>>("oUnfinishedJobs").Add(job);

            var drawing = new InventorFile(Path.Combine(folder, "Workspace", "Frame.idw"), 1);
            // returned is a separate object, and it reaches the client only through the XML file
            // written below.
            var returned = new Job { JobName = name, ServerJobDirectory = jobs, TargetDirectory = job.TargetDirectory };
            returned.DrawingFiles.Add(drawing);
            returned.PDFSettings.Activated = true;
            returned.PDFSettings.RebuildDirectoryStructure = directoryStructure;
            if (state == "Finished")
            {
                drawing.ExportedFiles.Add(new FileAndStatus { File = Write("Exchange/Jobs/" + name + "/PDF/Frame.pdf", ""), Status = SuccessEnum.Success });
                // The DXF folder can't be made (its custom path lies under a file); the other formats are copied all the same.
                Write("Exchange/Jobs/" + name + "/DXF/Frame.dxf", "");
                returned.DXFSettings.Activated = true;
                returned.DXFSettings.UseDefaultSavePath = false;
                returned.DXFSettings.CustomSavePath = Path.Combine(record, "DXF");
            }
            // The log goes to JobLogs for a finished job and to FailedJobs otherwise, named after
            // the job.
            FX64Serialization.writeXML(returned, Path.Combine(exchange, state == "Finished" ? "JobLogs" : "FailedJobs", name + ".xml"));

            string status = Path.Combine(exchange, "Status", "MessageFile.txt");
            // Two status lines in turn, each read at once: the job proceeding at 0/1, then the job
            // in its final state at 1/1. Each line names this machine, so it matches the server
            // row that the tests look up with Dns().
            foreach (string line in new[] { "Proceeding#u#d#0/1", state + "#u#d#1/1" })
            {
                File.WriteAllText(status, Dns() + ";Online%" + name + "#" + line + "|" + jobs);
                Call("readMessageFile", status);
            }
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
            // Job_3's log is not well-formed XML; the test expects it to be listed with invalid in
            // its fourth column rather than make the call fail.
            Write("Exchange/JobLogs/Job_3.xml", "<Job><broken");
            // The null is wrapped in an array, because a bare null would be taken as the params
            // array itself and the method would get no argument.
            Call("SetFinishedJobsToList", new object[] { null });
            ListView finished = Field<ListView>("lvwFinishedJobs");
            // Mono tells the selected items only of a list that has its window.
            IntPtr window = finished.Handle;
            // The successful and the failed job are expected to show image indexes 5 and 7.
            Assert.Equal(5, finished.Items.Cast<ListViewItem>().Single(i => i.Text == "Job_1").ImageIndex);
            Assert.Equal(7, finished.Items.Cast<ListViewItem>().Single(i => i.Text == "Job_2").ImageIndex);
            Assert.Equal("invalid", finished.Items.Cast<ListViewItem>().Single(i => i.Text == "Job_3").SubItems[3].Text);

            finished.Items.Cast<ListViewItem>().Single(i => i.Text == "Job_1").Selected = true;
            Environment.CurrentDirectory = ProgramFolder;
            Click("openJobFolderToolStripMenuItem_Click");
            // Opening the folder is expected to show no dialog and to pass the target directory to
            // xdg-open.
            Assert.Empty(dialogs);
            Assert.Equal("xdg-open " + success.TargetDirectory, Recorded().Trim());
        }

        [Fact]
        public void JobViewerListsTheNewestLogsFirstWithTheFailedOnesAndSendsAFailedJobAgain()
        {
            ShowForm();
            ServerOnline();
            DateTime now = DateTime.Now;
            foreach (var log in new[] { Tuple.Create("JobLogs", "Job_A", 3), Tuple.Create("FailedJobs", "Job_B", 1), Tuple.Create("JobLogs", "Job_C", 2) })
            {
                string file = Path.Combine(exchange, log.Item1, log.Item2 + ".xml");
                FX64Serialization.writeXML(new Job { JobName = log.Item2, ServerJobDirectory = Path.Combine(exchange, "Jobs") }, file);
                // Last written 3, 1 and 2 minutes ago, so newest first gives Job_B, Job_C, Job_A,
                // mixing logs from JobLogs and FailedJobs.
                File.SetLastWriteTime(file, now.AddMinutes(-log.Item3));
            }
            string[] listed = null;
            answer = dialog =>
            {
                if (dialog is frmNoAccess) { Field<Button>(dialog, "cmdContinue").PerformClick(); return; }
                if (!(dialog is PeldaRix_JobViewer.frmMain)) { dialog.Close(); return; }
                ListView jobs = Field<ListView>(dialog, "lvwJobs");
                listed = jobs.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                jobs.Items.Cast<ListViewItem>().Single(i => i.Text == "Job_B").Selected = true;
                Field<Button>(dialog, "cmdSendAgain").PerformClick();
                dialog.Close();
            };
            Click("cmdJobViewer_Click");
            Assert.Equal(new[] { "Job_B", "Job_C", "Job_A" }, listed);
            // Sending the job again is expected to write it to IncomingJobs under its own name.
            Assert.Equal("Job_B", FX64Serialization.readXML<Job>(Path.Combine(exchange, "IncomingJobs", "Job_B.xml")).JobName);
        }

        [Fact]
        public void ConfigurationFromTheMenuIsReloadedOnOkAndKeepsTheCheckedDrawings()
        {
            ShowForm();
            string file = Path.Combine(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), "PeldaRixConfiguration.xml");
            // OK writes the configuration file beside the program, so its text is kept here and
            // written back in finally.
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
                    // The property grid on page 6 edits the PDF settings object. The test expects
                    // the path set there, after OK, to reach the main form's converter settings.
                    var pdf = (FX64PdfSettings)All(pages.TabPages["6"]).OfType<PropertyGrid>().Single().SelectedObject;
                    pdf.CustomSavePath = "/out/pdf";
                    dialog.Controls.OfType<Button>().Single(b => b.Name == "cmdOK").PerformClick();
                };
                Click("tspConfig_Click");
                Assert.Equal("/out/pdf", Field<FX64AutoConverterSettings>("_converterSettings").PdfSettings.CustomSavePath);
                // The folder explorer is expected to keep the selected drawing after the reload.
                Assert.Equal(new[] { drawing }, explorer.SelectedFiles);
            }
            finally
            {
                File.WriteAllText(file, original);
            }
        }

        [Fact]
        public void ConfigurationProgramOpensOnItsPageAndWritesOnlyOnOk()
        {
            // The configuration program's own file, restored in finally.
            string file = Path.Combine(Path.GetDirectoryName(typeof(PeldaRixConfiguration.frmMain).Assembly.Location), "PeldaRixConfiguration.xml");
            string original = File.ReadAllText(file);
            MethodInfo main = typeof(PeldaRixConfiguration.frmMain).Assembly.GetType("PeldaRixConfiguration.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            Watch();
            try
            {
                // Cancel runs first, then OK. Each run adds a printer configuration with cmdNew,
                // and after the cancelled run the file must be unchanged.
                foreach (string button in new[] { "cmdCancel", "cmdOK" })
                {
                    string page = null;
                    answer = dialog =>
                    {
                        page = dialog.Controls.OfType<TabControl>().Single().SelectedTab.Name;
                        All(dialog).OfType<Button>().Single(b => b.Name == "cmdNew").PerformClick();
                        dialog.Controls.OfType<Button>().Single(b => b.Name == button).PerformClick();
                    };
                    // Main runs its own message loop and returns when the dialog closes; the
                    // argument names the page the dialog is expected to open on.
                    main.Invoke(null, new object[] { new[] { "tabPrinter" } });
                    Assert.Equal("tabPrinter", page);
                    if (button == "cmdCancel") Assert.Equal(original, File.ReadAllText(file));
                }
                FX64PrinterConfigurations written = FX64Serialization.readXML<FX64AutoConverterSettings>(file).PlotterSettings.Configurations;
                // The test expects the last printer to be named after the printer count, so a
                // third printer is Configuration 3.
                Assert.Equal("Configuration " + written.Printers.Count, written.Printers.Last().ConfigurationName);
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
            // The test expects both <prompt> and <PROMPT> to count as prompts; the second line has
            // none and must stay as it is.
            var watermark = new TORDARIX_WatermarkDefinition { Text = new[] { "Order <prompt> for <PROMPT>!", "fixed" } };
            answer = dialog =>
            {
                if (!(dialog is frmPromptVars)) { dialog.Close(); return; }
                // inputs holds one list of text boxes per text line; [0][0] and [0][1] are the
                // first line's two prompts, filled in order.
                var inputs = Field<List<List<TextBox>>>(dialog, "inputs");
                inputs[0][0].Text = "4711";
                inputs[0][1].Text = "ACME";
                dialog.AcceptButton.PerformClick();
            };
            // The call is expected to return true once the values are accepted and to write them
            // into the definition's text.
            Assert.True((bool)Call("PromptWatermarkVariables", watermark));
            Assert.Equal(new[] { "Order 4711 for ACME!", "fixed" }, watermark.Text);
        }
    }
}
