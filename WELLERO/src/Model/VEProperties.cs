/*
 * Holds the model of a vector element: its ROM and RAM memory cells, the sub-elements that draw
 * it, the bindings that push RAM values into their visuals, and a fixed table of presets that
 * place each sub-element. Instances are loaded from XML or binary streams through XmlDeserialize
 * or BinaryDeserialize. Both hand the resource descriptor to every sub-element and then seed cell
 * values from their editor parameters. Byte offsets of cells are sums of the sizes of the cells
 * before them, and RAM ids are renumbered from list position each time the RAM collection changes.
 * The bounding rectangle, the current preset and the fixing of sub-element bounds all depend on
 * the selected Preset and on the angle stored by Rotate.
 */
using System;
using System.Collections.Generic;
using Utils.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using Utils.Collections;
using System.Text;
using System.Windows;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using Utils.Localisation;
using System.Linq;
using HConvLib;
using Utils;
using WELLERO.PropertiesOfVisuals;
using WELLERO.VectorSubElements;
using System.Windows.Data;
using Utils.Extensions;
using WELLERO.Helpers;
using System.Reflection;
using System.Globalization;
using System.Windows.Media;
using System.Diagnostics;
using System.Threading;
using log4net;
using System.Xml.Linq;

namespace WELLERO.Model
{
    /// <summary>
    /// Serializable for BinaryFormatter and rooted at a VectorElement element for XmlSerializer.
    /// Fields marked NonSerialized skip the binary format, and members marked XmlIgnore or kept
    /// private skip XML, so those come back at their defaults after loading.
    /// </summary>
    [Serializable]
    [XmlRoot("VectorElement")]
    public class VEProperties : INotifyPropertyChanged
    {
        // -----------------------------------------------------LOG
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //-------------------------------------------------------
        public const int COLCELLINDEX = 13;
        public const int ROWCELLINDEX = 14;
        public const int DESCRIPTIONCELLINDEX = 15;
        public const int PARENTIDCELLINDEX = 5;

        public const int COMONHEADERSIZE = 9;

        /// <summary>
        /// Built once and shared by every XmlDeserialize call instead of constructing a serializer
        /// for each load.
        /// </summary>
        private static readonly XmlSerializer iVEPropertiesXMLSerializer = new XmlSerializer(typeof(VEProperties));

        /// <summary>
        /// The types a binary element or shape file holds: those of the element model and of its
        /// localised strings, and the points, line caps and collections of their fields.
        /// </summary>
        internal static SerializationBinder CreateBinaryFileBinder()
        {
            // The result becomes the Binder of the BinaryFormatter in BinaryDeserialize, so it
            // decides how type names in the stream map to types. A fresh binder is created on each
            // call.
            return new KnownTypesBinder(
                new[] { typeof(VEProperties).Assembly, typeof(XmlLocalString).Assembly },
                typeof(Point), typeof(PenLineCap), typeof(List<>), typeof(ObservableCollection<>), typeof(Nullable<>));
        }

        /// <summary>
        /// Kept out of XML. It is copied by CloneAsVEProperties and Assign and read by
        /// ActivePresets, where it also lets presets without a name into the list.
        /// </summary>
        [XmlIgnore]
        public bool CompatMode;

        // ---------------------------------------------------------
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every property setter in the class funnels through here. In DEBUG builds the name is
        /// checked first and a wrong name throws.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            this.VerifyPropertyName(propertyName);

            // Copying the event to a local before the null test means a handler removed between
            // the test and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Calls to this method are compiled only when DEBUG is defined, so in release builds an
        /// unknown name simply raises PropertyChanged without any check.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object. 
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = WELLERO_Res.InvalidPropertyName + propertyName;

                throw new Exception(msg);
            }
        }
        //-----------------------------------

        public VEProperties()
        {
            // Creates empty names and collections so a new instance, and XML deserialization that
            // runs this constructor, start with something to fill.
            fVectorElementName = new XmlLocalString();
            fToolTip = new XmlLocalString();
            fROMCells = new ObservableCollection<MEMCellData>();
            fRAMCells = new ObservableCollection<MEMCellData>();
            // From here on, every add, remove or reset on this RAM collection runs UpdateRamSize,
            // renumbering ids and recomputing RAMSize.
            fRAMCells.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(fRAMCells_CollectionChanged);

            fBindings = new ObservableCollection<Setter>();

            // Fixed table of 97 slots indexed by a ComposePreset cast to int. Empty slots stay
            // null until CreateOrGetPreset fills them.
            Presets = new Preset[97];
            // These setters also push the flag to each sub-element, but VectorSubElements is still
            // null at this point, so only the backing fields are set.
            AreInputVSEsVisible = true;
            AreOutputVSEsVisible = true;
            AreVSEsOnUserView = false;
        }

        //-------------------------------------
        private void InitializeMemCells()
        {
            // Seeds each ROM and RAM cell's value from the parameter string of its value editor,
            // with the parse chosen by editor type. Every case catches and logs its own error, so
            // one bad parameter leaves that cell as it was and the loop goes on. Cells whose
            // editor has no parameter keep the value they were loaded with.
            foreach (MEMCellData memCell in AllMemCells)
            {
                // For an integer slider the value is first set to the minimum and replaced by the
                // default only when the default lies within minimum to maximum. For example, min
                // 0, max 10 and default 15 leave the value at 0.
                if (memCell.MemCellValueEditor == MemCellValueEditorTypes.SliderValue)
                {
                    try
                    {
                        if (!memCell.MemCellValueEditorParameter.IsNullOrEmpty())
                        {
                            MemCellEditorParametersHelper.Slider slider = new MemCellEditorParametersHelper.Slider(memCell.MemCellValueEditorParameter.Phrase);
                            MemCellHelper.ParseMemCellValueFromInt32(slider.Minimum, memCell);
                            if(slider.HasDefaultValue)
                                if (slider.DefaultValue >= slider.Minimum && slider.DefaultValue <= slider.Maximum)
                                    MemCellHelper.ParseMemCellValueFromInt32(slider.DefaultValue, memCell);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Error in ve" + VectorElementFileName + ", exception in 199, ", ex);
                    }
                }
                else if (memCell.MemCellValueEditor == MemCellValueEditorTypes.FloatSliderValue)
                {
                    if (!memCell.MemCellValueEditorParameter.IsNullOrEmpty())
                    {
                        try
                        {
                            MemCellEditorParametersHelper.FloatSlider slider = new MemCellEditorParametersHelper.FloatSlider(memCell.MemCellValueEditorParameter.Phrase);
                            // Float slider values are stored as integers scaled by 1000, so a
                            // minimum of 2.5 is written as 2500. The checked cast throws
                            // OverflowException when the scaled value leaves the Int32 range, and
                            // the catch below logs it.
                            MemCellHelper.ParseMemCellValueFromInt32(checked((int)(1000 * slider.Minimum)), memCell);
                            // Same range rule as the integer slider. The default is compared
                            // before scaling and written scaled by 1000.
                            if(slider.HasDefaultValue)
                                if (slider.DefaultValue >= slider.Minimum && slider.DefaultValue <= slider.Maximum)
                                    MemCellHelper.ParseMemCellValueFromInt32(checked((int)(1000 * slider.DefaultValue)), memCell);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Error in ve" + VectorElementFileName + ", exception in 218, ", ex);
                        }
                    }
                }
                else
                    if (memCell.MemCellValueEditor == MemCellValueEditorTypes.Text
                    || memCell.MemCellValueEditor == MemCellValueEditorTypes.ConstText
                    || memCell.MemCellValueEditor == MemCellValueEditorTypes.TextBlock)
                    {
                        if (!memCell.MemCellValueEditorParameter.IsNullOrEmpty())
                        {
                            try
                            {
                                char[] defaultCharValue = memCell.MemCellValueEditorParameter.Phrase.ToCharArray();
                                for (int i = 0; i < defaultCharValue.Length && i < memCell.Value.Length; ++i)
                                {
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error("Error in ve" + VectorElementFileName + ", exception in 238, ", ex);
                            }
                        }
                    }
                    else
                        if (memCell.MemCellValueEditor == MemCellValueEditorTypes.IntegerValue || memCell.MemCellValueEditor == MemCellValueEditorTypes.ConstIntegerValue)
                        {
                            // The digit test keeps signs and separators away from int.Parse, so a
                            // default such as -5 is ignored and the cell keeps its value. A digit
                            // string too long for Int32, such as 99999999999, still passes the
                            // test; int.Parse then throws OverflowException, which is caught and
                            // logged.
                            if (!memCell.MemCellValueEditorParameter.IsNullOrEmpty() && memCell.MemCellValueEditorParameter.Phrase.All(char.IsDigit))
                            {
                                try
                                {
                                    int defaultDataValue = int.Parse(memCell.MemCellValueEditorParameter.Phrase, CultureInfo.InvariantCulture.NumberFormat);
                                    MemCellHelper.ParseMemCellValueFromInt32(defaultDataValue, memCell);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("Error in ve" + VectorElementFileName + ", exception in 253, ", ex);
                                }
                            }
                        }
                        else
                            if (memCell.MemCellValueEditor == MemCellValueEditorTypes.OptionListCombo)
                            {
                                if (memCell.MemCellValueEditorParameter.IsNullOrEmpty() == false)
                                {
                                    try
                                    {
                                        //format: items: 1m, 2m, 5m, 10m;defaultItem:1m
                                        MemCellEditorParametersHelper.ComboBox comboBox = new MemCellEditorParametersHelper.ComboBox(memCell.MemCellValueEditorParameter.Phrase);
                                        String[] strings = comboBox.Items;
                                        // The cell value becomes the zero-based index of the
                                        // default among Items, not its text. For items 1m, 2m, 5m,
                                        // 10m and default 5m the value is 2. A default that
                                        // matches no item leaves the value as loaded.
                                        if (comboBox.HasDefaultValue)
                                        {
                                            for (int j = 0; j < strings.Length; ++j)
                                            {
                                                if (strings[j].Equals(comboBox.DefaultValue))
                                                {
                                                    MemCellHelper.ParseMemCellValueFromInt32(j, memCell);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        Log.Error("Error in ve" + VectorElementFileName + ", exception in 279, ", ex);
                                    }
                                }
                            }
            }
        }
        //-------------------------------------

        public void Clear()
        {
            // Empties the cells and bindings in place. Clearing RAMCells fires its change handler,
            // which already sets RAMSize to 0 before the explicit assignment below. Names,
            // tooltip, categories and the file name are kept.
            fROMCells.Clear();
            fRAMCells.Clear();
            fBindings.Clear();
            RAMSize = 0;
            Class = 0;
            Protocol = VEProtocol.Main;

            // A new 97-slot array drops every preset.
            Presets = new Preset[97];

            // VectorSubElements must be non-null here. Each sub-element is cleared before the
            // array is dropped.
            foreach (VSEInVEProperties vse in VectorSubElements) vse.Clear();
            // Replaced with an empty array rather than null, so the visibility setters,
            // BoundingRect and cloning still loop without error after Clear.
            VectorSubElements = new VSEInVEProperties[0];
        }

        public VEProperties CloneAsVEProperties()
        {
            // Builds a deep copy of cells, bindings, presets and sub-elements through each one's
            // Clone. ToolTip and VectorElementName are copied as references, so the clone shares
            // those XmlLocalString objects. Visibility flags, the selected Preset and the rotation
            // are not copied and keep the constructor's values.
            VEProperties clone = new VEProperties();

            //clone bindings
            foreach (Setter setter in this.Bindings)
            {
                clone.Bindings.Add((Setter)setter.Clone());
            }

            //clone romcells
            foreach (MEMCellData romCell in this.ROMCells)
            {
                clone.ROMCells.Add((MEMCellData)romCell.Clone());
            }
            //clone ramsize
            clone.RAMSize = this.RAMSize;
            //clone ramcells
            foreach (MEMCellData ramCell in this.RAMCells)
            {
                clone.RAMCells.Add((MEMCellData)ramCell.Clone());
            }
            //clone presets
            for (int i = 0; i < 97; ++i)
            {
                // A source array shorter than 97 leaves the remaining clone slots null, and
                // entries past index 96 are not copied.
                if (this.Presets.Length > i)
                {
                    if (this.Presets[i] == null) clone.Presets[i] = null;
                    else clone.Presets[i] = (Preset)this.Presets[i].Clone();
                }
                else
                {
                    clone.Presets[i] = null;
                }
            }
            //clone vses
            clone.VectorSubElements = new VSEInVEProperties[VectorSubElements.Length];
            // VectorSubElements must be non-null. Each sub-element is deep-copied through
            // CloneAsVSEInVEProperties.
            for (int i = 0; i < VectorSubElements.Length; ++i)
            {
                clone.VectorSubElements[i] = this.VectorSubElements[i].CloneAsVSEInVEProperties();
            }
            //end _vse clone

            clone.Class = this.Class;
            clone.Protocol = this.Protocol;
            clone.ToolTip = this.ToolTip;
            clone.VectorElementName = this.VectorElementName;
            clone.StructuralCategory = this.StructuralCategory;
            clone.FilterCategory = this.FilterCategory;
            clone.VectorElementFileName = this.VectorElementFileName;
            clone.CompatMode = this.CompatMode;

            return clone;
        }

        /// <summary>
        /// Appends copies of the source's cells and bindings to those already held instead of
        /// replacing them, so on a non-empty instance the lists are merged. Scalar fields,
        /// sub-elements and preset slots are overwritten.
        /// </summary>
        public void Assign(VEProperties source)
        {
            foreach (MEMCellData romCell in source.ROMCells)
                this.ROMCells.Add((MEMCellData)romCell.Clone());

            foreach (MEMCellData ramCell in source.RAMCells)
                this.RAMCells.Add((MEMCellData)ramCell.Clone());

            foreach (Setter setter in source.Bindings)
                this.Bindings.Add((Setter)setter.Clone());

            this.Class = source.Class;
            this.Protocol = source.Protocol;
            this.ToolTip = source.ToolTip;
            // This overrides the RAMSize that UpdateRamSize computed while the RAM cells were
            // being added above.
            this.RAMSize = source.RAMSize;
            this.VectorElementName = source.VectorElementName;
            this.VectorSubElements = new VSEInVEProperties[source.VectorSubElements.Length];
            for (int i = 0; i < source.VectorSubElements.Length; ++i)
                this.VectorSubElements[i] = source.VectorSubElements[i].CloneAsVSEInVEProperties();
            this.StructuralCategory = source.StructuralCategory;
            this.FilterCategory = source.FilterCategory;
            this.VectorElementFileName = source.VectorElementFileName;
            this.CompatMode = source.CompatMode;

            // Writes into the existing Presets array without reallocating it, so that array needs
            // at least 97 slots. Missing or null source slots become null.
            for (int i = 0; i < 97; ++i)
            {
                if (source.Presets.Length <= i || source.Presets[i] == null) this.Presets[i] = null;
                else this.Presets[i] = (Preset)source.Presets[i].Clone();
            }
        }

        #region Static public methods
        //--------------------------------------------------------------
        public static int GetClass(ResourceDescriptor rd)
        {
            // Reads the whole stream into a string and uses LINQ to XML to pick one child of the
            // root without running the full serializer. A missing Class element makes Element
            // return null, and reading Value then throws.
            using (Stream str = rd.GetStream())
            {
                using (StreamReader sr = new StreamReader(str))
                {
                    string xmlData = sr.ReadToEnd();
                    XDocument doc = XDocument.Parse(xmlData);
                    return Int32.Parse(doc.Root.Element("Class").Value);
                }
            }
        }
        public static VEProtocol GetProtocol(ResourceDescriptor rd)
        {
            using (Stream str = rd.GetStream())
            {
                using (StreamReader sr = new StreamReader(str))
                {
                    string xmlData = sr.ReadToEnd();
                    XDocument doc = XDocument.Parse(xmlData);
                    // Enum.Parse takes the member name as the serializer writes it, or a numeric
                    // string. Letter case must match.
                    return (VEProtocol)Enum.Parse(typeof(VEProtocol), doc.Root.Element("Protocol").Value);
                }
            }
        }
        //--------------------------------------------------------------
        public static string GetVEName(ResourceDescriptor rd)
        {
            using (Stream str = rd.GetStream())
            {
                using (StreamReader sr = new StreamReader(str))
                {
                    string xmlData = sr.ReadToEnd();
                    XDocument doc = XDocument.Parse(xmlData);
                    // A name element with no children, or without a DefaultPhrase child, yields an
                    // empty string instead of throwing. A missing VectorElementName element still
                    // throws on HasElements.
                    XElement element = doc.Root.Element("VectorElementName");
                    if (element.HasElements == false) return "";
                    if (element.Element("DefaultPhrase") == null) return "";
                    return doc.Root.Element("VectorElementName").Element("DefaultPhrase").Value;
                }
            }
        }


        //--------------------------------------------------------------
        public static VEProperties XmlDeserialize(ResourceDescriptor rd)
        {
            // Deserializes with the shared serializer, then gives every sub-element the descriptor
            // it came from, marks it as XML-loaded and seeds cell values. The stream stays open
            // until all of this is done, and callers receive an instance already in that state.
            VEProperties veProp;
            XmlSerializer szer = iVEPropertiesXMLSerializer;

            using (Stream str = rd.GetStream())
            {
                veProp = (VEProperties)szer.Deserialize(str);

                #region Inject ResourceDescriptor into every contained VSE
                // An XML document without the sub-element array leaves VectorSubElements null, and
                // this loop then throws.
                foreach (VSEInVEProperties vseRV in veProp.VectorSubElements)
                {
                    vseRV.InjectRootResourceDescriptor(rd);
                    vseRV.IsBinarySerialized = false;
                }
                #endregion
                // Must follow deserialization because it walks the loaded cells. Where an editor
                // parameter is set, it overwrites the stored value with the editor default.
                veProp.InitializeMemCells();
            }

            return veProp;
        }

        //--------------------------------------------------------------
        public static VEProperties BinaryDeserialize(ResourceDescriptor rd)
        {
            // Same flow as XmlDeserialize, but through BinaryFormatter. The constructor does not
            // run on binary deserialization, so NonSerialized members come back as default values:
            // the visibility flags false, the selected Preset zero and PropertyChanged null.
            VEProperties retVal;
            using (Stream str = rd.GetStream())
            {
                IFormatter formatter = new BinaryFormatter { Binder = CreateBinaryFileBinder() };
                retVal = (VEProperties)formatter.Deserialize(str);

                #region Inject ResourceDescriptor into every contained VSE
                foreach (VSEInVEProperties vseRV in retVal.VectorSubElements)
                {
                    vseRV.InjectRootResourceDescriptor(rd);
                    vseRV.IsBinarySerialized = true;
                }
                #endregion
                retVal.InitializeMemCells();
            }
            return retVal;
        }

        #endregion

        #region Simple Properties
        /// <summary>
        /// Backing fields for the cell and binding collections. The RAM one carries the change
        /// handler attached in the constructor.
        /// </summary>
        private  ObservableCollection<MEMCellData> fROMCells;
        private  ObservableCollection<MEMCellData> fRAMCells;

        private  ObservableCollection<Setter> fBindings;

       /// <summary>
       /// Each Setter is written as a Setter XML element. Replacing the collection raises
       /// PropertyChanged.
       /// </summary>
       [XmlArrayItem("Setter")]
        public ObservableCollection<Setter> Bindings
        {
            get { return fBindings; }
            set
            {
                fBindings = value;
                OnPropertyChanged("Bindings");
            }
        }

        /// <summary>
        /// Writes raw bytes into the RAM cell with that id and then re-runs every binding on that
        /// cell so visuals follow the new value. An unknown id throws from GetRAMCell before
        /// anything changes.
        /// </summary>
        public void UpdateRAMCell(int ramCellId, Byte[] newValue)
        {
            MEMCellData memCellRV = GetRAMCell(ramCellId);
            MemCellHelper.ParseMemCellValueFromByteArray(newValue, memCellRV);
            TriggerBindings(ramCellId);
        }

        /// <summary>
        /// For each Setter bound to the cell, the target sub-element must exist exactly once by
        /// name, or Single throws InvalidOperationException. The converter must turn byte[] into
        /// the setter's PropertyType, or an Exception is thrown, and the setters after it for that
        /// cell are not run.
        /// </summary>
        public void TriggerBindings(int ramCellId)
        {
            IEnumerable<Setter> setters = Bindings.Where(setter => setter.RAMCellId == ramCellId);
            foreach (Setter setter in setters)
            {
                string targetVSEName = setter.TargetVSEName;
                VSEInVEProperties vse = VectorSubElements.Where(vseRV => targetVSEName.Equals(vseRV.Name)).Single();
                // Type.GetType resolves a plain type name only in the core library and the calling
                // assembly. Any other PropertyType needs an assembly-qualified name.
                if (!ConvertersLibrary.ValidateConverter(setter.Converter, typeof(byte[]), System.Type.GetType(setter.PropertyType)))
                {
                    string str = string.Format("TriggerBindings error. Unable to use converter {0} to convert to type {1}.", setter.Converter, setter.PropertyType);
                    throw new Exception(str);
                }
                IValueConverter converter = ConvertersLibrary.GetConverter(setter.Converter);
                // The target property is looked up on PropertiesOfVisual by name and reused for
                // every visual the setter reaches.
                PropertyInfo propInfo = typeof(PropertiesOfVisual).GetProperty(setter.PropertyName);
                // Setter targets other than Group and Visual match no case, so nothing is written
                // for them.
                switch (setter.SetterTarget)
                {
                    case SetterTarget.Group:
                        ProcessGroupSetter(setter, vse, propInfo, converter, ramCellId);
                        break;
                    case SetterTarget.Visual:
                        ProcessVisualSetter(setter, vse, propInfo, converter, ramCellId);
                        break;
                }
            }
        }

        /// <summary>
        /// Unfreezes the named visual for the write and refreezes it only if it was frozen before,
        /// so its frozen state is preserved. The raw cell value is converted to PropertyType with
        /// the setter's parameter and the current thread culture.
        /// </summary>
        private void ProcessVisualSetter(Setter setter, VSEInVEProperties vse, PropertyInfo pi, IValueConverter vc, int ramCellId)
        {
            PropertiesOfVisual pov = vse.VSE.GetNamedVisual(setter.TargetName);
            bool wasFreezed = pov.Freezed;
            pov.Unfreeze();
            pi.SetValue(pov, vc.Convert(GetRAMCell(ramCellId).Value, Type.GetType(setter.PropertyType), setter.ConverterParameter, Thread.CurrentThread.CurrentCulture), null);
            if (wasFreezed) pov.Freeze();
        }

        /// <summary>
        /// Same write as ProcessVisualSetter, repeated for every visual in the named group. The
        /// cell value is read and converted again for each visual.
        /// </summary>
        private void ProcessGroupSetter(Setter setter, VSEInVEProperties vse, PropertyInfo pi, IValueConverter vc, int ramCellId)
        {
            List<PropertiesOfVisual> pov_s = vse.VSE.GetVisualsInGroup(setter.TargetName);
            foreach (PropertiesOfVisual pov in pov_s)
            {
                bool wasFreezed = pov.Freezed;
                pov.Unfreeze();
                pi.SetValue(pov, vc.Convert(GetRAMCell(ramCellId).Value, Type.GetType(setter.PropertyType), setter.ConverterParameter, Thread.CurrentThread.CurrentCulture), null);
                if (wasFreezed) pov.Freeze();
            }
        }
        #endregion

        #region MEM cells
        /// <summary>
        /// Byte total of all RAM cells as UpdateRamSize computes it. Clear, Assign and cloning also
        /// set it directly.
        /// </summary>
        private Int32 fRAMSize;
        public Int32 RAMSize
        {
            get { return fRAMSize; }
            set
            {
                fRAMSize = value;
                OnPropertyChanged("RAMSize");
            }
        }

        //--------------------------------------------------------
        public ObservableCollection<MEMCellData> ROMCells { get { return fROMCells; } set { fROMCells = value; OnPropertyChanged("ROMCells"); } }
        public ObservableCollection<MEMCellData> RAMCells { get { return fRAMCells; } set { fRAMCells = value; OnPropertyChanged("RAMCells"); } }

        /// <summary>
        /// Runs on every add, remove, replace, move or reset of the RAM collection.
        /// </summary>
        void fRAMCells_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateRamSize();
        }

        /// <summary>
        /// Renumbers RAM ids to their list positions and sums sizes: rich-input cells count their
        /// in/out size, others their simple size. For example, three cells of 1, 2 and 4 bytes get
        /// ids 0, 1 and 2 and a RAMSize of 7. Because ids follow position, GetRAMCell(int) and
        /// CalcRAMCellOffsetInBytes agree on which cell an id means.
        /// </summary>
        public void UpdateRamSize()
        {
            Int32 ramCount = 0;
            Int32 memCellsSize = 0;
            foreach (MEMCellData memCell in RAMCells)
            {
                memCell.Id = ramCount++;
                memCellsSize += MemCellHelper.IsMemCellRichInputSerializable(memCell.CellSize) ?
                    MemCellHelper.GetInOutSizeInBytes(memCell, false) : MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(memCell.CellSize);
            }

            RAMSize = memCellsSize;
        }

        /// <summary>
        /// Linear search by Id. When nothing matches, it throws ArgumentException with the full
        /// ToString dump of this element.
        /// </summary>
        public MEMCellData GetRAMCell(int ramCellId)
        {
            foreach (MEMCellData m in RAMCells)
            {
                if (m.Id == ramCellId)
                {
                    return m;
                }
            }
            throw new ArgumentException("GetRAMCell: no mem cell with id = " + ramCellId + ". " + ToString());
        }

        /// <summary>
        /// Matches the default phrase of each cell's Name and skips cells without one. The whole
        /// list is scanned, so a second match throws MemCellNameDuplicatedException, and no match
        /// throws MemCellNotExistException. Null or empty input throws ArgumentNullException.
        /// </summary>
        public MEMCellData GetRAMCell(string cellName)
        {
            if (string.IsNullOrEmpty(cellName)) throw new ArgumentNullException("cellName");
            MEMCellData searchedMemcell = null;
            foreach (MEMCellData m in RAMCells)
            {
                if (!m.Name.IsNullOrEmpty() && m.Name.DefaultPhrase.Equals(cellName))
                {
                    if (searchedMemcell != null) 
                        throw new MemCellNameDuplicatedException("Searched mem cell named '" + cellName + "' is duplicated.")
                        { SearchedCellName = cellName };
                    searchedMemcell = m;
                }
            }
            if (searchedMemcell == null) 
                throw new MemCellNotExistException("Searched mem cell named '" + cellName + "' does not exist.")
                { SearchedCellName = cellName };
            return searchedMemcell;
        }

        /// <summary>
        /// ROM ids are compared as stored. Nothing in this class renumbers them, unlike RAM ids.
        /// </summary>
        public MEMCellData GetROMCell(int romCellId)
        {
            foreach (MEMCellData m in ROMCells)
            {
                if (m.Id == romCellId)
                {
                    return m;
                }
            }
            throw new ArgumentException("GetROMCell: no mem cell with id = " + romCellId + ". " + ToString());
        }

        

        /// <summary>
        /// Same search as the RAM version, except that elementName and elementDesc return null when
        /// no ROM cell has them. Callers must handle a null result for those two names.
        /// </summary>
        public MEMCellData GetROMCell(string cellName)
        {
            if (string.IsNullOrEmpty(cellName)) throw new ArgumentNullException("cellName");
            MEMCellData searchedMemcell = null;
            foreach (MEMCellData m in ROMCells)
            {
                if (!m.Name.IsNullOrEmpty() && m.Name.DefaultPhrase.Equals(cellName))
                {
                    if (searchedMemcell != null)
                    {
                        throw new MemCellNameDuplicatedException("Searched mem cell named '" + cellName + "' is duplicated.")
                            { SearchedCellName = cellName };
                    }
                    searchedMemcell = m;
                }
            }

            if (searchedMemcell == null && cellName != "elementName" && cellName != "elementDesc")
            {
                throw new MemCellNotExistException("Searched mem cell named '" + cellName + "' does not exist.")
                    { SearchedCellName = cellName };
            }

            return searchedMemcell;
        }

        /// <summary>
        /// Treats the id as a list index and sums the sizes of the RAM cells before it, with the
        /// same size rule as UpdateRamSize. Sizes 1, 2 and 4 give offsets 0, 1 and 3. A negative id
        /// passes the first check, never equals a loop index and reaches the final
        /// ArgumentException.
        /// </summary>
        public Int32 CalcRAMCellOffsetInBytes(Int32 ramCellId)
        {
            if (ramCellId >= RAMCells.Count)
                throw new ArgumentException("CalcRAMCellOffsetInBytes: invalid ramCellId param = " + ramCellId
                    + ". Exceeds RAMCellsCount = " + RAMCells.Count + ". " + ToString());

            Int32 retVal = 0;
            for (Int32 i = 0; i < RAMCells.Count; ++i)
            {
                if (i == ramCellId) return retVal;
                retVal += MemCellHelper.IsMemCellRichInputSerializable(RAMCells[i].CellSize) ?
                    MemCellHelper.GetInOutSizeInBytes(RAMCells[i], false) : MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(RAMCells[i].CellSize);
            }
            throw new ArgumentException("CalcRAMCellOffsetInBytes: invalid ramCellId param = " + ramCellId + ". " + ToString());
        }

        /// <summary>
        /// Treats romCellId as a list index and sums the sizes of earlier ROM cells, skipping those
        /// whose Id is 100 or 101. Without dma every other cell counts its simple size. With dma,
        /// extended cells count as a DWord, rich-input cells count a Word, and others keep their
        /// simple size.
        /// </summary>
        public Int32 CalcROMCellOffsetInBytes(Int32 romCellId, bool dma = false)
        {
            if (romCellId >= ROMCells.Count)
                throw new ArgumentException("CalcROMCellOffsetInBytes: invalid romCellId param = " + romCellId
                    + ". Exceeds ROMCellsCount = " + ROMCells.Count + ". " + ToString());

            Int32 retVal = 0;

            for (Int32 i = 0; i < ROMCells.Count; ++i)
            {
                if (i == romCellId) return retVal;
                if (ROMCells[i].Id == NameRomId || ROMCells[i].Id == 101) continue; // skip id = 100 / 101 memcells - name / description

                if (dma)
                {
                    // check if its 32-bit memcel - in dma protocol
                    if (MemCellHelper.IsExtended(ROMCells[i].CellSize))
                        retVal += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.DWord);
                    else if (MemCellHelper.IsMemCellRichInputSerializable(ROMCells[i].CellSize))
                    {
                        // A rich-input cell with editor None and JoinWithIndex -1 adds only a
                        // Word. The same cell with an editor or a join index adds a Word plus the
                        // extra byte.
                        if (ROMCells[i].MemCellValueEditor == MemCellValueEditorTypes.None
                            && ROMCells[i].JoinWithIndex == -1)
                            retVal += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.Word);
                        else
                        {
                            retVal += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.Word);
                            retVal += 1; //byte with editor and join data
                        }

                    }
                    else retVal += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(ROMCells[i].CellSize);
                }
                else
                {
                    //simple type
                    retVal += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(ROMCells[i].CellSize);
                }
            }
            throw new ArgumentException("CalcROMCellOffsetInBytes: invalid romCellId param = " + romCellId + ". " + ToString());
        }

        /// <summary>
        /// Walks the ROM cells, adding CalcMemCellSizeInBytes, until the running offset equals the
        /// request exactly. With sizes 2 and 4, offset 0 returns the first cell and 2 the second.
        /// Offset 3 falls inside a cell and throws InvalidOffsetException carrying the offset, as
        /// does any offset past the end.
        /// </summary>
        public MEMCellData GetROMCellFromOffsetInBytes(int offsetOfMemCell)
        {
            Int32 offsetIter = 0;
            for (Int32 i = 0; i < ROMCells.Count; ++i)
            {
                if (offsetIter == offsetOfMemCell) return ROMCells[i];

                offsetIter += MemCellHelper.CalcMemCellSizeInBytes(ROMCells[i]);
            }
            InvalidOffsetException ioe = new InvalidOffsetException("VEProperties.GetROMcellFromOffsetInBytes: invalid offsetOfMemCell parameter '" 
                + offsetOfMemCell + "'. " + ToString())
                { Offset = offsetOfMemCell };
            throw ioe;
        }

        /// <summary>
        /// Uses the same size rule as UpdateRamSize and CalcRAMCellOffsetInBytes, so an offset
        /// returned by that method maps back to the same RAM cell.
        /// </summary>
        public MEMCellData GetRAMCellFromOffsetInBytes(int offsetOfMemCell)
        {
            Int32 offsetIter = 0;
            for (Int32 i = 0; i < RAMCells.Count; ++i)
            {
                if (offsetIter == offsetOfMemCell) return RAMCells[i];
                offsetIter += MemCellHelper.IsMemCellRichInputSerializable(RAMCells[i].CellSize) ?
                    MemCellHelper.GetInOutSizeInBytes(RAMCells[i], false) : MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(RAMCells[i].CellSize);
            }

            InvalidOffsetException ioe = new InvalidOffsetException("VEProperties.GetRAMcellFromOffsetInBytes: invalid offsetOfMemCell parameter '" 
                + offsetOfMemCell + "'." + ToString())
                { Offset = offsetOfMemCell };
            throw ioe;
        }

        /// <summary>
        /// Lazily yields the ROM cells and then the RAM cells. Changing either collection while
        /// this is being enumerated makes the underlying enumerator throw.
        /// </summary>
        public IEnumerable<MEMCellData> AllMemCells
        {
            get
            {
                foreach (MEMCellData memCell in ROMCells)
                    yield return memCell;

                foreach (MEMCellData memCell in RAMCells)
                    yield return memCell;
            }
        }

		/// <summary>
		/// Id that CalcROMCellOffsetInBytes leaves out of ROM offsets. Its name is one of the two
		/// that GetROMCell(string) may return null for.
		/// </summary>
		public static Int32 NameRomId { get { return 100; } }
		public static string NameRomName { get { return "elementName"; } }

        //--------------------------------------------------------
		#endregion

		
		#region Properties of VE
		private Int32 fClass;
		private XmlLocalString fVectorElementName;
        /// <summary>
        /// Kept out of both formats (NonSerialized here, XmlIgnore on the property), so it is null
        /// after loading until assigned. InitializeMemCells puts it into its log messages.
        /// </summary>
        [NonSerialized]
        private String fVectorElementFileName;
        
		private XmlLocalString fToolTip;
		private VEStructuralCategory fStructuralCategory;
		private VEFilterCategory fFilterCategory;
		private VEProtocol fProtocol;

        /// <summary>
        /// NonSerialized only affects BinaryFormatter. In XML the visibility values travel through
        /// the public properties below.
        /// </summary>
        [NonSerialized]
        public bool fAreInputVSEsVisible;
        [NonSerialized]
        public bool fAreVSEsOnUserView;
        [NonSerialized]
        public bool fAreOutputVSEsVisible;
        
        /// <summary>
        /// The selected preset is kept in neither format, so a loaded instance starts at the
        /// ComposePreset member with value 0.
        /// </summary>
        [NonSerialized]
        private ComposePreset fPreset;
        /// <summary>
        /// Rotation in degrees, set only by Rotate. It is private, so XML does not store it, but
        /// the binary format does. The values 90 and 270 make GetCurrentPreset look for the _90
        /// preset.
        /// </summary>
        private Int32 mRotate;

        public Int32 Class { get { return fClass; } set { fClass = value; OnPropertyChanged("Class"); } }
        public XmlLocalString VectorElementName { get { return fVectorElementName; } set { fVectorElementName = value; OnPropertyChanged("VectorElementName"); } }
        
        [XmlIgnoreAttribute()]
        public String VectorElementFileName { get { return fVectorElementFileName; } set { fVectorElementFileName = value; OnPropertyChanged("VectorElementFileName"); } }
        
        public XmlLocalString ToolTip { get { return fToolTip; } set { fToolTip = value; OnPropertyChanged("ToolTip"); } }
        public VEStructuralCategory StructuralCategory { get { return fStructuralCategory; } set { fStructuralCategory = value; OnPropertyChanged("StructuralCategory"); } }
        public VEFilterCategory FilterCategory { get { return fFilterCategory; } set { fFilterCategory = value; OnPropertyChanged("FilterCategory"); } }
        public VEProtocol Protocol { get { return fProtocol; } set { fProtocol = value; OnPropertyChanged("Protocol"); } }
        /// <summary>
        /// Enum.GetName returns null for a value that matches no VEProtocol member.
        /// </summary>
        public string ProtocolName { get { return Enum.GetName(typeof(VEProtocol), fProtocol); } }

		/// <summary>
		/// Unions the transformed bounds of every sub-element that IsStrangeNameVse does not flag.
		/// A transform is first taken from the default preset's change, but whenever a current
		/// preset exists it replaces that, even with nothing. Sub-elements without a visible change
		/// are left out. GetCurrentPreset may throw when the selected slot is empty.
		/// </summary>
		[XmlIgnoreAttribute]
		public Rect BoundingRect
		{
			get
			{
				double minX = double.MaxValue;
				double minY = double.MaxValue;
				double maxX = double.MinValue;
				double maxY = double.MinValue;
                foreach (VSEInVEProperties vse in this.VectorSubElements)
                {
                    if (VEInVDProperties.IsStrangeNameVse(vse.Name))
                        continue;
					Rect vseRect = vse.VSE.BoundingRect;
					TransformGroup transform = null;

                    Preset defPreset = GetDefaultPreset();
                    PresetVSEChanges defChanges = defPreset?.GetChangeFor(vse.Name);

                    if (defChanges != null && defChanges.IsVisible)
                    {
                        // The pivot for rotation and mirroring is the rect's center moved by the
                        // preset translation, that is, the center after the translate step of
                        // CalcTransform.
                        Point center = vseRect.GetCenterPoint();
                        center.Offset(defChanges.TranslateX, defChanges.TranslateY);
                        transform = CalcTransform(defChanges, center);
                    }

                    Preset currentPreset = GetCurrentPreset();

					if (currentPreset != null)
					{
						PresetVSEChanges changes = currentPreset.GetChangeFor(vse.Name);
                        transform = null;
                        if (changes != null && changes.IsVisible)
                        {
                            Point center = vseRect.GetCenterPoint();
                            center.Offset(changes.TranslateX, changes.TranslateY);
                            transform = CalcTransform(changes, center);
                        }
					}
                    if (transform == null)
						continue;
					vseRect = transform.TransformBounds(vseRect);
					// Transformed rects (0,0,10,10) and (5,-2,10,4) give min 0 and -2 and max 15
					// and 10, so the result is (0,-2,15,12).
					if (vseRect.Left <= minX) minX = vseRect.Left;
					if (vseRect.Top <= minY) minY = vseRect.Top;
					if (vseRect.Right >= maxX) maxX = vseRect.Right;
					if (vseRect.Bottom >= maxY) maxY = vseRect.Bottom;
				}
				// The bounds are still at their sentinels when no sub-element contributed, and the
				// element then reports Rect.Empty.
				if (maxX < minX || maxY < minY)
					return Rect.Empty;
				return new Rect(minX, minY, (maxX - minX), (maxY - minY));
			}
		}
		/// <summary>
		/// Chains translate, then rotate, then mirror. The center passed in must already include
		/// the translation so rotation and mirroring pivot on the moved element. Mirroring is a
		/// scale of -1 about that center. With LeftToRight and center x 50, x 40 maps to 60.
		/// </summary>
		private TransformGroup CalcTransform(PresetVSEChanges changes, Point centerPoint)
		{
			double cx = centerPoint.X;
			double cy = centerPoint.Y;
			TranslateTransform translate = new TranslateTransform(changes.TranslateX, changes.TranslateY);
			RotateTransform rotate = new RotateTransform(changes.RotateAngle, cx, cy);
			double sx = 1;
			double sy = 1;
			switch (changes.Mirror)
			{
				case MirrorType.None:
					break;
				case MirrorType.LeftToRight:
					sx = -1;
					break;
				case MirrorType.TopToBottom:
					sy = -1;
					break;
				case MirrorType.Both:
					sx = -1;
					sy = -1;
					break;
			}
			ScaleTransform mirror = new ScaleTransform(sx, sy, cx, cy);
			TransformGroup transform = new TransformGroup();
			transform.Children.Add(translate);
			transform.Children.Add(rotate);
			transform.Children.Add(mirror);
			return transform;
		}

		/// <summary>
		/// Each entry is written as a VectorSubElement XML element. The array is null until it is
		/// assigned or loaded.
		/// </summary>
		[XmlArrayItem("VectorSubElement")]
		public VSEInVEProperties[] VectorSubElements { get; set; }

		/// <summary>
		/// Returns the first sub-element with exactly that name, or null. Unlike TriggerBindings,
		/// it does not reject duplicates.
		/// </summary>
		public VSEInVEProperties GetVSEByName(string sourceVSEName)
		{
			foreach (VSEInVEProperties vse in VectorSubElements)
			{
				if (vse.Name.Equals(sourceVSEName))
				{
					return vse;
				}
			}
			return null;
		}

        /// <summary>
        /// Stores the flag and pushes it to each current sub-element. Sub-elements assigned later
        /// do not get it from this setter.
        /// </summary>
        public bool AreInputVSEsVisible
        {
            get { return fAreInputVSEsVisible; }
            set
            {
                fAreInputVSEsVisible = value;
                if (VectorSubElements == null) return;
                foreach (VSEInVEProperties vse in this.VectorSubElements)
                {
                    vse.AreInputsVisible = value;
                }
            }
        }

        /// <summary>
        /// Same pattern as AreInputVSEsVisible, applied to each sub-element's IsOnUserView.
        /// </summary>
        public bool AreVSEsOnUserView
        {
            get { return fAreVSEsOnUserView; }
            set {
                fAreVSEsOnUserView = value;
                if (VectorSubElements == null) return;
                foreach (VSEInVEProperties vse in this.VectorSubElements)
                {
                    vse.IsOnUserView = value;
                }
            }
        }

        /// <summary>
        /// Same pattern as AreInputVSEsVisible, applied to each sub-element's AreOutputsVisible.
        /// </summary>
        public bool AreOutputVSEsVisible
        {
            get { return fAreOutputVSEsVisible; }
            set {
                fAreOutputVSEsVisible = value;
                if (VectorSubElements == null) return;
                foreach (VSEInVEProperties vse in this.VectorSubElements)
                {
                    vse.AreOutputsVisible = value;
                }
            }
        }
		#endregion

		#region Presets

        /// <summary>
        /// The selected preset. Its integer value indexes Presets.
        /// </summary>
        [XmlIgnore]
		public ComposePreset Preset
		{
			get { return fPreset; }
			set { fPreset = value; OnPropertyChanged("Preset"); }
		}
		/// <summary>
		/// Each slot is written as a Preset element. CloneAsVEProperties and ActivePresets check
		/// Length before indexing. CreateOrGetPreset, GetDefaultPreset and GetSpecifiedPreset index
		/// directly and throw IndexOutOfRangeException past the end.
		/// </summary>
		[XmlArrayItem("Preset")]
		public Preset[] Presets { get; set; }
        /// <summary>
        /// Scans only the first 48 slots and stops at the end of a shorter array. It lists non-null
        /// presets whose name does not end in _90. In CompatMode it also lists presets with no
        /// name. With names Default, null and X_90, it returns [Default] normally and [Default,
        /// unnamed] in CompatMode.
        /// </summary>
        public IEnumerable<Preset> ActivePresets
        {
            get
            {
                List<Preset> outList = new List<Preset>(48);
                try
                {
                    for (Int32 i = 0; i < 48; ++i)
                    {
                        if (Presets.Length > i)
                        {
                            if (Presets.Length <= i) continue;
                            bool isAssignedDefaultName = Presets[i]?.Name != null ? true : false;
                            bool isUnmodifiedPreset = Presets[i]?.Name?.EndsWith("_90") == false;
                            if (CompatMode && !isAssignedDefaultName)
                            {
                                if (Presets[i] != null && !isUnmodifiedPreset) outList.Add(Presets[i]);
                            }
                            else
                            {
                                if (Presets[i] != null && Presets[i].Name != null && isUnmodifiedPreset) outList.Add(Presets[i]);
                            }
                        }
                        else break;
                    }
                }
                catch(Exception ex)
                {
                    string message = ex.Message;
                }
                return outList;
            }
        }

		/// <summary>
		/// Lazily fills the slot for this ComposePreset with a new empty Preset, so later calls for
		/// the same value return the same object.
		/// </summary>
		public Preset CreateOrGetPreset(ComposePreset preset)
		{
			Preset p = Presets[(int)preset];
			if (p == null)
			{
				p = new Preset();
				Presets[(int)preset] = p;
			}
			return p;
		}

		/// <summary>
		/// May return null when the Default slot is empty. BoundingRect and FillWithDefaultPreset
		/// test for that.
		/// </summary>
		public Preset GetDefaultPreset()
		{
			return Presets[(int)ComposePreset.Default];
		}

        /// <summary>
        /// Uses the selected Preset as an index, and an index past the array returns null. After
        /// Rotate stored 90 or 270, Default first tries the Default_90 slot and returns it if
        /// filled. Enum.Parse throws if ComposePreset has no such member. Otherwise the plain slot
        /// is used, and it must be filled or ApplicationException is thrown.
        /// </summary>
        public Preset GetCurrentPreset()
        {
            Int32 i = (Int32)Preset;
            // Configuration and Unknown have no slot: no preset applies.
            if (i >= Presets.Length)
                return null;
            if (mRotate == 90 || mRotate == 270)
            {
                string rpn = Preset.ToString();
                rpn += "_90";
                Preset p90 = Presets[(Int32)Enum.Parse(typeof(ComposePreset), rpn)];
                if (p90 != null)
                {
                    if (p90.Name == null)
                    {
                        // Naming the preset after its member here is what lets ActivePresets list
                        // it, and its _90 suffix is what keeps it out of that list.
                        p90.Name = rpn;
                    }
                    return p90;
                }
            }
            if (Presets[i] == null)
            {
                throw new ApplicationException("VE '" + VectorElementName.DefaultPhrase + "' has no preset at index = " + i);
            }
            Preset p = Presets[(int)Preset];
            // The plain slot gets its member name on first use in the same way.
            if (p.Name == null)
            {
                p.Name = Preset.ToString();
            }
            return Presets[(int)Preset];
        }
		/// <summary>
		/// Direct slot read. It returns null for an empty slot.
		/// </summary>
		public Preset GetSpecifiedPreset(ComposePreset specifiedPreset)
		{
			return Presets[(int)specifiedPreset];
		}
		
        /// <summary>
        /// Same as the full overload with zero extra translation.
        /// </summary>
        public void FillWithDefaultPreset(AddVectorSubElementDelegate vseAdder, System.Windows.Media.Visual parent, double scale)
		{
			FillWithDefaultPreset(vseAdder, parent, scale, 0, 0);
		}

        /// <summary>
        /// Builds a display-only copy of each sub-element at the given scale and shifts it by the
        /// given translation plus the default preset's translation for that sub-element. It then
        /// applies that change's rotation, mirror and visibility and passes the copy to vseAdder.
        /// Only the default preset is used, never the selected one. Scale must be non-zero and both
        /// arguments non-null.
        /// </summary>
        public void FillWithDefaultPreset(AddVectorSubElementDelegate vseAdder, System.Windows.Media.Visual parent, double scale, double translateX, double translateY)
		{
            if (vseAdder == null) throw new ArgumentNullException("vseAdder");
            if (parent == null) throw new ArgumentNullException("parent");
            if (scale == 0) throw new ArgumentException("FillWithDefaultPreset: scale is 0!");

            foreach (VSEInVEProperties vse in VectorSubElements)
            {
                DisplayOnlyVectorSubElement displayOnlyVse = vse.CreateDisplayOnlyVSE(parent, scale);
                displayOnlyVse.TranslateX = translateX;
                displayOnlyVse.TranslateY = translateY;
                Preset defaultPreset = GetDefaultPreset();
                PresetVSEChanges chgs = null;
                if (defaultPreset != null)
                {
                    // SingleOrDefault throws InvalidOperationException if the default preset holds
                    // two changes for the same sub-element name.
                    chgs = defaultPreset.Changes.Where(defPC => defPC.VSEName != null && defPC.VSEName.Equals(vse.Name)).SingleOrDefault();
                }
                if (chgs != null)
                {
                    displayOnlyVse.TranslateX += chgs.TranslateX;
                    displayOnlyVse.TranslateY += chgs.TranslateY;
                    displayOnlyVse.RotateAngle = chgs.RotateAngle;
                    displayOnlyVse.Mirror = chgs.Mirror;
                    // Each visual is unfrozen for the write and frozen afterwards, so all of them
                    // end up frozen whatever their state before.
                    for (int i = 0; i < displayOnlyVse.Count; i++)
                    {
                        displayOnlyVse[i].Properties.Unfreeze();
                        displayOnlyVse[i].Properties.Visible = chgs.IsVisible;
                        displayOnlyVse[i].Properties.Freeze();
                    }
                }
                vseAdder(displayOnlyVse);
            }
		}

		/// <summary>
		/// For each sub-element with a change in the current preset, or in the default preset when
		/// no current preset applies, passes the offsets, that change's translation, rotation and
		/// mirror, and this element's BoundingRect to the sub-element. BoundingRect is evaluated
		/// again for each sub-element. GetCurrentPreset may throw when the selected slot is empty.
		/// </summary>
		public void FixBoundingRectOfVectorSubElements(double offsetX, double offsetY, bool separatePreset)
		{
			foreach (VSEInVEProperties vseRV in this.VectorSubElements)
			{
                if (VEInVDProperties.IsStrangeNameVse(vseRV.Name))
                    continue;
				Preset preset = GetCurrentPreset();
				if (preset != null)
				{
					PresetVSEChanges changes = preset.GetChangeFor(vseRV.Name);
					if (changes != null)
					{
						vseRV.FixBoundingRect(offsetX, changes.TranslateX, offsetY, changes.TranslateY, changes.RotateAngle, changes.Mirror, BoundingRect, separatePreset);
					}
				}
				else
				{
					// This branch is reached only when GetCurrentPreset returned null, and it
					// needs a filled Default slot.
					Preset defaultPreset = GetDefaultPreset();
					PresetVSEChanges changes = defaultPreset.GetChangeFor(vseRV.Name);
					if (changes != null)
					{
						vseRV.FixBoundingRect(offsetX, changes.TranslateX, offsetY, changes.TranslateY, changes.RotateAngle, changes.Mirror, BoundingRect, separatePreset);
					}
				}
			}
		}
		#endregion

        /// <summary>
        /// The cell lookups and offset methods append this text to their exception messages, so
        /// those messages list every cell. VectorElementName and ToolTip must be non-null.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append("VEProperties: Protocol " + Protocol.ToString());
            str.Append("; Class = " + fClass + "; VectorElementName = " + VectorElementName.DefaultPhrase);
            str.Append("; Tooltip = " + ToolTip.DefaultPhrase);
            str.Append("; RAMSize = " + RAMSize + "; StructuralCategory = " + StructuralCategory);
            str.Append("; FilterCategory = " + FilterCategory + "; CurrentPreset = " + Preset);
            str.Append("; AreInputVSEsVisible = " + AreInputVSEsVisible.ToString() + "; AreOutputVSEVisible = " + AreOutputVSEsVisible.ToString());
            str.Append("; AreVSEsOnUserView = " + AreVSEsOnUserView.ToString());
            str.Append("; ROMCells: ");
            foreach (MEMCellData romCell in ROMCells)
            {
                str.Append("; Id = " + romCell.Id);
                str.Append("; Size = " + romCell.CellSize);
                str.Append("; Value = " + romCell.Value);
                str.Append("; IsDisplayable = " + romCell.IsDisplayable.ToString());
                str.Append("; IsQuickUpdateable = " + romCell.IsQuickUpdateable.ToString());
                str.Append(": Editor = " + romCell.MemCellValueEditor);
                if (!romCell.MemCellValueEditorParameter.IsNullOrEmpty())
                {
                    str.Append("; EditorParam = " + romCell.MemCellValueEditorParameter.Phrase);
                }
            }
            str.Append("; RAMCells: ");
            foreach (MEMCellData ramCell in RAMCells)
            {
                str.Append("; Id = " + ramCell.Id);
                str.Append("; Size = " + ramCell.CellSize);
                str.Append("; Value = " + ramCell.Value);
                str.Append("; IsDisplayable = " + ramCell.IsDisplayable.ToString());
                str.Append("; IsQuickUpdateable = " + ramCell.IsQuickUpdateable.ToString());
                str.Append(": Editor = " + ramCell.MemCellValueEditor);
                if (!ramCell.MemCellValueEditorParameter.IsNullOrEmpty())
                {
                    str.Append("; EditorParam = " + ramCell.MemCellValueEditorParameter.Phrase);
                }
            }
            
            return str.ToString();
        }

        /// <summary>
        /// Only the angle is stored. It then selects the _90 presets in GetCurrentPreset and so
        /// affects BoundingRect and FixBoundingRectOfVectorSubElements.
        /// </summary>
        public void Rotate(int rotate, Point globalCenter, bool addVETranslation, double translateX, double translateY, double scale)
        {
            mRotate = rotate;
        }
    }
}
