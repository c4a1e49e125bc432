/*
 * Helpers shared by the DataImport tests. They find the repository root and the newest built
 * executables, make temporary setup and device folders, and read the test MariaDB tables directly.
 * They also run programs under mono and collect their output, and they host WinForms windows on an
 * STA thread where a timer answers modal dialogs. The tests share the database table, Helper's
 * static fields, the current directory and environment variables, so the assembly attribute turns
 * off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DataImportSetup;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataImport.Tests
{
    static class Support
    {
        public const string CompanyUrl = "democompany.example";
        public static readonly string Root = FindRoot();

        /// <summary>
        /// BaseDirectory ends with a separator, and GetDirectoryName("/a/b/") would only give
        /// "/a/b". Trimming first makes each step go up one level, and if no folder up to the root
        /// holds DataImport.slnx, Path.Combine throws on the null directory.
        /// </summary>
        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "DataImport.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        public static string Exe(string folder, string name)
        {
            // Only paths with a bin folder count, and the most recently written match wins, so
            // with both Debug and Release builds the newer one is run. With no match, First
            // throws.
            return Directory.GetFiles(Path.Combine(Root, folder), name, SearchOption.AllDirectories)
                .Where(p => p.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar))
                .OrderByDescending(File.GetLastWriteTime).First();
        }

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits without dashes, so each call gets a new, empty
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "dataimport-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A device file of the zkemkeeper stand-in: one "enroll,verify,inout,yyyy-MM-dd HH:mm:ss" a line.
        public static void Device(string folder, string ip, params string[] records)
        {
            // WriteAllLines ends every record, including the last, with a newline.
            File.WriteAllLines(Path.Combine(folder, ip + ".txt"), records);
        }

        /// <summary>
        /// The connection goes straight to the local test database, bypassing the programs under
        /// test. Each value is turned to text with Convert.ToString, so DBNull becomes "". A
        /// statement such as DELETE gives no rows and an empty list.
        /// </summary>
        public static List<string[]> Rows(string sql)
        {
            List<string[]> rows = new List<string[]>();
            using (MySqlConnection connection = new MySqlConnection("Server=127.0.0.1;Database=democompany;User ID=democompany;Password=democompany_pw"))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                using (MySqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i))).ToArray());
            }
            return rows;
        }

        // Starts a program under mono and returns what it printed once a line contains `until`
        // (or after `seconds`); the program is then stopped. "[exited]" ends it if the program had ended.
        public static string Run(string exe, string arguments, string until, int seconds, Dictionary<string, string> env = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            // The program runs in its own folder, so relative paths such as its .config file are
            // found beside it.
            info.WorkingDirectory = Path.GetDirectoryName(exe);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            foreach (KeyValuePair<string, string> pair in env ?? new Dictionary<string, string>())
                info.EnvironmentVariables[pair.Key] = pair.Value;
            List<string> lines = new List<string>();
            ManualResetEvent done = new ManualResetEvent(false);
            using (Process process = new Process { StartInfo = info })
            {
                // One handler serves both stdout and stderr. Events arrive on pool threads, so the
                // list is locked, and a null Data marks the end of a stream.
                DataReceivedEventHandler read = (s, e) =>
                {
                    if (e.Data == null) return;
                    lock (lines) lines.Add(e.Data);
                    if (until != null && e.Data.Contains(until)) done.Set();
                };
                process.OutputDataReceived += read;
                process.ErrorDataReceived += read;
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // The result is ignored: the wait ends either at the first line holding `until` or
                // after `seconds`.
                done.WaitOne(TimeSpan.FromSeconds(seconds));
                if (process.HasExited)
                    lock (lines) lines.Add("[exited]");
                else
                    process.Kill();
                // After Kill this waits for the exit and, with no timeout, for the redirected
                // streams to finish, so no late line is lost before the join.
                process.WaitForExit();
            }
            lock (lines) return string.Join("\n", lines);
        }

        public static string RunDataImport(string setupFolder, string deviceFolder, string until = "Data import completed", int seconds = 60)
        {
            string exe = Exe("DataImport", "DataImport.exe");
            // The setup folder is the only argument, quoted and ending with a separator.
            // ZKEM_DEVICES points the device reader at the test's folder, and LD_PRELOAD loads
            // libuser32.so from the exe's folder.
            return Run(exe, "\"" + setupFolder + Path.DirectorySeparatorChar + "\"", until, seconds, new Dictionary<string, string>
            {
                { "LD_PRELOAD", Path.Combine(Path.GetDirectoryName(exe), "libuser32.so") },
                { "ZKEM_DEVICES", deviceFolder },
            });
        }

        public static Process StartWebService()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Exe("stubs/WebService", "WebService.exe") + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process process = Process.Start(info);
            // ReadLine blocks until the service prints its first line. The caller owns the
            // returned process and must stop it.
            Assert.Contains("listening", process.StandardOutput.ReadLine());
            return process;
        }

        // Runs `body` on a UI thread of its own in `folder`. Every modal dialog opened meanwhile is
        // answered from a timer on that thread: a message box is recorded and closed, each save
        // dialog gets the next name of `saveAs` (null keeps the name it opens with).
        public static List<string> Ui(string folder, Action body, params string[] saveAs)
        {
            List<string> messages = new List<string>();
            Queue<string> names = new Queue<string>(saveAs);
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                // A WinForms timer ticks only while this thread pumps messages. body runs without
                // Application.Run, so ticks come during the modal loops of ShowDialog and
                // MessageBox, which is when answers are needed.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // A dialog whose type has the private msgbox_text field is taken to be a
                        // message box.
                        FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        Button save = dialog.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "Save");
                        if (text != null)
                        {
                            messages.Add((string)text.GetValue(dialog));
                            dialog.Close();
                        }
                        else if (save != null && dialog.GetType().FullName.Contains("CommonDialog"))
                        {
                            // Dequeue throws if more save dialogs open than names were given.
                            string name = names.Dequeue();
                            if (name != null)
                                dialog.Controls.OfType<ComboBox>().First(c => c.Text.EndsWith(".xml")).Text = name;
                            save.PerformClick();
                        }
                    }
                };
                timer.Start();
                try
                {
                    // Every Ui call resets the process-wide current directory and Helper's static
                    // state, so no earlier test's connection string or folder carries over.
                    Environment.CurrentDirectory = folder;
                    Helper.connectionstring = string.Empty;
                    Helper.UseWebService = true;
                    body();
                }
                catch (Exception ex) { error = ex; }
                timer.Dispose();
            });
            // WinForms dialogs need a single-threaded apartment. Any exception from body is
            // rethrown on the caller after Join, so xUnit sees the failure.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                throw new Exception("UI thread failed", error);
            return messages;
        }

        public static T Get<T>(object o, string field)
        {
            // A field name that does not exist gives a null FieldInfo and a
            // NullReferenceException.
            return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static void Click(object o, string handler, EventArgs args = null)
        {
            // The handler is called directly with a null sender and, by default, EventArgs.Empty,
            // so the handlers must not use sender.
            o.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { null, args ?? EventArgs.Empty });
        }

        public static frmDataImportSetup OpenSetup()
        {
            frmDataImportSetup form = new frmDataImportSetup();
            form.Show();
            return form;
        }

        public static void AddDevice(frmDataImportSetup form, string ip, string deviceType, string branch = null, string port = "")
        {
            Get<TextBox>(form, "txtIPAddress").Text = ip;
            foreach (string[] choice in new[] { new[] { "cboDeviceType", deviceType }, new[] { "cboBranch", branch ?? string.Empty } })
            {
                ComboBox box = Get<ComboBox>(form, choice[0]);
                // FindStringExact gives -1 when no item matches exactly, and index -1 clears the
                // choice. A missing branch therefore leaves the branch unchosen.
                box.SelectedIndex = box.FindStringExact(choice[1]);
            }
            Get<TextBox>(form, "txtPort").Text = port;
            Click(form, "btnAddIP_Click");
        }

        // Writes DataImportSetup.xml in `folder` through the setup window's own Save: online with
        // `url`, or offline against this machine's MariaDB when url is null.
        public static void Setup(string folder, string url, bool useWebService, params string[][] devices)
        {
            Ui(folder, () =>
            {
                frmDataImportSetup form = OpenSetup();
                // A null url means offline, using the local database fields below. Every device is
                // added without a branch and with the default port, and interval index 0 is
                // chosen.
                Get<CheckBox>(form, "chkOffline").Checked = url == null;
                Get<TextBox>(form, "txtUrl").Text = url ?? string.Empty;
                Get<CheckBox>(form, "chkWebService").Checked = useWebService;
                Get<TextBox>(form, "txtComputerName").Text = "127.0.0.1";
                Get<TextBox>(form, "txtDataBase").Text = "democompany";
                Get<TextBox>(form, "txtUserId").Text = "democompany";
                Get<TextBox>(form, "txtPassword").Text = "democompany_pw";
                Get<ComboBox>(form, "cboTimeInterval").SelectedIndex = 0;
                foreach (string[] device in devices)
                    AddDevice(form, device[0], device[1]);
                Click(form, "btnSave_Click");
                form.Close();
            });
        }
    }
}
