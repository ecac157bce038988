/*
 * Names the CRM entity and attributes that a plug-in logger reads its level setting from, and the
 * entity and attributes of the log records it writes. PluginLoggerTests fills these with
 * fnd_configsetting and fnd_log names.
 */
using System;

namespace TelriNia.Xrm.Common
{
    public class PluginLoggerConfig
    {
        #region Public Properties

        // Log level setting: the record of ConfigEntityName whose ConfigPrimaryAttributeName is "LogLevel"
        public string ConfigEntityName { get; set; }
        public string ConfigPrimaryAttributeName { get; set; }
        public string ConfigValueAttributeName { get; set; }

        // Log records
        public string LogEntityName { get; set; }
        public string LogPrimaryAttributeName { get; set; }
        public string LogLevelAttributeName { get; set; }
        public string LogMessageAttributeName { get; set; }
        public string LogPluginName { get; set; }

        #endregion Public Properties
    }
}
