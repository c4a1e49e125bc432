/*
 * Integration tests that start the web service process, configure the importer through Setup, and
 * check stored rows and branch lists against the service. Each test kills the service in a finally
 * block, so a failed assertion does not leave it running. In the first test, the second import run
 * depends on the records stored by the first run.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataImportSetup;
using Xunit;
using static DataImport.Tests.Support;

namespace DataImport.Tests
{
    public class WebServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the table is emptied before every test and
        /// row assertions see only that test's records.
        /// </summary>
        public WebServiceTests()
        {
            Rows("DELETE FROM TBLMAGICPLUSDATA");
        }

        [Fact]
        public void PassThroughTheWebServiceStoresOnlyNewerRecordsAndGoesOnWhenItIsDown()
        {
            string folder = NewFolder(), devices = NewFolder();
            Device(devices, "192.0.2.40", "5,1,0,2026-05-02 08:00:00", "6,1,0,2026-05-02 08:01:00");
            Setup(folder, CompanyUrl, true, new[] { "192.0.2.40", "Black & White" });
            string stored = "SELECT EMPLOYEEENROLLNUMBER, SIGNINDATE, SIGNINTIME, IpAddress FROM TBLMAGICPLUSDATA ORDER BY ID";

            using (Process service = StartWebService())
            {
                try
                {
                    Assert.Contains("2 of 2 records imported", RunDataImport(folder, devices));
                    // Appends one later record, and the expected "1 of 1" shows that the two
                    // records already stored are not counted again.
                    File.AppendAllText(Path.Combine(devices, "192.0.2.40.txt"), "\n7,1,1,2026-05-02 17:00:00\n");
                    Assert.Contains("1 of 1 records imported", RunDataImport(folder, devices));
                }
                finally
                {
                    service.Kill();
                }
            }
            // Dates are read back in month/day/year form, so 2026-05-02 becomes 05/02/2026.
            Assert.Equal(new[] { "5|05/02/2026|08:00:00|192.0.2.40", "6|05/02/2026|08:01:00|192.0.2.40", "7|05/02/2026|17:00:00|192.0.2.40" },
                Rows(stored).Select(r => string.Join("|", r)));

            // The service has been killed by this point, so this run is expected to log an error
            // but not report "[exited]".
            string output = RunDataImport(folder, devices, "Data import completed", 30);
            Assert.Contains("] Error: ", output);
            Assert.DoesNotContain("[exited]", output);
        }

        [Fact]
        public void SetupWindowAndExampleListBranchesThroughTheWebService()
        {
            string folder = NewFolder();
            Setup(folder, CompanyUrl, true, new[] { "192.0.2.40", "Color" });
            using (Process service = StartWebService())
            {
                try
                {
                    Ui(folder, () =>
                    {
                        ComboBox branches = Get<ComboBox>(OpenSetup(), "cboBranch");
                        // GetItemText returns the displayed text of each item rather than the item
                        // object itself.
                        Assert.Equal(new[] { "Head Office", "North Branch" }, Enumerable.Range(0, branches.Items.Count).Select(i => branches.GetItemText(branches.Items[i])));
                    });
                    string example = Run(Exe("BranchesExample", "BranchesExample.exe"), "http://127.0.0.1:8090/WebService.asmx " + CompanyUrl, "North Branch", 30);
                    Assert.Contains("1 Head Office", example);
                    Assert.Contains("2 North Branch", example);
                }
                finally
                {
                    service.Kill();
                }
            }
        }
    }
}
