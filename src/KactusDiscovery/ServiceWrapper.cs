using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the channel of contract T to the application server at net.tcp://HOST:PORT/ followed
    /// by the contract's name. The binding is sessionful, as the contract's SessionMode.Required
    /// needs, and has no transport security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
