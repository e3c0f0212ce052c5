/*
 * Plugs one error handler into every channel dispatcher of a WCF host through a service-behavior
 * attribute. It also supplies FaultBodyWriter, which writes a fault object as a message body in
 * JSON or XML. The handler is built from two delegates: one answers false for every exception, and
 * the other wraps the exception message in a JsonT<int>.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Xml;
using Cloud.ShowModels.Json;

namespace Cloud.UpdateSong
{
    public class FaultBodyWriter : BodyWriter
    {
        private object FaultDetails;

        private XmlObjectSerializer Serializer;

        /// <summary>
        /// The serializer is chosen from the detail object's runtime type, so faultDetails must not
        /// be null; base(true) marks the body as buffered.
        /// </summary>
        public FaultBodyWriter(object faultDetails, bool isJson)
            : base(true)
        {
            this.FaultDetails = faultDetails;
            var faultDetailType = faultDetails.GetType();
            if (isJson)
                this.Serializer = new DataContractJsonSerializer(faultDetailType);
            else
                this.Serializer = new DataContractSerializer(faultDetailType);
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            Serializer.WriteObject(writer, FaultDetails);
        }
    }

    /// <summary>
    /// Implements WCF REST service behavior to customize errors/exceptions handling.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ErrorHandlerBehaviorAttribute : Attribute, IServiceBehavior
    {
        /// <summary>
        /// The attribute instance owns this handler, and the same object is added to every
        /// dispatcher, so all endpoints share it.
        /// </summary>
        public readonly GeneralErrorHandler ErrorHandler = new GeneralErrorHandler(
        e => false,
        e =>
        {
            return new JsonT<int>()
            {
                msg = e.Message
            };
        }
        );

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                // The cast throws InvalidCastException if a dispatcher is not a ChannelDispatcher.
                ChannelDispatcher channelDispatcher = (ChannelDispatcher)dispatcherBase;
                channelDispatcher.ErrorHandlers.Add(ErrorHandler);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
