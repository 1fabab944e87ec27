/*
 * Holds one connection string as a configuration element, kept in "value" either as given or in
 * encrypted form, as flagged by "isEncrypted"; an unset flag counts as true, so Value is then
 * treated as encrypted.
 */
using System.Configuration;

namespace Dordetec.Logging.Configuration
{
    public class ConnectionStringConfig : ConfigurationElement
    {
        [ConfigurationProperty("isEncrypted", DefaultValue = true)]
        public bool IsEncrypted
        {
            get { return (bool)this["isEncrypted"]; }
            set { this["isEncrypted"] = value; }
        }

        [ConfigurationProperty("value")]
        public string Value
        {
            get { return (string)this["value"]; }
            set { this["value"] = value; }
        }

        public string PlainText
        {
            get
            {
                return IsEncrypted ? Encryption.Decrypt(Value) : Value;
            }
            // The flag is read when the value is written, so set IsEncrypted before PlainText;
            // changing the flag afterwards makes the getter read the stored Value the other way.
            set
            {
                Value = IsEncrypted ? Encryption.Encrypt(value) : value;   
            }
        }


        public override bool IsReadOnly()
        {
            return false;
        }
    }

}
