/*
 * Fetches a company's branch list and a device's latest stored attendance time. UseWebService
 * decides whether each call goes through the SOAP client or straight to the database through
 * SqlHelper. On the database path, GetDatabaseInformation turns a url into a connection string by
 * querying a common database, and keeps the result in static fields that all callers share.
 * GetBranches also keeps the raw table it loads in BranchDataTable.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DataImportSetup.WebServiceObject;
using System.Data;

namespace DataImportSetup
{
   public class Helper
    {
       public static string connectionstring = string.Empty;
       static string connectionurl = string.Empty;
       public static DataTable BranchDataTable = null;

        public static string GetDatabaseInformation(string url)
        {
            // The looked-up string is kept for its url only; an empty url (offline) takes the one
            // that the caller set.
            if (connectionstring != string.Empty && (url == string.Empty || url == connectionurl))
                return connectionstring;


            DataSet _DataSet = SqlHelper.ExecuteDataset("Data Source=commonCon.db.example; Initial Catalog=commonCon; User ID=commonCon; Password='<password>';", "SPS_GETDATABASEINFROMATIONCOMPANYWISE", url);

            // Column 1 gives both the host prefix and the catalog, column 2 the user and column 3
            // the password, while column 0 is not used. For example, a value "abc" in column 1
            // yields Data Source "abc.db.example" and Initial Catalog "abc".
            if (_DataSet.Tables[0].Rows.Count > 0)
            {
                connectionurl = url;
                connectionstring = "Data Source=" + _DataSet.Tables[0].Rows[0].ItemArray[1].ToString() + ".db.example ; Initial Catalog=" + _DataSet.Tables[0].Rows[0].ItemArray[1].ToString() + " ; User ID=" + _DataSet.Tables[0].Rows[0].ItemArray[2].ToString() + " ; Password=" + _DataSet.Tables[0].Rows[0].ItemArray[3].ToString();
                return connectionstring;
            }
            else
            {
                // When no row comes back, the cached pair is left unchanged, so an earlier string
                // still serves its own url.
                return string.Empty;
            }
        }

       /// <summary>
       /// Read on every call by both lookups below. When false, they query SqlHelper with the
       /// string from GetDatabaseInformation.
       /// </summary>
       public static bool UseWebService = true;

       public static List<Branch> GetBranches(string url)
       {
           List<Branch> branches = new List<Branch>();

           // Any exception is swallowed, whether from the service, an empty connection string, a
           // missing column or a bad branch_id. The list is then returned with whatever rows were
           // converted before the failure, which may be none.
           try
           {
               if (UseWebService)
               {
                   WebServiceObject.WebServiceSoapClient _webServiceClient = new WebServiceObject.WebServiceSoapClient();
                   BranchDataTable = _webServiceClient.GetBranches(url);
               }
               else
               {
                   BranchDataTable = SqlHelper.ExecuteDataset(GetDatabaseInformation(url), "SP_S_Branch").Tables[0];
               }

               foreach (DataRow rw in BranchDataTable.Rows)
                   branches.Add(new Branch() { BranchName = Convert.ToString(rw["branch_name"]), BranchId = Convert.ToInt32(rw["branch_id"]) }); 
           }
           catch { }

           return branches;
       }

       // The newest stored sign-in of a device as text that Convert.ToDateTime reads, or "" when
       // nothing is stored yet for that IP.
       public static string GetMaxAttendanceDateByDeviceIp(string url, string IpAddress)
       {
           if (UseWebService)
           {
               WebServiceObject.WebServiceSoapClient _webServiceClient = new WebServiceObject.WebServiceSoapClient();
               return _webServiceClient.GetMaxAttendanceDateByDeviceIp(url, IpAddress);
           }
           // This path has no catch, so failures reach the caller, including a result with no
           // rows.
           return Convert.ToString(SqlHelper.ExecuteDataset(GetDatabaseInformation(url), "SPS_GETMAXATTENDANCEDATEBYDEVICEIP", IpAddress).Tables[0].Rows[0][0]);
       }
    }

    public class Attendance
    {
        public int DeviceId;
        public int EnrollNumber;
        public int VerifyMode;
        public int InOutMode;
        public string SignInDate;
        public string SignInTime;
        public DateTime SignInDateTime;
        public string IpAddress;
        public int BranchId;
    }
}

/// <summary>
/// Declared outside the namespace; GetBranches fills one per row.
/// </summary>
public class Branch
{
    public string BranchName;
    public int BranchId;
}
