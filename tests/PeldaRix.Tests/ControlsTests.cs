using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PeldaRixDll;
using TORDARIX_Explorer;
using Xunit;

namespace PeldaRix.Tests
{
    public class ControlsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PeldaRixTests", Guid.NewGuid().ToString("N"));

        public ControlsTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private string Write(string relativePath)
        {
            string path = Path.Combine(folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "");
            return path;
        }

        private static string[] Listed(TORDARIX_Explorercontrol explorer) =>
            explorer.lvwFiles.Items.Cast<ListViewItem>().Select(i => (string)i.Tag).OrderBy(f => f).ToArray();

        [Fact]
        public void ExplorerListsMatchingFilesAndHandsOnTheSelection()
        {
            string idw = Write("A.idw"), dwg = Write("B.dwg"), deep = Write(Path.Combine("sub", "C.idw"));
            Write("D.iam");
            using (var explorer = new TORDARIX_Explorercontrol { FileSearchPattern = "*.idw|*.dwg", ShowCheckboxesInListview = true })
            {
                explorer.SetSelelectedPath(folder);
                Assert.Equal(folder, explorer.SelectedPath);
                Assert.Equal(new[] { idw, dwg }, Listed(explorer));

                explorer.RecursiveFileSearch = true;
                Assert.Equal(new[] { idw, dwg, deep }, Listed(explorer));

                explorer.lvwFiles.Items.Cast<ListViewItem>().First(i => (string)i.Tag == deep).Checked = true;
                Assert.Equal(new[] { deep }, explorer.SelectedFiles);

                explorer.ShowCheckboxesInListview = false;
                explorer.SetSelelectedPath(dwg);
                Assert.Equal(new[] { dwg }, explorer.SelectedFiles);
            }
        }
    }
}
