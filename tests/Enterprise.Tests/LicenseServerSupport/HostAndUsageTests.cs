/*
 * Checks host identifiers and per-host seat accounting from the license server support library,
 * plus its enumerable helpers. HostIdentifier is tested as a text value whose operators work
 * against strings and nulls. ProductUsageStore is driven through retain, release, pool subtraction
 * and clear, with the seat counts traced after each step. The helper tests show which calls
 * enumerate lazily and whose equality comparer is used.
 */
using System;
using System.IO;
using System.Linq;
using SoldeNex.LicenseServer.Support;
using SoldeNex.Net.Core;
using Xunit;

namespace Enterprise.Tests.LicenseServerSupport
{
    public class HostAndUsageTests
    {
        [Fact]
        public void LocalHostIsTheMachineIdAndComparesByText()
        {
            HostIdentifier local = HostIdentifier.LocalHost;
            // LocalHost returns the same cached instance each time.
            Assert.Same(local, HostIdentifier.LocalHost);
            // This is checked only where the machine id file exists; elsewhere only the caching is
            // asserted.
            if (File.Exists("/etc/machine-id"))
            {
                Assert.Equal(File.ReadAllText("/etc/machine-id").Trim(), local.ToString());
            }

            var id = new HostIdentifier("abc");
            Assert.True(id == "abc");
            Assert.True("abc" == id);
            Assert.True(id == new HostIdentifier("abc"));
            // Comparison is case-sensitive, so "ABC" differs from "abc".
            Assert.True(id != new HostIdentifier("ABC"));
            Assert.True(id != (string)null);
            Assert.False(id == (HostIdentifier)null);
            Assert.True((HostIdentifier)null == (HostIdentifier)null);
            Assert.True(id.Equals("abc"));
            Assert.Equal("abc".GetHashCode(), id.GetHashCode());
            // The constructor rejects null text.
            Assert.Throws<ArgumentNullException>(() => new HostIdentifier(null));
        }

        /// <summary>
        /// Product Viewer 2.1 with the given features, bound to one host.
        /// </summary>
        private static HostBoundFeatureSet Seats(string host, params string[] features)
        {
            return new HostBoundFeatureSet("Viewer", "2.1", features) { Host = host };
        }

        [Fact]
        public void ProductUsageStoreRetainsAndReleasesSeatsPerHost()
        {
            var store = new ProductUsageStore();
            store.Retain(Seats("h1", "Print", "Export"));
            store.Retain(Seats("h1", "Print"));
            store.Retain(Seats("h2", "Print"));
            // h1 holds one Export, so releasing it twice leaves no Export at all rather than a
            // negative count.
            store.Release(Seats("h1", "Export", "Export"));

            var collection = store.Single();
            // One product collection holding two hosts.
            Assert.Equal(2, collection.Count());
            var joined = collection.JoinAll();
            // Print has two seats on h1 plus one on h2, which gives 3.
            Assert.Equal(3, joined.Features.GetValue("Print", 0));
            Assert.False(joined.HasFeature("Export"));

            var pool = new ProductUsage(new FeatureSet("Viewer", "2.1", new string[0]));
            pool.AddFeature("Print", 10);
            store.SubtractFeaturesFromPool(pool, Seats("any"));
            // The pool of 10 loses the 3 seats in use, leaving 7.
            Assert.Equal(7, pool.Features.GetValue("Print", 0));

            // h2's single Print is released and h1 is cleared, so no feature remains in use.
            store.ReleaseMultiple(Seats("h2"), new[] { new FeatureUsage("Print", 1) });
            store.Clear(Seats("h1"));
            Assert.Empty(store.Single().JoinAll().Features);

            // A FeatureSet without a host is rejected with ServerException.
            Assert.Throws<ServerException>(() => store.Retain(new FeatureSet("Viewer", "2.1", new[] { "Print" })));
            // Negative counts are rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => store.RetainMultiple(Seats("h1"), new[] { new FeatureUsage("Print", -1) }));
        }

        [Fact]
        public void EnumerableHelpersCastLazilyAndUseTheCollectionsEquality()
        {
            var mixed = new System.Collections.ArrayList { "a", 1 };
            var cast = EnumerableExtensions.Cast<string>(mixed);
            Assert.Equal("a", cast.First());
            // Cast is lazy: the first element converts, and only enumerating as far as the integer
            // throws.
            Assert.Throws<InvalidCastException>(() => cast.ToList());

            var set = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Print" };
            // The HashSet is asked directly, so its case-insensitive comparer applies; a
            // projection hides the set, and default case-sensitive equality is used instead.
            Assert.True(EnumerableExtensions.Contains(set, "PRINT"));
            Assert.False(EnumerableExtensions.Contains(set.Select(x => x), "PRINT"));
            Assert.True(EnumerableExtensions.Contains(set.Select(x => x), "Print"));

            Assert.True(EnumerableExtensions.IsEmpty(new int[0]));
            // Only the first element is read; reading the second would divide by zero, since 10 /
            // (1 - 1).
            Assert.False(EnumerableExtensions.IsEmpty(Enumerable.Range(0, 2).Select(i => 10 / (1 - i))));
            Assert.Throws<ArgumentNullException>(() => EnumerableExtensions.IsEmpty<int>(null));
        }
    }
}
