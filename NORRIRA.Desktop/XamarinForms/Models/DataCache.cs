/*
 * Plain data holders for cached session data and API payloads. DataCache groups the Frozen
 * Mountain configuration, the signed-in resident and their unit, while Cache holds a token,
 * credentials, a device id and a string-keyed object store. The kiosk, resident, unit and ICE
 * server types describe payload shapes, and the wrapper types GetKiosksModel, DataResult<T> and
 * RawDataFrozenMountain each carry their payload in a single Data or data property. No type here
 * holds logic beyond property initializers.
 */
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace NORRIRA.Desktop.XamarinForms.Models
{
    /// <summary>
    /// Only DataCache and its three properties carry contract attributes; the types those
    /// properties point to carry none.
    /// </summary>
    [DataContract]
    public class DataCache
    {
        /// <summary>
        /// Each of the three properties starts as an empty instance, so a DataCache built with new
        /// never returns null for them until a caller sets one to null.
        /// </summary>
        [DataMember]
        public FrozenMountainConfig FrozenMountain { get; set; } = new FrozenMountainConfig();

        [DataMember]
        public ResidentResult Resident { get; set; } = new ResidentResult();

        [DataMember]
        public UnitResult Unit { get; set; } = new UnitResult();
    }


    #region GetKiosks

    public class GetKiosksModel
    {
        public List<GetKioskModel> Data { get; set; }
    }

    public class GetKioskModel
    {
        public string beacon_uuid { get; set; }
        public string beacon_major { get; set; }
        public string location { get; set; }
        public string guid { get; set; }
        public string serial_number { get; set; }
        public string beacon_minor { get; set; }
        public string status { get; set; }
        public string id { get; set; }
    }

    #endregion

    public class DataResult<T>
    {
        public T Data { get; set; }
    }

    #region ResidentResult
    public class ResidentResult
    {
        public string Thumbnail_Image { get; set; }
        /// <summary>
        /// Nullable, so a missing value stays null instead of reading as false; Building_Id and Id
        /// below work the same way with int.
        /// </summary>
        public bool? Display_Image { get; set; }
        public string Keycom_Pin { get; set; }
        public string Birthday { get; set; }
        public string Greeting_Name { get; set; }
        public string First_Name { get; set; }
        public string Username { get; set; }
        public string Mobile_Phone { get; set; }
        public int? Building_Id { get; set; }
        public string Status { get; set; }
        public int? Id { get; set; }
        public string Email { get; set; }
        public string Gender { get; set; }
        public string Last_Name { get; set; }
        public Role Role { get; set; }
        public AccountResult Account { get; set; }
    }

    public class Role
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
    }

    public class AccountResult
    {
        public string Dial_Up_Number { get; set; }
        public string Listing_Name { get; set; }
    
    }
    #endregion
    #region UnitResult

    public class UnitResult
    {
        public string Size { get; set; }
        public string Floor { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public System.Guid Guid { get; set; }    
    }

    #endregion



    #region Frozen Mountain

    public class IceServerModel
    {
        public string Url { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class FrozenMountainConfig
    {
        public string websync_url { get; set; }
        
        /// <summary>
        /// Two ICE server lists sit side by side, ice_servers of the local IceServerModel and
        /// IceServers of the FM.IceLink type; nothing in this class copies one into the other.
        /// </summary>
        public Collection<IceServerModel> ice_servers { get; set; }

        public Collection<FM.IceLink.IceServer> IceServers { get; set; }
    }

    public class RawDataFrozenMountain
    {
        /// <summary>
        /// The configuration sits one level down under data, the same single-property wrapper shape
        /// as DataResult&lt;T&gt;, but with a lowercase name.
        /// </summary>
        public FrozenMountainConfig data { get; set; }
    }

    #endregion



    public class Cache
    {
        public string Token { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Values are typed as object, so readers must cast back to whatever type was stored under
        /// each key.
        /// </summary>
        public Dictionary<string, object> DataFactoryStorage { get; set; }

        public string DeviceId { get; set; }
    }
}
