// Stand-in for the zkemkeeper COM SDK of the time-clock devices, which can't be had here.
// Only the members the programs call. A device is a text file named by its IP (e.g.
// 192.0.2.10.txt) in the folder that the ZKEM_DEVICES environment variable names (default:
// "devices" in the working directory). Each line is one attendance record:
//   enroll number,verify mode,in/out mode,yyyy-MM-dd HH:mm:ss
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace zkemkeeper
{
    public interface IZKEM
    {
        bool Connect_Net(string IPAdd, int Portl);
        bool ReadGeneralLogData(int dwMachineNumber);
        bool GetGeneralLogDataStr(int dwMachineNumber, ref int dwEnrollNumber, ref int dwVerifyMode, ref int dwInOutMode, ref string TimeStr);
        bool SSR_GetGeneralLogData(int dwMachineNumber, out string dwEnrollNumber, out int dwVerifyMode, out int dwInOutMode, out int dwYear, out int dwMonth, out int dwDay, out int dwHour, out int dwMinute, out int dwSecond);
        void Disconnect();
    }

    [ComImport, Guid("00853A19-BD51-419B-9269-2DABE57EB61F"), CoClass(typeof(CZKEMClass))]
    public interface CZKEM : IZKEM
    {
    }

    public class CZKEMClass : CZKEM
    {
        private string devicePath;
        private string[] records = new string[0];
        private int next;

        /// <summary>
        /// Portl and dwMachineNumber are ignored here, and no connection is made. This code only
        /// checks that the device's text file exists, while the SDK opens a network connection to
        /// the device at that address and port.
        /// </summary>
        public bool Connect_Net(string IPAdd, int Portl)
        {
            string folder = Environment.GetEnvironmentVariable("ZKEM_DEVICES") ?? "devices";
            devicePath = Path.Combine(folder, IPAdd + ".txt");
            return File.Exists(devicePath);
        }

        /// <summary>
        /// This returns true even when the file is missing and lets File.ReadAllLines throw
        /// instead, while the SDK reports a failed read through a false result.
        /// </summary>
        public bool ReadGeneralLogData(int dwMachineNumber)
        {
            List<string> lines = new List<string>();
            foreach (string line in File.ReadAllLines(devicePath))
                if (line.Trim() != string.Empty)
                    lines.Add(line);
            records = lines.ToArray();
            next = 0;
            return true;
        }

        private bool NextRecord(out string enroll, out int verifyMode, out int inOutMode, out DateTime time)
        {
            enroll = string.Empty;
            verifyMode = inOutMode = 0;
            time = DateTime.MinValue;
            if (next >= records.Length)
                return false;
            string[] parts = records[next++].Split(',');
            enroll = parts[0].Trim();
            verifyMode = int.Parse(parts[1]);
            inOutMode = int.Parse(parts[2]);
            time = DateTime.ParseExact(parts[3].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return true;
        }

        public bool GetGeneralLogDataStr(int dwMachineNumber, ref int dwEnrollNumber, ref int dwVerifyMode, ref int dwInOutMode, ref string TimeStr)
        {
            string enroll;
            DateTime time;
            if (!NextRecord(out enroll, out dwVerifyMode, out dwInOutMode, out time))
                return false;
            dwEnrollNumber = int.Parse(enroll);
            TimeStr = time.ToString("M/d/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            return true;
        }

        public bool SSR_GetGeneralLogData(int dwMachineNumber, out string dwEnrollNumber, out int dwVerifyMode, out int dwInOutMode, out int dwYear, out int dwMonth, out int dwDay, out int dwHour, out int dwMinute, out int dwSecond)
        {
            DateTime time;
            bool read = NextRecord(out dwEnrollNumber, out dwVerifyMode, out dwInOutMode, out time);
            dwYear = time.Year;
            dwMonth = time.Month;
            dwDay = time.Day;
            dwHour = time.Hour;
            dwMinute = time.Minute;
            dwSecond = time.Second;
            return read;
        }

        public void Disconnect()
        {
            records = new string[0];
            devicePath = null;
        }
    }
}
