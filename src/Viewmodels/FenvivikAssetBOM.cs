/*
 * View-model classes for an asset export: a container holding the asset list, two selection lists,
 * a building number and a version label, plus asset rows carrying category, family, manufacturer,
 * room, space, phase and element data. Most properties store into a private backing property and
 * raise PropertyChanged through the shared base so bound views refresh. A few are plain
 * auto-properties that raise nothing. Room data per phase is kept on each asset as a list of
 * simple records.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PrineZa.RevitUtilities.Viewmodels
{
    public class FenvivikAssetBOM : FenvivikBase
    {
        /// <summary>
        /// Plain auto-property that raises no change notification; it is set in the constructor
        /// below.
        /// </summary>
        public string ApplicationVersion { get; set; }
        public string BuildingNumber
        {
            get
            {
                return _buildingnumber;
            }
            set
            {
                _buildingnumber = value;
                // The literal must equal the property name, because in debug builds the base class
                // checks it against the type's properties.
                OnPropertyChanged("BuildingNumber");
            }
        }
        /// <summary>
        /// The backing store is a private auto-property rather than a field, and setting it
        /// directly skips the notification.
        /// </summary>
        private string _buildingnumber { get; set;}

        public FenvivikAssetBOM()
        {
            // Assets starts as an empty list so callers can add to it at once, while SelectedItems
            // and SelectedAssets stay null until assigned.
            Assets = new List<FenvivikAsset>();
            // Any failure here is swallowed, leaving ApplicationVersion null instead of failing
            // construction.
            try
            {
                AssemblyName currentAssemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
                ApplicationVersion = string.Format("FENVIVIK Asset Export v{0}", currentAssemblyName.Version.ToString());
            }
            catch { }
        }
        public List<FenvivikAsset> Assets
        {
            get
            {
                return _assets;
            }
            set
            {
                // Notification fires only when the whole list is replaced. Adding to or removing
                // from the List itself raises nothing, so a bound view does not see those changes.
                _assets = value;
                OnPropertyChanged("Assets");

            }
        }
        private List<FenvivikAsset> _assets { get; set; }
        /// <summary>
        /// Two separate selection lists exist, and this class does not link them to Assets or to
        /// each other.
        /// </summary>
        public List<FenvivikAsset> SelectedItems
        {
            get
            {
                return _selecteditems;
            }
            set
            {
                _selecteditems = value;
                OnPropertyChanged("SelectedItems");

            }
        }
        private List<FenvivikAsset> _selecteditems { get; set; }
        public List<FenvivikAsset> SelectedAssets
        {
            get
            {
                return _selectedassets;
            }
            set
            {
                _selectedassets = value;
                OnPropertyChanged("SelectedAssets");

            }
        }
        private List<FenvivikAsset> _selectedassets { get; set; }
    }

    /// <summary>
    /// One exported element row. Every notifying setter raises PropertyChanged even when the new
    /// value equals the old one.
    /// </summary>
    public class FenvivikAsset : FenvivikBase
    {
        /// <summary>
        /// Plain auto-property, so changing it does not refresh a bound view.
        /// </summary>
        public int Index { get; set; }
        public FenvivikAsset()
        {
            // RoomPhases starts empty and RSType starts as an empty string. Every other string
            // property starts null, which readers must handle.
            RoomPhases = new List<FenvivikRoomPhase>();
            RSType = "";
        }
        public bool Export
        {
            get
            {
                return _export;
            }
            set
            {
                _export = value;
                OnPropertyChanged("Export");
            }
        }
        private bool _export { get; set; }
        public string Category
        {
            get
            {
                return _category;
            }
            set
            {
                _category = value;
                OnPropertyChanged("Category");
            }
        }
        private string _category { get; set; }
        public string OmniCode
        {
            get
            {
                return _omnicode;
            }
            set
            {
                _omnicode = value;
                OnPropertyChanged("OmniCode");
            }
        }
        private string _omnicode { get; set; }
        public string RevitUniqueId
        {
            get
            {
                return _revituniqueid;
            }
            set
            {
                _revituniqueid = value;
                OnPropertyChanged("RevitUniqueId");
            }
        }
        private string _revituniqueid { get; set; }
        public string Family
        {
            get
            {
                return _family;
            }
            set
            {
                _family = value;
                OnPropertyChanged("Family");
            }
        }
        private string _family { get; set; }
        public string FamilyType
        {
            get
            {
                return _familytype;
            }
            set
            {
                _familytype = value;
                OnPropertyChanged("FamilyType");
            }
        }
        private string _familytype { get; set; }
        public string Manufacturer
        {
            get
            {
                return _manufacturer;
            }
            set
            {
                _manufacturer = value;
                OnPropertyChanged("Manufacturer");
            }
        }
        private string _manufacturer { get; set; }
        public string Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                OnPropertyChanged("Model");
            }
        }
        private string _model { get; set; }
        public string Mark
        {
            get
            {
                return _mark;
            }
            set
            {
                _mark = value;
                OnPropertyChanged("Mark");
            }
        }
        private string _mark { get; set; }
        public string FromRoom
        {
            get
            {
                return _fromroom;
            }
            set
            {
                _fromroom = value;
                OnPropertyChanged("FromRoom");
            }
        }
        private string _fromroom { get; set; }
        public string ToRoom
        {
            get
            {
                return _toroom;
            }
            set
            {
                _toroom = value;
                OnPropertyChanged("ToRoom");
            }
        }
        private string _toroom { get; set; }
        /// <summary>
        /// Holds the room name and number per phase for this element; replacing or editing the list
        /// raises no notification.
        /// </summary>
        public List<FenvivikRoomPhase> RoomPhases { get; set; }
        
        public string RoomName
        {
            get
            {
                return _roomname;
            }
            set
            {
                _roomname = value;
                OnPropertyChanged("RoomName");
            }
        }
        private string _roomname { get; set; }
        public string RoomNumber
        {
            get
            {
                return _roomnumber;
            }
            set
            {
                _roomnumber = value;
                OnPropertyChanged("RoomNumber");
            }
        }
        private string _roomnumber { get; set; }

        /// <summary>
        /// Unlike the other strings, this one defaults to an empty string from the constructor.
        /// </summary>
        public string RSType
        {
            get
            {
                return _rstype;
            }
            set
            {
                _rstype = value;
                OnPropertyChanged("RSType");
            }
        }
        private string _rstype { get; set; }
        
        public string Floor
        {
            get
            {
                return _floor;
            }
            set
            {
                _floor = value;
                OnPropertyChanged("Floor");
            }
        }
        private string _floor { get; set; }
        public string Phase
        {
            get
            {
                return _phase;
            }
            set
            {
                _phase = value;
                OnPropertyChanged("Phase");
            }
        }
        private string _phase { get; set; }
        public string SpaceName
        {
            get
            {
                return _space;
            }
            set
            {
                _space = value;
                OnPropertyChanged("SpaceName");
            }
        }
        private string _space { get; set; }
        public string SpaceNumber
        {
            get
            {
                return _spacenumber;
            }
            set
            {
                _spacenumber = value;
                OnPropertyChanged("SpaceNumber");
            }
        }
        private string _spacenumber { get; set; }
        /// <summary>
        /// PhaseCreated and PhaseDemolished are plain properties, separate from the notifying Phase
        /// property above.
        /// </summary>
        public string PhaseCreated { get; set; }
        public string PhaseDemolished { get; set; }
        /// <summary>
        /// Stored as a long number rather than as a Revit ElementId object.
        /// </summary>
        public long ElementId
        {
            get
            {
                return _elementid;
            }
            set
            {
                _elementid = value;
                OnPropertyChanged("ElementId");
            }
        }
        private long _elementid { get; set; }
        public string Document { get; set; }
        /// <summary>
        /// The asset's own BuildingNumber is a plain property and is not tied to the container's
        /// notifying BuildingNumber.
        /// </summary>
        public string BuildingNumber { get; set; }
        public string XlsRoomNumber { get; set; }
    }

    /// <summary>
    /// A simple record of one phase's room name and number; it does not derive from the base and
    /// raises no change events.
    /// </summary>
    public class FenvivikRoomPhase
    {
        public string Phase { get; set; }
        public string RoomName { get; set; }
        public string RoomNumber { get; set; }
        public FenvivikRoomPhase()
        {
        }
    }
}
