using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using TelriNia.Xrm.PowerPack;
using TelriNia.Xrm.PowerPack.Service;

#region Service Interface

[ServiceContract(Namespace = "http://services.example/xrmservices/2011/powerpack/", ConfigurationName = "IRegistration")]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
public interface IRegistration
{

	[OperationContract(Action = "http://services.example/xrmservices/2011/powerpack/IRegistration/DoWork", ReplyAction = "http://services.example/xrmservices/2011/powerpack/IRegistration/DoWorkResponse")]
	void DoWork();

	[OperationContract(Action = "http://services.example/xrmservices/2011/powerpack/IRegistration/RetrieveRequest", ReplyAction = "http://services.example/xrmservices/2011/powerpack/IRegistration/RetrieveRequestResponse")]
	Response RetrieveRequest(Request request);

	[OperationContract(Action = "http://services.example/xrmservices/2011/powerpack/IRegistration/Retrieve", ReplyAction = "http://services.example/xrmservices/2011/powerpack/IRegistration/RetrieveResponse")]
	Data Retrieve(OperationId id);

	[OperationContract(Action = "http://services.example/xrmservices/2011/powerpack/IRegistration/Save", ReplyAction = "http://services.example/xrmservices/2011/powerpack/IRegistration/SaveResponse")]
	Data Save(OperationId id, Data data);
}
#endregion
