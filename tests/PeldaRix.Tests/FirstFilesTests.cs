using System.Reflection;
using System.Windows.Forms;
using PeldaRix;
using Xunit;

namespace PeldaRix.Tests
{
    public class FirstFilesTests
    {
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        [Fact]
        public void NoAccessLinksTargetAndHostOnlyForUncPaths()
        {
            using (var unc = new frmNoAccess(@"\\srv\jobs\Job1", "srv"))
            {
                var links = Field<LinkLabel>(unc, "linkJobFolder").Links;
                Assert.Equal(2, links.Count);
                Assert.Equal(("Target Directory", 0, 15), (links[0].Name, links[0].Start, links[0].Length));
                Assert.Equal(("Host", 18, 3), (links[1].Name, links[1].Start, links[1].Length));
            }
            using (var local = new frmNoAccess(@"C:\jobs\Job1", "srv"))
            {
                var links = Field<LinkLabel>(local, "linkJobFolder").Links;
                Assert.Single(links);
                Assert.Equal(("Host", 15, 3), (links[0].Name, links[0].Start, links[0].Length));
            }
        }
    }
}
