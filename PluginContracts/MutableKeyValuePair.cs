/*
 * Holds a key/value pair whose Key and Value can be reassigned and raise change notifications,
 * unlike the immutable KeyValuePair struct; Settings keeps these in AdditionalSettings.
 */
using ReactiveUI;
using System.Runtime.Serialization;

namespace PluginContracts {
    [DataContract]
    public class MutableKeyValuePair<K, V> : ReactiveObject {
        private K key;
        private V val;

        [DataMember]
        public K Key {
            get => key;
            set => this.RaiseAndSetIfChanged(ref key, value);
        }

        [DataMember]
        public V Value {
            get => val;
            set => this.RaiseAndSetIfChanged(ref val, value);
        }

        public MutableKeyValuePair(K key, V value) {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// The parameterless form starts from default(K) and default(V), which is null for
        /// reference types.
        /// </summary>
        public MutableKeyValuePair() : this(default(K), default(V)) { }
    }
}
