// Stand-in for the application server, not its logic: mends two gaps of Mono's WCF server towards
// the .NET client. Its formatter ignores known types, so each operation's parts are read and
// written here with object[] known; and its fault replies carry no RelatesTo, which is set here.
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace MaintenanceServer
{
    /// <summary>
    /// Puts a KnownTypeFormatter on each operation of the endpoint and relates every reply to its
    /// request.
    /// </summary>
    public class KnownTypeBehavior : IEndpointBehavior, IDispatchMessageInspector
    {
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            foreach (DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations)
            {
                operation.Formatter = new KnownTypeFormatter(endpoint.Contract.Operations.Find(operation.Name));
            }
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply != null && reply.Headers.RelatesTo == null)
            {
                reply.Headers.RelatesTo = (UniqueId)correlationState;
            }
        }
    }

    /// <summary>
    /// Reads the input parts of a request and writes the result and the out and ref parts of its
    /// reply, each with a DataContractSerializer that knows object[].
    /// </summary>
    public class KnownTypeFormatter : IDispatchMessageFormatter
    {
        private static readonly System.Type[] knownTypes = { typeof(object[]) };
        private readonly OperationDescription operation;

        public KnownTypeFormatter(OperationDescription operation)
        {
            this.operation = operation;
        }

        private static DataContractSerializer Serializer(MessagePartDescription part)
        {
            return new DataContractSerializer(part.Type, part.Name, part.Namespace, knownTypes);
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            MessageBodyDescription body = operation.Messages[0].Body;
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            reader.ReadStartElement(body.WrapperName, body.WrapperNamespace);
            for (int i = 0; i < body.Parts.Count; i++)
            {
                reader.MoveToContent();
                parameters[i] = Serializer(body.Parts[i]).ReadObject(reader, false);
            }
        }

        public Message SerializeReply(MessageVersion version, object[] parameters, object result)
        {
            MessageDescription reply = operation.Messages[1];
            return Message.CreateMessage(version, reply.Action, new ReplyWriter(reply.Body, parameters, result));
        }

        /// <summary>
        /// Writes the reply wrapper with the result first, then the out and ref parts in order.
        /// </summary>
        private class ReplyWriter : BodyWriter
        {
            private readonly MessageBodyDescription body;
            private readonly object[] parameters;
            private readonly object result;

            public ReplyWriter(MessageBodyDescription body, object[] parameters, object result) : base(true)
            {
                this.body = body;
                this.parameters = parameters;
                this.result = result;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(body.WrapperName, body.WrapperNamespace);
                if (body.ReturnValue != null && body.ReturnValue.Type != typeof(void))
                {
                    Serializer(body.ReturnValue).WriteObject(writer, result);
                }
                for (int i = 0; i < body.Parts.Count; i++)
                {
                    Serializer(body.Parts[i]).WriteObject(writer, parameters[i]);
                }
                writer.WriteEndElement();
            }
        }
    }
}
