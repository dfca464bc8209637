/*
 * Keeps one cache of configuration-hierarchy elements and their attached data, shared by every
 * loader and filled in the background from the configuration service. Creating a loader may queue
 * that background load. Every read and every cache update first waits for the load to finish,
 * pumping UI messages while it waits. If the load throws, reads query the service per parent or
 * per element instead of filtering the cache. Writes go to the service unless OfflineMode is set,
 * and then replace the matching cache entry by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Zennonix.EnterpriseInsight.Services;
using Zennonix.EnterpriseInsight.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight
{
    internal class HierarchyLoader : IDisposable
    {
        /// <summary>
        /// Service client created for this loader's InsightUrl; a background load started by this
        /// instance goes through it.
        /// </summary>
        private readonly IConfigurationService configurationService;

        /// <summary>
        /// Static, so all loaders share it; each background load assigns a new list, and callers
        /// touch it only after WaitForLoad returns.
        /// </summary>
        private static List<Element> allElements;
        /// <summary>
        /// Holds one list for every AttachedDataType value, so GetAttachedDatasForType can index
        /// the dictionary directly.
        /// </summary>
        private static Dictionary<AttachedDataType, List<AttachedData>> allAttachedDatas;

        /// <summary>
        /// The shared cache is reloaded at most once per hour, however many loaders are created,
        /// and whenever a loader is created for another InsightUrl than the one it was loaded from.
        /// </summary>
        private static readonly TimeSpan maxHierarchyAge = TimeSpan.FromMinutes(60);
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Set under syncRoot before the work item is queued and cleared in LoadHierarchy's finally
        /// block, so WaitForLoad also ends when the load fails.
        /// </summary>
        private static bool loading;
        /// <summary>
        /// True only after a load finished without an exception; while false, the getters query the
        /// service directly.
        /// </summary>
        private static bool supportsBulkLoad;
        private static DateTime lastLoadTime;
        private static string loadedUrl;

        public bool OfflineMode { get; set; }

        public HierarchyLoader(TenantConfiguration configuration, IConfigurationServiceFactory serviceFactory)
        {
            configurationService = serviceFactory.Create(configuration.InsightUrl);

            lock (syncRoot)
            {
                // On first use lastLoadTime still holds its default value, so the age test alone
                // starts a load; while a load runs, no second one is queued.
                if (!loading && (loadedUrl != configuration.InsightUrl || lastLoadTime.Add(maxHierarchyAge) < DateTime.UtcNow))
                {
                    // Set before the work item is queued, so a loader created during the load sees
                    // it and queues nothing.
                    loading = true;
                    loadedUrl = configuration.InsightUrl;
                    lastLoadTime = DateTime.UtcNow;

                    ThreadPool.QueueUserWorkItem(LoadHierarchy);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; it must not touch UI objects.
        /// </summary>
        private void LoadHierarchy(object state)
        {
            // New collections are assigned before any service call, so the cache holds only this
            // load's data even if the load stops part-way.
            allElements = new List<Element>();
            allAttachedDatas = new Dictionary<AttachedDataType, List<AttachedData>>();

            foreach (AttachedDataType attachedDataType in Enum.GetValues(typeof(AttachedDataType)))
            {
                allAttachedDatas.Add(attachedDataType, new List<AttachedData>());
            }

            try
            {
                // Pages are fetched until one comes back short: with 1200 elements the pages hold
                // 500, 500 and 200; with exactly 1000 a third, empty page ends the loop.
                const int elementsChunk = 500;

                var index = 0;
                Element[] elements;
                do
                {
                    elements = configurationService.LoadElementsChunk(elementsChunk, index++);
                    allElements.AddRange(elements);
                } while (elements.Length >= elementsChunk);

                // Attached data comes in one call and is sorted into the per-type lists by runtime
                // type.
                AttachedData[] attachedDatas = configurationService.GetAllAttachedData();
                foreach (AttachedData attachedData in attachedDatas)
                {
                    GetAttachedDatasForType(attachedData).Add(attachedData);
                }

                supportsBulkLoad = true;
            }
            catch
            {
                // A failure in either step ends up here instead of escaping the thread-pool
                // thread, and reads switch to per-query mode.
                supportsBulkLoad = false;
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// Busy-waits until the hierarchy is loaded. Sleeping in short steps while pumping messages
        /// keeps the UI responsive until the background load finishes.
        /// </summary>
        private static void WaitForLoad()
        {
            while (loading)
            {
                Thread.Sleep(10);

                // This allows processing the UI to reflect the active status of the application
                Application.DoEvents();
            }
        }

        public IEnumerable<Element> GetElements(int parentId)
        {
            WaitForLoad();

            if (supportsBulkLoad)
            {
                // ToArray returns a snapshot, so later cache changes don't alter what the caller
                // enumerates.
                return allElements.Where(el => el.ParentId == parentId).ToArray();
            }

            var query = new ElementQuery { ParentId = parentId };
            return configurationService.GetElements(query);
        }

        public void SaveElement(Element element)
        {
            // In OfflineMode only the local cache changes.
            if (!OfflineMode)
            {
                configurationService.SaveElement(element);
            }

            // Waiting first makes the update land in the finished list instead of one that the
            // background load is still filling or about to replace.
            WaitForLoad();

            //Update the cache
            allElements.RemoveAll(e => e.Id == element.Id);
            allElements.Add(element);
        }

        public void DeleteElement(Element element)
        {
            if (!OfflineMode)
            {
                configurationService.DeleteElement(element);
            }

            WaitForLoad();

            //Update the cache
            allElements.RemoveAll(e => e.Id == element.Id);
        }

        public void SaveAttachedData(AttachedData data)
        {
            if (!OfflineMode)
            {
                configurationService.SaveAttachedData(data);
            }

            WaitForLoad();

            //Update the cache
            List<AttachedData> datas = GetAttachedDatasForType(data);
            // Removing by Id and then adding turns a save into either a replace or an insert,
            // leaving one entry per Id.
            datas.RemoveAll(a => a.Id == data.Id);
            datas.Add(data);
        }

        /// <summary>
        /// The type tests run in this order and the first match wins; any type not listed here ends
        /// up in the DataElement list.
        /// </summary>
        private static List<AttachedData> GetAttachedDatasForType(AttachedData data)
        {
            if (data is DivisionData)
            {
                return allAttachedDatas[AttachedDataType.Division];
            }

            if (data is ForecastGroupData)
            {
                return allAttachedDatas[AttachedDataType.ForecastGroup];
            }

            if (data is ForecastGroupGroupingData)
            {
                return allAttachedDatas[AttachedDataType.ForecastGroupGrouping];
            }

            if (data is LocationData)
            {
                return allAttachedDatas[AttachedDataType.Location];
            }

            if (data is OperationData)
            {
                return allAttachedDatas[AttachedDataType.Operation];
            }

            if (data is OrgUnitData)
            {
                return allAttachedDatas[AttachedDataType.OrgUnit];
            }

            if (data is ServiceData)
            {
                return allAttachedDatas[AttachedDataType.Service];
            }

            if (data is TeamData)
            {
                return allAttachedDatas[AttachedDataType.Team];
            }

            return allAttachedDatas[AttachedDataType.DataElement];
        }

        public ServiceData GetServiceData(int elementId)
        {
            WaitForLoad();

            if (supportsBulkLoad)
            {
                // Returns null when no cached entry has this ElementId.
                return (ServiceData)allAttachedDatas[AttachedDataType.Service].FirstOrDefault(d => d.ElementId == elementId);
            }

            var query = new AttachedDataQuery
            {
                DataType = AttachedDataType.Service,
                ElementId = elementId
            };

            return (ServiceData)configurationService.GetAttachedData(query);
        }

        public TeamData GetTeamData(int elementId)
        {
            WaitForLoad();

            if (supportsBulkLoad)
            {
                return (TeamData)allAttachedDatas[AttachedDataType.Team].FirstOrDefault(d => d.ElementId == elementId);
            }

            var query = new AttachedDataQuery
            {
                DataType = AttachedDataType.Team,
                ElementId = elementId
            };

            return (TeamData)configurationService.GetAttachedData(query);
        }

        /// <summary>
        /// Holds nothing of its own to release; the shared cache is static and stays for later
        /// loaders.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
