using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the channel to the application server: valueA is its host name and valueB its port.
    /// The endpoint is named after the contract without its leading I (IKNmCabanWCF answers at
    /// net.tcp://host:port/KNmCabanWCF). net.tcp gives the sessions that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            string servicio = typeof(T).Name.Substring(1);
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + servicio));
            Channel = factory.CreateChannel();
        }
    }
}
