using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Cloud.UpdateSong
{
    /// <summary>
    /// REST 服务的错误处理: 异常交给 handleError, 回应为 faultDetail 给出的对象 (JSON)
    /// </summary>
    public class GeneralErrorHandler : IErrorHandler
    {
        private readonly Func<Exception, bool> handleError;
        private readonly Func<Exception, object> faultDetail;

        public GeneralErrorHandler(Func<Exception, bool> handleError, Func<Exception, object> faultDetail)
        {
            this.handleError = handleError;
            this.faultDetail = faultDetail;
        }

        public bool HandleError(Exception error)
        {
            return handleError(error);
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, "", new FaultBodyWriter(faultDetail(error), true));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
        }
    }
}
