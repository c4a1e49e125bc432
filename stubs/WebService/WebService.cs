// Stand-in for the hosted web service that the programs call (its validation code is not
// checked). A WCF ServiceHost serving GetBranches, ExecuteQuery and
// GetMaxAttendanceDateByDeviceIp for the company that the URL names, through the project's
// Helper and the SqlHelper stand-in. Its address is the "Address" setting of WebService.exe.config.
using System;
using System.Configuration;
using System.Data;
using System.ServiceModel;
using DataImportSetup;

namespace WebService
{
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public interface WebServiceSoap
    {
        [OperationContract(Action = "http://tempuri.org/ExecuteQuery", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        bool ExecuteQuery(string validationcode, string url, string sql);

        [OperationContract(Action = "http://tempuri.org/GetBranches", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        DataTable GetBranches(string url);

        [OperationContract(Action = "http://tempuri.org/GetMaxAttendanceDateByDeviceIp", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string GetMaxAttendanceDateByDeviceIp(string url, string IpAddress);
    }

    // One call at a time: Helper keeps the company's connection string in a static field.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class Service : WebServiceSoap
    {
        private static string Company(string url)
        {
            Helper.UseWebService = false;
            string connectionString = Helper.GetDatabaseInformation(url);
            if (connectionString == string.Empty)
                throw new FaultException("Could not find " + url);
            return connectionString;
        }

        public bool ExecuteQuery(string validationcode, string url, string sql)
        {
            SqlHelper.ExecuteNonQuery(Company(url), CommandType.Text, sql);
            return true;
        }

        public DataTable GetBranches(string url)
        {
            Company(url);
            Helper.GetBranches(url);
            Helper.BranchDataTable.TableName = "Branches";
            return Helper.BranchDataTable;
        }

        public string GetMaxAttendanceDateByDeviceIp(string url, string IpAddress)
        {
            Company(url);
            return Helper.GetMaxAttendanceDateByDeviceIp(url, IpAddress);
        }

        static void Main()
        {
            ServiceHost host = new ServiceHost(new Service(), new Uri(ConfigurationManager.AppSettings["Address"]));
            host.AddServiceEndpoint(typeof(WebServiceSoap), new BasicHttpBinding(), "");
            host.Open();
            Console.WriteLine("Web service stand-in listening on {0}", ConfigurationManager.AppSettings["Address"]);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
