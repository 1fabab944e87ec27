/*
 * A named value stored in a form that serializes simply: the constructor turns a Temperature into
 * Celsius degrees and a Length into microns, and the As methods rebuild typed values from what is
 * stored.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Dranetra.Data;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    [Serializable]
    [DataContract]
    public class DataSample : IDataSample
    {
        [DataMember]
        public SampleName Name { get; }

        [DataMember]
        private readonly object value;

        public DataSample(SampleName name, object value)
        {
            Name = name;

            // Unwrapping here means a sample of 20 °C is stored as the double 20, which
            // AsTemperature and AsNullableTemperature read back.
            if (value is Temperature t)
                this.value = t.CelsiusDegrees;
            else if (value is Length l)
                this.value = l.Microns;
            else
                this.value = value;
        }

        public Temperature? AsNullableTemperature()
        {
            // Anything that is not a boxed double, including null, yields null instead of
            // throwing.
            if(value is double doubleValue)
                return Temperature.FromCelsiusDegrees(doubleValue);
            else
                return null;
        }
            

        public Temperature AsTemperature()
        {
            return Temperature.FromCelsiusDegrees((double)this.value);
        }

        public Length AsLength()
        {
            return Length.FromMicrons((double)this.value);
        }

        public T AsEnum<T>()
        {
            return (T)Enum.Parse(typeof(T), (string)this.value);
        }

        public TimeSpan AsTimeSpan()
        {
            return TimeSpan.Parse((string)this.value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A stored value already of type T is returned as is; otherwise Convert.ChangeType
        /// converts it, so a stored long 5 read with As&lt;int&gt; gives 5.
        /// </summary>
        public T As<T>()
        {
            if (value is T t)
                return t;
            else
                return (T)Convert.ChangeType(value, typeof(T));
        }

        public override string ToString() => $"{Name}={value}";
    }
}
