/*
 * Loads a PowerPack at plug-in time and returns a PowerPackConfig instead of throwing. It first
 * reads the PowerPack's setting row into the shared ConfigurationEntity. If that row is found, it
 * checks in with the licensing registration and turns the answer string into Registered and
 * Expired. A missing setting, a failed read and a failed check-in each return with Success false
 * and a Message; for the two failures the Exception is kept as well.
 */
using System;

using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace TelriNia.Xrm.PowerPack
{
    public class PowerPackLoader
    {
        private string _powerPackCode;
        /// <summary>
        /// LoadSetting writes POValueValue into this object, so the caller sees the loaded value
        /// through the same instance.
        /// </summary>
        private ConfigurationEntity _configEntity;
        private IPluginExecutionContext _pluginContext;
        private IOrganizationService _service;

        public PowerPackLoader(string powerPackCode, ConfigurationEntity configEntity, IPluginExecutionContext pluginContext, IOrganizationService service)
        {
            _powerPackCode = powerPackCode;
            _configEntity = configEntity;
            _pluginContext = pluginContext;
            _service = service;
        }

        public PowerPackConfig Load()
        {
            var config = new PowerPackConfig();

            try
            {
                if (!LoadSetting())
                {
                    config.Message = "The setting " + _configEntity.PONameValue + " is missing in " + _configEntity.EntityName + ".";
                    return config;
                }
            }
            catch (Exception ex)
            {
                config.Message = "The setting " + _configEntity.PONameValue + " could not be read.";
                config.Exception = ex;
                return config;
            }

            try
            {
                // Check-in runs only after the setting has loaded.
                var answer = new PowerPackRegistration(_powerPackCode, _pluginContext, _service).CheckIn();

                config.Success = true;
                // Comparisons are case-sensitive. "Expired" gives Registered true and Expired
                // true; "Registered" gives true and false; any other answer gives false and false,
                // with Success still true.
                config.Registered = (answer == "Registered" || answer == "Expired");
                config.Expired = (answer == "Expired");
            }
            catch (Exception ex)
            {
                config.Message = "The PowerPack could not check in with the licensing service.";
                config.Exception = ex;
            }

            return config;
        }

        private bool LoadSetting()
        {
            QueryExpression querySetting = new QueryExpression(_configEntity.EntityName);
            querySetting.ColumnSet.AddColumn(_configEntity.POValue);
            querySetting.Criteria.AddCondition(new ConditionExpression(_configEntity.POName, ConditionOperator.Equal, _configEntity.PONameValue));

            // When more than one row matches, only the first is used, and the query sets no order.
            EntityCollection settings = _service.RetrieveMultiple(querySetting);
            if (settings.Entities.Count == 0)
            {
                return false;
            }

            // GetAttributeValue gives null when the column is absent, so the method can return
            // true with a null value.
            _configEntity.POValueValue = settings.Entities[0].GetAttributeValue<string>(_configEntity.POValue);
            return true;
        }
    }
}
