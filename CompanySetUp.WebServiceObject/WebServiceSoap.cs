namespace CompanySetUp.WebServiceObject {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WebServiceObject.WebServiceSoap")]
    public interface WebServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LoadCountryName", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] LoadCountryName(string prefixText);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LoadZoneName", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] LoadZoneName(string prefixText);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LoadDistrictName", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] LoadDistrictName(string prefixText);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LoadTCountryName", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] LoadTCountryName(string prefixText);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LoadTZoneName", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] LoadTZoneName(string prefixText);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LoadTDistrictName", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] LoadTDistrictName(string prefixText);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/InsertIntoTblMagic1", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string InsertIntoTblMagic1(string ReordID, int EmployeeEnrollNumber, int CommNumber, int CommMode, string SignInDate, string SignInTime, int updateStatus);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/InsertIntoTblMagic", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string InsertIntoTblMagic(string url);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetEmployeeInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetEmployeeInfo(string prefixText);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetMaxSignInDate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetMaxSignInDate();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ExecuteQuery", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool ExecuteQuery(string validationcode, string url, string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetUrlByActivationCode", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetUrlByActivationCode(string ActivationCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetBranches", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable GetBranches(string url);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetMagicplusMaximumDateCompanyWise", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetMagicplusMaximumDateCompanyWise(string url);
    }
}
