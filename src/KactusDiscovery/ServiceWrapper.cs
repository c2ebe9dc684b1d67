using System.ServiceModel;

namespace KactusDiscovery
{
    // Canal WCF hacia el servidor de aplicaciones Kactus: net.tcp://{valueA}/{valueB}
    // (valueA = host:puerto del servidor, valueB = nombre del servicio)
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Set only in the constructor, so one wrapper keeps one channel for its whole life.
        /// </summary>
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
