/*
 * Checks which parts of the job-folder link label in frmNoAccess become clickable links. The label
 * is read through a reflection helper because it is a private field.
 */
using System.Reflection;
using System.Windows.Forms;
using PeldaRix;
using Xunit;

namespace PeldaRix.Tests
{
    public class FirstFilesTests
    {
        /// <summary>
        /// GetField returns null for an unknown name, so a misspelt field name fails with
        /// NullReferenceException rather than an assertion.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static void AssertLink(LinkLabel.Link link, string name, int start, int length)
        {
            Assert.Equal(name, link.Name);
            Assert.Equal(start, link.Start);
            Assert.Equal(length, link.Length);
        }

        [Fact]
        public void NoAccessLinksTargetAndHostOnlyForUncPaths()
        {
            using (var unc = new frmNoAccess(@"\\srv\jobs\Job1", "srv"))
            {
                var links = Field<LinkLabel>(unc, "linkJobFolder").Links;
                Assert.Equal(2, links.Count);
                // "\\srv\jobs\Job1" is 15 characters long, so the target link covers it from 0 to
                // 15. The host link starts 3 characters later, at 18, and spans "srv".
                AssertLink(links[0], "Target Directory", 0, 15);
                AssertLink(links[1], "Host", 18, 3);
            }
            using (var local = new frmNoAccess(@"C:\jobs\Job1", "srv"))
            {
                var links = Field<LinkLabel>(local, "linkJobFolder").Links;
                Assert.Single(links);
                // A local path gets no target link, but the host link keeps the same offset:
                // "C:\jobs\Job1" is 12 characters, so the host starts at 12 + 3 = 15.
                AssertLink(links[0], "Host", 15, 3);
            }
        }
    }
}
