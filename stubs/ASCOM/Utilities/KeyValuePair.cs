// Stands in for ASCOM.Utilities.KeyValuePair of the ASCOM platform: one entry of
// Profile.RegisteredDevices (Key = ProgID, Value = description).
namespace ASCOM.Utilities
{
    public class KeyValuePair
    {
        public KeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public string Value { get; }
    }
}
