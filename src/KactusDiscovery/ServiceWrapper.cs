using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery {
    /// <summary>
    /// Opens a session channel for the contract T at net.tcp://{valueA}/{valueB}, where valueA is
    /// the application server's host:port and valueB the name of its service.
    /// </summary>
    public class ServiceWrapper<T> {
        public ServiceWrapper(string valueA, string valueB) {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }

    /// <summary>
    /// Hands each operation's own known types to its serializer.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior {
        private readonly OperationDescription operation;

        private KnownTypesBehavior(OperationDescription operation) : base(operation) {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes) {
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }

        public static void Apply(ContractDescription contract) {
            // Mono's WCF drops the [ServiceKnownType] of synchronous operations, so object[] in an object would not cross.
            foreach (var op in contract.Operations) {
                op.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                op.Behaviors.Add(new KnownTypesBehavior(op));
            }
        }
    }
}
