/*
 * Holds one configuration object: audit data (creation and change times and users), a sequence
 * number, type, access level, id, a slash-separated name, a status, and an ordered list of
 * key/value properties. An instance starts empty, takes explicit values, copies same-named public
 * fields from another object by reflection, or parses a fixed-width string. Properties are read
 * and written through the string indexer, which reports each write to a lazily created
 * ObjectHistory. Get and Set add category prefixes on top of the indexer, and Status and Data have
 * separate int and IList forms for XML and SOAP serialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using SoldeNex.Net.Core;

namespace SoldeNex.Net.SRS {
  /// <summary>
  /// Configuration Object
  /// </summary>
  [System.Xml.Serialization.SoapType("ConfigObject", "http://api.example/wsdl/srs")]
  [Serializable]
  public class ConfigObject {
    #region Constructors

    public ConfigObject() { }

    /// <summary>
    /// Objects built from a name and type alone start with status Enabled.
    /// </summary>
    public ConfigObject(string name, ObjectType type) : this(name, type, ObjectStatus.Enabled) { }

    public ConfigObject(string name, ObjectType type, ObjectStatus status) {
      this.name = name;
      this.type = type;
      this.status = status;
    }

    /// <summary>
    /// Constructs a initialized config object from any config object via reflection.
    /// </summary>
    /// <param name="o">a config object</param>
    public ConfigObject(object o) {
      // A null source leaves every field at its default, with data still an empty list from its
      // initializer.
      if (o == null) return;
      Type type = o.GetType();
      // Each field is looked up by name on the source's runtime type, so a missing field makes
      // GetValue fail on a null FieldInfo, and a differently typed field fails the cast.
      created = (DateTime)type.GetField("Created").GetValue(o);
      createdBy = (string)type.GetField("CreatedBy").GetValue(o);
      modified = (DateTime)type.GetField("Modified").GetValue(o);
      modifiedBy = (string)type.GetField("ModifiedBy").GetValue(o);
      seqNumber = (int)type.GetField("SequenceNumber").GetValue(o);
      this.type = (ObjectType)type.GetField("Type").GetValue(o);
      access = (AccessLevel)type.GetField("Access").GetValue(o);
      id = (int)type.GetField("ID").GetValue(o);
      name = (string)type.GetField("Name").GetValue(o);
      // The value is unboxed as int before the cast to ObjectStatus.
      status = (ObjectStatus)((int)type.GetField("Status").GetValue(o));
      object[] properties = (object[])type.GetField("Data").GetValue(o);
      if (properties == null) {
        data = new List<Property>();
        return;
      }
      data = new List<Property>(properties.Length);
      if (properties.Length > 0) {
        // Key and Value are looked up on the first element's type and reused for every element, so
        // all elements must share that type.
        Type pt = properties[0].GetType();
        FieldInfo keyField = pt.GetField("Key");
        FieldInfo valueField = pt.GetField("Value");
        for (int i = 0; i < properties.Length; i++) {
          data.Add(new Property((string)keyField.GetValue(properties[i]), (string)valueField.GetValue(properties[i])));
        }
      }
    }

    /// <summary>
    /// Constructs a initialized config object from string deserialization by ToString.
    /// </summary>
    /// <param name="objectData">string serialization by ToString from a config object</param>
    internal ConfigObject(string objectData) {
      if (objectData == null) return;
      int pos = 0, len;
      // Layout: 19-digit ticks, 3-digit length plus creator, 19-digit ticks, 3-digit length plus
      // modifier, 9-digit sequence, 1-digit type, 1-digit access, 9-digit id, 3-digit length plus
      // name, 3-digit status, 6-digit property count, then each property as 3-digit key length,
      // key, 9-digit value length, value. For example, the name "a/b" is read from "003a/b",
      // moving pos by 6.
      created = new DateTime(long.Parse(objectData.Substring(pos, 19))); pos += 19;
      len = int.Parse(objectData.Substring(pos, 3)); pos += 3;
      createdBy = objectData.Substring(pos, len); pos += len;
      modified = new DateTime(long.Parse(objectData.Substring(pos, 19))); pos += 19;
      len = int.Parse(objectData.Substring(pos, 3)); pos += 3;
      // A zero length leaves modifiedBy null, while a zero-length creator becomes an empty string.
      if (len > 0) { modifiedBy = objectData.Substring(pos, len); pos += len; }
      seqNumber = int.Parse(objectData.Substring(pos, 9)); pos += 9;
      type = (ObjectType)int.Parse(objectData.Substring(pos++, 1));
      access = (AccessLevel)int.Parse(objectData.Substring(pos++, 1));
      id = int.Parse(objectData.Substring(pos, 9)); pos += 9;
      len = int.Parse(objectData.Substring(pos, 3)); pos += 3;
      name = objectData.Substring(pos, len); pos += len;
      status = (ObjectStatus)int.Parse(objectData.Substring(pos, 3)); pos += 3;
      int datnum = int.Parse(objectData.Substring(pos, 6)); pos += 6;
      // Capacity is at least 16 even when the count is smaller.
      data = new List<Property>(Math.Max(16, datnum));
      string k, v;
      for (int i = 0; i < datnum; i++) {
        len = int.Parse(objectData.Substring(pos, 3)); pos += 3;
        k = objectData.Substring(pos, len); pos += len;
        len = int.Parse(objectData.Substring(pos, 9)); pos += 9;
        v = objectData.Substring(pos, len); pos += len;
        data.Add(new Property(k, v));
      }
    }

    #endregion

    #region Fields

    private DateTime created;
    private string createdBy;
    private DateTime modified;
    private string modifiedBy;
    private int seqNumber;
    private ObjectType type;
    private AccessLevel access;
    private int id;
    private string name;
    private ObjectStatus status;
    /// <summary>
    /// The initializer gives every constructor path a non-null list, including the null-input
    /// paths.
    /// </summary>
    private List<Property> data = new List<Property>();

    #endregion

    #region Properties

    public DateTime Created {
      get { return created; }
      set { created = value; }
    }

    public string CreatedBy {
      get { return createdBy; }
      set { createdBy = value; }
    }

    public DateTime Modified {
      get { return modified; }
      set { modified = value; }
    }

    public string ModifiedBy {
      get { return modifiedBy; }
      set { modifiedBy = value; }
    }

    public int SequenceNumber {
      get { return seqNumber; }
      set { seqNumber = value; }
    }

    public ObjectType Type {
      get { return type; }
      set { type = value; }
    }

    public AccessLevel Access {
      get { return access; }
      set { access = value; }
    }

    public int ID {
      get { return id; }
      set { id = value; }
    }

    public string Name {
      get { return name; }
      set { name = value; }
    }

    [System.Xml.Serialization.XmlIgnore]
    [System.Xml.Serialization.SoapIgnore]
    public ObjectStatus Status {
      get { return status; }
      set { status = value; }
    }

    /// <summary>
    /// Serializers write status as an int under the element name "Status", because the enum-typed
    /// Status property is ignored.
    /// </summary>
    [System.Xml.Serialization.XmlElement("Status")]
    [System.Xml.Serialization.SoapElement("Status")]
    public int XmlStatus {
      get { return (int)status; }
      set { status = (ObjectStatus)value; }
    }

    [System.Xml.Serialization.SoapIgnore]
    public List<Property> Data {
      get { return data; }
    }

    [System.Xml.Serialization.SoapElement("Data")]
    [System.Xml.Serialization.XmlIgnore]
    public IList XmlData {
      // Needed for correct SOAP serialization of ArrayLists in Arrays
      get { return data; }
    }

    public string ShortName {
      get {
        // For "a/b/c" this gives "c". For "/c" pos is 0, so the whole "/c" is returned. A name
        // without a slash is returned as is, and a null name throws.
        int pos = name.LastIndexOf('/');
        return pos > 0 ? name.Substring(pos + 1) : name;
      }
    }

    public string Path {
      get {
        // For "a/b/c" this gives "a/b". A name without a slash, or with only a leading one, gives
        // "".
        int pos = name.LastIndexOf('/');
        return pos > 0 ? name.Substring(0, pos) : "";
      }
    }

    #endregion

    #region History

    /// <summary>
    /// Stays false until History has been created, for example by a write through the indexer.
    /// </summary>
    public bool Changed {
      get { return history != null && history.Changed; }
    }

    public ObjectHistory History {
      get {
        // Built once from the current value of the "history" property. Later writes to that key do
        // not rebuild it.
        if (history == null) history = new ObjectHistory(this["history"]);
        return history;
      }
    }

    private ObjectHistory history;

    #endregion

    #region Properties getter/setter

    /// <summary>
    /// Linear search: the first property with a matching key wins, and a missing key gives null.
    /// </summary>
    public string this[string key] {
      get {
        foreach (Property p in data) {
          if (p.Key == key) return p.Value;
        }
        return null;
      }
      // An existing key is reported as changed even when the value is unchanged, then removed if
      // value is null or updated in place otherwise. A null value for a new key is dropped with no
      // history entry.
      set {
        for (int i = 0; i < data.Count; i++) {
          if (data[i].Key == key) {
            History.PropertyChanged(key, data[i].Value, value);
            if (value == null) data.RemoveAt(i);
            else data[i].Value = value;
            return;
          }
        }
        if (value != null) {
          History.PropertyAdded(key, value);
          data.Add(new Property(key, value));
        }
      }
    }

    #endregion

    #region Property methods

    public bool Is(ObjectType objectType) {
      return (type == objectType);
    }

    public bool Is(AccessLevel accessLevel) {
      // Access levels compare by their underlying order: true when the object's level is at least
      // the one requested.
      return (access >= accessLevel);
    }

    public bool Is(ObjectStatus objectStatus) {
      return (status == objectStatus);
    }

    public string Get(string category, string key) {
      // An empty or "Misc" category means the bare key. Any other category gives "category/key",
      // for example "Net/Port".
      if (string.IsNullOrEmpty(category) || category == "Misc") return this[key];
      return this[category + '/' + key];
    }

    public void Set(string category, string key, string value) {
      if (string.IsNullOrEmpty(category) || category == "Misc") this[key] = value;
      else this[category + '/' + key] = value;
    }

    /// <summary>
    /// The array is new, but it holds the same Property instances as data.
    /// </summary>
    public Property[] GetProperties() {
      return data.ToArray();
    }

    #endregion

    #region Data conversion

    public SortedList ToSortedList() {
      SortedList result = new SortedList(data.Count);
      // SortedList.Add throws on a repeated key, which the string and reflection constructors can
      // put into data.
      foreach (Property p in data) result.Add(p.Key, p.Value);
      return result;
    }

    public void CopyFromSortedList(SortedList dataToAdd) {
      if (dataToAdd != null) {
        for (int i = 0; i < dataToAdd.Count; i++) {
          // Entries with non-string keys are skipped. A non-string value becomes null, which
          // removes that key through the indexer.
          string k = dataToAdd.GetKey(i) as string;
          string v = dataToAdd.GetByIndex(i) as string;
          if (k != null) this[k] = v;
        }
      }
    }

    #endregion
  }
}
