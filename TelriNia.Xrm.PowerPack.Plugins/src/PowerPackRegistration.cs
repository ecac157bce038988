/*
 * Reports this organization to a remote registration service. CheckIn counts enabled users and
 * packs them with the pack code, organization id, organization name and a timestamp into a
 * pipe-separated string. It RSA-encrypts that string with a built-in public key and sends the
 * Base64 result through a WCF client, then returns the reply string. The client and plugin context
 * are set up once in the constructor and reused by each CheckIn call.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;

using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Metadata.Query;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using TelriNia.Xrm.PowerPack.Service;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Engines;


namespace TelriNia.Xrm.PowerPack
{
    public class PowerPackRegistration
    {
        private IPluginExecutionContext _pluginContext;
        private IOrganizationService _service;
        private Registration2Client _pr;
        private string _powerPackCode;

        /// <summary>
        /// This constructor is private so that every instance has a pack code and a configured
        /// client.
        /// </summary>
        private PowerPackRegistration() 
        {
            
        }

        public PowerPackRegistration(string powerPackCode, IPluginExecutionContext pluginContext, IOrganizationService service) 
        {
            if (String.IsNullOrWhiteSpace(powerPackCode)) 
            {
                throw new Exception("missing powerPackCode");
            }

            // Transport security requires an HTTPS endpoint; message and buffer-pool limits are
            // raised to int.MaxValue, and sends time out after two minutes.
            var basicHttpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
            basicHttpBinding.MaxReceivedMessageSize = 2147483647;
            basicHttpBinding.MaxBufferPoolSize = 2147483647;
            basicHttpBinding.SendTimeout = TimeSpan.FromMinutes(2);

            _pr = new Registration2Client(basicHttpBinding, new EndpointAddress("https://licensing.example/CheckInService/Registration2.svc"));

            _powerPackCode = powerPackCode;
            _pluginContext = pluginContext;
            _service = service;
        }

        /// <summary>
        /// pluginContext and service are not checked in the constructor, so a null value for either
        /// fails here.
        /// </summary>
        public string CheckIn()
        { 
            var activeUsers = GetNumberOfActiveUsers(_service);
            var token = GenerateToken(_powerPackCode, _pluginContext.OrganizationId, _pluginContext.OrganizationName, activeUsers);
            var msg = _pr.Retrieve(token);

            return msg;
        }

        private int GetNumberOfActiveUsers(IOrganizationService _service)
        {
            QueryExpression queryUser = new QueryExpression("systemuser");

            queryUser.ColumnSet.AddColumn("fullname");

            queryUser.Criteria = new FilterExpression(LogicalOperator.And);
            queryUser.Criteria.AddCondition(new ConditionExpression("isdisabled", ConditionOperator.Equal, false));
            // Counts users that are not disabled and whose accessmode is not 3.
            queryUser.Criteria.AddCondition(new ConditionExpression("accessmode", ConditionOperator.NotEqual, 3));

            queryUser.PageInfo = new PagingInfo();
            // A page size of 1 with ReturnTotalRecordCount fetches a single row, while
            // TotalRecordCount still carries the full match count.
            queryUser.PageInfo.Count = 1;
            queryUser.PageInfo.PageNumber = 1;
            queryUser.PageInfo.ReturnTotalRecordCount = true;

            var resultForCount = _service.RetrieveMultiple(queryUser);
            var activeUsersCount = resultForCount.TotalRecordCount;

            return activeUsersCount;
        }

        private string GenerateToken(string powerPackCode, Guid organizationId, string organizationName, int activeUsers) 
        {
            // Fields are joined with '|'; the first is DateTime.ToBinary of the local time, so the
            // plaintext differs on each call.
            var cypher = DateTime.Now.ToBinary() + "|" + powerPackCode + "|" + organizationId.ToString() + "|" + organizationName + "|" + activeUsers.ToString();

            // Builds a public key (isPrivate is false) with exponent 65537 and the given modulus.
            RsaKeyParameters publickey = new RsaKeyParameters(false, new Org.BouncyCastle.Math.BigInteger("65537"), new Org.BouncyCastle.Math.BigInteger("99010297969022173830194993234222223903613414429191969118110202964054808694959666988494217574482324952259782078905020319707131218704252861092002047550267818299275491114153466982764101459213151198844475751919231619194274236960416230232110260768548424886860191212779087772326740662160803401569280353816759110615255478516062344437512361830581177598921936970684355334105267740593672195024610148974857502163124240466624621640607094949816490165121214901179700643242463140437364727156124397591612063053519035959856955662759696344158645987359507609100366324049531602719968642077030456892444687648562800748612034994080123314223"));
            var input = System.Text.Encoding.UTF8.GetBytes(cypher);

            var engine = new RsaEngine();
            engine.Init(true, publickey);
            int length = engine.GetInputBlockSize();

            List<byte> output = new List<byte>();
            // Splits the UTF-8 bytes into chunks no longer than the engine's input block size and
            // encrypts each chunk separately; with a block size of 100, a 250-byte input gives
            // chunks of 100, 100 and 50 whose ciphertexts are concatenated.
            for (int i = 0; i < input.Length; i += length)
            {
                output.AddRange(engine.ProcessBlock(input, i, Math.Min(length, input.Length - i)));
            }

            return Convert.ToBase64String(output.ToArray());
        }
    }

}
