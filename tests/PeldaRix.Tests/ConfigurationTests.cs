using System.IO;
using System.Linq;
using System.Windows.Forms;
using PeldaRixDll;
using Xunit;

namespace PeldaRix.Tests
{
    public class ConfigurationTests
    {
        private static DialogResult Close(Form dialog, string button)
        {
            dialog.Shown += (s, e) => dialog.Controls.OfType<Button>().Single(b => b.Name == button).PerformClick();
            return dialog.ShowDialog();
        }

        [Fact]
        public void OkWritesTheChangedSettingAndCancelWritesNothing()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(PeldaRixConfiguration.frmMain).Assembly.Location), "PeldaRixConfiguration.xml");
            string original = File.ReadAllText(file);
            try
            {
                using (var dialog = new PeldaRixConfiguration.frmMain("6"))
                {
                    TabControl pages = dialog.Controls.OfType<TabControl>().Single();
                    Assert.Equal("6", pages.SelectedTab.Name);
                    var pdf = (FX64PdfSettings)pages.SelectedTab.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                    pdf.CustomSavePath = "/out/pdf";
                    Assert.Equal(DialogResult.OK, Close(dialog, "cmdOK"));
                }
                Assert.Equal("/out/pdf", FX64Serialization.readXML<FX64AutoConverterSettings>(file).PdfSettings.CustomSavePath);

                using (var dialog = new PeldaRixConfiguration.frmMain("tabSearchOptions"))
                {
                    TabControl pages = dialog.Controls.OfType<TabControl>().Single();
                    ((FX64AutoConverterSettings)pages.SelectedTab.Controls.OfType<PropertyGrid>().Single().SelectedObject).FastSearch = true;
                    Assert.Equal(DialogResult.Cancel, Close(dialog, "cmdCancel"));
                }
                Assert.False(FX64Serialization.readXML<FX64AutoConverterSettings>(file).FastSearch);
            }
            finally
            {
                File.WriteAllText(file, original);
            }
        }
    }
}
