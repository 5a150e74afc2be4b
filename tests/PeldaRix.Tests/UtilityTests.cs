/*
 * Tests static helpers for reading INI keys, matching ignored folders in paths, and saving and
 * loading the Vault login list to an XML file. Each test instance works in its own temp folder,
 * which the constructor creates and Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PeldaRix;
using PeldaRixDll;
using Xunit;

namespace PeldaRix.Tests
{
    public class UtilityTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PeldaRixTests", Guid.NewGuid().ToString("N"));

        public UtilityTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Creates the parent folders first, so nested relative paths can be written.
        /// </summary>
        private string Write(string relativePath, string text = "")
        {
            string path = Path.Combine(folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ConfigKeysAreReadBySectionWithDefaults()
        {
            string ini = Write("a.ini", "[Misc]\nLanguage = Deutsch\n; Other=x\n[VaultJobs]\nOnlyCheckedInFiles=true\n");
            // Section and key names match regardless of case, and the spaces around '=' are not
            // part of the returned value.
            Assert.Equal("Deutsch", TORDARIX_Utility.getConfigKey("misc", "LANGUAGE", ini, "English"));
            Assert.Equal("true", TORDARIX_Utility.getConfigKey("VaultJobs", "OnlyCheckedInFiles", ini, ""));
            // A line starting with ';' is a comment, so the key is not found and the default is
            // returned.
            Assert.Equal("none", TORDARIX_Utility.getConfigKey("Misc", "Other", ini, "none"));
            // The lookup is limited to the named section: Language exists only under Misc, so
            // VaultJobs yields the default.
            Assert.Equal("none", TORDARIX_Utility.getConfigKey("VaultJobs", "Language", ini, "none"));
            // A file that does not exist also yields the default instead of throwing.
            Assert.Equal("none", TORDARIX_Utility.getConfigKey("Misc", "Language", Path.Combine(folder, "missing.ini"), "none"));
        }

        [Fact]
        public void IgnoredFoldersMatchByNameOrByFullPath()
        {
            string file = Path.Combine(folder, "Project", "OldVersions", "A.idw");
            // A bare folder name matches a path component regardless of case. A full folder path
            // matches the files beneath it. "Old" and the "Proj" prefix fail, so only whole
            // components count. A null list never matches.
            Assert.True(TORDARIX_Utility.PathContainsIgnoredFolder(file, new List<string> { "oldversions" }));
            Assert.True(TORDARIX_Utility.PathContainsIgnoredFolder(file, new List<string> { Path.Combine(folder, "Project") }));
            Assert.False(TORDARIX_Utility.PathContainsIgnoredFolder(file, new List<string> { "Old", Path.Combine(folder, "Proj") }));
            Assert.False(TORDARIX_Utility.PathContainsIgnoredFolder(file, null));
        }

        [Fact]
        public void VaultLoginsAreSavedAndLoadedAndMatchTheSameAccount()
        {
            string file = Path.Combine(folder, "FX64VaultLogins.xml");
            // VaultLoginList is static state, so the test sets it, saves it, clears it and reloads
            // it.
            TORDARIX_Utility.VaultLoginList = new FX64VaultLoginList { LastServer = "localhost" };
            TORDARIX_Utility.VaultLoginList.LogInList.Add(new FX64VaultAccess("localhost", "anna", "secret", "Demo", true) { LastSelectedPath = @"$\Designs" });
            TORDARIX_Utility.VaultLoginList.LogInList.Add(new FX64VaultAccess("other", "Demo", false));
            TORDARIX_Utility.SaveVaultLoginList(file);

            // Clearing the list first proves that the checks below read values loaded from the
            // file.
            TORDARIX_Utility.VaultLoginList = null;
            TORDARIX_Utility.LoadVaultLoginList(file);
            FX64VaultLoginList loaded = TORDARIX_Utility.VaultLoginList;
            // The account compare ignores server case, the password and the boolean argument, but
            // a different user name makes it fail.
            Assert.True(loaded.LogInList[0].equals(new FX64VaultAccess("LOCALHOST", "anna", "other password", "Demo", false)));
            Assert.False(loaded.LogInList[0].equals(new FX64VaultAccess("localhost", "bert", "secret", "Demo", true)));
            // Entries made with the three-argument constructor are matched the same way and
            // survive the save and load.
            Assert.True(loaded.LogInList[1].equals(new FX64VaultAccess("other", "Demo", true)));
        }
    }
}
