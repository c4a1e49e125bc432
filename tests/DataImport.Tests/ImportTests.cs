/*
 * xUnit tests that run the built DataImport program as a separate process and judge it by its
 * console output and by the rows it leaves in TBLMAGICPLUSDATA. xUnit makes a new instance for
 * each test, so the constructor empties the table before every test and Stored sees only that
 * test's passes. Setups are written through the setup window with Support.Setup, and device
 * records are written as text files with Support.Device. These tests share the table, so they rely
 * on the assembly-wide switch in Support that turns off parallel runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using DataImportSetup;
using Xunit;
using static DataImport.Tests.Support;

namespace DataImport.Tests
{
    public class ImportTests
    {
        public ImportTests()
        {
            Rows("DELETE FROM TBLMAGICPLUSDATA");
        }

        /// <summary>
        /// Each stored row becomes its eight selected columns joined by "|", in ID order, so one
        /// string compares a whole record. For example, "1|100|1|0|…|08:00:00|0|&lt;ip&gt;" is the
        /// first record, with enroll number 100 and branch 0.
        /// </summary>
        static string[] Stored()
        {
            return Rows("SELECT REORDID, EMPLOYEEENROLLNUMBER, COMMNUMBER, COMMMODE, SIGNINDATE, SIGNINTIME, BranchID, IpAddress FROM TBLMAGICPLUSDATA ORDER BY ID")
                .Select(r => string.Join("|", r)).ToArray();
        }

        [Fact]
        public void StartWithoutSetupPrintsTheErrorAndStaysUp()
        {
            // Passing until as null means no line can end the wait, so the program runs the full
            // six seconds and is then killed. A missing "[exited]" therefore shows it was still
            // running after reporting the missing setup file.
            string output = RunDataImport(NewFolder(), NewFolder(), null, 6);
            Assert.Contains("DataImportSetup.xml", output);
            Assert.DoesNotContain("[exited]", output);
        }

        [Fact]
        public void OnlinePassThroughSqlStoresNewRecordsInBatchesOfThirty()
        {
            string folder = NewFolder(), devices = NewFolder();
            // This builds 64 records with enroll numbers 100 to 163 and minutes i % 60, so i = 63
            // gives enroll 163 at minute 03. With the one record on the second device that makes
            // 65, which is why progress is expected at 30, 60 and 65.
            string[] blackAndWhite = Enumerable.Range(0, 64).Select(i => string.Format("{0},1,0,2026-03-07 08:{1:00}:00", 100 + i, i % 60)).ToArray();
            Device(devices, "192.0.2.10", blackAndWhite);
            Device(devices, "192.0.2.11", "15,2,1,2026-03-08 17:30:00");
            Setup(folder, CompanyUrl, false, new[] { "192.0.2.10", "Black & White" }, new[] { "192.0.2.11", "Color" });

            string output = RunDataImport(folder, devices);
            Assert.Contains("30 of 65 records imported", output);
            Assert.Contains("60 of 65 records imported", output);
            Assert.Contains("65 of 65 records imported", output);
            string[] stored = Stored();
            Assert.Equal(65, stored.Length);
            Assert.Contains("1|100|1|0|03/07/2026|08:00:00|0|192.0.2.10", stored);
            Assert.Contains("2|15|2|1|03/08/2026|17:30:00|0|192.0.2.11", stored);

            // WriteAllLines ended the file with a newline, so the leading "\n" only adds a blank
            // line, which the device reader skips. The second run is expected to import just this
            // new record, not the 65 already stored.
            File.AppendAllText(Path.Combine(devices, "192.0.2.10.txt"), "\n200,1,1,2026-03-09 18:00:00\n");
            output = RunDataImport(folder, devices);
            Assert.Contains("1 of 1 records imported", output);
            Assert.Equal("1|200|1|1|03/09/2026|18:00:00|0|192.0.2.10", Stored().Skip(65).Single());
        }

        [Fact]
        public void OfflinePassStoresIntoTheServerOfTheSetup()
        {
            string folder = NewFolder(), devices = NewFolder();
            Device(devices, "192.0.2.20", "42,1,0,2026-04-01 09:15:00");
            Setup(folder, null, false, new[] { "192.0.2.20", "Color" }, new[] { "192.0.2.21", "Color" });

            string output = RunDataImport(folder, devices);
            // The second device has no file, so connecting to it fails. The first device's record
            // must still be stored in the offline database.
            Assert.Contains("Could not connect to device(192.0.2.21)", output);
            Assert.Equal(new[] { "1|42|1|0|04/01/2026|09:15:00|0|192.0.2.20" }, Stored());
        }

        [Fact]
        public void PassThatFailsOnARecordRunsAgainAfterTheInterval()
        {
            string folder = NewFolder(), devices = NewFolder();
            // The enroll number "A7" is not numeric, so the first pass is expected to end with an
            // error and store nothing.
            Device(devices, "192.0.2.22", "A7,1,0,2026-04-02 09:15:00");
            Setup(folder, null, false, new[] { "192.0.2.22", "Color" });
            // One minute, below the window's five, so that the next pass comes within the test.
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(folder, "DataImportSetup.xml"));
            // Interval is stored encrypted like the other setup values, so the attribute is
            // replaced with the encrypted form of "1".
            doc["Company"].SetAttribute("Interval", new EncryptDecrypt().Encrypt("1"));
            doc.Save(Path.Combine(folder, "DataImportSetup.xml"));

            // The timer fires once, after 20 seconds (period -1 means no repeat), and rewrites the
            // device with a valid record. The retry after the one-minute interval can then store
            // it within the 100-second wait.
            using (new System.Threading.Timer(_ => Device(devices, "192.0.2.22", "42,1,0,2026-04-02 09:15:00"), null, 20000, -1))
            {
                string output = RunDataImport(folder, devices, "Data import completed", 100);
                Assert.Contains("] Error: ", output);
                Assert.Contains("Data import completed", output);
            }
            Assert.Equal(new[] { "1|42|1|0|04/02/2026|09:15:00|0|192.0.2.22" }, Stored());
        }

        [Fact]
        public void UnknownUrlStoresNothingAndReportsTheError()
        {
            string folder = NewFolder(), devices = NewFolder();
            Device(devices, "192.0.2.30", "42,1,0,2026-04-01 09:15:00");
            Setup(folder, "unknown.example", false, new[] { "192.0.2.30", "Color" });

            string output = RunDataImport(folder, devices);
            // The failed look-up of the stored maximum drops the device's records for this pass.
            Assert.Contains("] Error: ", output);
            Assert.Empty(Stored());
        }
    }
}
