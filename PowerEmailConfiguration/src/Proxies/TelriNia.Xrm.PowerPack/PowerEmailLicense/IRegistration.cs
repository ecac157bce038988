using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace TelriNia.Xrm.PowerPack.Service
{
    #region Service Interface

    /// <summary>
    /// The licensing service's IRegistration contract in the asynchronous form that Silverlight calls.
    /// Its endpoint is in ServiceReferences.ClientConfig.
    /// </summary>
    [ServiceContract(Namespace = "http://services.example/xrmservices/2011/powerpack/", ConfigurationName = "IRegistration")]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IRegistration
    {

        [OperationContract(AsyncPattern = true, Action = "http://services.example/xrmservices/2011/powerpack/IRegistration/RetrieveRequest", ReplyAction = "http://services.example/xrmservices/2011/powerpack/IRegistration/RetrieveRequestResponse")]
        IAsyncResult BeginRetrieveRequest(Request request, AsyncCallback callback, object asyncState);

        Response EndRetrieveRequest(IAsyncResult result);
    }
    #endregion
}
