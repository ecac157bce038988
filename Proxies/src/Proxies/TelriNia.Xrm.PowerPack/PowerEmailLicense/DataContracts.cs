using System;
using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using TelriNia.Xrm.PowerPack.Response;

#region Data Contracts

namespace TelriNia.Xrm.PowerPack.Service
{
    [DataContract(Namespace = "http://services.example/xrmservices/2011/powerpack/")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class Request
    {
        // Retrieve, Submit or Unsubscribe
        [DataMember]
        public string Action { get; set; }

        [DataMember]
        public string PowerPackCode { get; set; }

        [DataMember]
        public Guid OrganizationId { get; set; }

        [DataMember]
        public string OrganizationName { get; set; }
    }

    [DataContract(Namespace = "http://services.example/xrmservices/2011/powerpack/")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class Response
    {
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public RegistrationStatus Status { get; set; }

        [DataMember]
        public bool Trial { get; set; }

        [DataMember]
        public bool ActionIsBuy { get; set; }
    }

    [DataContract(Namespace = "http://services.example/xrmservices/2011/powerpack/")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class Data
    {
    }

    [DataContract(Namespace = "http://services.example/xrmservices/2011/powerpack/")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class OperationId
    {
    }
}

namespace TelriNia.Xrm.PowerPack.Response
{
    [DataContract(Namespace = "http://services.example/xrmservices/2011/powerpack/")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public enum RegistrationStatus
    {
        [EnumMember]
        NotRegistered = 0,

        [EnumMember]
        Subscribed = 1,

        [EnumMember]
        Unsubscribed = 2,

        [EnumMember]
        Expired = 3
    }
}

#endregion
