// Stand-in for the services that the CRM plug-in pipeline hands to a plug-in through IServiceProvider:
// the execution context, an IOrganizationServiceFactory over the in-memory organisation service, and an ITracingService.
using System;
using System.Collections.Generic;

using Microsoft.Xrm.Sdk;

namespace CrmStub
{
    public class PluginServiceProvider : IServiceProvider, IOrganizationServiceFactory, ITracingService
    {
        private readonly IPluginExecutionContext _context;
        private readonly IOrganizationService _service;

        public PluginServiceProvider(IPluginExecutionContext context, IOrganizationService service)
        {
            _context = context;
            _service = service;
            Traced = new List<string>();
        }

        // The lines the plug-in traced.
        public List<string> Traced { get; private set; }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IPluginExecutionContext)) return _context;
            if (serviceType == typeof(IOrganizationServiceFactory) || serviceType == typeof(ITracingService)) return this;
            return null;
        }

        public IOrganizationService CreateOrganizationService(Guid? userId)
        {
            return _service;
        }

        void ITracingService.Trace(string format, params object[] args)
        {
            Traced.Add(String.Format(format, args));
        }
    }
}
