using System.ServiceModel;

namespace KactusDiscovery
{
    //Crea el canal WCF hacia el servidor de aplicaciones: servidor es host:puerto, servicio el nombre del servicio
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string servicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(), new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = factory.CreateChannel();
        }
    }
}
