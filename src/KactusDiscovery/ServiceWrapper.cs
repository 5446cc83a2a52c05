using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the channel of contract T to the application server valueA (host) on port valueB, at
    /// net.tcp://HOST:PORT/ followed by the contract's name. The binding is sessionful, as the
    /// contract's SessionMode.Required needs, and has no transport security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
