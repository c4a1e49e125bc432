/*
 * Tests that drive frmDataImportSetup and frmLogin inside the test process on a UI thread of their
 * own, through Support.Ui. They set private controls and call private handlers by reflection. They
 * cover the encrypted save and its reload, the rules of Add and Save, the login, and the export of
 * device records to a file. Message boxes and save dialogs are answered by Ui's timer, and the
 * messages come back as a list that the tests compare in order.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DataImportSetup;
using Xunit;
using static DataImport.Tests.Support;

namespace DataImport.Tests
{
    public class SetupTests
    {
        [Fact]
        public void SaveWritesEncryptedSetupThatTheWindowShowsAgainWithBranches()
        {
            string folder = NewFolder();
            Setup(folder, CompanyUrl, false, new[] { "192.0.2.10", "Black & White" });
            string xml = File.ReadAllText(Path.Combine(folder, "DataImportSetup.xml"));
            // Neither the URL nor the device IP may appear in plain text, which shows the saved
            // values are encrypted.
            Assert.DoesNotContain(CompanyUrl, xml);
            Assert.DoesNotContain("192.0.2.10", xml);

            Ui(folder, () =>
            {
                frmDataImportSetup form = OpenSetup();
                Assert.Equal(CompanyUrl, Get<TextBox>(form, "txtUrl").Text);
                Assert.False(Get<CheckBox>(form, "chkWebService").Checked);
                // Setup chose interval index 0, which is expected to read back as "5 min".
                Assert.Equal("5 min", Get<ComboBox>(form, "cboTimeInterval").Text);
                ComboBox branches = Get<ComboBox>(form, "cboBranch");
                Assert.Equal(2, branches.Items.Count);
                AddDevice(form, "192.0.2.11", "Color", "North Branch");
                // Saving again here rewrites the file that the second Ui call reads back, now with
                // two devices.
                Click(form, "btnSave_Click");
                form.Close();
            });

            Ui(folder, () =>
            {
                DataGridView grid = Get<DataGridView>(OpenSetup(), "dgvIPAddress");
                // The port cell is "4370" because no port was given, and the branch cell is empty
                // for the device added without one.
                Assert.Equal(new object[] { "192.0.2.10", "Black & White", "", "0", "4370" }, grid.Rows[0].Cells.Cast<DataGridViewCell>().Take(5).Select(c => c.Value));
                Assert.Equal(new object[] { "192.0.2.11", "Color", "North Branch", "2", "4370" }, grid.Rows[1].Cells.Cast<DataGridViewCell>().Take(5).Select(c => c.Value));
            });

            // The company database is looked up again for another URL, not taken from the last one.
            Helper.UseWebService = false;
            // Clearing the cached connection string forces each call below to do its own lookup.
            // An unknown URL is then expected to give an empty string.
            Helper.connectionstring = string.Empty;
            Assert.Contains("democompany", Helper.GetDatabaseInformation(CompanyUrl));
            Assert.Equal(string.Empty, Helper.GetDatabaseInformation("unknown.example"));
        }

        [Fact]
        public void SaveNeedsAnIntervalAndADevice()
        {
            string folder = NewFolder();
            Ui(folder, () =>
            {
                frmDataImportSetup form = OpenSetup();
                AddDevice(form, "192.0.2.10", "Color");
                Click(form, "btnSave_Click");
                // Ui set the current directory to the folder, so this relative path checks the
                // folder. Without an interval chosen, Save must write nothing.
                Assert.False(File.Exists("DataImportSetup.xml"));
                Get<ComboBox>(form, "cboTimeInterval").SelectedIndex = 0;
                // A click in column 5 of row 0 removes the only device, so the second Save fails
                // for lack of a device.
                Click(form, "dgvIPAddress_CellClick", new DataGridViewCellEventArgs(5, 0));
                Click(form, "btnSave_Click");
                Assert.False(File.Exists("DataImportSetup.xml"));
            });
        }

        [Fact]
        public void AddNeedsAnIpAndADeviceTypeAndDefaultsThePort()
        {
            Ui(NewFolder(), () =>
            {
                frmDataImportSetup form = OpenSetup();
                DataGridView grid = Get<DataGridView>(form, "dgvIPAddress");
                AddDevice(form, "", "Color");
                AddDevice(form, "192.0.2.10", "");
                // An empty IP gives no row, and so does an empty type, since FindStringExact finds
                // no item and the combo is left with nothing selected.
                Assert.Equal(0, grid.Rows.Count);
                AddDevice(form, "192.0.2.10", "Color", null, "4000");
                AddDevice(form, "192.0.2.11", "Black & White");
                Assert.Equal("4000", grid.Rows[0].Cells[4].Value);
                Assert.Equal("4370", grid.Rows[1].Cells[4].Value);
                // Row index -1 is the header, so this click in column 5 removes nothing. The click
                // on row 0 then removes the first device and leaves the second.
                Click(form, "dgvIPAddress_CellClick", new DataGridViewCellEventArgs(5, -1));
                Assert.Equal(2, grid.Rows.Count);
                Click(form, "dgvIPAddress_CellClick", new DataGridViewCellEventArgs(5, 0));
                Assert.Equal("192.0.2.11", grid.Rows.Cast<DataGridViewRow>().Single().Cells[0].Value);
            });
        }

        [Fact]
        public void LoginEnablesCompanySettingsOnlyForTheRightPair()
        {
            var messages = Ui(NewFolder(), () =>
            {
                frmDataImportSetup form = OpenSetup();
                // The pairs are tried in the order wrong password, empty, right, so the group is
                // expected to be enabled only after the last one. The messages come back as the
                // invalid-pair text first, then the empty-box text.
                foreach (string[] pair in new[] { new[] { "admin", "wrong" }, new[] { "", "" }, new[] { "admin", "setup123" } })
                {
                    frmLogin login = new frmLogin();
                    login.Show();
                    Get<TextBox>(login, "txtUserName").Text = pair[0];
                    Get<TextBox>(login, "txtPassword").Text = pair[1];
                    Click(login, "btnLogin_Click");
                    Assert.Equal(pair[1] == "setup123", frmDataImportSetup._gbCompanySettings.Enabled);
                }
                Assert.Same(frmDataImportSetup._tabPage1, frmDataImportSetup._tabControl1.SelectedTab);
            });
            Assert.Equal(new[] { "Invalid user name or password.", "Enter the user name and password." }, messages);
        }

        [Fact]
        public void GenerateFileExportsBothDeviceTypesFromTheFromDateAndReportsAnUnreachableDevice()
        {
            string folder = NewFolder();
            string devices = NewFolder();
            // The setup window runs in this process, so the device class here reads ZKEM_DEVICES
            // from this process's own environment.
            Environment.SetEnvironmentVariable("ZKEM_DEVICES", devices);
            // The 17:00 record on the first device is older than the from-date and is expected to
            // be left out. That leaves row IDs 1 to 3 across the two reachable devices.
            Device(devices, "192.0.2.10", "7,1,0,2026-03-07 08:05:00", "7,1,1,2026-03-01 17:00:00", "8,1,0,2026-03-09 09:00:30");
            Device(devices, "192.0.2.11", "15,2,0,2026-03-08 07:59:10");
            string saveAs = Path.Combine(folder, "export.xml");
            var messages = Ui(folder, () =>
            {
                frmDataImportSetup form = OpenSetup();
                AddDevice(form, "192.0.2.10", "Black & White");
                AddDevice(form, "192.0.2.11", "Color");
                AddDevice(form, "192.0.2.99", "Color");
                Get<DateTimePicker>(form, "FromDateDownload").Value = new DateTime(2026, 3, 7);
                Click(form, "btnDownload_Click");
                // Ui gets the names { null, saveAs }. The first save dialog keeps the name it
                // opens with (tblMagicPlus.xml, checked below), and the second saves to saveAs.
                // Each click reports the unreachable device first and then success.
                Click(form, "btnDownload_Click");
            }, null, saveAs);
            Assert.Equal(Enumerable.Repeat(new[] { "Data Generation failed: Could not connect to device(192.0.2.99).....", "Data file generated successfully." }, 2).SelectMany(m => m), messages);
            foreach (string file in new[] { saveAs, Path.Combine(folder, "tblMagicPlus.xml") })
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                Assert.Equal(new[] { "1|7|03/07/2026|08:05:00|192.0.2.10", "2|8|03/09/2026|09:00:30|192.0.2.10", "3|15|03/08/2026|07:59:10|192.0.2.11" },
                    doc.DocumentElement.ChildNodes.Cast<XmlElement>().Select(r => string.Join("|", new[] { "RowID", "EnrollNumber", "SignInDate", "SignInTime", "IpAddress" }.Select(a => r.GetAttribute(a)))));
            }

            // With no device added, Download is expected to stop at the message and open no save
            // dialog.
            Assert.Equal(new[] { "Device is not set up." }, Ui(folder, () => Click(OpenSetup(), "btnDownload_Click"), Path.Combine(folder, "none.xml")));
        }
    }
}
