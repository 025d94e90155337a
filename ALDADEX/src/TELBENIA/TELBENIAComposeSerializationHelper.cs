/*
 * Holds the editable definition of a vector element: ROM and RAM memory cells, setters that bind
 * RAM cells to visual properties, a 97-slot preset table, and name, class, tooltip, protocol and
 * category values. It is serialized as the XML root "VectorElement" and edited through a WPF
 * property grid, which uses its change notifications and its validation of Class. Each cell
 * collection renumbers its cells' Ids on every change and updates the matching size property. At
 * run time UpdateRAMCell stores a value in a RAM cell, and TriggerBindings then finds the setters
 * for that cell, looks up the target sub-element on the canvas and writes the converted value into
 * visual properties. Binding updates need an instance built with a canvas, because TriggerBindings
 * reads the canvas's sub-elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Windows;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Data;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Xml.Serialization;

using WELLERO.Model;
using Setter = WELLERO.Model.Setter;
using WELLERO.VectorSubElements;
using WELLERO.Visuals;
using WELLERO.Helpers;

using HConvLib;

using Utils.Localisation;

using ALDADEX.MyEditors;
using ALDADEX.Canvas;
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;

namespace ALDADEX.TELBENIA
{
    [XmlRoot("VectorElement")]
    public class TELBENIAComposeSerializationHelper: INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Nine fixed labels, kept in this order.
        /// </summary>
        public static readonly string[] ROMcellNames = new string[] { "Protocol", "Class", 
            "Router ID", "Network ID", "Object ID", "Parent ID", "Preset", "Tag", "Node ID" };

        /// <summary>
        /// Source of the sub-elements that TriggerBindings searches by name. Only the canvas
        /// constructor sets it; with the parameterless constructor it stays null.
        /// </summary>
        private readonly MultiVectorSubElementCanvas iMVSECanvas;

        #region Event handling
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// In debug builds the name is checked before the event is raised, so a mistyped literal in
        /// a setter fails at once.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            VerifyPropertyName(propertyName);

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are removed from release builds.
        /// It throws when TypeDescriptor finds no property with the given name on this instance.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                throw new Exception(msg);
            }
        }
        #endregion

        #region Validation IDataErrorInfo
        string IDataErrorInfo.Error
        {
            get { return null; }
        }

        /// <summary>
        /// Only Class is validated. For example, Class = -1 returns the message, and every other
        /// column and value returns null, which means no error.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get 
            {
                if (columnName == "Class")
                {
                    if (Class < 0)
                        return "Class cannot be negative";
                }
                return null;
            }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Both cell collections get their renumbering handlers here, so Ids stay equal to
        /// positions from the start. Presets holds 97 null slots, indexed by the integer value of
        /// ComposePreset.
        /// </summary>
        public TELBENIAComposeSerializationHelper()
        {
            fVectorElementName = new XmlLocalString();
            fToolTip = new XmlLocalString();
            fROMCells = new ObservableCollection<MEMCellData>();
            fROMCells.CollectionChanged += fROMCells_CollectionChanged;
            fRAMCells = new ObservableCollection<MEMCellData>();
            fRAMCells.CollectionChanged += fRAMCells_CollectionChanged;
            fBindings = new ObservableCollection<Setter>();
            Presets = new Preset[97];
        }

        public TELBENIAComposeSerializationHelper(MultiVectorSubElementCanvas mvseCanvas)
            : this()
        {
            iMVSECanvas = mvseCanvas;
        }
        
        /// <summary>
        /// Clearing the collections raises Reset, and the handlers set both sizes to 0. The sizes
        /// are also reset explicitly. Name, tooltip, protocol and categories are left as they are.
        /// </summary>
        public void Clear()
        {
            fROMCells.Clear();
            fRAMCells.Clear();
            fBindings.Clear();

            ROMSize = 0;
            RAMSize = 0;
            Class = 0;
            Presets = new Preset[97];
        }

        #endregion

        #region Bindings
        private ObservableCollection<Setter> fBindings;

        [XmlArrayItem(ElementName = "Setter")]
        [Editor(typeof(SettersEditor), typeof(WpfPropertyGrid.PropertyValueEditor))]
        public ObservableCollection<Setter> Bindings
        {
            get { return fBindings; }
            set { fBindings = value; OnPropertyChanged("Bindings"); }
        }

        /// <summary>
        /// Triggers all bindings based on the RAM cell with id RAMCellId
        /// for the vectorelement. Only includes visuals.
        /// </summary>
        /// <param name="ramCellId"> RAMCellID the item to trigger from</param>
        private void TriggerBindings(int ramCellId)
        {
            // Selects every setter whose RAMCellId matches, in Bindings order. The query runs
            // lazily when the loop enumerates it.
            IEnumerable<Setter> myQuery =
                from setter in Bindings
                where setter.RAMCellId == ramCellId
                select setter;

            foreach (Setter s in myQuery)
            {
                string vseName = s.TargetVSEName;
                // Single throws if no sub-element, or more than one, has this name. The comparison
                // is an ordinal, case-sensitive string.Equals.
                IVectorSubElement vse = 
                    (from vseRV in iMVSECanvas.VectorSubElements
                        where vseName.Equals(vseRV.Name)
                        select vseRV).Single();
                
                IValueConverter converter;
                // The converter must accept a byte[] source and produce the type named by the
                // PropertyType string, which Type.GetType resolves. If it can't, the loop stops
                // with an exception, and setters not yet handled are not applied.
                if (!ConvertersLibrary.ValidateConverter(s.Converter, typeof(byte[]), Type.GetType(s.PropertyType)))
                {
                    // Failed to validate
                    string msg = string.Format("TriggerBindings error. Unable to use converter '{0} to convert to type '{1}'.",
                        s.Converter, s.PropertyType);
                    throw new Exception(msg);
                }
                converter = ConvertersLibrary.GetConverter(s.Converter);
                // The property is looked up by name on PropertiesOfVisual and reused for every
                // visual this setter targets.
                PropertyInfo pi = typeof(PropertiesOfVisual).GetProperty(s.PropertyName);

                // A SetterTarget value other than Group or Visual matches no case, so that setter
                // does nothing.
                switch (s.SetterTarget)
                {
                    case SetterTarget.Group:
                        ProcessGroupSetter(s, vse, pi, converter, ramCellId);
                        break;
                    case SetterTarget.Visual:
                        ProcessVisualSetter(s, vse, pi, converter, ramCellId);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes one named visual. Properties are unfrozen for the write and frozen again only if
        /// they were frozen before, so the visual keeps its frozen state. The visual is then
        /// redrawn.
        /// </summary>
        private void ProcessVisualSetter(Setter setter, IVectorSubElement vse, PropertyInfo pi,
            IValueConverter vc, int ramCellId)
        {
            DisplayOnlyVisual dpov = (DisplayOnlyVisual)vse.GetNamedVisual(setter.TargetName);
            bool freezed = dpov.Properties.Freezed;
            dpov.Properties.Unfreeze();
            // The value is read fresh from the RAM cell and converted with the setter's parameter
            // and the current thread's culture.
            pi.SetValue(dpov.Properties,
                    vc.Convert(GETRAMCellWithId(ramCellId).Value,
                        Type.GetType(setter.PropertyType), setter.ConverterParameter, System.Threading.Thread.CurrentThread.CurrentCulture),
                    null);
            if (freezed)
                dpov.Properties.Freeze();
            dpov.RefreshDrawing(false);
        }

        /// <summary>
        /// Does the same as ProcessVisualSetter for every visual in the named group, repeating the
        /// RAM lookup and the conversion for each one.
        /// </summary>
        private void ProcessGroupSetter(Setter setter, IVectorSubElement vse, PropertyInfo pi,
            IValueConverter vc, int ramCellId)
        {
            List<System.Windows.Media.Visual> visuals = vse.GetVisualsInGroup(setter.TargetName);
            foreach (System.Windows.Media.Visual v in visuals)
            {
                DisplayOnlyVisual dpov = (DisplayOnlyVisual)v;
                bool freezed = dpov.Properties.Freezed;
                dpov.Properties.Unfreeze();
                pi.SetValue(dpov.Properties,
                        vc.Convert(GETRAMCellWithId(ramCellId).Value,
                            Type.GetType(setter.PropertyType), setter.ConverterParameter, System.Threading.Thread.CurrentThread.CurrentCulture),
                        null);
                if (freezed)
                    dpov.Properties.Freeze();
                dpov.RefreshDrawing(false);
            }
        }
        #endregion

        #region ROM de/serialization
        private int fROMSize;
        private int fRAMSize;

        /// <summary>
        /// Not written to XML. The ROM collection handler recomputes it, so it always matches
        /// ROMCells.Count after any change.
        /// </summary>
        [XmlIgnore]
        public int ROMSize
        {
            get { return fROMSize; }
            set { fROMSize = value; OnPropertyChanged("ROMSize"); }
        }

        /// <summary>
        /// Cache value for RAM size -> how many cells are in RAMCells
        /// this property is here only for UI purposes - to show bold text in RAM validation
        /// warning.
        /// </summary>
        public int RAMSize
        {
            get { return fRAMSize; }
            set { fRAMSize = value; OnPropertyChanged("RAMSize"); }
        }

        private ObservableCollection<MEMCellData> fROMCells;

        [Editor(typeof(MEMCellsEditor), typeof(WpfPropertyGrid.PropertyValueEditor))]
        public ObservableCollection<MEMCellData> ROMCells
        {
            get { return fROMCells; }
            set { fROMCells = value; OnPropertyChanged("ROMCells"); }
        }

        /// <summary>
        /// Renumbers every cell from 0 upward in collection order after any add, remove, move or
        /// reset. For example, removing the middle cell of three leaves Ids 0 and 1, and ROMSize
        /// becomes 2.
        /// </summary>
        private void fROMCells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            int ROMCellNo = 0;
            foreach (MEMCellData d in ROMCells)
            {
                d.Id = ROMCellNo++;
            }
            ROMSize = ROMCellNo;
        }
        #endregion

        #region RAM de/serialization
        private ObservableCollection<MEMCellData> fRAMCells;

        [Editor(typeof(MEMCellsEditor), typeof(WpfPropertyGrid.PropertyValueEditor))]
        public ObservableCollection<MEMCellData> RAMCells
        {
            get { return fRAMCells; }
            set { fRAMCells = value; OnPropertyChanged("RAMCells"); }
        }

        /// <summary>
        /// Does the same for RAM. GETRAMCellWithId and the setters' RAMCellId depend on these Ids
        /// matching positions.
        /// </summary>
        private void fRAMCells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            int cellNo = 0;
            foreach (MEMCellData d in RAMCells)
            {
                d.Id = cellNo++;
            }
            RAMSize = cellNo;
        }
            
        #endregion

        #region RAM update
        /// <summary>
        /// Updates the value for RAMCell and triggers corresponding bindings
        /// </summary>
        /// <param name="ramCellId">the needed RAM cell</param>
        /// <param name="newValue">new value</param>
        public void UpdateRAMCell(int ramCellId, double newValue)
        {
            // An unknown id throws ArgumentException here, before anything changes.
            MEMCellData m = GETRAMCellWithId(ramCellId);
            // The checked cast truncates toward zero, so 3.9 becomes 3. A value outside the Int32
            // range, or NaN, throws OverflowException, and the cell is left unchanged.
            MemCellHelper.ParseMemCellValueFromInt32(checked((int)newValue), m);
            // Bindings run only after the cell holds the new value, because the setters read it
            // back from the cell.
            TriggerBindings(ramCellId);
        }

        /// <summary>
        /// Searches by Id, not by list index, and returns the first match. It scans the whole list
        /// on each call.
        /// </summary>
        public MEMCellData GETRAMCellWithId(int ramCellId)
        {
            foreach(MEMCellData m in RAMCells)
            {
                if (m.Id == ramCellId)
                {
                    return m;
                }
            }
            throw new ArgumentException("GETRAMCellWithId: no mem cell with id = " + ramCellId);
        }
        #endregion

        #region Name, class, tooltip
        private XmlLocalString fVectorElementName;
        private int fClass;
        private XmlLocalString fToolTip;

        [Editor(typeof(GlobalTooltipEditor), typeof(WpfPropertyGrid.PropertyValueEditor))]
        public XmlLocalString VectorElementName
        {
            get { return fVectorElementName; }
            set { fVectorElementName = value; OnPropertyChanged("VectorElementName"); }
        }

        public int Class
        {
            get { return fClass; }
            set { fClass = value; OnPropertyChanged("Class"); }
        }
        
        [Editor(typeof(GlobalTooltipEditor), typeof(WpfPropertyGrid.PropertyValueEditor))]
        public XmlLocalString ToolTip
        {
            get { return fToolTip; }
            set { fToolTip = value; OnPropertyChanged("ToolTip"); }
        }
        #endregion

        #region StructuralCategory and FilterCategory

        private VEStructuralCategory fStructuralCategory;
        private VEFilterCategory fFilterCategory;

        public VEStructuralCategory StructuralCategory
        {
            get { return fStructuralCategory; }
            set { fStructuralCategory = value; OnPropertyChanged("StructuralCategory"); }
        }

        public VEFilterCategory FilterCategory
        {
            get { return fFilterCategory; }
            set { fFilterCategory = value; OnPropertyChanged("FilterCategory"); }
        }

        private VEProtocol fProtocol;
        public VEProtocol Protocol
        {
            get { return fProtocol; }
            set { fProtocol = value; OnPropertyChanged("Protocol"); }
        }

        #endregion

        #region Activate visuals
        /// <summary>
        /// Builds one serialization helper per composed sub-element, in list order, and replaces
        /// the whole VectorSubElements array.
        /// </summary>
        public void InitializeFrom(List<TELBENIAComposeVSE> vseList)
        {
            List<TELBENIA_VSESerializationHelper> list = new List<TELBENIA_VSESerializationHelper>();
            foreach (TELBENIAComposeVSE vse in vseList)
                list.Add(vse.CreateSerializationHelper());
            VectorSubElements = list.ToArray();
        }
        
        [XmlArrayItem(ElementName = "VectorSubElement")]
        public TELBENIA_VSESerializationHelper[] VectorSubElements { get; set; }
        #endregion

        #region SelectedVectorSubElement
        /// <summary>
        /// Editor-only selection, not written to XML.
        /// </summary>
        private TELBENIAComposeVSE fSelectedVectorSubElement;

        [Editor(typeof(SelectedVectorSubElementEditor), typeof(WpfPropertyGrid.PropertyValueEditor))]
        [XmlIgnore]
        public TELBENIAComposeVSE SelectedVectorSubElement
        {
            get { return fSelectedVectorSubElement; }
            set { fSelectedVectorSubElement = value; OnPropertyChanged("SelectedVectorSubElement"); }
        }
        #endregion

        #region Presets

        /// <summary>
        /// The currently chosen preset as an enum value. It is not serialized, and GetCurrentPreset
        /// uses it as an index into Presets.
        /// </summary>
        private ComposePreset fPreset;
        [XmlIgnore]
        public ComposePreset Preset
        {
            get
            {
                return fPreset;
            }
            set
            {
                fPreset = value;
                OnPropertyChanged("Preset");
            }
        }

        /// <summary>
        /// A null slot means that preset is not defined. Only non-null slots carry data.
        /// </summary>
        [XmlArrayItem(ElementName="Preset")]
        [Editor(typeof(PresetsEditor), typeof(WpfPropertyGrid.PropertyValueEditor))]
        public Preset[] Presets { get; set; }

        /// <summary>
        /// Walks the 97 slots and returns the non-null presets in enum order. The capacity of 48 is
        /// only an initial size.
        /// </summary>
        public IEnumerable<Preset> ActivePresets
        {
            get
            {
                List<Preset> res = new List<Preset>(48);
                for (int i = 0; i < 97; i++)
                {
                    ComposePreset cp = (ComposePreset)i;
                    if (Presets[i] != null)
                    {
                        // Reading this property changes stored presets: a preset with no name gets
                        // its enum name, for example slot 0 gets ComposePreset 0's name.
                        if (Presets[i].Name == null)
                        {
                            Presets[i].Name = cp.ToString();
                        }
                        res.Add(Presets[i]);
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Creates or gets a preset
        /// </summary>
        /// <param name="preset">preset to retrieve</param>
        /// <returns>specified preset</returns>
        public Preset CreateOrGetPreset(WELLERO.Model.ComposePreset preset)
        {
            // Creates an empty preset only the first time. Later calls return the same stored
            // instance.
            Preset p = Presets[(int)preset];
            if (p == null)
            {
                p = new Preset();
                Presets[(int)preset] = p;
            }
            return p;
        }

        /// <summary>
        /// Gets default preset.
        /// </summary>
        /// <returns>default preset</returns>
        public Preset GetDefaultPreset()
        {
            // Slot 0. It is null until that preset is created.
            return Presets[0];
        }

        /// <summary>
        /// Gets current selected preset. May be null (if user didn't specify the presets), if needed
        /// use ActivePresets...
        /// </summary>
        /// <returns>current preset</returns>
        public Preset GetCurrentPreset()
        {
            // The enum value is used directly as the array index.
            return Presets[(int)Preset];
        }

        /// <summary>
        /// Get specified preset. May be null, if needed use ActivePresets... 
        /// </summary>
        /// <param name="specifiedPreset"> preset to return</param>
        /// <returns>specified preset</returns>
        public Preset GetSpecifiedPreset(ComposePreset specifiedPreset)
        {
            return Presets[(int)specifiedPreset];
        }
        #endregion

        /// <summary>
        /// Appends clones of the source's cells and setters without clearing first, so call it on
        /// an empty or cleared instance to avoid duplicates. Each Add fires the renumbering
        /// handlers.
        /// </summary>
        public void Assign(TELBENIAComposeSerializationHelper source)
        {

            foreach (MEMCellData m in source.ROMCells)
                ROMCells.Add((MEMCellData)m.Clone());
            foreach (MEMCellData m in source.RAMCells)
                RAMCells.Add((MEMCellData)m.Clone());
            foreach (Setter m in source.Bindings)
                Bindings.Add((Setter)m.Clone());

            Class = source.Class;
            Protocol = source.Protocol;
            ToolTip = source.ToolTip;
            // These copied sizes overwrite the counts that the handlers just computed.
            ROMSize = source.ROMSize;
            RAMSize = source.RAMSize;
            VectorElementName = source.VectorElementName;
            // The array reference is shared with the source, not cloned.
            VectorSubElements = source.VectorSubElements;
            StructuralCategory = source.StructuralCategory;
            FilterCategory = source.FilterCategory;

            // Presets
            for (int i = 0; i < 97; i++)
            {
                // If the source has fewer than 97 slots, the missing slots become null. Existing
                // slots are deep-copied with Clone.
                if (i >= source.Presets.Length || source.Presets[i] == null)
                    Presets[i] = null;
                else
                    Presets[i] = (Preset)source.Presets[i].Clone();
            }
        }

        #region MemCellDeleted and Moved events
        /// <summary>
        /// Carries the index of the removed cell and whether it was in RAM or ROM.
        /// </summary>
        public class MemCellDeletedEventArgs : EventArgs
        {
            public int DeletedItemIndex { get; set; }
            /// <summary>
            /// Specifies whether deletion occured in RAM or ROM mem cells
            /// </summary>
            public MemCellType CellType { get; set; }
        }

        /// <summary>
        /// Carries the index of the moved cell, its kind, and the direction of the move.
        /// </summary>
        public class MemCellMovedEventArgs : EventArgs
        {
            public int MovedItemIndex { get; set; }
            /// <summary>
            /// Specifies whether move occured in RAM or ROM mem cells
            /// </summary>
            public MemCellType CellType { get; set; }
            /// <summary>
            /// Specifies whether move is up or down
            /// </summary>
            public bool Up { get; set; }
        }

        public event EventHandler<MemCellDeletedEventArgs> MemCellDeleted;
        /// <summary>
        /// Raises the event only when there are subscribers. This class does nothing else with the
        /// deletion itself.
        /// </summary>
        public void OnMemCellDeleted(int deletedItemIndex, MemCellType cellType)
        {
            if (MemCellDeleted != null)
                MemCellDeleted(this, new MemCellDeletedEventArgs()
                {
                    DeletedItemIndex = deletedItemIndex,
                    CellType = cellType
                });
        }

        public event EventHandler<MemCellMovedEventArgs> MemCellMoved;
        /// <summary>
        /// Raises the event only when there are subscribers. Up is true for a move up.
        /// </summary>
        public void OnMemCellMoved(int movedItemIndex, MemCellType cellType, bool up)
        {
            if (MemCellMoved != null)
                MemCellMoved(this, new MemCellMovedEventArgs()
                {
                    MovedItemIndex = movedItemIndex,
                    CellType = cellType,
                    Up = up
                });
        }
        #endregion

    }
}
