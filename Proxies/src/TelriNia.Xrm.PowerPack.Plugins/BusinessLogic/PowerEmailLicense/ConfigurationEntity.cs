/*
 * Holds six plain strings: an entity name and primary key for the connection, and four setting
 * attribute values. Nothing is validated, trimmed or defaulted, so each property stays null until
 * a caller sets it.
 */
namespace TelriNia.Xrm.PowerPack
{
    public class ConfigurationEntity
    {
        #region Public Properties

        // Connection Attributes
        private string entityName;

        public string EntityName
        {
            get { return entityName; }
            set { entityName = value; }
        }
        private string primaryKey;

        public string PrimaryKey
        {
            get { return primaryKey; }
            set { primaryKey = value; }
        }

        // Config Setting Attributes
        private string poName;

        /// <summary>
        /// Each setter below stores whatever it is given, null or empty included, and its getter
        /// returns that same reference unchanged.
        /// </summary>
        public string POName
        {
            get { return poName; }
            set { poName = value; }
        }
        private string poNameValue;

        public string PONameValue
        {
            get { return poNameValue; }
            set { poNameValue = value; }
        }
        private string poValue;

        public string POValue
        {
            get { return poValue; }
            set { poValue = value; }
        }
        private string poValueValue;

        public string POValueValue
        {
            get { return poValueValue; }
            set { poValueValue = value; }
        }
        #endregion Public Properties
    }
}
