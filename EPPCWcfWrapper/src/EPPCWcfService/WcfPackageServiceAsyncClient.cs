namespace EPPCWcfWrapper.EPPCWcfService
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class WcfPackageServiceAsyncClient : System.ServiceModel.DuplexClientBase<IWcfPackageServiceAsync>, IWcfPackageServiceAsync
    {

        public WcfPackageServiceAsyncClient(System.ServiceModel.InstanceContext callbackInstance) :
            base(callbackInstance)
        {
        }

        public WcfPackageServiceAsyncClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) :
            base(callbackInstance, endpointConfigurationName)
        {
        }

        public WcfPackageServiceAsyncClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) :
            base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }

        public WcfPackageServiceAsyncClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }

        public WcfPackageServiceAsyncClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(callbackInstance, binding, remoteAddress)
        {
        }

        /// <remarks/>
        public void SetParam(int id, string message, object objId, object data)
        {
            base.Channel.SetParam(id, message, objId, data);
        }

        /// <remarks/>
        public void GetParam(int id, string message, object objId)
        {
            base.Channel.GetParam(id, message, objId);
        }

        /// <remarks/>
        public void HandleEvent(int id, string message, object objId, object data)
        {
            base.Channel.HandleEvent(id, message, objId, data);
        }

        /// <remarks/>
        public void SubscribeCallback(bool subscribe, object id)
        {
            base.Channel.SubscribeCallback(subscribe, id);
        }
    }
}
