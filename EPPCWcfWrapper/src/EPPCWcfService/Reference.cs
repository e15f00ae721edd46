namespace EPPCWcfWrapper.EPPCWcfService
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "urn:WcfPackageService", ConfigurationName = "EPPCWcfService.IWcfPackageServiceAsync", CallbackContract = typeof(IWcfPackageServiceAsyncCallback), SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface IWcfPackageServiceAsync
    {

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "urn:WcfPackageService/IWcfPackageServiceAsync/SetParam")]
        void SetParam(int id, string message, object objId, object data);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "urn:WcfPackageService/IWcfPackageServiceAsync/GetParam")]
        void GetParam(int id, string message, object objId);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "urn:WcfPackageService/IWcfPackageServiceAsync/HandleEvent")]
        void HandleEvent(int id, string message, object objId, object data);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "urn:WcfPackageService/IWcfPackageServiceAsync/SubscribeCallback")]
        void SubscribeCallback(bool subscribe, object id);
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IWcfPackageServiceAsyncCallback
    {

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "urn:WcfPackageService/IWcfPackageServiceAsync/NotificationCallback")]
        void NotificationCallback(string paramName, object objectId, object data);
    }
}
