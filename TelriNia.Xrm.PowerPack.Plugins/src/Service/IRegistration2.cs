using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace TelriNia.Xrm.PowerPack.Service
{
    #region Service Interface

    [ServiceContract(Namespace = "http://services.example/xrmservices/2011/powerpack/", ConfigurationName = "IRegistration2")]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IRegistration2
    {

        [OperationContract(Action = "http://services.example/xrmservices/2011/powerpack/IRegistration2/DoWork", ReplyAction = "http://services.example/xrmservices/2011/powerpack/IRegistration2/DoWorkResponse")]
        void DoWork();

        [OperationContract(Action = "http://services.example/xrmservices/2011/powerpack/IRegistration2/Retrieve", ReplyAction = "http://services.example/xrmservices/2011/powerpack/IRegistration2/RetrieveResponse")]
        string Retrieve(string token);
    }
    #endregion
}
