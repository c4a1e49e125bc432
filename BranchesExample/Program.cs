using System;
using System.Data;
using System.ServiceModel;
using CompanySetUp.WebServiceObject;

namespace BranchesExample
{
    // Prints the branches of a company through the WebServiceSoap contract.
    // Usage: BranchesExample.exe <service address> <company url>
    class Program
    {
        static void Main(string[] args)
        {
            ChannelFactory<WebServiceSoap> factory = new ChannelFactory<WebServiceSoap>(new BasicHttpBinding(), args[0]);
            WebServiceSoap service = factory.CreateChannel();
            foreach (DataRow row in service.GetBranches(args[1]).Rows)
                Console.WriteLine("{0} {1}", row["branch_id"], row["branch_name"]);
            factory.Close();
        }
    }
}
