namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Builds the session channel to the application server that serves the contract T.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Connects to net.tcp://{valueA}:{valueB}/{contract type name}; valueA is the host of the
        /// application server and valueB its port.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(
                new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            this.Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The channel proxy for the contract.
        /// </summary>
        public T Channel { get; private set; }
    }
}
