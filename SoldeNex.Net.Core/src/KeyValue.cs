/*
 * Holds one key and a value whose type is limited to null, string, int, DateTime, TimeSpan,
 * KeyValueList or byte[]. The Value setter and the object constructor enforce this limit, while
 * the typed constructors already take only allowed types. ToString renders the pair for display,
 * quoting strings and hex-dumping byte arrays.
 */
using System;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core {

	public class KeyValue {
		private string key;
		private object val;

		[XmlAttribute]
		public string Key {
			get { return key; }
			set { key = value; }
		}
		public object Value {
			get { return val; }
			set {
				// The only place the type limit is checked; any other runtime type throws
				// ArgumentException naming that type.
				if (value == null     || value is string ||
				    value is int   || value is DateTime  ||
				    value is TimeSpan || value is KeyValueList ||
				    value is byte[]) {
						val = value;
				} else {
					string msg = string.Format("Value can not be set to an object of type {0}", value.GetType());
					throw new ArgumentException(msg);
				}
			}
		}
		public string StringValue {
			get { 
				if (val != null) {
					return val.ToString();
				} else {
					return null;
				}
			}
		}
		
		public KeyValue() {}
		public KeyValue(string key, string value) {
			this.key = key;
			val = value;
		}
		public KeyValue(string key, int value) {
			this.key = key;
			val = value;
		}
		public KeyValue(string key, DateTime value) {
			this.key = key;
			val = value;
		}
		public KeyValue(string key, TimeSpan value) {
			this.key = key;
			val = value;
		}
		public KeyValue(string key, KeyValueList value) {
			this.key = key;
			val = value;
		}
		public KeyValue(string key, byte[] value) {
			this.key = key;
			val = value;
		}
		/// <summary>
		/// Goes through the Value setter so the type check applies, e.g. a double argument picks
		/// this overload and throws.
		/// </summary>
		public KeyValue(string key, object value) {
			this.key = key;
			this.Value = value;
		}


        public override string ToString() {
            if (val==null) {
                return string.Format("{0}=(null)", key);
            }
            if (val is string) {
                return string.Format("{0}=\"{1}\"", key, (string)val);
            }
            var ba = val as byte[];
            if (ba!=null) {
                // 256 characters for the prefix plus 3 per byte: two hex digits and a comma.
                var sb = new System.Text.StringBuilder(256 + 3 * ba.Length);
                sb.AppendFormat("{0}=byte[{1}]", key, ba.Length);
                sb.Append("{");
                foreach (var b in ba) {
                    sb.AppendFormat("{0:X2},",b);
                }
                // Drops the trailing comma, e.g. key "k" with bytes 0x0A,0xFF gives
                // k=byte[2]{0A,FF}, and an empty array gives k=byte[0]{}.
                if (ba.Length>0) sb.Remove(sb.Length-1, 1);
                sb.Append("}");
                return sb.ToString();
            }
            return string.Format("{0}={1}",key,val);
        }
    }

}
