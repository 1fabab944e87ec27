/*
 * Configuration section, named by SectionName, that holds serial port settings read from an
 * application configuration file. Each setting is stored in the base ConfigurationSection under
 * its attribute key, and a default is used when the key is absent. Parity and stop bits are kept
 * as strings and converted to enum values on access. Settings can also be changed in code because
 * the section reports itself as writable, and ToString lists the attribute-backed public settings.
 */
using System;
using System.Configuration;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    public class SerialPortConfig : ConfigurationSection
    {
        public const String SectionName = "portConfig";

        /// <summary>
        /// COM port name.
        /// </summary>
        [ConfigurationProperty("name", DefaultValue = "COM1")]
        public String Name
        {
            get
            {
                return (String)this["name"];
            }
            set
            {
                this["name"] = value;
            }
        }

        /// <summary>
        /// Raw text of the parity setting, which the public Parity property parses.
        /// </summary>
        [ConfigurationProperty("parity", DefaultValue = "None")]
        private String StringParity
        {
            get
            {
                return (String)this["parity"];
            }
            set
            {
                this["parity"] = value;
            }
        }

        public Parity Parity
        {
            get
            {
                // Enum.Parse runs on every read and is case-sensitive. A value that is not a
                // Parity member name, such as "none", throws ArgumentException here rather than
                // when the file loads.
                return (Parity)Enum.Parse(typeof(Parity), StringParity);
            }
            set
            {
                // Storing the enum name, for example Parity.Even as "Even", keeps the value
                // parseable by the getter.
                StringParity = value.ToString();
            }
        }

        [ConfigurationProperty("stopBits", DefaultValue = "One")]
        private String StringStopBits
        {
            get
            {
                return (String)this["stopBits"];
            }
            set
            {
                this["stopBits"] = value;
            }
        }

        public StopBits StopBits
        {
            get
            {
                // Parsed the same way as Parity, so an unknown name such as "1.5" throws on
                // access.
                return (StopBits)Enum.Parse(typeof(StopBits), StringStopBits);
            }
            set
            {
                StringStopBits = value.ToString();
            }
        }

        /// <summary>
        /// Baud rate (9600, 56800, 115200, etc.)
        /// </summary>
        [ConfigurationProperty("baudRate", DefaultValue = 9600)]
        public Int32 BaudRate
        {
            get
            {
                return (Int32)this["baudRate"];
            }
            set
            {
                this["baudRate"] = value;
            }
        }

        /// <summary>
        /// Standard length is 8 bits per byte
        /// </summary>
        [ConfigurationProperty("dataBits", DefaultValue = 8)]
        public Int32 DataBits
        {
            get
            {
                return (Int32)this["dataBits"];
            }
            set
            {
                this["dataBits"] = value;
            }
        }

        #region Timeouts

        [ConfigurationProperty("readTimeout", DefaultValue = 200)]
        public Int32 ReadTimeout
        {
            get
            {
                return (Int32)this["readTimeout"];
            }
            set
            {
                this["readTimeout"] = value;
            }
        }

        [ConfigurationProperty("writeTimeout", DefaultValue = 200)]
        public Int32 WriteTimeout
        {
            get
            {
                return (Int32)this["writeTimeout"];
            }
            set
            {
                this["writeTimeout"] = value;
            }
        }

        public void SetReadWriteTimeout(Int32 value)
        {
            // The chained assignment gives both timeouts the same value.
            this.ReadTimeout = this.WriteTimeout = value;
        }

        #endregion

        #region Encoding and handshake

        /// <summary>
        /// The default is a carriage return followed by a line feed.
        /// </summary>
        [ConfigurationProperty("newline", DefaultValue = "\r\n")]
        public String Newline
        {
            get
            {
                return (String)this["newline"];
            }
            set
            {
                this["newline"] = value;
            }
        }

        /// <summary>
        /// Encoding ("ASCII", "Unicode", etc.)
        /// </summary>
        [ConfigurationProperty("encoding", DefaultValue = "ASCII")]
        public String Encoding
        {
            get
            {
                // Only the encoding name is stored, and this section does not turn it into an
                // Encoding object.
                return (String)this["encoding"];
            }
            set
            {
                this["encoding"] = value;
            }
        }

        #endregion

        /// <summary>
        /// Returning false lets the setters run even on a section loaded from a file, where
        /// ConfigurationElement would otherwise reject changes.
        /// </summary>
        public override Boolean IsReadOnly()
        {
            return false;
        }

        public override String ToString()
        {
            // Reflection picks public instance properties that carry
            // ConfigurationPropertyAttribute, giving text like "Name: COM1, BaudRate: 9600".
            // Parity and StopBits lack the attribute and the string properties are private, so
            // none of them appear.
            return String.Join(", ",
                this.GetType()
                    .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(it => it.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), false).Any())
                    .Select(prop => String.Format("{0}: {1}", prop.Name, prop.GetValue(this)))
            );
        }
    }
}
