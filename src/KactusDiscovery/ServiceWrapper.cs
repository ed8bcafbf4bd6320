using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the channel to the application server on host servidor, port puerto. The endpoint is
    /// named after the contract without its leading I (IKNmCabanWCF answers at
    /// net.tcp://servidor:puerto/KNmCabanWCF). net.tcp gives the sessions that the contract
    /// requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            string servicio = typeof(T).Name.Substring(1);
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + servicio));
            Channel = factory.CreateChannel();
        }
    }
}
