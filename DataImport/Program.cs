/*
 * Reads an encrypted XML setup file into static settings and three per-device lists, then runs a
 * timer that pulls attendance logs from each device over the network. Each pass drops records no
 * newer than the latest timestamp already stored for that device's IP, sorts the rest by time, and
 * writes them as batched insert statements through either a web service or SqlHelper. Main must
 * fill every static field before starting the timer, because Loop reads them on a timer thread.
 * After setup the console is hidden and a tray icon toggles it, while Application.Run keeps the
 * process alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Xml;
using System.Security.Cryptography;
using zkemkeeper;
using System.Threading;
using System.Data;
using System.Drawing;
using System.Management;
using System.Windows.Forms;
using DataImportSetup;

namespace DataImport
{
    /// <summary>
    /// Holds every setting as a static field, so Main, the timer callback Loop and the tray click
    /// handler all share one copy.
    /// </summary>
    class Program
    {
        [DllImport("kernel32.dll", EntryPoint = "GetConsoleWindow", ExactSpelling = true)]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll", EntryPoint = "ShowWindow", CharSet = CharSet.Auto,SetLastError =true)]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Captured when the type initializes; this one handle is later passed to every ShowWindow
        /// call to hide or restore the console.
        /// </summary>
        static IntPtr ThisConsole = GetConsoleWindow();
        /// <summary>
        /// Tracks the window state set by this code; it is flipped after each ShowWindow call, so a
        /// click always does the opposite of the last action.
        /// </summary>
        static bool IsMinimized = false;
        /// <summary>
        /// These values are nCmdShow codes for ShowWindow; only HIDE and RESTORE are used here.
        /// </summary>
        const int HIDE = 0;
        const int MAXIMIZE = 3;
        const int MINIMIZE = 6;
        const int RESTORE = 9;
        static string Url = string.Empty;
        /// <summary>
        /// Minutes between passes; it is multiplied by 60000 wherever it is passed to the timer.
        /// </summary>
        static int Interval = 0;
        static bool IsOffline = false;
        static string ComputerName = string.Empty;
        static string DataBase = string.Empty;
        static string UserId = string.Empty;
        static string Password = string.Empty;
        static bool UseWebService = false;
        /// <summary>
        /// IpAdress, DeviceType and BranchId are read with the same index i, so device i is
        /// described by the i-th entry of each, in the order the XML lists them.
        /// </summary>
        static List<string> IpAdress = new List<string>();
        static List<string> DeviceType = new List<string>();
        static List<int> BranchId = new List<int>();
        /// <summary>
        /// Shared by Main, which creates and starts it, and Loop, which pauses and re-arms it.
        /// </summary>
        static System.Threading.Timer t;
        static void Main(string[] args)
        {
            try
            {
                EncryptDecrypt objED = new EncryptDecrypt();
                string BaseDirectory = string.Empty;
                // Arguments are joined with spaces so a folder path split by the shell is rebuilt;
                // it is used as a bare prefix, so it must end with a separator, and with no
                // arguments the file is looked up by name alone.
                if (args.Length>0)
                    BaseDirectory=string.Join(" ", args);
                XmlDocument doc = new XmlDocument();
                doc.Load(BaseDirectory + "DataImportSetup.xml");
                // Each attribute is decrypted before conversion; a missing attribute or node
                // throws here and is caught below, leaving the timer unstarted.
                IsOffline = Convert.ToBoolean( objED.Decrypt(doc["Company"].Attributes["IsOffline"].Value));
                Url = IsOffline ? string.Empty : objED.Decrypt(doc["Company"].Attributes["Url"].Value);
                Interval = Convert.ToInt32(objED.Decrypt(doc["Company"].Attributes["Interval"].Value));
                UseWebService = Convert.ToBoolean(objED.Decrypt(doc["Company"].Attributes["UseWebService"].Value));
                // Copied into Helper so Helper works in the same mode as the import code here.
                Helper.UseWebService = UseWebService;
                if (IsOffline)
                {
                    ComputerName = objED.Decrypt(doc["Company"].Attributes["ComputerName"].Value);
                    DataBase = objED.Decrypt(doc["Company"].Attributes["DataBase"].Value);
                    UserId = objED.Decrypt(doc["Company"].Attributes["UserId"].Value);
                    Password = objED.Decrypt(doc["Company"].Attributes["Password"].Value);
                }
                // Only the first child of Company is scanned, and child nodes with any other name
                // are ignored.
                for (int i = 0; i < doc["Company"].ChildNodes[0].ChildNodes.Count; i++)
                {
                    if (doc["Company"].ChildNodes[0].ChildNodes[i].Name == "IPAddress")
                        IpAdress.Add(objED.Decrypt(doc["Company"].ChildNodes[0].ChildNodes[i].InnerText));
                    else if (doc["Company"].ChildNodes[0].ChildNodes[i].Name == "DeviceType")
                        DeviceType.Add(objED.Decrypt(doc["Company"].ChildNodes[0].ChildNodes[i].InnerText));
                    else if (doc["Company"].ChildNodes[0].ChildNodes[i].Name == "BranchId")
                        BranchId.Add(Convert.ToInt32(objED.Decrypt(doc["Company"].ChildNodes[0].ChildNodes[i].InnerText)));
                }
                // Online mode needs only a Url; offline mode needs all four database fields before
                // any pass is scheduled.
                if ((!IsOffline && Url != string.Empty) || (IsOffline && ComputerName != string.Empty &&
                    DataBase != string.Empty && UserId != string.Empty && Password != string.Empty))
                {
                    // The timer is created stopped and started once t is set, since Loop uses t; due
                    // time 0 runs the first pass at once; Interval is in minutes, so 5 gives a
                    // period of 300000 ms.
                    t = new System.Threading.Timer(Loop, null, Timeout.Infinite, Interval * 60000);
                    t.Change(0, Interval * 60000);
                }
                else
                    System.Console.WriteLine("No Company setup found.Please setup the company details.....");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            // Runs even after a setup error, so the tray icon is still created and the console can
            // still be reopened to read the message.
            ShowWindow(ThisConsole, HIDE);
            IsMinimized = true;
            // BindTrayIcon is an instance method, so an instance is needed only to call it.
            Program program = new Program();
            program.BindTrayIcon();
        }

        /// <summary>
        /// Each call is one import pass: it reads all devices in order, merges and sorts their
        /// records, then sends them in batches.
        /// </summary>
        static void Loop(object state)
        {
            // The timer is stopped while a pass runs so a slow pass over many devices cannot
            // overlap the next tick; it is re-armed only after the pass ends, even on an error.
            t.Change(Timeout.Infinite, Timeout.Infinite);
            try
            {
                System.Console.WriteLine("[{0}] Data Import started.....", DateTime.Now);
                System.Console.WriteLine("[{0}] Gathering information.....", DateTime.Now);
                string errormessage = string.Empty;
                if (IsOffline)
                {
                    // Rebuilt from the setup fields on every pass in offline mode; it is set again
                    // before the import.
                    Helper.connectionstring = "Data Source=" + ComputerName + " ; Initial Catalog=" + DataBase + " ; User ID=" + UserId + " ; Password=" + Password;
                }
                List<Attendance> TotalList = new List<Attendance>();
                for (int i = 0; i < IpAdress.Count; i++)
                {
                    List<Attendance> list = new List<Attendance>();
                    // A fresh CZKEM object is used for each device, and it is disconnected before
                    // the next device is read.
                    CZKEM axCZKEM1 = new CZKEM();
                    bool bIsConnected = false;//the return value of ConnectNet
                    System.Console.WriteLine("[{1}] Connecting to device({0}).....", IpAdress[i], DateTime.Now);
                    // Up to five attempts, but only a thrown exception leads to another try; a
                    // false return breaks the loop at once and the device counts as unreachable.
                    for (int k = 0; k < 5; k++)
                    {
                        try
                        {
                            bIsConnected = axCZKEM1.Connect_Net(IpAdress[i], 4370);
                            break;
                        }
                        catch
                        {
                        }
                    }
                    if (bIsConnected)
                    {
                        int dwEnrollNumber1 = 0;
                        string sDwEnrollNumber = string.Empty;
                        int dwVerifyMode = 0;
                        int dwInOutMode = 0;
                        int dwYear1 = 0, dwMonth1 = 0, dwDay1 = 0, dwHour = 0, dwMinute = 0, dwSecond = 0;
                        string sDateTime = string.Empty;
                        System.Console.WriteLine("[{0}] Gathering data from device.....", DateTime.Now);
                        try
                        {
                            // Machine number 1 is passed to every read call; the records are
                            // loaded first and then taken one at a time by the loops below.
                            if (axCZKEM1.ReadGeneralLogData(1))//read all the attendance records to the memory
                            {
                                //get records from the memory
                                if (DeviceType[i] == "Black & White")
                                {

                                    // This path gets the date and time as one string, split on a
                                    // space: the date is re-parsed with en-US rules and
                                    // reformatted as MM/dd/yyyy, and the time part is kept as is.
                                    while (axCZKEM1.GetGeneralLogDataStr(1, ref dwEnrollNumber1, ref dwVerifyMode, ref dwInOutMode, ref sDateTime))
                                    {
                                        string[] vs = sDateTime.Split(new char[] { ' ' });
                                        Attendance objAttendance = new Attendance();
                                        // The 1-based position of the device in the setup list,
                                        // not a value read from the device; it is written to
                                        // REORDID.
                                        objAttendance.DeviceId = (i + 1);
                                        objAttendance.EnrollNumber = dwEnrollNumber1;
                                        objAttendance.VerifyMode = dwVerifyMode;
                                        objAttendance.InOutMode = dwInOutMode;
                                        objAttendance.SignInDate = Convert.ToDateTime(vs[0], new System.Globalization.CultureInfo("en-us")).ToString("MM/dd/yyyy");
                                        objAttendance.SignInTime = vs[1];
                                        objAttendance.SignInDateTime = Convert.ToDateTime(objAttendance.SignInDate + " " + objAttendance.SignInTime, new System.Globalization.CultureInfo("en-us"));
                                        objAttendance.IpAddress = IpAdress[i];
                                        objAttendance.BranchId = BranchId[i];
                                        list.Add(objAttendance);
                                    }
                                }
                                else if (DeviceType[i] == "Color")
                                {
                                    // This path gets separate numeric parts and a string enroll
                                    // number, which is converted below; a non-numeric enroll
                                    // number throws and ends the whole pass through the outer
                                    // catch.
                                    while (axCZKEM1.SSR_GetGeneralLogData(1, out sDwEnrollNumber, out dwVerifyMode, out dwInOutMode, out dwYear1, out dwMonth1, out dwDay1, out dwHour, out dwMinute, out dwSecond))//get records from the memory
                                    {
                                        Attendance objAttendance = new Attendance();
                                        objAttendance.DeviceId = (i + 1);
                                        objAttendance.EnrollNumber = Convert.ToInt32(sDwEnrollNumber);
                                        objAttendance.VerifyMode = dwVerifyMode;
                                        objAttendance.InOutMode = dwInOutMode;
                                        objAttendance.SignInDate = dwMonth1 + "/" + dwDay1 + "/" + dwYear1;
                                        // Seconds are dropped and parts are not zero-padded: hour
                                        // 8 and minute 5 give "8:5:00", which parses as 08:05:00.
                                        objAttendance.SignInTime = dwHour + ":" + dwMinute + ":00";
                                        objAttendance.SignInDateTime = Convert.ToDateTime(objAttendance.SignInDate + " " + objAttendance.SignInTime, new System.Globalization.CultureInfo("en-us"));
                                        objAttendance.IpAddress = IpAdress[i];
                                        objAttendance.BranchId = BranchId[i];
                                        list.Add(objAttendance);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Runs even if reading throws, so the connection is released before
                            // the exception moves up.
                            axCZKEM1.Disconnect();
                        }

                        try
                        {

                            // An empty result means nothing is stored yet for this IP, so all
                            // records are kept; otherwise only records strictly later are kept, so
                            // one at exactly the stored time is dropped.
                            string MaxAttendaceDateTime = Helper.GetMaxAttendanceDateByDeviceIp(Url, IpAdress[i]);
                            if (MaxAttendaceDateTime != string.Empty)
                                list = list.Where(p => p.SignInDateTime > Convert.ToDateTime(MaxAttendaceDateTime)).ToList();
                            // A failure in the lookup or filter skips only this device's records;
                            // the records gathered so far are kept.
                            TotalList = TotalList.Concat(list).ToList();
                            System.Console.WriteLine("Total : {0} Device : {1}", TotalList.Count(),list.Count());
                        }
                        catch (System.Exception ex)
                        {
                            System.Console.WriteLine("[{1}] Error: {0}", ex.Message,DateTime.Now);
                        }
                    }
                    else
                    {
                        System.Console.WriteLine("[{1}] Could not connect to device({0}).....", IpAdress[i], DateTime.Now);
                    }
                }
                // Records from all devices are merged into one time-ordered sequence before any
                // insert is built.
                TotalList = TotalList.OrderBy(p=>p.SignInDateTime).ToList();
                System.Console.WriteLine("[{0}] Starting data import.....", DateTime.Now);
                try
                {
                    if(IsOffline)
                    {
                        Helper.connectionstring = "Data Source=" + ComputerName + " ; Initial Catalog=" + DataBase + " ; User ID=" + UserId + " ; Password=" + Password;
                    }
                    // {0} is DeviceId, {1}-{3} the enroll number and the two mode values, {4} and
                    // {5} date and time, {6} BranchId, and {7} the IP with quotes doubled; each
                    // statement inserts only when no matching row with UPDATESTATUS 0 exists.
                    string queryTemplate = "IF NOT EXISTS (SELECT DISTINCT REORDID FROM TBLMAGICPLUSDATA " +
                        "WHERE EMPLOYEEENROLLNUMBER={1} and COMMNUMBER={2} and COMMMODE={3} and SIGNINDATE = '{4}' " +
                        "and SIGNINTIME= '{5}' and UPDATESTATUS=0 and ReordID='{0}') " +
                        "INSERT INTO TBLMAGICPLUSDATA(REORDID,EMPLOYEEENROLLNUMBER,COMMNUMBER,COMMMODE," +
                        "SIGNINDATE,SIGNINTIME,UPDATESTATUS,BranchID,IpAddress) VALUES " +
                        "('{0}',{1},{2},{3},'{4}','{5}',0,{6},'{7}');";
                    string query=string.Empty;
                    // batch counts the statements in query beyond the first, so a flush happens on
                    // the 30th; counter counts the records processed so far.
                    int batch = 0, counter = 0;
                    foreach (Attendance objAttendance in TotalList)
                    {
                        query += string.Format(queryTemplate, objAttendance.DeviceId, objAttendance.EnrollNumber, objAttendance.VerifyMode,
                                    objAttendance.InOutMode,objAttendance.SignInDateTime.ToString("MM/dd/yyyy"),
                                    objAttendance.SignInDateTime.ToString("HH:mm:ss"), objAttendance.BranchId,
                                    (objAttendance.IpAddress ?? string.Empty).Replace("'", "''"));
                        // Records 0 to 28 raise batch to 29, and record 29 is appended and then
                        // flushed, so 30 statements go out and "30 of N" is printed.
                        if (batch == 29)
                        {
                            try
                            {
                                if (UseWebService)
                                {
                                    WebServiceObject.WebServiceSoapClient ws = new WebServiceObject.WebServiceSoapClient();
                                    ws.ExecuteQuery("YOUR_SERVICE_KEY", Url, query);
                                }
                                else
                                    SqlHelper.ExecuteNonQuery(Helper.GetDatabaseInformation(Url), CommandType.Text, query);
                                System.Console.WriteLine("[{2}] {0} of {1} records imported...", counter+1, TotalList.Count, DateTime.Now);
                            }
                            catch (System.Exception ex)
                            {
                                // The first failed batch stops the loop; later records are not
                                // sent in this pass.
                                errormessage = string.Format("[{1}] Error: {0}", ex.Message,DateTime.Now);
                                break;
                            }
                            batch = 0;
                            query = string.Empty;
                        }
                        else
                            batch++;
                        counter++;
                    }
                    // Sends the remaining statements (fewer than 30); after a break, query still
                    // holds the failed batch, so that batch is sent once more here.
                    if (query != string.Empty)
                    {
                        try
                        {
                            if (UseWebService)
                            {
                                WebServiceObject.WebServiceSoapClient ws = new WebServiceObject.WebServiceSoapClient();
                                ws.ExecuteQuery("YOUR_SERVICE_KEY", Url, query);
                            }
                            else
                                SqlHelper.ExecuteNonQuery(Helper.GetDatabaseInformation(Url), CommandType.Text, query);
                            System.Console.WriteLine("[{1}] {0} of {0} records imported...", TotalList.Count, DateTime.Now);
                        }
                        catch (System.Exception ex)
                        {
                            // Replaces any message set by the batch loop, so only the latest error
                            // is printed at the end.
                            errormessage = string.Format("Error: {0}", ex.Message);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // The message depends on the mode, on the text of the SQL error, and on
                    // whether Helper has a connection string.
                    if(IsOffline)
                        System.Console.WriteLine("[{1}] Error: {0}", ex.Message,DateTime.Now);
                    else if (ex.Message.Contains("error: 40 - Could not open a connection to SQL Server"))
                        System.Console.WriteLine("[{1}] Error: Could not connect to server. Check your internet connection.", Url,DateTime.Now);
                    else if (Helper.connectionstring == string.Empty)
                        System.Console.WriteLine("[{1}] Error: Could not find {0}. Make sure it is registered to timeportal.example", Url,DateTime.Now);
                    else
                        System.Console.WriteLine("[{1}] Error: {0} {2}", ex.Message,DateTime.Now,ex.StackTrace);
                }
                // The timer is re-armed for a full interval after the pass, so passes are spaced
                // by the interval plus the pass time; with Interval 0 the due time is 0 and passes
                // run back to back.
                t.Change(Interval * 60000, Interval * 60000);
                if (errormessage == string.Empty)
                    System.Console.WriteLine("[{0}] Data import completed.....",DateTime.Now);
                else
                    System.Console.WriteLine(errormessage);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("[{1}] Error: {0}\r\n{2}\r\n{3}", ex.Message,DateTime.Now, ex.StackTrace,ex.TargetSite);
                // The outer catch re-arms the timer too, so one failed pass does not stop later
                // passes.
                t.Change(Interval * 60000, Interval * 60000);
            }
        }

        /// <summary>
        /// Application.Run without a form starts a message loop on the Main thread, so tray clicks
        /// are delivered and Main does not return while the timer runs passes on other threads.
        /// </summary>
        private void BindTrayIcon()
        {
            // Create a tray icon.
            NotifyIcon trayIcon = new NotifyIcon();
            // The icon is loaded by a relative file name, so it is found from the working
            // directory, not from the setup folder given in args.
            trayIcon.Icon = new Icon("dataimporticon.ico.ico");

            // Show the tray icon.
            trayIcon.Visible = true;
            trayIcon.MouseClick += new MouseEventHandler(tray_MouseClick);
            Application.Run();
        }

        /// <summary>
        /// Each click on the tray icon switches the console between hidden and restored, based on
        /// IsMinimized.
        /// </summary>
        protected void tray_MouseClick(object sender, MouseEventArgs e)
        {
            if (IsMinimized)
            {
                ShowWindow(ThisConsole, RESTORE);
                IsMinimized = false;
            }
            else
            {
                ShowWindow(ThisConsole, HIDE);
                IsMinimized = true;
            }
        }
    }
}
