using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    //clase que crea el canal hacia el servidor de aplicaciones
    public class ServiceWrapper<T>
    {
        //el canal del servicio
        public T Channel { get; private set; }

        //metodo para crear el canal con el servidor y el puerto tcp
        public ServiceWrapper(string servidor, string puerto)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name));

            TiposConocidosBehavior.Aplicar(factory.Endpoint);

            Channel = factory.CreateChannel();
        }
    }

    //clase que entrega al serializador los tipos conocidos de cada operacion
    public class TiposConocidosBehavior : DataContractSerializerOperationBehavior
    {
        //la operacion del contrato
        private OperationDescription operacion;

        public TiposConocidosBehavior(OperationDescription operation) : base(operation)
        {
            operacion = operation;
        }

        //metodo para crear el serializador con los tipos conocidos de la operacion
        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operacion.KnownTypes);
        }

        //metodo para aplicar el comportamiento a cada operacion del endpoint
        public static void Aplicar(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new TiposConocidosBehavior(operation));
            }
        }
    }
}
