/*
 * Drives the Main form directly. Controls are found by name with Controls.Find searching child
 * controls, and message boxes are answered with WindowsHost.Answer.
 */
using System.Windows.Forms;
using SoldaTo.Installer.Offline;
using Xunit;

namespace SoldaTo.Tests
{
    public class WizardTests
    {
        [Fact]
        public void InstallIsEnabledOnlyWhileTheLicenseIsAccepted()
        {
            using (Main main = new Main(false))
            {
                Button install = (Button)main.Controls.Find("Install", true)[0];
                CheckBox accept = (CheckBox)main.Controls.Find("LicenseAgreementCheckBox", true)[0];

                Assert.False(install.Enabled);
                // Setting Checked raises the change event synchronously, so Enabled can be
                // asserted right after it.
                accept.Checked = true;
                Assert.True(install.Enabled);
                accept.Checked = false;
                Assert.False(install.Enabled);
            }
        }

        [Fact]
        public void Cancel_AsksFirst_NoKeepsTheWizard_YesClosesIt()
        {
            // The confirmation box's title is the product name plus the installer's version, and
            // Answer looks for that title.
            string title = "SoldaTo " + new Installer.Offline.BLL.Installer(false).GetVersion();
            using (Main main = new Main(false))
            {
                main.Show();
                Button cancel = (Button)main.Controls.Find("Cancel", true)[0];

                // Answer has to start before PerformClick, which blocks until the box is closed.
                WindowsHost.Answer(title, DialogResult.No);
                cancel.PerformClick();
                Assert.True(main.Visible);

                WindowsHost.Answer(title, DialogResult.Yes);
                cancel.PerformClick();
                Assert.True(main.IsDisposed);
            }
        }
    }
}
