/*
 * Checks that the explorer control lists only the files matching one of the patterns in a
 * '|'-joined search pattern. Each test instance creates its own empty temp folder in the
 * constructor, and Dispose deletes it recursively, so files from one test never appear in another.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TORDARIX_Explorer;
using Xunit;

namespace PeldaRix.Tests
{
    public class ControlsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PeldaRixTests", Guid.NewGuid().ToString("N"));

        public ControlsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Creates an empty file in the test folder and returns its full path.
        /// </summary>
        private string Write(string relativePath)
        {
            string path = Path.Combine(folder, relativePath);
            File.WriteAllText(path, "");
            return path;
        }

        [Fact]
        public void ExplorerListsTheFilesOfEachPatternOfTheSearchPattern()
        {
            string idw = Write("A.idw"), dwg = Write("B.dwg");
            Write("D.iam");
            using (var explorer = new TORDARIX_Explorercontrol { FileSearchPattern = "*.idw|*.dwg" })
            {
                explorer.SetSelelectedPath(folder);
                // Each item's Tag holds the full file path. The paths are sorted, so the listing
                // order of the control does not matter, and D.iam must be absent because it
                // matches neither pattern.
                Assert.Equal(new[] { idw, dwg }, explorer.lvwFiles.Items.Cast<ListViewItem>().Select(i => (string)i.Tag).OrderBy(f => f));
            }
        }
    }
}
