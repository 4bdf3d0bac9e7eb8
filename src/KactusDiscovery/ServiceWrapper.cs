using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the application server at net.tcp://host:port/; the
    /// net.tcp binding gives the session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Creates the channel for the server's host and port, as Set_Appserver passes them; it
        /// opens on its first call.
        /// </summary>
        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The factory's own channel, so that it can be cast to IClientChannel.
        /// </summary>
        public T Channel { get; private set; }
    }
}
