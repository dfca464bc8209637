/*
 * Supports a license server by reading license and server-group records from a configuration
 * repository and by tracking how many features are in use. Each record exposes a canonical text
 * and a Base64 signature, and SignatureValidator checks that pair with an RSA public key.
 * InformationExtractor builds the canonical text from the record's short name and its non-empty
 * properties, sorted by key, leaving out the signature itself. ProductUsageStore tracks feature
 * counts per product key ("Name:Version") and, within each product, per host, so Retain and
 * Release need host-bound feature sets. SubtractFeaturesFromPool sums one product's usage over all
 * its hosts and removes that sum from a pool.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using SoldeNex.Net.Core;
using SoldeNex.Net.SRS;
using SoldeNex.Server;
using System.Collections;

namespace SoldeNex.LicenseServer.Support
{
    /// <summary>
    /// Builds the dictionary key ProductUsageStore uses for a product by joining name and version
    /// with a colon; name "Editor" and version "2.1" give "Editor:2.1", so two product objects with
    /// equal name and version share one usage entry whatever their concrete type or host.
    /// </summary>
    public static class ProductKeyGenerator
    {
        public static string Create(IProduct product)
        {
            return product.Name + ":" + product.Version;
        }
    }

    public abstract class SignedObject : RepositoryObject, ISigned
    {
        /// <summary>
        /// Shared by every record; the extractor keeps no per-call state, so one instance can serve
        /// all of them.
        /// </summary>
        private static readonly InformationExtractor informationExtractor = new InformationExtractor();

        public string Information
        {
            // Rebuilt from the current configuration data on every read, so a changed property is
            // seen by the next validation.
            get { return informationExtractor.ExtractFrom(ConfigObject); }
        }

        public string Signature
        {
            // Stored in the same record as the signed data, which is why InformationExtractor
            // leaves this key out of the signed text.
            get { return Get(@"Security/Signature"); }
        }
        
        protected SignedObject(ConfigObject configObject) : base(configObject)
        {
        }
    }

    /// <summary>
    /// Reads license terms from a repository record on each access; no property value is cached
    /// here.
    /// </summary>
    public class LicenseObject : SignedObject, ILicense
    {
        private readonly ProductProperties product;

        public string Name
        {
            get { return ObjectName; }
        }

        public string AssignedGroup
        {
            get { return Get(@"Server/AssignedGroup"); }
        }

        public IProduct Product
        {
            get { return product; }
        }

        public IEnumerable<string> Features
        {
            get
            {
                // Features are stored as one tab-separated string; a missing or empty value yields
                // an empty array rather than an array holding one empty string.
                string features = Get<string>(@"Product/Features", "");
                return string.IsNullOrEmpty(features) 
                    ? new string[] {}
                    : features.Split(new[] {'\t'});
            }
        }

        public bool IsUnlimited
        {
            // The stored seat text "0" marks an unlimited license; a missing value reads as an
            // empty string and so counts as limited.
            get { return Get<string>(@"License/Seats", "") == "0"; }
        }

        public int Seats
        {
            get
            {
                // Unlimited licenses report this fixed large count instead of the stored value, so
                // code that only compares seat counts treats them as effectively unbounded.
                var seats = 100000000;
                if (!IsUnlimited)
                {
                    // Limited licenses return the stored number, or 0 when the property is absent.
                    seats = Get(@"License/Seats", 0);
                }
                return seats;
            }
        }

        public DateTime ExpirationDate
        {
            // A missing expiration value reads as DateTime.MinValue.
            get { return Get(@"License/ExpirationDate", DateTime.MinValue); }
        }

        public string ThirdPartyType
        {
            get { return Get(@"Third Party License/Type"); }
        }

        public int ThirdPartySeats
        {
            get { return Get(@"Third Party License/Seats", 0); }
        }

        public LicenseObject(ConfigObject configObject) : base(configObject)
        {
            product = new ProductProperties(this);
        }

        public override string ToString()
        {
            // Unlimited licenses print as "Unlimited" rather than the large internal seat count.
            var seatsStr = IsUnlimited 
                ? "Unlimited" 
                : Seats.ToString(CultureInfo.InvariantCulture);
            
            // Invariant culture with the "d" format gives the MM/dd/yyyy short date regardless of
            // the server's locale.
            return string.Format(CultureInfo.InvariantCulture, 
                "AssignedGroup='{0}', ProductName='{1}', ProductVersion='{2}', Seats={3}, ExpirationDate={4:d}", 
                AssignedGroup, Product.Name, Product.Version, seatsStr, ExpirationDate);
        }

        /// <summary>
        /// IProduct view over the owning record; each property read goes back to the owner, so it
        /// reflects the record's current values.
        /// </summary>
        private class ProductProperties : IProduct
        {
            private readonly IRepositoryObject owner;

            public string Name
            {
                get { return owner.Get("Product/Name"); }
            }

            public string Version
            {
                get { return owner.Get("Product/Version"); }
            }

            public ProductProperties(IRepositoryObject owner)
            {
                this.owner = owner;
            }
        }
    }

    /// <summary>
    /// Keeps feature usage in memory, keyed first by product key and then by host inside each
    /// ProductUsageCollection.
    /// </summary>
    public class ProductUsageStore : IUsageStore
    {
        private readonly IDictionary<string, IProductUsageCollection> usages =
            new Dictionary<string, IProductUsageCollection>();

        /// <summary>
        /// Sums usage over every host of the product through JoinAll and removes those counts from
        /// the pool; nothing happens if the product has no recorded usage. Unlike the updating
        /// methods, the product here need not be host-bound.
        /// </summary>
        public void SubtractFeaturesFromPool(IProductUsage pool, IProduct product)
        {
            var productKey = ProductKeyGenerator.Create(product);
            IProductUsageCollection collection;
            if (usages.TryGetValue(productKey, out collection))
            {
                foreach (var feature in collection.JoinAll().Features)
                {
                    // With a ProductUsage pool, a feature whose count would drop to zero or below
                    // is removed, so a pool holding 2 of a feature used 5 times loses it instead
                    // of going negative.
                    pool.RemoveFeature(feature.Key, (int)feature.Value);
                }
            }
        }

        /// <summary>
        /// Counts one use of each listed feature for the feature set's host; a feature named twice
        /// in the list is counted twice.
        /// </summary>
        public void Retain(IFeatureSet featureSet)
        {
            UpdateUsageForProduct(featureSet, usage =>
                {
                    foreach (var feature in featureSet.Features)
                    {
                        usage.AddFeature(feature);
                    }
                });
        }

        /// <summary>
        /// Reverses Retain one use per listed feature; releasing a feature that was never retained
        /// leaves no entry rather than a negative count.
        /// </summary>
        public void Release(IFeatureSet featureSet)
        {
            UpdateUsageForProduct(featureSet, usage =>
                {
                    foreach (var feature in featureSet.Features)
                    {
                        usage.RemoveFeature(feature);
                    }
                });
        }

        /// <summary>
        /// Adds each FeatureUsage's count for the product's host; the product must implement
        /// IHostBound or ServerException is thrown.
        /// </summary>
        public void RetainMultiple(IProduct product, IEnumerable<FeatureUsage> features)
        {
            UpdateUsageForProduct(product, usage =>
                {
                    foreach (var featureUsage in features)
                    {
                        usage.AddFeature(featureUsage.Name, featureUsage.Count);
                    }
                });
        }

        /// <summary>
        /// A count larger than the amount held removes the feature; a negative count throws
        /// ArgumentOutOfRangeException from ProductUsage.
        /// </summary>
        public void ReleaseMultiple(IProduct product, IEnumerable<FeatureUsage> features)
        {
            UpdateUsageForProduct(product, usage =>
                {
                    foreach (var featureUsage in features)
                    {
                        usage.RemoveFeature(featureUsage.Name, featureUsage.Count);
                    }
                });
        }

        /// <summary>
        /// Empties only the usage for this product's host; other hosts of the same product keep
        /// their counts.
        /// </summary>
        public void Clear(IProduct product)
        {
            UpdateUsageForProduct(product, usage => usage.ClearFeatures());
        }

        /// <summary>
        /// Enumerates the live dictionary values, so adding a product while iterating makes the
        /// enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerator<IProductUsageCollection> GetEnumerator()
        {
            return usages.Values.GetEnumerator();
        }

        /// <summary>
        /// Common path for every mutating method: find or create the product's collection, then the
        /// per-host usage inside it, then apply the change.
        /// </summary>
        private void UpdateUsageForProduct(IProduct product, Action<IProductUsage> action)
        {
            var productKey = ProductKeyGenerator.Create(product);
            
            IProductUsageCollection productCollection;
            if (!usages.TryGetValue(productKey, out productCollection))
            {
                // The first product object seen for a key becomes the collection's product, whose
                // name and version stamp every usage it creates.
                productCollection = new ProductUsageCollection(product);
                // The collection is stored before the host is checked, so a product without
                // IHostBound still leaves an empty collection under its key when the exception is
                // thrown.
                usages.Add(productKey, productCollection);
            }

            var productHost = ExtractHost(product);
            // Usages are matched by exact host string, and a null host is a key of its own.
            var productUsage = productCollection.GetOrCreate(productHost);
            action(productUsage);
        }

        /// <summary>
        /// Only IHostBound products can be attributed to a host; anything else ends the update with
        /// ServerException.
        /// </summary>
        private static string ExtractHost(IProduct product)
        {
            var hostBound = product as IHostBound;
            if (hostBound == null)
            {
                throw new ServerException("Host cannot be identified");
            }
            return hostBound.Host;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Wraps a ProductUsage so that every mutation and query takes the same lock.
    /// </summary>
    public class SyncProductUsage : IProductUsage
    {
        public string Name { get; private set; }

        public string Version { get; private set; }

        public KeyValueList Features
        {
            get { return usage.Features; }
        }

        private readonly object syncRoot = new object();
        /// <summary>
        /// Created without a product, so the inner usage has no name, version or host; this wrapper
        /// supplies name and version itself.
        /// </summary>
        private readonly IProductUsage usage = new ProductUsage();

        public SyncProductUsage(IProduct product)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }
            Name = product.Name;
            Version = product.Version;
        }
        
        /// <summary>
        /// Delegates with a count of 1; the lock is taken once, in the two-argument overload.
        /// </summary>
        public void AddFeature(string feature)
        {
            AddFeature(feature, 1);
        }

        public void AddFeature(string feature, int count)
        {
            lock (syncRoot)
                usage.AddFeature(feature, count);
        }

        public bool HasFeature(string feature)
        {
            lock (syncRoot)
                return usage.HasFeature(feature);
        }

        public void RemoveFeature(string feature)
        {
            RemoveFeature(feature, 1);
        }

        public void RemoveFeature(string feature, int count)

        {
            lock (syncRoot)
                usage.RemoveFeature(feature, count);
        }

        public void ClearFeatures()
        {
            lock (syncRoot)
                usage.ClearFeatures();
        }

        /// <summary>
        /// Copies the entries under the lock and returns an enumerator over the copy, so callers
        /// iterate outside the lock without seeing or blocking later changes.
        /// </summary>
        public IEnumerator<FeatureUsage> GetEnumerator()
        {
            lock (syncRoot)
            {
                var copy = new List<FeatureUsage>(usage);
                return copy.GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Name and count pair; ToString renders "Export (3)" for name "Export" and count 3.
    /// </summary>
    [Serializable]
    public struct FeatureUsage
    {
        private readonly string name;
        private readonly int count;

        public string Name
        {
            get { return name; }
        }

        public int Count
        {
            get { return count; }
        }

        public FeatureUsage(string name, int count)
        {
            this.name = name;
            this.count = count;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", name, count);
        }
    }

    /// <summary>
    /// Stores the feature sequence as given, without copying it, so a lazily built sequence is
    /// evaluated again each time Features is enumerated.
    /// </summary>
    public class FeatureSet : IFeatureSet
    {
        public string Name { get; private set; }

        public string Version { get; private set; }

        public IEnumerable<string> Features { get; private set; }

        public FeatureSet(IProduct product, IEnumerable<string> features)
        {
            Name = product.Name;
            Version = product.Version;
            Features = features;
        }

        public FeatureSet(string productName, string version, IEnumerable<string> features)
        {
            Name = productName;
            Version = version;
            Features = features;
        }
    }

    /// <summary>
    /// Adds a settable Host so feature sets pass ProductUsageStore's host check; Host stays null
    /// until assigned.
    /// </summary>
    public class HostBoundFeatureSet : FeatureSet, IHostBound
    {
        public string Host { get; set; }

        public HostBoundFeatureSet(IProduct product, IEnumerable<string> features)
            : base(product, features)
        {}

        public HostBoundFeatureSet(string productName, string version, IEnumerable<string> features)
            : base(productName, version, features)
        {}
    }

    /// <summary>
    /// Per-product list of per-host usages; the product given here is reused for every usage it
    /// creates.
    /// </summary>
    public class ProductUsageCollection : List<IProductUsage>, IProductUsageCollection
    {
        private readonly IProduct product;

        public ProductUsageCollection(IProduct product)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }
            this.product = product;
        }

        /// <summary>
        /// Builds a fresh total without changing the stored usages; host A with X=2 and host B with
        /// X=3 give X=5. An empty collection yields a usage with no features.
        /// </summary>
        public IProductUsage JoinAll()
        {
            var joinedUsage = new ProductUsage(product);

            foreach (var productUsage in this)
            {
                foreach (var feature in productUsage.Features)
                {
                    joinedUsage.AddFeature(feature.Key, (int)feature.Value);
                }
            }

            return joinedUsage;
        }

        /// <summary>
        /// Linear search by host where the first match wins; a miss appends a new empty usage, so
        /// repeated calls for one host return the same object.
        /// </summary>
        public IProductUsage GetOrCreate(string host)
        {
            // Each element is cast to ProductUsage to reach Host; the usages this method adds are
            // all of that class.
            foreach (ProductUsage productUsage in this)
            {
                if (productUsage.Host == host)
                {
                    return productUsage;
                }
            }

            // Host is set after the constructor runs, replacing any host the product itself
            // carries.
            var newUsage = new ProductUsage(product)
            {
                Host = host
            };
            Add(newUsage);
            return newUsage;
        }
    }

    /// <summary>
    /// Keeps counts per feature name in a KeyValueList; RemoveFeature deletes an entry once its
    /// count drops to zero or below, while AddFeature with count 0 can still create an entry
    /// holding 0, which HasFeature reports as absent.
    /// </summary>
    public class ProductUsage : IProductUsage, IHostBound
    {
        private KeyValueList features = new KeyValueList();

        public string Host { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public KeyValueList Features
        {
            get { return features; }
            set { features = value; }
        }

        public ProductUsage()
        {
        }

        /// <summary>
        /// Copies name and version and, for host-bound products, the host as well.
        /// </summary>
        public ProductUsage(IProduct product)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }
            Name = product.Name;
            Version = product.Version;
            
            var hostBound = product as IHostBound;
            if (hostBound != null)
            {
                Host = hostBound.Host;
            }
        }
        
        public void AddFeature(string feature)
        {
            AddFeature(feature, 1);
        }

        public void AddFeature(string feature, int count)
        {
            ThrowIfCountIsBelowZero(count);

            // A missing feature starts from 0: adding 2 to an absent feature stores 2, and adding
            // 3 more stores 5.
            features[feature] = features.GetValue(feature, 0) + count;
        }

        public bool HasFeature(string feature)
        {
            return features.GetValue(feature, 0) > 0;
        }

        public void RemoveFeature(string feature)
        {
            RemoveFeature(feature, 1);
        }

        public void RemoveFeature(string feature, int count)
        {
            ThrowIfCountIsBelowZero(count);

            // With 3 held, removing 1 leaves 2; removing 5 gives -2, so the entry is deleted
            // instead of being stored as a negative count.
            var newCount = features.GetValue(feature, 0) - count;
            if (newCount > 0)
            {
                features[feature] = newCount;
            }
            else
            {
                features.Remove(feature);
            }
        }

        public void ClearFeatures()
        {
            features.Clear();
        }

        /// <summary>
        /// Lazy iterator over the live list; each entry becomes a FeatureUsage with its value cast
        /// to int.
        /// </summary>
        public IEnumerator<FeatureUsage> GetEnumerator()
        {
            foreach (var feature in features)
            {
                yield return new FeatureUsage(feature.Key, (int)feature.Value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Zero passes the check: adding 0 may create an entry holding 0, and removing 0 from such
        /// an entry deletes it.
        /// </summary>
        private static void ThrowIfCountIsBelowZero(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", "Count must be positive or zero");
            }
        }
    }

    /// <summary>
    /// Checks ISigned records against an RSA public key supplied as a byte array.
    /// </summary>
    public class SignatureValidator : ISignatureValidator
    {
        private readonly byte[] publicKey;

        public SignatureValidator(byte[] publicKey)
        {
            if (publicKey == null)
            {
                throw new ArgumentNullException("publicKey");
            }

            // The first 12 bytes of the supplied key are dropped once here, and only the rest is
            // imported on each validation.
            this.publicKey = TrimHeader(publicKey);
        }

        public bool Validate(ISigned signedObject)
        {
            if (signedObject == null)
            {
                throw new ArgumentNullException("signedObject");
            }
            
            var signature = signedObject.Signature;
            var information = signedObject.Information;
            
            // A missing or empty signature or information text fails validation instead of
            // throwing.
            if (!string.IsNullOrEmpty(signature) && !string.IsNullOrEmpty(information))
            {
                var textEncoding = Encoding.UTF8;
                // Information is hashed exactly as InformationExtractor produced it, CRLF line
                // endings included, so any change to a signed property changes these bytes.
                var binaryInformation = textEncoding.GetBytes(signedObject.Information);
                // A signature that is not valid Base64 throws FormatException rather than
                // returning false.
                var binarySignature = Convert.FromBase64String(signedObject.Signature);

                // A new provider is created for each call and loaded with the stored key blob.
                var csp = new RSACryptoServiceProvider();
                csp.ImportCspBlob(publicKey);

                // Hashes the information bytes with SHA-1 and checks the signature against that
                // hash using the imported public key.
                return csp.VerifyData(binaryInformation,
                    SHA1.Create(), binarySignature);
            }

            return false;
        }

        /// <summary>
        /// Returns a copy of everything after the first 12 bytes of the key.
        /// </summary>
        private static byte[] TrimHeader(byte[] key)
        {
            var publicKeyBody = new byte[key.Length - 12];
            Array.Copy(key, 12, publicKeyBody, 0, publicKeyBody.Length);
            return publicKeyBody;
        }
    }

    /// <summary>
    /// Parses one server entry of the form identifier|host name|description.
    /// </summary>
    public class ServerInformation : IServerInformation
    {
        private const char ValueSeparator = '|';

        public HostIdentifier Identifier { get; private set; }

        public string HostName { get; private set; }

        public string Description { get; private set; }

        public bool IsValid
        {
            // Description may be empty; only the identifier and the host name are required.
            get { return !ReferenceEquals(Identifier, null) && !string.IsNullOrEmpty(HostName); }
        }

        public ServerInformation(string item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // "id|srv1|Main" fills all three values and any fields after the third are ignored;
            // fewer than three fields leave all values null, which IsValid reports as invalid.
            var items = item.Split(ValueSeparator);
            if (items.Length >= 3)
            {
                Identifier = new HostIdentifier(items[0]);
                HostName = items[1];
                Description = items[2];
            }
        }
    }

    /// <summary>
    /// Server-group record from the repository; the group name is the record's short name.
    /// </summary>
    public class ServerGroupObject : SignedObject, IServerGroup
    {
        public string GroupName
        {
            get { return ConfigObject.ShortName; }
        }

        public string CustomerName
        {
            get { return Get(@"Customer/Name"); }
        }

        public string CustomerAddress
        {
            // The address is stored with tabs in place of line breaks and is returned with CRLF.
            get { return Get(@"Customer/Address").Replace("\t", "\r\n"); }
        }

        public string CustomerContact
        {
            get { return Get(@"Customer/Contact").Replace("\t", "\r\n"); }
        }

        public ICollection<IServerInformation> ServerList
        {
            // Parsed again on every read, so each caller gets a new list.
            get { return BuildServerList(); }
        }

        public ServerGroupObject(ConfigObject configObject) : base(configObject)
        {
        }

        private ICollection<IServerInformation> BuildServerList()
        {
            var innerServerList = new List<IServerInformation>();

            // The server list is one tab-separated string; the element at index 0 is not read, so
            // "x\tid|srv1|Main" yields a single server.
            var innerServerValues = Get<string>(@"Server/List", "")
                .Split(new[] { '\t' });
            
            for (int i = 1; i < innerServerValues.Length; i++)
            {
                var serverInformation = new ServerInformation(innerServerValues[i]);
                // Entries without an identifier or host name are dropped without any error.
                if (serverInformation.IsValid)
                {
                    innerServerList.Add(serverInformation);
                }
            }

            return innerServerList;
        }
    }

    /// <summary>
    /// Casts each item lazily during enumeration; an item of the wrong type throws
    /// InvalidCastException only when it is reached.
    /// </summary>
    public class CastedEnumerable<T> : IEnumerable<T>
    {
        private readonly IEnumerable enumerable;

        public CastedEnumerable(IEnumerable enumerable)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException("enumerable");
            }
            this.enumerable = enumerable;
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (T item in enumerable)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class InformationExtractor
    {
        /// <summary>
        /// Compared with whole property keys, case-sensitively.
        /// </summary>
        private static readonly string[] KeysToIgnore =
            new[] { "description", "history", "Security/Signature" };

        public string ExtractFrom(ConfigObject configObject)
        {
            if (configObject == null)
            {
                throw new ArgumentNullException("configObject");
            }

            var stringBuilder = new StringBuilder();
            
            // The first line is the short name, so identical properties under another name produce
            // different text.
            stringBuilder.AppendFormat("{0}\r\n", configObject.ShortName);

            foreach (var property in GetSortedProperties(configObject.Data))
            {
                if (Array.IndexOf(KeysToIgnore, property.Key) >= 0)
                {
                    continue;
                }
                
                // Empty values are left out, so a property holding an empty string and an absent
                // property give the same signed text.
                if (!string.IsNullOrEmpty(property.Value))
                {
                    stringBuilder.AppendFormat("{0}={1}\r\n", property.Key, property.Value);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Sorting by key with the default string comparer gives an order independent of storage
        /// order; when a key appears twice, the later property replaces the earlier one.
        /// </summary>
        private static IEnumerable<Property> GetSortedProperties(List<Property> properties)
        {
            var dictionary = new SortedDictionary<string, Property>();
            properties.ForEach(property => dictionary[property.Key] = property);
            return dictionary.Values;
        }
    }

    public static class EnumerableExtensions
    {
        /// <summary>
        /// Wraps the sequence without copying it; each item is cast as the result is enumerated.
        /// </summary>
        public static IEnumerable<T> Cast<T>(IEnumerable enumerable)
        {
            return new CastedEnumerable<T>(enumerable);
        }

        /// <summary>
        /// Uses the collection's own Contains when there is one, which may apply that collection's
        /// comparer; otherwise scans linearly with the default equality comparer.
        /// </summary>
        public static bool Contains<T>(IEnumerable<T> enumerable, T item)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException("enumerable");
            }

            var collection = enumerable as ICollection<T>;
            if (collection != null)
            {
                return collection.Contains(item);
            }

            var comparer = EqualityComparer<T>.Default;
            foreach (var current in enumerable)
            {
                if (comparer.Equals(current, item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads at most one element and disposes the enumerator, so a long or endless sequence is
        /// not walked.
        /// </summary>
        public static bool IsEmpty<T>(IEnumerable<T> enumerable)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException("enumerable");
            }
            
            using (var enumerator = enumerable.GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }
    }

    public interface ILicenseStore
    {
        void ForEach(Action<ILicense> action);

        /// <summary>
        /// Returns the pool type that ProductUsageStore.SubtractFeaturesFromPool reduces by current
        /// usage.
        /// </summary>
        IProductUsage RetrieveFeaturePool(IProduct product);
    }

    public interface IProduct
    {
        string Name { get; }
        
        string Version { get; }
    }

    public interface IFeatureSet : IProduct
    {
        IEnumerable<string> Features { get; }
    }

    public interface IHostBound
    {
        string Host { get; }
    }

    public interface ILicense : ISigned
    {
        string Name { get; }

        string AssignedGroup { get; }

        IProduct Product { get; }

        IEnumerable<string> Features { get; }

        bool IsUnlimited { get; }

        int Seats { get; }

        DateTime ExpirationDate { get; }

        string ThirdPartyType { get; }

        int ThirdPartySeats { get; }
    }

    /// <summary>
    /// Counts are held in Features, and enumeration yields them as FeatureUsage values.
    /// </summary>
    public interface IProductUsage : IProduct, IEnumerable<FeatureUsage>
    {
        KeyValueList Features { get; }

        void AddFeature(string feature);

        void AddFeature(string feature, int count);

        bool HasFeature(string feature);

        void RemoveFeature(string feature);

        void RemoveFeature(string feature, int count);

        void ClearFeatures();
    }

    public interface IProductUsagesProvider
    {
        IEnumerable<IProductUsageCollection> Usages { get; }
    }

    /// <summary>
    /// JoinAll sums usage across hosts, and GetOrCreate returns the usage for one host.
    /// </summary>
    public interface IProductUsageCollection : IEnumerable<IProductUsage>
    {
        IProductUsage JoinAll();

        IProductUsage GetOrCreate(string host);
    }

    public interface IRepositoryConfiguration
    {
        ILicenseStore LicenseStore { get; }

        IServerGroup ServerGroup { get; }

        RepositoryServerObject ServerObject { get; }
        
        void Refresh();
    }

    public interface ISeatsProvider
    {
        string Name { get; }

        int CountSeats(string parameter);
        
        void Refresh();
    }

    public interface IServerGroup : ISigned
    {
        string GroupName { get; }
        
        string CustomerName { get; }
        
        string CustomerAddress { get; }
        
        string CustomerContact { get; }

        ICollection<IServerInformation> ServerList { get; }
    }

    public interface IServerInformation
    {
        HostIdentifier Identifier { get; }
        string HostName { get; }
        string Description { get; }
    }

    public interface ISignatureValidator
    {
        bool Validate(ISigned signedObject);
    }

    /// <summary>
    /// Information is the signed text and Signature its Base64 signature, the pair that
    /// SignatureValidator checks.
    /// </summary>
    public interface ISigned
    {
        string Information { get; }
        
        string Signature { get; }
    }

    /// <summary>
    /// For ProductUsageStore, every product or feature set passed to an updating method must also
    /// implement IHostBound.
    /// </summary>
    public interface IUsageStore: IEnumerable<IProductUsageCollection>
    {
        void SubtractFeaturesFromPool(IProductUsage pool, IProduct product);

        void Retain(IFeatureSet featureSet);

        void Release(IFeatureSet featureSet);

        void RetainMultiple(IProduct product, IEnumerable<FeatureUsage> features);

        void ReleaseMultiple(IProduct product, IEnumerable<FeatureUsage> features);

        void Clear(IProduct product);
    }
}
