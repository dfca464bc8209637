using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core {

    /// <summary>
    /// Serializable list of key value pairs. key must not be null, value can be null.
    /// null value is represented as element with Name NullTagName.
    /// 
    /// Why not using .NET HashTable? 
    /// Because it is not able to contain key/value pairs with more than one entry for key, or to preserve order of insertion.
    /// </summary>
    public class KeyValueList : List<KeyValue>, IXmlSerializable {

        // NOTE: no changes allowed here without providing both backwards and forwards compatibility.
        private const string NullTagName = "NullItem";
        private const string StringTagName = "StringItem";
        private const string Int32TagName = "Int32Item";
        private const string DateTimeTagName = "DateTimeItem";
        private const string TimeSpanTagName = "TimeSpanItem";
        private const string ListTagName = "ListItem";
        private const string BinaryTagName = "BinaryItem";


        /// <summary>
        /// Lookup uses the first entry whose key matches. Later entries with the same key are not
        /// seen by the getter or the setter.
        /// </summary>
        public object this[string key] {
            get {
                foreach (KeyValue kv in  this) {
                    if (kv.Key==key) {
                        return kv.Value;
                    }
                }
                return null;
            }
            set {
                foreach (KeyValue kv in  this) {
                    if (kv.Key==key) {
                        if (value==null) {
                            // Setting an existing key to null removes that entry instead of
                            // storing a null value.
                            Remove(kv); // Remove item to prevent issues with code that doesn't handle null values
                        } else {
                            kv.Value = value;
                        }
                        return;
                    }
                }
                // Setting a missing key to null adds nothing. Adding a null entry needs Add(key,
                // null).
                if (value!=null) Add(key, value); // Do not set non existing item to null
            }
        }


        /// <summary>
        /// Initializes a new instance of the KeyValueList class.
        /// Adds an empty list. Suitable for serialization.
        /// </summary>
        public KeyValueList() {
        }
        /// <summary>
        /// Initializes a new instance of the KeyValueList class.
        /// Adds a copy of the elements of collection.
        /// </summary>
        /// <param name="collection">Source collection.</param>
        public KeyValueList(IEnumerable<KeyValue> collection) {
            // A null collection gives an empty list instead of throwing.
            if (collection!=null) AddRange(collection);
        }
        /// <summary>
        /// Initializes a new instance of the KeyValueList class.
        /// Adds capacity for "capacity" elements.
        /// Consider using this constructor if list will be filled with items, because this avoids memory 
        /// reallocations when size of list increases by steps of one on repeated Add() calls on growing lists.
        /// </summary>
        /// <param name="capacity">Initial capacity of the list, measured in the number of elements</param>        
        public KeyValueList(int capacity) : base(capacity) {
        }


        /// <summary>
        /// Appends even if the key already exists, so a list can hold duplicate keys. Unsupported
        /// value types throw ArgumentException.
        /// </summary>
        public void Add(string key, object value) {
            Add(new KeyValue(key, value));
        }

        /// <summary>
        /// Removes only the first entry with this key. It returns right after Remove, so the list
        /// is never changed while the loop is still iterating.
        /// </summary>
        public void Remove(string key) {
            foreach (KeyValue kv in this) {
                if (kv.Key==key) {
                    Remove(kv);
                    return;
                }
            }
        }




        /// <summary>
        /// Format the list of key value pairs in the def format using the current culture settings.
        /// Example:
        /// <code>
        /// myKeyValueList.Format("C:\{parameter1}\{parameter2}\myfilename.txt");
        /// </code>
        /// </summary>
        /// <param name="formatText">Text that contains keys to replace with values from the list in curly brackets.</param>
        /// <returns>The the formatted text.</returns>
        public string Format(string formatText) {
            return Format(CultureInfo.CurrentCulture, formatText);
        }
        /// <summary>
        /// Format the list of key value pairs in def format.
        /// A key can be followed by a format field, like "{key:000}" or "{key,5}".
        /// Example:
        /// <code>
        /// myKeyValueList.Format(CultureInfo.InvariantCulture, "C:\{parameter1}\{parameter2}\myfilename.txt");
        /// </code>
        /// </summary>
        /// <param name="provider">An IFormatProvider instance that supplies culture-specific formatting information.</param>
        /// <param name="formatText">Text that contains keys to replace with values from the list in curly brackets.</param>
        /// <returns>The the formatted text.</returns>
        public string Format(IFormatProvider provider, string formatText) {
            // Edits happen in place on a copy of the template, so the caller's string is never
            // changed.
            StringBuilder sb = new StringBuilder(formatText); // workaround for .NET 2.0, which doesn't have Replace(String, String, StringComparison).


            int pos = 0;

            while (pos < sb.Length) {
                // pos now points just past the character just read. For '{' it is the first key
                // character.
                char ch = sb[pos++];
                if (ch=='{') {
                    int n, length = 0;
                    int startPos = pos;

                    while (pos < sb.Length && sb[pos] != '}') {
                        length++;
                        pos++;
                    }
                    // A '{' with no closing '}' is left as it is. The inner loop has already moved
                    // pos to the end, so the outer loop stops.
                    if (pos < sb.Length && sb[pos] == '}') { // exit loop when '}' was find
                        string key = sb.ToString(startPos, length);

                        string formatField = null;

                        // Everything from the first ':' or ',' on is the format field. For
                        // example, "{n,5}" becomes key "n" and field ",5", formatted as "{0,5}".
                        if ( (n = key.IndexOfAny(FormatChars)) >= 0) {
                            formatField = key.Substring(n);
                            key = key.Substring(0, n);
                        }

                        // Removes the whole placeholder, braces included. For "a{x}b", startPos is
                        // 2 and length is 1, so 3 characters are removed from index 1.
                        sb.Remove(startPos - 1, length + 2);
                        // Scanning resumes after the inserted text, so braces inside a value are
                        // kept as they are.
                        pos = startPos - 1;
                        object newText = this[key];
                        int lengthBefore = sb.Length;
                        // An unknown key, or one with a null value, is replaced by nothing.
                        if (newText != null) {
                            if (formatField == null) {
                                sb.Insert(pos, string.Format(provider, "{0}", newText));
                            } else {
                                sb.Insert(pos, string.Format(provider, "{0" + formatField + "}", newText));
                            }

                        }
                        pos += sb.Length - lengthBefore;
                    }
                }
            } // while
            return sb.ToString();
        }
        private static readonly char[] FormatChars = new char[] { ':', ',' };





        public void Sort() {
            Sort((IComparer<string>)null);
        }
        public void Sort(IComparer<string> comparer) {
            // SortedDictionary groups entries per key, so duplicate keys keep all their entries in
            // original order. A null comparer uses the default string comparer. A null key
            // throws.
            var sortedDict = new SortedDictionary<string, List<KeyValue>>(comparer);
            foreach (var kv in this) {
                List<KeyValue> group;
                if (!sortedDict.TryGetValue(kv.Key, out group)) sortedDict[kv.Key] = group = new List<KeyValue>();
                group.Add(kv);
                // sort childlists
                KeyValueList kvl = kv.Value as KeyValueList;
                // Nested lists are sorted in place with the same comparer.
                if (kvl!=null) kvl.Sort(comparer);
            }

            // The list is cleared only after every entry has been read into the dictionary.
            Clear();
            foreach (var group in sortedDict.Values) AddRange(group);
        }



        public Hashtable ToHashtable() {
            var lht = new Hashtable(this.Count);
            foreach (var kv in this) {
                // Hashtable.Add throws on a duplicate or null key, so this fails on lists that
                // contain either.
                lht.Add(kv.Key, kv.Value);
            }
            return lht;
        }
        public SortedList ToSortedList() {
            var lsl = new SortedList(this.Count);
            foreach (var kv in this) {
                // SortedList.Add also throws on duplicate or null keys.
                lsl.Add(kv.Key, kv.Value);
            }
            return lsl;
        }


        /// <summary>
        /// Gets the value of this list item as type T.
        /// If the item value is not available, or it was not possible to convert the type, the default value is returned.
        /// </summary>
        /// <typeparam name="T">type of the value to return</typeparam>
        /// <param name="key">Name of the desired parameter.</param>
        /// <param name="defaultValue">Default value if parameter value is not available, or could not be converted.</param>
        /// <returns>The typed parameter value, or default if value was not available or conversion was not possible.</returns>
        public T GetValue<T>(string key, T defaultValue) {
            object value = this[key];
            if (value==null) return defaultValue;
            // value is not null:
            T typedValue;
            // A stored value of exactly type T, or one assignable to T, is returned without
            // conversion.
            if (value is T) {
                typedValue = (T)value;
                return typedValue;
            } else {
                try {
                    // Conversion uses the invariant culture, the same one the XML format uses.
                    // Other exceptions from ChangeType, such as OverflowException, are not caught
                    // and reach the caller.
                    typedValue = (T) Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                    return typedValue;
                }
                catch (FormatException) {
                    return defaultValue;
                }
                catch (InvalidCastException) {
                    return defaultValue;
                }
            }
        }
        public T GetValue<T>(string key) {
            return this.GetValue<T>(key, default(T));
        }


        public void SetValue<T>(string key, T value) {
            try {
                // The value is always stored as its invariant-culture string, not in its own type.
                // A null value removes the key through the indexer.
                this[key] = Convert.ChangeType(value, typeof(string), CultureInfo.InvariantCulture);
                return;
            }
            catch (FormatException) {
                // If the value cannot become a string, any existing entry for the key is removed.
                this[key] = null;
                return;
            }
            catch (InvalidCastException) {
                this[key] = null;
                return;
            }
        }



        #region compatibility
        /// <summary>
        /// Returns a KeyValue[] representaion of the KeyValueList. (same result as this.ToArray())
        /// </summary>
        /// <param name="keyValueList">The list that should be represented as array.</param>
        /// <returns>The array containing the KeyValue pairs.</returns>
        public static KeyValue[] ToArray(KeyValueList keyValueList) {
            // Returns null for a null list instead of throwing.
            return (keyValueList==null) ? null : keyValueList.ToArray();
        }
        /// <summary>
        /// Returns a representation of the list as a .NET Hashtable with KeyValue.Key -> KeyValue.Value as Key -> Value pair:
        /// </summary>
        /// <param name="keyValueArray">The array that should be returned as Hashtable</param>
        /// <returns>A .NET Hashtable representation of the list with string that correspond to the keys.</returns>
        public static Hashtable ToHashtable(KeyValue[] keyValueArray) {
            if (keyValueArray==null) return null;

            Hashtable ht = new Hashtable(keyValueArray.Length);

            foreach (KeyValue kv in keyValueArray) {
                // Throws on duplicate or null keys in the array.
                ht.Add(kv.Key, kv.Value);
            }
            return ht;
        }
        /// <summary>
        /// Returns a representation of the list as a .NET SortedList with strings that correspond to the keys:
        /// </summary>
        /// <param name="keyValueArray">The array that should be returned as SortedList</param>
        /// <returns>A .NET SortedList with the strings as specified in the Key/Value pairs: Key=Value</returns>
        public static SortedList ToSortedList(KeyValue[] keyValueArray) {
            if (keyValueArray==null) return null;

            SortedList sl = new SortedList(keyValueArray.Length);

            foreach (KeyValue kv in keyValueArray) {
                sl.Add(kv.Key, kv.Value);
            }
            return sl;
        }

        #endregion


        #region IXmlSerializable Members

        public XmlSchema GetSchema() {
            // IXmlSerializable expects null here; a schema is supplied by
            // XmlSchemaProviderAttribute instead.
            return null; // <-- must return null!
        }

        /// <summary>
        /// Reads the XML as defined with WriteXml(XmlWriter)
        /// Does not allow for null keys, values may be null.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader) {

            if (reader==null) throw new ArgumentNullException("reader");
			// is reached when item contains only "" string as value, like:
			//   <Task Name="Task1">
			//       <CommandLine />
            if (reader.IsEmptyElement) {
				// An empty element leaves the list as it is and does not advance the reader.
				return;
			}

            reader.ReadStartElement();
            reader.MoveToContent();
            String tagName, key;
            while (reader.NodeType != XmlNodeType.EndElement) {
                tagName = reader.Name;
                // The key is read before ReadStartElement, which moves the reader past the
                // attributes.
                key = reader.GetAttribute("key");
                reader.ReadStartElement();
                switch (tagName) {
                case NullTagName:
                    // Remove then Add is needed because the indexer cannot store a null value.
                    Remove(key);
                    Add(key, null);
                    break;
                case StringTagName:
                    // copy string
                    this[key] = reader.ReadString();
                    break;
                case Int32TagName:
                    // copy string
                    this[key] = Int32.Parse(reader.ReadString());
                    break;
                case DateTimeTagName:
                    // copy string
                    this[key] = DateTime.Parse(reader.ReadString(), DateTimeFormatInfo.InvariantInfo);
                    break;
                case TimeSpanTagName:
                    // copy string
                    this[key] = TimeSpan.FromSeconds( double.Parse(reader.ReadString(), NumberFormatInfo.InvariantInfo) );
                    break;
                case ListTagName:
                    // List in List
                    KeyValueList kvl = new KeyValueList();
                    // The nested list reads its own "Items" wrapper element, including that
                    // element's start and end tags.
                    kvl.ReadXml(reader);
                    this[key] = kvl;
                    break;
                case BinaryTagName:
                    // copy string
                    this[key] = Convert.FromBase64String( reader.ReadString() );
                    break;
                default:
                    // Any unknown element name stops the read. That is why the tag names must
                    // never change.
                    throw new XmlException("KeyValueList XML contains invalid elements.");
                }
                // Closes the item element opened before the switch.
                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer) {
            // if we write nothing here, the end tag of the surrounding element will be removed also.
            // (this leads to an error in deserialization because the end element is missing.)
            if (Count == 0) {
                // Writes empty text so the enclosing element gets a separate end tag, which
                // ReadXml needs.
                writer.WriteValue(""); // <-- prevents auto removal of line
                return;
            }
            foreach (KeyValue kv in this) {
                object obj = kv.Value;
                // A serialized KeyValueList looks like this:
                // <Data0>
                // <NullItem key="the null item" />
                // <StringItem key="StringItemEmpty"></StringItem>
                // <StringItem key="StringItem1">oe fieh eivoa</StringItem>
                // <Int32Item key="Int32Item1">1432</Int32Item>
                // <DateTimeItem key="DateTimeItem1">01/30/2008 00:00:00</DateTimeItem>
                // <TimeSpanItem key="TimeSpanItem1">43238.4182</TimeSpanItem>
                // <ListItem key="ListItem1"><Items><StringItem key="si1">string in list</StringItem><Int32Item key="int32Item">13523</Int32Item></Items></ListItem>
                // </Data0>

                // A KeyValueList can contain the follow items: null, string, int, DateTime, TimeSpan, KeyValueList, byte[].
                if (obj==null) {
                    writer.WriteStartElement(NullTagName);
                    writer.WriteAttributeString("key", kv.Key);
                    // Forces <NullItem ...></NullItem> so that every item has an end element for
                    // ReadEndElement in ReadXml.
                    writer.WriteValue(""); // <-- prevents removal of line (think about what is written in the other "if" blocks...)
                    writer.WriteFullEndElement();
                } else if (obj is String) {
                    // write string item:
                    String str = (string)obj;
                    writer.WriteStartElement(StringTagName);
                    writer.WriteAttributeString("key", kv.Key);
                    writer.WriteValue(str);
                    writer.WriteFullEndElement();
                } else if (obj is Int32) {
                    // write int32 item:
                    writer.WriteStartElement(Int32TagName);
                    writer.WriteAttributeString("key", kv.Key);
                    writer.WriteValue( (int)obj);
                    writer.WriteEndElement();
                } else if (obj is DateTime) {
                    // write DateTime item:
                    writer.WriteStartElement(DateTimeTagName);
                    writer.WriteAttributeString("key", kv.Key);
                    // Written with the invariant culture to match DateTime.Parse with
                    // InvariantInfo in ReadXml.
                    writer.WriteValue( ((DateTime)obj).ToString(DateTimeFormatInfo.InvariantInfo) );
                    writer.WriteEndElement();
                } else if (obj is TimeSpan) {
                    // write TimeSpan item:
                    writer.WriteStartElement(TimeSpanTagName);
                    writer.WriteAttributeString("key", kv.Key);
                    // TotalSeconds is a double, so precision finer than the double can hold may be
                    // lost on the round trip.
                    writer.WriteValue( ((TimeSpan)obj).TotalSeconds.ToString(NumberFormatInfo.InvariantInfo) );
                    writer.WriteEndElement();
                } else if (obj is KeyValue[]) {
                    // write ListItem which is a KeyValueList:
                    writer.WriteStartElement(ListTagName);
                    writer.WriteAttributeString("key", kv.Key);
                    {
                        // The "Items" wrapper is the element that the nested ReadXml consumes.
                        writer.WriteStartElement("Items");
                        // Note that the tags inside the node are not necessarily from the namespace of the node.
                        KeyValueList currentList = new KeyValueList((KeyValue[])obj);
                        currentList.WriteXml(writer);
                        writer.WriteFullEndElement(); // protected
                    }
                    writer.WriteEndElement();
                } else if (obj is KeyValueList) {
                    // write ListItem:
                    writer.WriteStartElement(ListTagName);
                    writer.WriteAttributeString("key", kv.Key);
                    {
                        writer.WriteStartElement("Items");
                        // Note that the tags inside the node are not necessarily from the namespace of the node.
                        KeyValueList currentList = (KeyValueList)obj;
                        currentList.WriteXml(writer);
                        // A full end tag keeps <Items></Items>, which the nested reader expects.
                        writer.WriteFullEndElement(); // protected
                    }
                    writer.WriteEndElement();
                } else if (obj is byte[]) {
                    // write BinaryItem:
                    byte[] data = (byte[])obj;
                    writer.WriteStartElement(BinaryTagName);
                    writer.WriteAttributeString("key", kv.Key);
                    writer.WriteValue(Convert.ToBase64String(data));
                    // Base64 keeps arbitrary bytes valid inside XML text. An empty array is
                    // written as empty text.
                    writer.WriteFullEndElement();
                } else {
                    throw new XmlException("Unsupported data type in WriteXml.");
                }
            } // end foreach
        }

        #endregion

        public override string ToString() {
            List<string> entries=new List<string>();
            foreach (var kv in this) {
                entries.Add(kv.ToString());
            }
            return string.Format("KeyValueList[{0}]", string.Join("; ", entries.ToArray()) );
        }
        public override int GetHashCode() {
            int result = this.Count;
            foreach (var kv in this) { // key/value pair
                // Shifting before each XOR makes the hash depend on the order of entries, not only
                // on their contents.
                result = result * 2;
                if (kv.Key != null) result ^= kv.Key.GetHashCode();
                result = result * 2;
                if (kv.Value != null) result ^= kv.Value.GetHashCode();
                // Note that neither if (value is string) { ((string)Value).GetHashCode(); but also
                // if (Value is byte[]) ((byte[])Value).GetHashCode(); will return the hashcode of the container!
            }
            return result;
        }
        public override bool Equals(object obj) {
            // List<KeyValue> has no Equals override (we need one)
            KeyValueList other = obj as KeyValueList;
            if (other == null) return base.Equals(obj);
            // Lists with different counts are never equal. Values are compared by key, not by
            // position.
            if (this.Count != other.Count) return false;

            foreach (KeyValue kv in this) {
                // Only the first entry for each key in the other list is looked up, so the result
                // with duplicate keys depends on their order.
                object otherValue = other[kv.Key];
                if (kv.Value==null) {
                    if (otherValue==null) {
                        continue; // OK
                    } else {
                        return false;
                    }
                }
                byte[] a = kv.Value as byte[];
                if (a!=null) {
                    byte[] b = otherValue as byte[];
                    // Byte arrays are compared by content and length, not by reference.
                    if (b==null || a.Length!=b.Length) {
                        return false; // values differ
                    }
                    for (int i=0; i<a.Length;i++) {
                        if (a[i]!=b[i]) return false;
                    }
                } else if (!kv.Value.Equals(otherValue)) {
                    return false; // values differ
                }
            }
            return true;
        }



    } // end KeyValueList

} // end namespace
