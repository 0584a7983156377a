namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Builds the session channel to the application server that serves the contract T.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Connects to net.tcp://{host}:{port}/{contract type name}, where the application server
        /// listens.
        /// </summary>
        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(
                new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            this.Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The channel proxy for the contract.
        /// </summary>
        public T Channel { get; private set; }
    }
}
