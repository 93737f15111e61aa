// Part of the VimApi stand-in: a WCF transport that hands each call of VimPortTypeClient / SmsPortTypeClient
// to the in-memory vCenter at the endpoint's host (instead of SOAP over HTTPS), keeping cookies and SOAP headers.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;

namespace VimApi
{
    /// <summary>
    /// Builds the in-memory binding and formatters of the clients.
    /// </summary>
    internal static class InMemoryTransport
    {
        internal const string ParametersProperty = "VimApi.Parameters";
        internal const string OperationProperty = "VimApi.Operation";
        internal const string ResultProperty = "VimApi.Result";
        internal const string ReplyActionProperty = "VimApi.ReplyAction";

        /// <summary>
        /// Keeps the message version and cookie setting of the caller's binding, with the in-memory transport.
        /// </summary>
        public static Binding CreateBinding(Binding binding)
        {
            if (binding == null)
                throw new ArgumentNullException("binding");

            var http = binding as HttpBindingBase;
            return new CustomBinding(
                new TextMessageEncodingBindingElement(binding.MessageVersion, Encoding.UTF8),
                new InMemoryTransportBindingElement { AllowCookies = http != null && http.AllowCookies });
        }

        /// <summary>
        /// Passes call parameters and results through the messages as they are, instead of serializing them.
        /// </summary>
        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (var operation in endpoint.Contract.Operations)
                operation.OperationBehaviors.Add(new PassThroughBehavior());
        }

        private class PassThroughBehavior : IOperationBehavior
        {
            public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }

            public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
            {
                clientOperation.Formatter = new PassThroughFormatter(clientOperation.Name, clientOperation.Action, clientOperation.ReplyAction);
                clientOperation.SerializeRequest = true;
                clientOperation.DeserializeReply = true;
            }

            public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation) { }

            public void Validate(OperationDescription operationDescription) { }
        }

        private class PassThroughFormatter : IClientMessageFormatter
        {
            private readonly string _name;
            private readonly string _action;
            private readonly string _replyAction;

            public PassThroughFormatter(string name, string action, string replyAction)
            {
                _name = name;
                _action = action;
                _replyAction = replyAction;
            }

            public Message SerializeRequest(MessageVersion messageVersion, object[] parameters)
            {
                var message = Message.CreateMessage(messageVersion, _action);
                message.Properties[OperationProperty] = _name;
                message.Properties[ParametersProperty] = parameters;
                message.Properties[ReplyActionProperty] = _replyAction;
                return message;
            }

            public object DeserializeReply(Message message, object[] parameters)
            {
                object result;
                return message.Properties.TryGetValue(ResultProperty, out result) ? result : null;
            }
        }
    }

    internal class InMemoryTransportBindingElement : TransportBindingElement
    {
        public bool AllowCookies { get; set; }

        public override string Scheme
        {
            get { return "https"; }
        }

        public override BindingElement Clone()
        {
            return new InMemoryTransportBindingElement { AllowCookies = AllowCookies, ManualAddressing = ManualAddressing, MaxReceivedMessageSize = MaxReceivedMessageSize };
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            return typeof(TChannel) == typeof(IRequestChannel);
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (!CanBuildChannelFactory<TChannel>(context))
                throw new ArgumentException("Only request channels are supported.", "TChannel");
            return (IChannelFactory<TChannel>)(object)new InMemoryChannelFactory(context.Binding, AllowCookies);
        }
    }

    internal class InMemoryChannelFactory : ChannelFactoryBase<IRequestChannel>
    {
        private readonly bool _allowCookies;

        public InMemoryChannelFactory(IDefaultCommunicationTimeouts timeouts, bool allowCookies)
            : base(timeouts)
        {
            _allowCookies = allowCookies;
        }

        protected override IRequestChannel OnCreateChannel(EndpointAddress address, Uri via)
        {
            return new InMemoryRequestChannel(this, address, via ?? address.Uri, _allowCookies);
        }

        protected override void OnOpen(TimeSpan timeout) { }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return CompletedAsync(callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result) { }

        internal static IAsyncResult CompletedAsync(AsyncCallback callback, object state)
        {
            var task = System.Threading.Tasks.Task.FromResult(state);
            if (callback != null)
                callback(task);
            return task;
        }
    }

    internal class InMemoryRequestChannel : ChannelBase, IRequestChannel
    {
        private readonly bool _allowCookies;
        private string _cookie;

        public InMemoryRequestChannel(ChannelManagerBase manager, EndpointAddress address, Uri via, bool allowCookies)
            : base(manager)
        {
            RemoteAddress = address;
            Via = via;
            _allowCookies = allowCookies;
        }

        public EndpointAddress RemoteAddress { get; private set; }

        public Uri Via { get; private set; }

        public Message Request(Message message)
        {
            return Request(message, DefaultSendTimeout);
        }

        public Message Request(Message message, TimeSpan timeout)
        {
            ThrowIfDisposedOrNotOpen();

            var server = InMemoryVCenter.Find(Via.Authority);
            if (server == null)
                throw new EndpointNotFoundException(string.Format("There was no endpoint listening at {0}.", Via));

            object parameters;
            message.Properties.TryGetValue(InMemoryTransport.ParametersProperty, out parameters);
            var index = message.Headers.FindHeader("vcSessionCookie", string.Empty);
            var call = new InMemoryVCenter.Call
            {
                Service = Via.AbsolutePath,
                Operation = (string)message.Properties[InMemoryTransport.OperationProperty],
                Parameters = (object[])parameters ?? new object[0],
                SessionCookie = _cookie,
                SessionHeader = index >= 0 ? message.Headers.GetHeader<string>(index) : null
            };

            Message reply;
            try
            {
                var result = server.Invoke(call);
                reply = Message.CreateMessage(message.Version, (string)message.Properties[InMemoryTransport.ReplyActionProperty]);
                reply.Properties[InMemoryTransport.ResultProperty] = result;
            }
            catch (InMemoryVCenter.FaultError fault)
            {
                var detail = new System.Xml.XmlDocument().CreateElement(fault.Fault.GetType().Name + "Fault", "urn:vim25");
                reply = Message.CreateMessage(message.Version, FaultCode.CreateSenderFaultCode(null), fault.Message, detail, null);
            }

            var response = new HttpResponseMessageProperty();
            if (call.SetCookie != null)
            {
                response.Headers["Set-Cookie"] = call.SetCookie;
                if (_allowCookies)
                    _cookie = call.SetCookie.Split(';')[0].Split(new[] { '=' }, 2)[1];
            }
            reply.Properties[HttpResponseMessageProperty.Name] = response;
            return reply;
        }

        public IAsyncResult BeginRequest(Message message, AsyncCallback callback, object state)
        {
            return BeginRequest(message, DefaultSendTimeout, callback, state);
        }

        public IAsyncResult BeginRequest(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {
            var task = System.Threading.Tasks.Task.Factory.StartNew(s => Request(message, timeout), state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        public Message EndRequest(IAsyncResult result)
        {
            return ((System.Threading.Tasks.Task<Message>)result).GetAwaiter().GetResult();
        }

        protected override void OnAbort() { }

        protected override void OnClose(TimeSpan timeout) { }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return InMemoryChannelFactory.CompletedAsync(callback, state);
        }

        protected override void OnEndClose(IAsyncResult result) { }

        protected override void OnOpen(TimeSpan timeout) { }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return InMemoryChannelFactory.CompletedAsync(callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result) { }
    }
}
