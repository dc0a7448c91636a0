/*
 * Holds the data the desktop client loads after login: the connection configuration with its ICE
 * servers, the current resident and the resident's unit. Every refresh builds these into a new
 * DataCache and swaps it into Data with one assignment. InitializeInstanceAsync creates the static
 * Instance and runs the first refresh, and ResetInitialized clears the guards so a later call
 * builds a new instance. Each fetch calls the REST API through NorriraApiSystem and copies a
 * successful result into a keyed dictionary on that system's cache. When the API fails, the
 * configuration fetch reads its entry back from that dictionary, while the resident and unit
 * fetches fall back to empty objects. Subscribers learn of new data through DataRefreshed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using FM.IceLink;
using NORRIRA.Desktop.WPF;
using NORRIRA.Desktop.XamarinForms.Models;
using Newtonsoft.Json;
using RestSharp;

namespace NORRIRA.Desktop.XamarinForms.Systems
{
    
	public class DataFactory
	{
        /// <summary>
        /// Assigned only by InitializeInstanceAsync, which replaces it with a new object on the
        /// first call after a reset.
        /// </summary>
        public static DataFactory Instance { get; private set; }
        public DataCache Data { get; private set; } = new DataCache();
        private readonly TimeSpan refreshDataMinimumTimespan = TimeSpan.FromMinutes(1);
        /// <summary>
        /// A simple gate: while it is true, other RefreshAllDataAsync calls poll once a second
        /// until the running refresh clears it.
        /// </summary>
        private bool waitingToRefresh = false;
        private bool initialized;
        /// <summary>
        /// Static, so it guards creation of Instance for the whole process; the per-instance
        /// initialized flag guards only the first refresh of one object.
        /// </summary>
        private static bool _instanceInitialized;
        private double TimerIntervalInMilliseconds { get; set; }



		/// <summary>
		/// Clears both guards so the next InitializeInstanceAsync creates and loads a new instance.
		/// </summary>
		public void ResetInitialized()
        {
            _instanceInitialized = false;
            initialized = false;
        }

		/// <summary>
		/// This can be called after the login method has successfully run; This is a long version of the constructor
		/// </summary>
		public static async Task InitializeInstanceAsync()
        {
            // The flag is set before any await, so a second caller that arrives during the first
            // load returns at once, without waiting for the data.
            if (_instanceInitialized) return;

            _instanceInitialized = true;

            // Exceptions other than InvalidCastException propagate with the static flag still set,
            // so later calls return without loading until ResetInitialized runs.
            try
            {
                Instance = new DataFactory();

                
                await Instance.InitializeAsync();
            }
            catch (InvalidCastException)
            {
                // An InvalidCastException during the first load leads to one retry with a new
                // instance; if the retry fails, that failure propagates to the caller.
                LogHelper.Warn("Invalid Cast Exception. Flushing data.");

                // Dropping the whole dictionary discards every stored entry, so the retry has no
                // fallback copies to read.
                NorriraApiSystem.Instance.Cache.DataFactoryStorage = null;

                Instance = new DataFactory();

                await Instance.InitializeAsync();
            }
		}

		private async Task InitializeAsync()
		{
			// Stops the startup refresh from running twice on the same instance.
			if (initialized)
			{
				return;
			}
			LogHelper.Info("Refreshing data at application startup.");

			initialized = true;

			await RefreshAllDataAsync();


		}

		/// <summary>
		/// Serializes the whole cache on a background task and writes it at trace level; because
		/// the task is not awaited, the refresh does not wait for it, and any exception stays on
		/// the discarded task.
		/// </summary>
		private void Dump()
        {
            Task.Run(() =>
            {
                try
                {
                    var json = JsonConvert.SerializeObject(Data, Formatting.Indented);
                    LogHelper.Trace(json);
                }
                catch (JsonSerializationException ex)
                {
                    throw new Exception(
                        "Json error occurred while trying to serialize the DataFactory.  This is due to objects self-referencing. To solve this problem, remove the 'DataMember' attribute from the property that's self referencing and re-run.", ex);
                }
            });
        }

        /// <summary>
        /// Raised after Data has been replaced, with the new cache as the sender and empty event
        /// args.
        /// </summary>
        public event EventHandler DataRefreshed;

		public async Task RefreshAllDataAsync()
        {

            //if we've recently raised a new call to 
            //this method, wait for it to return to use its results
            while (waitingToRefresh)
                await Task.Delay(1000);

            // Once the wait ends, this call still runs a full refresh of its own.
            waitingToRefresh = true;
            try
            {
                // Filling a separate cache and assigning it once means readers of Data see either
                // the old set or the complete new one, never a partly filled mix.
                var tempDataCache = new DataCache();
                // The three fetches run one after another in this order; the Set helpers turn a
                // null result into an empty object.
                SetFrozenMountainConfiguration(await GetFrozenMountainConfigurationAsync(false), tempDataCache);
                SetResident(await GetResidentAsync(), tempDataCache);
                SetUnit(await GetUnitAsync(), tempDataCache);

                Data = tempDataCache;

                DataRefreshed?.Invoke(Data, EventArgs.Empty);

                string logMessage = "\r\n\r\n" +
                                    "-----------------------------------------------------------------------------\r\n" +
                                    "-----DATA FACTORY LOADED-----\r\n\r\n" +
                                    $"WebSync Url: {Instance.Data.FrozenMountain.websync_url}\r\n" +
                                    "-----------------------------------------------------------------------------\r\n";

                LogHelper.Info(logMessage);

                Dump();
                waitingToRefresh = false;
            }
            catch (Exception ex)
            {
                // The gate is also cleared on failure so that waiting callers do not poll forever,
                // and the exception is then rethrown.
                waitingToRefresh = false;

                throw ex;
            }

        }

        #region Frozen Mountain
        /// <summary>
        /// With forceLocal true, the API is skipped and only the stored copy is read. By default
        /// the API is tried first and its result stored, and the stored copy is used on any
        /// exception. When neither source gives a result, an empty object is returned without any
        /// ICE server conversion.
        /// </summary>
        private async Task<RawDataFrozenMountain> GetFrozenMountainConfigurationAsync(bool forceLocal = false)
        {
            RawDataFrozenMountain result;
            if (forceLocal)
            {
                result = LoadLocalDataFile<RawDataFrozenMountain>("frozenMountain");
            }
            else
            {
                try //to load from api
                {
                    result = await NorriraApiSystem.Instance.RequestAsync<RawDataFrozenMountain>("admin/frozen_mountain_endpoints", Method.GET);
                    StoreLocalDataFile("frozenMountain", result);
                }
                catch (Exception ex)
                {
                    //try to load locally
                    LogHelper.Error(ex);
                    result = LoadLocalDataFile<RawDataFrozenMountain>("frozenMountain");
                }
            }

            if (result == null)
            {
                Log.Warn("Unable to load Froze Mountain configuration from Remote API or local storage.");
                return new RawDataFrozenMountain();
            }

            // Converts each raw entry into an IceLink IceServer and uses the credential
            // constructor only when both user name and password are non-empty; for example, an
            // entry with a URL and a user name but no password becomes a URL-only server.
            result.data.IceServers = new Collection<IceServer>();
            foreach (var iceServer in result.data.ice_servers)
            {
                if (string.IsNullOrEmpty(iceServer.UserName) || string.IsNullOrEmpty(iceServer.Password))
                    result.data.IceServers.Add(new IceServer(iceServer.Url));
                else
                    result.data.IceServers.Add(new IceServer(iceServer.Url, iceServer.UserName, iceServer.Password));
            }

            return result;
        }

        /// <summary>
        /// A null argument becomes an empty config object; otherwise the inner data object is used
        /// as it is.
        /// </summary>
        private void SetFrozenMountainConfiguration(RawDataFrozenMountain fmConfig, DataCache dataCache)
        {
            if (fmConfig == null)
            {
                dataCache.FrozenMountain = new FrozenMountainConfig();
            }
            else
                dataCache.FrozenMountain = fmConfig.data;
        }
        #endregion

        #region Resident

        /// <summary>
        /// Never returns null: an empty ResidentResult comes back when the call throws or yields no
        /// Data, and a successful Data is stored under the key resident.
        /// </summary>
        public async Task<ResidentResult> GetResidentAsync()
        {
            DataResult<ResidentResult> result = null;
            try
            {
                // RequestAsync throws on any status of 400 or above, so such failures reach the
                // catch below; a body that cannot be deserialized also ends in the empty fallback.
                result = await NorriraApiSystem.Instance.RequestAsync<DataResult<ResidentResult>>("resident/current", Method.GET);
                StoreLocalDataFile("resident", result.Data);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                
            }

            if (result?.Data == null)
            {
                Log.Warn("Unable to load Resident from Remote API.");
                return new ResidentResult();
            }

            return result.Data;

        }

        private void SetResident(ResidentResult resident, DataCache dataCache)
        {
            if (resident == null)
            {
                dataCache.Resident = new ResidentResult();
            }
            else
                dataCache.Resident = resident;

        }



        #endregion

        #region Unit Information

        /// <summary>
        /// Same pattern as the resident fetch, storing the successful Data under the key unit.
        /// </summary>
        private async Task<UnitResult> GetUnitAsync()
        {
            DataResult<UnitResult> result = null;
            try
            {
                result = await NorriraApiSystem.Instance.RequestAsync<DataResult<UnitResult>>("resident/current/unit", Method.GET);
                StoreLocalDataFile("unit", result.Data);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                
            }

            if (result?.Data == null)
            {
                Log.Warn("Unable to load Unit from Remote API.");
                return new UnitResult();
            }

            return result.Data;
        }

        private void SetUnit(UnitResult unit, DataCache dataCache)
        {
            if (unit == null)
            {
                dataCache.Unit = new UnitResult();
            }
            else
                dataCache.Unit = unit;

        }
        #endregion

        #region local file storage
        /// <summary>
        /// Keeps the object in the in-memory dictionary on the API system's cache and overwrites
        /// any earlier entry with the same key; SaveCache copies only user name, password and
        /// device id into the object it writes.
        /// </summary>
        private void StoreLocalDataFile(string dataType, object dataToStore)
        {
            if (NorriraApiSystem.Instance.Cache.DataFactoryStorage == null)
                NorriraApiSystem.Instance.Cache.DataFactoryStorage = new Dictionary<string, object>();


            NorriraApiSystem.Instance.Cache.DataFactoryStorage[dataType] = dataToStore;

        }
        /// <summary>
        /// Returns default(T), which is null for reference types, when the key is missing or the
        /// stored object cannot be cast to T; the dictionary is created on first use so the lookup
        /// never meets null.
        /// </summary>
        private T LoadLocalDataFile<T>(string dataType)
        {
            if (NorriraApiSystem.Instance.Cache.DataFactoryStorage == null)
                NorriraApiSystem.Instance.Cache.DataFactoryStorage = new Dictionary<string, object>();

            var result = default(T);

            if (NorriraApiSystem.Instance.Cache.DataFactoryStorage.ContainsKey(dataType))
            {
                try
                {
                    result = (T)NorriraApiSystem.Instance.Cache.DataFactoryStorage[dataType];
                }
                catch (Exception ex)
                {
                    LogHelper.Warn("Error loading " + dataType + "!");
                }
            }
            return result;
        }
        #endregion
    }
}
