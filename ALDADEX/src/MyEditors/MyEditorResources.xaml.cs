/*
 * Backs a XAML resource dictionary of property-grid editor templates: it returns each template by
 * key and handles the events of the controls inside them. Most handlers start from the sender's
 * DataContext, a PropertyItemValue. Its Value is the edited collection or object, and its
 * ParentProperty.Component is the TELBENIAComposeSerializationHelper being edited. Memory-cell
 * handlers add, delete and reorder MEMCellData in a ROM or RAM list, then report deletes and moves
 * back to the helper with the cell's index. Setter-dialog handlers find sibling controls by their
 * XAML names in the same parent Grid, and preset handlers edit the helper's Presets slots and its
 * active Preset.
 */
namespace ALDADEX.MyEditors
{
    using Dialogs;
    using ALDADEX.TELBENIA;
    using HConvLib;
    using WELLERO.Model;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Utils.Localisation;
    using WpfPropertyGrid;
    using DataGrid = System.Windows.Controls.DataGrid;
    using Setter = WELLERO.Model.Setter;

    public partial class MyEditorResources : ResourceDictionary
    {
        public MyEditorResources()
            : base()
        {
            // InitializeComponent loads the XAML entries; the keyed getters below find nothing
            // until it has run.
            this.InitializeComponent();
        }

        public DataTemplate MEMCellsTemplate_Inline
        {
            // The key must match the template's x:Key in the XAML; a missing key gives null, while
            // an entry of another type makes the cast throw InvalidCastException.
            get { return (DataTemplate)this["MEMCellsTemplate_Inline"]; }
        }

        public DataTemplate MEMCellsTemplate_Extended
        {
            get { return (DataTemplate)this["MEMCellsTemplate_Extended"]; }
        }

        public DataTemplate SettersTemplate_Inline
        {
            get { return (DataTemplate)this["SettersTemplate_Inline"]; }
        }

        public DataTemplate SettersTemplate_Extended
        {
            get { return (DataTemplate)this["SettersTemplate_Extended"]; }
        }

        public DataTemplate SelectedVectorSubElementEditorTemplate
        {
            get { return (DataTemplate)this["SelectedVectorSubElementEditorTemplate"]; }
        }

        public DataTemplate PresetsEditorTemplate
        {
            get { return (DataTemplate)this["PresetsEditorTemplate"]; }
        }

        public DataTemplate GlobalTooltipEditorTemplate
        {
            get { return (DataTemplate)base["GlobalTooltipEditorTemplate"]; }
        }

        public DataTemplate LongTextEditorTemplate
        {
            get { return (DataTemplate)base["LongTextEditorTemplate"]; }
        }

        protected void btnROMHeader_Click(object sender, RoutedEventArgs e)
        {
            // Both casts assume the button sits in a template whose DataContext is a
            // PropertyItemValue; any other sender or context throws InvalidCastException.
            ButtonBase btn = (ButtonBase)sender;
            PropertyItemValue pair = (PropertyItemValue)btn.DataContext;
            ObservableCollection<MEMCellData> cells = pair.Value as ObservableCollection<MEMCellData>;
            TELBENIAComposeSerializationHelper helper = pair.ParentProperty.Component as TELBENIAComposeSerializationHelper;
            // Appends one cell per name in ROMcellNames, in array order, after the cells already
            // present; nothing is cleared first, so a second click adds a second full header. A
            // name array longer than the nine handled indices throws partway through, after the
            // earlier cells have been added.
            for (int i = 0; i < TELBENIAComposeSerializationHelper.ROMcellNames.Length; ++i)
            {
                MEMCellData cell = ConstructROMHeaderCell(i, helper);
                cells.Add(cell);
            }
        }

        /// <summary>
        /// Builds the fixed ROM header cell for position idx. The display name comes from
        /// ROMcellNames[idx] while the id and description come from the switch, so the array order
        /// must match the case order. All cells are Byte-sized except NodeID, whose size follows
        /// the helper's protocol.
        /// </summary>
        private MEMCellData ConstructROMHeaderCell(int idx, TELBENIAComposeSerializationHelper parent)
        {
            string cellId = "";
            // An idx outside the array throws IndexOutOfRangeException here, before the switch
            // could reach its default.
            string cellName = TELBENIAComposeSerializationHelper.ROMcellNames[idx];
            string cellDescription = "";
            MEMCellSize cellSize = MEMCellSize.Byte;

            switch (idx)
            {
                case 0:
                    cellId = "Protocol";
                    cellDescription = "System type for different transmision type.";
                    break;
                case 1: 
                    cellId = "Class";
                    cellDescription = "Class of this object.";
                    break;
                case 2:
                    cellId = "RouterID";
                    cellDescription = "Unique router ID for this object.";
                    break;
                case 3:
                    cellId = "NetworkID";
                    cellDescription = "Unique Network ID for this object in router's networks.";
                    break;
                case 4:
                    cellId = "ObjectID";
                    cellDescription = "Unique ID of this object.";
                    break;
                case 5:
                    cellId = "ParentID";
                    cellDescription = "ID of parent object ( that this object belongs to ).";
                    break;
                case 6:
                    cellId = "Preset";
                    cellDescription = "Preset number of this object.";
                    break;
                case 7:
                    cellId = "Tag";
                    cellDescription = "Extra byte for custom use.";
                    break;
                case 8:
                    cellId = "NodeID";
                    cellDescription = "Unique Node ID for this object in network.";
                    // Needs a non-null parent. Example: idx 8 with Protocol MCP62 gives id
                    // "NodeID", size HalfByte and localisation ids "MemCellNodeID_Name" and
                    // "MemCellNodeID_Description". MCP, MCPx and MCPs give Byte, and any protocol
                    // not listed keeps the Byte set above.
                    switch (parent.Protocol)
                    {
                        case VEProtocol.MCP:
                        case VEProtocol.MCPx:
                        case VEProtocol.MCPs:
                            cellSize = MEMCellSize.Byte;
                            break;
                        case VEProtocol.MCP62:
                            cellSize = MEMCellSize.HalfByte;
                            break;
                    }
                    break;
                default: throw new NotImplementedException("Unknown cell type " + cellName);
            }

            return ConstructMemCell(cellId, cellName, cellDescription, cellSize);
        }

        /// <summary>
        /// Maps a display label to the cell's id, default name, description and size. "Type" and
        /// "Class" both yield the id "Class", so their cells share the localisation ids
        /// "MemCellClass_Name" and "MemCellClass_Description" while carrying different default
        /// phrases. Sizes are Byte or None per the table, and an unknown label throws
        /// NotImplementedException.
        /// </summary>
        private MEMCellData ConstructROMHeaderCell(string name)
        {
            string cellId = "";
            string cellName = "";
            string cellDescription = "";
            MEMCellSize cellSize = MEMCellSize.None;

            switch (name)
            {
                case "Type":   cellId = "Class"; cellName = "Type Number";   cellDescription = "Type number of this object.";  cellSize = MEMCellSize.Byte; break;
                case "Ver Major": cellId = "VersionMajor"; cellName = "Version Major";   cellDescription = "Major version number of this object.";  cellSize = MEMCellSize.None; break;
                case "Ver Minor": cellId = "VersionMinor"; cellName = "Version Minor"; cellDescription = "Minor version number of this object."; cellSize = MEMCellSize.None; break;
                case "Object ID": cellId = "ObjectID"; cellName = "Object ID";  cellDescription = "Unique ID of this object.";   cellSize = MEMCellSize.Byte; break;
                case "Parent ID": cellId = "ParentID"; cellName = "Parent ID";  cellDescription = "ID of parent object ( that this object belongs to )."; cellSize = MEMCellSize.Byte; break;
                case "Pos X":     cellId = "PosX";     cellName = "Pos X";  cellDescription = "Horizontal position.";  cellSize = MEMCellSize.Byte; break;
                case "Pos Y":     cellId = "PosY";     cellName = "Pos Y";  cellDescription = "Vertical position."; cellSize = MEMCellSize.Byte; break;
                case "Preset":    cellId = "Preset";   cellName = "Preset";  cellDescription = "Preset number of this object."; cellSize = MEMCellSize.None; break;
                case "Conn Mode": cellId = "ConnectionMode"; cellName = "Connection Mode";  cellDescription = "0 - none, 1 - warning, 2 - alarm"; cellSize = MEMCellSize.None; break;
                case "Bat Level": cellId = "BatteryLevel";  cellName = "Battery Level"; cellDescription = "0 - low, 1 - remove, 2 - good"; cellSize = MEMCellSize.None; break;
                case "Conn":      cellId = "Connection";     cellName = "Connection"; cellDescription = "0 - no connection during 40 minutes"; cellSize = MEMCellSize.None; break;
                case "Tag":       cellId = "Tag";     cellName = "Tag";  cellDescription = "Extra byte for custom use."; cellSize = MEMCellSize.None; break;
                case "Class":       cellId = "Class";     cellName = "Class";  cellDescription = "Class of this object."; cellSize = MEMCellSize.Byte; break;
                default: throw new NotImplementedException("Unknown cell type " + name);
            }

            return ConstructMemCell(cellId, cellName, cellDescription, cellSize);
        }

        /// <summary>
        /// Adds one cell chosen by the clicked button's caption, using the same table as the
        /// label-based ConstructROMHeaderCell except that the object id button reads "ID" and there
        /// is no "Class" entry. There is no default case: an unmatched caption leaves empty strings
        /// and MEMCellSize.None, giving a cell with the ids "MemCell_Name" and
        /// "MemCell_Description". Example: caption "Pos X" adds a Byte cell with id "PosX".
        /// </summary>
        protected void anyBtnAddPreset_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase btn = (ButtonBase)sender;
            PropertyItemValue pair = (PropertyItemValue)btn.DataContext;
            ObservableCollection<MEMCellData> cells = pair.Value as ObservableCollection<MEMCellData>;

            string cellId = "";
            string cellName = "";
            string cellDescription = "";
            MEMCellSize cellSize = MEMCellSize.None;

            // Content is matched through ToString, so the caption must be a plain string;
            // non-string content yields its type name and matches no case.
            switch (btn.Content.ToString())
            {
                case "Type":   cellId = "Class"; cellName = "Type Number";   cellDescription = "Type number of this object.";  cellSize = MEMCellSize.Byte; break;
                case "Ver Major": cellId = "VersionMajor"; cellName = "Version Major";   cellDescription = "Major version number of this object.";  cellSize = MEMCellSize.None; break;
                case "Ver Minor": cellId = "VersionMinor"; cellName = "Version Minor";   cellDescription = "Minor version number of this object."; cellSize = MEMCellSize.None; break;
                case "ID":     cellId = "ObjectID";     cellName = "Object ID";  cellDescription = "Unique ID of this object.";   cellSize = MEMCellSize.Byte; break;
                case "Parent ID": cellId = "ParentID";   cellName = "Parent ID";  cellDescription = "ID of parent object ( that this object belongs to )."; cellSize = MEMCellSize.Byte; break;
                case "Pos X":     cellId = "PosX";       cellName = "Pos X";  cellDescription = "Horizontal position.";  cellSize = MEMCellSize.Byte; break;
                case "Pos Y":     cellId = "PosY";       cellName = "Pos Y";  cellDescription = "Vertical position."; cellSize = MEMCellSize.Byte; break;
                case "Preset":    cellId = "Preset";     cellName = "Preset";  cellDescription = "Preset number of this object.";  cellSize = MEMCellSize.None; break;
                case "Conn Mode": cellId = "ConnectionMode"; cellName = "Connection Mode";  cellDescription = "0 - none, 1 - warning, 2 - alarm";  cellSize = MEMCellSize.None; break;
                case "Bat Level": cellId = "BatteryLevel";  cellName = "Battery Level"; cellDescription = "0 - low, 1 - remove, 2 - good";  cellSize = MEMCellSize.None; break;
                case "Conn":      cellId = "Connection";    cellName = "Connection"; cellDescription = "0 - no connection during 40 minutes";  cellSize = MEMCellSize.None; break;
                case "Tag":       cellId = "Tag";           cellName = "Tag";  cellDescription = "Extra byte for custom use.";  cellSize = MEMCellSize.None; break;
            }

            MEMCellData cell = ConstructMemCell(cellId, cellName, cellDescription, cellSize);

            cells.Add(cell);
        }

        /// <summary>
        /// Wraps the id, name and description into a MEMCellData whose Name and Description are
        /// XmlLocalString keys built as "MemCell" + id + "_Name" or "_Description", with the given
        /// text as default phrase. Example: id "Tag" gives "MemCellTag_Name". The size goes to the
        /// constructor and again to CellSize; the initializer runs after the constructor, so
        /// CellSize ends as cellSize.
        /// </summary>
        private MEMCellData ConstructMemCell(string cellId, string cellName, string cellDescription, MEMCellSize cellSize)
        {
            return new MEMCellData(cellSize)
                {
                    Name = new XmlLocalString()
                    {
                        Id = "MemCell" + cellId + "_Name",
                        DefaultPhrase = cellName
                    },
                    Description = new XmlLocalString()
                    {
                        Id = "MemCell" + cellId + "_Description",
                        DefaultPhrase = cellDescription
                    },
                    CellSize = cellSize
                };
        }

        protected void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase btn = (ButtonBase)sender;
            // The button's Tag must hold the DataGrid whose selection is acted on.
            DataGrid dgrid = (DataGrid)btn.Tag;
            PropertyItemValue pair = (PropertyItemValue)btn.DataContext;
            ObservableCollection<MEMCellData> data = pair.Value as ObservableCollection<MEMCellData>;
            int idx = 0;
            TELBENIAComposeSerializationHelper helper = pair.ParentProperty.Component as TELBENIAComposeSerializationHelper;

            // ToArray snapshots the selection, because removing rows from the bound collection
            // changes SelectedItems while it is being enumerated. Example: if SelectedItems lists
            // the rows at indices 2 and 5 in that order, the second sits at 4 once the first is
            // removed, so the helper gets 2 and then 4.
            foreach (var item in dgrid.SelectedItems.OfType<MEMCellData>().ToArray())
            {
                // The helper is notified of each removed row with its index at the moment of its
                // removal; with an empty selection it is not notified.
                idx = data.IndexOf(item);

                data.Remove(item);
                // The list kind is decided by reference equality with helper.ROMCells; any other
                // collection is reported as RAM.
                helper.OnMemCellDeleted(idx, (data == helper.ROMCells)? MemCellType.ROMCell : MemCellType.RAMCell);
            }

            //hack to refresh background color
            Style stl = dgrid.RowStyle;
            // Assigning the same Style again would not change the property, so the null step is
            // what makes the grid re-apply it to its rows.
            dgrid.RowStyle = null;                    
            dgrid.RowStyle = stl;
        }

        /// <summary>
        /// Moves a single selected row one place up; with two or more rows selected it returns at
        /// once, and with none the loop body never runs.
        /// </summary>
        protected void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase btn = (ButtonBase)sender;
            DataGrid dgrid = (DataGrid)btn.Tag;
            PropertyItemValue pair = (PropertyItemValue)btn.DataContext;
            TELBENIAComposeSerializationHelper helper = pair.ParentProperty.Component as TELBENIAComposeSerializationHelper;
            ObservableCollection<MEMCellData> data = pair.Value as ObservableCollection<MEMCellData>;

            if (dgrid.SelectedItems.Count > 1)
                return;

            foreach (var item in dgrid.SelectedItems.OfType<MEMCellData>().ToArray())
            {
                int idx = data.IndexOf(item);
                
                if (idx > 0)
                {
                    // Inserting first shifts the original to idx+1, which RemoveAt then drops.
                    // Example: [A,B,C] with B at 1: Insert(0,B) gives [B,A,B,C], RemoveAt(2) gives
                    // [B,A,C]. The helper gets the old index 1 and true for upward.
                    data.Insert(idx - 1, item);
                    data.RemoveAt(idx + 1);
                    helper.OnMemCellMoved(idx, 
                        (data == helper.ROMCells) ? MemCellType.ROMCell : MemCellType.RAMCell, true);
                }

                // For the first row idx is 0, so selection stays at 0 and the helper, as nothing
                // moved, is not notified.
                dgrid.SelectedIndex = (idx - 1 >= 0) ? (idx - 1) : 0;
            }

            //hack to refresh background color
            Style stl = dgrid.RowStyle;
            dgrid.RowStyle = null;                    
            dgrid.RowStyle = stl;
        }

        /// <summary>
        /// Mirror of btnMoveUp_Click for one row moving down, with the same selection limits.
        /// </summary>
        protected void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase btn = (ButtonBase)sender;
            DataGrid dgrid = (DataGrid)btn.Tag;
            PropertyItemValue pair = (PropertyItemValue)btn.DataContext;
            ObservableCollection<MEMCellData> data = pair.Value as ObservableCollection<MEMCellData>;
            TELBENIAComposeSerializationHelper helper = pair.ParentProperty.Component as TELBENIAComposeSerializationHelper;

            if (dgrid.SelectedItems.Count > 1)
                return;

            foreach (var item in dgrid.SelectedItems.OfType<MEMCellData>().ToArray())
            {
                int idx = data.IndexOf(item);

                // For the last row nothing moves, and the helper is told of no move.
                if (idx < data.Count - 1)
                {
                    // Inserting at idx+2 puts the copy after the next row, and RemoveAt(idx) drops
                    // the original, which still sits before it. Example: [A,B,C] with A at 0:
                    // Insert(2,A) gives [A,B,A,C], RemoveAt(0) gives [B,A,C], and the helper gets
                    // 0 and false. For the second-to-last row idx+2 equals Count, which Insert
                    // accepts as an append.
                    data.Insert(idx + 2, item);
                    data.RemoveAt(idx);
                    helper.OnMemCellMoved(idx, 
                        (data == helper.ROMCells) ? MemCellType.ROMCell : MemCellType.RAMCell, false);
                }

                // Keeps the selection on the moved row. Example with three rows: idx 0 gives 1;
                // idx 1 fails 2 < 2 and takes Count-1, which is also 2; the last row, idx 2, stays
                // at 2.
                dgrid.SelectedIndex = (idx + 1 < data.Count - 1) ? (idx + 1) : (data.Count - 1);
            }

            //hack to refresh background color
            Style stl = dgrid.RowStyle;
            dgrid.RowStyle = null;                    
            dgrid.RowStyle = stl;
        }

        protected void cmbVSETypes_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            // The items are the enum's member names as strings, so SelectedItem is a string, not
            // an enum value.
            cmb.ItemsSource = Enum.GetNames(typeof(WELLERO.VectorSubElements.VectorSubElementType));
        }

        protected void cmbRAMCells_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            PropertyItemValue pair = (PropertyItemValue)cmb.DataContext;
            TELBENIAComposeSerializationHelper helper = pair.ParentProperty.Component as TELBENIAComposeSerializationHelper;
            // SelectedValuePath makes SelectedValue the cell's Id, which btnAdd_Click later parses
            // as an int; each entry shows its name's default phrase.
            cmb.ItemsSource = helper.RAMCells;
            cmb.DisplayMemberPath = "Name.DefaultPhrase";
            cmb.SelectedValuePath = "Id";
        }

        #region Dialog

        protected void cmbTarget_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            // Uses the same string-name approach as cmbVSETypes_Loaded; btnAdd_Click parses the
            // chosen name back into a SetterTarget.
            cmb.ItemsSource = Enum.GetNames(typeof(WELLERO.Model.SetterTarget));
        }

        /// <summary>
        /// Expects the combo box to sit directly in a Grid that also holds controls named
        /// "textBlockGroupOrVisual" and "cmbGroupOrVisual", and expects its DataContext Value to be
        /// a TELBENIAComposeVSE.
        /// </summary>
        protected void cmbTarget_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            var grid = cmb.Parent as Grid;
            var textBlock = (TextBlock)LogicalTreeHelper.FindLogicalNode(grid, "textBlockGroupOrVisual");

            if (cmb.SelectedItem != null)
            {
                textBlock.Text = cmb.SelectedItem.ToString();
                PropertyItemValue pair = (PropertyItemValue)cmb.DataContext;
                TELBENIAComposeVSE vse = (TELBENIAComposeVSE)pair.Value;
                ComboBox cmbVOrG = (ComboBox)LogicalTreeHelper.FindLogicalNode(grid, "cmbGroupOrVisual");

                // The chosen name decides what the second list offers: "Visual" lists the VSE's
                // NamedVisuals and "Group" its Groups. Any other SetterTarget name throws
                // ArgumentException, so a new target member needs its own branch here.
                if (textBlock.Text == "Visual")
                {
                    cmbVOrG.ItemsSource = vse.NamedVisuals;
                }
                else if (textBlock.Text == "Group")
                {
                    cmbVOrG.ItemsSource = vse.Groups;
                }
                else
                    throw new ArgumentException("MyEditorResources.cmbTarget_SelectionChanged");
            }
            else
            {
                // With no selection only the label changes; the group or visual list keeps its
                // previous source.
                textBlock.Text = "???";
            }
        }

        protected void cmbProperties_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cmb = sender as ComboBox;

            // Only public instance properties are offered, as PropertyInfo objects, so the
            // handlers downstream cast SelectedItem back to PropertyInfo, and the list shows each
            // Name.
            PropertyInfo[] props = typeof(WELLERO.PropertiesOfVisuals.PropertiesOfVisual).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            cmb.ItemsSource = props.Select(prop => prop);
            cmb.DisplayMemberPath = "Name";
        }

        protected void cmbProperties_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            var grid = cmb.Parent as Grid;
            var textBox = (TextBox)LogicalTreeHelper.FindLogicalNode(grid, "textBoxPrType");
            var cmbConverters = (ComboBox)LogicalTreeHelper.FindLogicalNode(grid, "cmbConverters");

            if (cmb.SelectedItem != null)
            {
                // The text box gets the PropertyInfo's string form, and the converter list is
                // reloaded with the names ConvertersLibrary returns for a byte[] source and the
                // chosen property's type, so it follows the current property.
                textBox.Text = cmb.SelectedItem.ToString();
                cmbConverters.ItemsSource = ConvertersLibrary.GetConverterNames(typeof(byte[]), ((PropertyInfo)cmb.SelectedItem).PropertyType);
            }
            else
            {
                textBox.Text = "";
                cmbConverters.ItemsSource = null;
            }
        }

        protected void txtBoxVSEName_TextChanged(object sender, TextChangedEventArgs args)
        {
            TextBox txt = sender as TextBox;
        }
        
        protected void cmbVSETypes_SelectionChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Fills the memory-cell list for the helper's selected VSE, reading the PropertyItemValue
        /// from the parent StackPanel rather than from the combo box itself.
        /// </summary>
        public void cmbRAMorROMDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            StackPanel spnl = (StackPanel)cmb.Parent;

            PropertyItemValue pair = (PropertyItemValue)spnl.DataContext;
            TELBENIAComposeSerializationHelper helper = pair.ParentProperty.Component as TELBENIAComposeSerializationHelper;
            // Because the list is cleared first, a missing helper or selection, or a VSE type that
            // is neither ROM nor RAM kind, leaves an empty list instead of the previous one.
            cmb.ItemsSource = null;
            if (helper != null && helper.SelectedVectorSubElement != null)
            {
                TELBENIAComposeVSE vse = helper.SelectedVectorSubElement;
                switch (vse.Type)
                {
                    // ROM-kind VSEs bind to ROMCells and the RAM kinds in the next group to
                    // RAMCells; both select the entry whose Id equals the VSE's MemCellId.
                    case WELLERO.VectorSubElements.VectorSubElementType.RomCheck:
                    case WELLERO.VectorSubElements.VectorSubElementType.RomVisualBinding:
                        cmb.ItemsSource = helper.ROMCells;
                        cmb.DisplayMemberPath = "Name.DefaultPhrase";
                        cmb.SelectedValuePath = "Id";
                        cmb.SelectedValue = vse.MemCellId;
                        // Sets the shown text to the matching cell's name; if several cells share
                        // the Id the last one wins, and with no match the text is left as it is.
                        foreach (var item in helper.ROMCells)
                        {
                            if (item.Id.Equals(vse.MemCellId))
                                cmb.Text = item.Name.DefaultPhrase;
                        }
                        break;
                    case WELLERO.VectorSubElements.VectorSubElementType.RamSetter:
                    case WELLERO.VectorSubElements.VectorSubElementType.RamCheck:
                    case WELLERO.VectorSubElements.VectorSubElementType.RamVisualBinding:
                        cmb.ItemsSource = helper.RAMCells;
                        cmb.DisplayMemberPath = "Name.DefaultPhrase";
                        cmb.SelectedValuePath = "Id";
                        cmb.SelectedValue = vse.MemCellId;
                        foreach (var item in helper.RAMCells)
                        {
                            if (item.Id.Equals(vse.MemCellId))
                                cmb.Text = item.Name.DefaultPhrase;
                        }
                        break;
                }
            }
        }

        protected void cmbRAMOrROMBinding_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            // A null selection, as when cmbRAMorROMDataContextChanged clears the list, returns
            // early so the VSE keeps its MemCellId.
            if (cmb.SelectedValue == null)
                return;

            // Here the DataContext is expected to be the VSE itself; for any other context nothing
            // is written.
            var vse = cmb.DataContext as TELBENIAComposeVSE;

            if (vse != null)
            {
                // The unboxing cast requires the cell Id to be stored as an int; any other boxed
                // type throws InvalidCastException.
                vse.MemCellId = (int)cmb.SelectedValue;
            }
        }

        /// <summary>
        /// Resets the setter form whenever the target VSE name changes: all four lists are emptied,
        /// the target and property lists are refilled, and the converter parameter is cleared. The
        /// group or visual list and the converter list stay empty until a target and a property are
        /// chosen, since their SelectionChanged handlers fill them.
        /// </summary>
        protected void textBoxVSENameReadOnly_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            var grid = txtBox.Parent as Grid;

            var cmbTargetName = (ComboBox)LogicalTreeHelper.FindLogicalNode(grid, "cmbTarget");
            var cmbGroupOrVisual = (ComboBox)LogicalTreeHelper.FindLogicalNode(grid, "cmbGroupOrVisual");
            var cmbProperties = (ComboBox)LogicalTreeHelper.FindLogicalNode(grid, "cmbProperties");
            var cmbConverters = (ComboBox)LogicalTreeHelper.FindLogicalNode(grid, "cmbConverters");
            var txtParameter = (TextBox)LogicalTreeHelper.FindLogicalNode(grid, "textBoxConvParam");
            
            cmbTargetName.ItemsSource = null;
            cmbGroupOrVisual.ItemsSource = null;
            cmbProperties.ItemsSource = null;
            cmbConverters.ItemsSource = null;

            cmbTargetName.ItemsSource = Enum.GetNames(typeof(WELLERO.Model.SetterTarget));

            PropertyInfo[] props = typeof(WELLERO.PropertiesOfVisuals.PropertiesOfVisual).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            cmbProperties.ItemsSource = props.Select(prop => prop);
            cmbProperties.DisplayMemberPath = "Name";

            txtParameter.Text = "";
        }

        /// <summary>
        /// Builds a Setter from the current form and appends it to the helper's Bindings; the
        /// controls are found by name in the button's parent Grid.
        /// </summary>
        protected void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var pair = (PropertyItemValue)button.DataContext;
                var helper = pair.ParentProperty.Component as TELBENIAComposeSerializationHelper;      
                var grid = button.Parent as Grid;

                var cmbCellNames = (ComboBox)LogicalTreeHelper.FindLogicalNode(grid, "cmbRAMCells");
                var txtVSEName = (TextBox)LogicalTreeHelper.FindLogicalNode(grid, "textBoxVSENameReadOnly");
                var cmbTargetName = (ComboBox)LogicalTreeHelper.FindLogicalNode(grid, "cmbTarget");
                var cmbGroupOrVisual = (ComboBox)LogicalTreeHelper.FindLogicalNode(grid, "cmbGroupOrVisual");
                var cmbProperties = (ComboBox)LogicalTreeHelper.FindLogicalNode(grid, "cmbProperties");
                var cmbConverters = (ComboBox)LogicalTreeHelper.FindLogicalNode(grid, "cmbConverters");
                var txtParameter = (TextBox)LogicalTreeHelper.FindLogicalNode(grid, "textBoxConvParam");

                // Nothing is added until a RAM cell, a target and a property are selected.
                if (cmbCellNames.SelectedValue == null || cmbTargetName.SelectedItem == null || cmbProperties.SelectedItem == null)
                {
                    return;
                }
                // SelectedValue holds the cell Id set through SelectedValuePath in
                // cmbRAMCells_Loaded; it is turned to text and parsed back to an int.
                int cellId = int.Parse(cmbCellNames.SelectedValue.ToString());
                string vseName = txtVSEName.Text;
                // The target comes from the combo's Text, which equals the chosen enum name, and
                // is parsed back into SetterTarget. The group or visual name, converter and
                // parameter may be empty strings.
                string targetName = cmbTargetName.Text;
                string groupOrVisualName = cmbGroupOrVisual.Text;
                string propName = cmbProperties.Text;
                // The property type is stored as its assembly-qualified name string rather than as
                // a Type.
                string propType = ((PropertyInfo)cmbProperties.SelectedItem).PropertyType.AssemblyQualifiedName;
                string convName = cmbConverters.Text;
                string convParam = txtParameter.Text;

                var setter = 
                    new Setter
                    {
                        RAMCellId = cellId,
                        TargetVSEName = vseName,
                        SetterTarget = (SetterTarget)Enum.Parse(typeof(SetterTarget), targetName),
                        TargetName = groupOrVisualName,
                        PropertyName = propName,
                        PropertyType = propType,
                        Converter = convName,
                        ConverterParameter = convParam,
                    };

                // There is no duplicate check, so clicking twice with the same form adds two equal
                // setters.
                helper.Bindings.Add(setter);
            }
        }
        
        protected void listBoxSetters_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ListBox lst = (ListBox)sender;

            var grid = (Grid)lst.Parent;

            // The delete button is found by name in the list box's parent Grid and is enabled only
            // while a setter is selected.
            Button btn = (Button)LogicalTreeHelper.FindLogicalNode(grid, "btnDeleteSetter");

            if (lst.SelectedIndex >= 0 && lst.SelectedItem != null)
                btn.IsEnabled = true;
            else
                btn.IsEnabled = false;
        }

        protected void btnDeleteSetter_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase btn = (ButtonBase)sender;
            PropertyItemValue pair = (PropertyItemValue)btn.DataContext;
            ObservableCollection<Setter> setters = pair.Value as ObservableCollection<Setter>;
            // The button's Tag must hold the ListBox; with nothing selected, Remove gets null and
            // leaves the collection unchanged.
            ListBox lst = (ListBox)btn.Tag;
          
            setters.Remove((Setter)lst.SelectedItem);
        }
        #endregion

        /// <summary>
        /// Opens AddPresetDialog modally on the helper; ShowDialog blocks until the dialog closes,
        /// and its result is not read here.
        /// </summary>
        protected void btnAddPreset_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase btn = (ButtonBase)sender;
            PropertyItemValue pair = (PropertyItemValue)btn.DataContext;
            TELBENIAComposeSerializationHelper helper = (TELBENIAComposeSerializationHelper)pair.ParentProperty.Component;

            AddPresetDialog apd = new AddPresetDialog(helper);
            apd.ShowDialog();
        }

        /// <summary>
        /// Deletes the active preset after confirmation, refusing the default preset and an empty
        /// slot.
        /// </summary>
        protected void btnDeletePreset_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase btn = (ButtonBase)sender;
            PropertyItemValue pair = (PropertyItemValue)btn.DataContext;
            TELBENIAComposeSerializationHelper helper = (TELBENIAComposeSerializationHelper)pair.ParentProperty.Component;

            if (helper.Preset == WELLERO.Model.ComposePreset.PrDefault)
            {
                System.Windows.MessageBox.Show(
                    "Default preset cannot be deleted.",
                    "Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Hand);
            }
            else
            {
                // The enum's numeric value is used directly as the index into Presets.
                int activePreset = (int)helper.Preset;
                if (helper.Presets[activePreset] == null)
                {
                    System.Windows.MessageBox.Show(
                        "Preset is not created yet.",
                        "Error",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Hand);
                }
                else
                {
                    WPFMessageBox wpfMessageBox = new WPFMessageBox();
                    wpfMessageBox.Message = "Delete current preset?";
                    wpfMessageBox.ShowDialog();

                    switch (wpfMessageBox.ButtonClicked)
                    {
                        case WPFMessageBox.ButtonClickedEnum.Yes:
                            helper.Presets[activePreset].Changes.Clear();
                            helper.Presets[activePreset] = null;

                            // Every slot after the deleted one shifts down by one, so no gap
                            // remains; the loop reads up to index 96, so Presets needs at least 97
                            // slots. allPresetsEmptyAbove records whether any later preset
                            // existed.
                            bool allPresetsEmptyAbove = true;
                            for (int i = (activePreset + 1); i < 97; ++i)
                            {
                                if (helper.Presets[i] != null)
                                    allPresetsEmptyAbove = false;
                                helper.Presets[i - 1] = helper.Presets[i];
                                helper.Presets[i] = null;
                            }

                            // Picks the new active preset. Example: with presets in slots up to 3,
                            // deleting active 2 moves slot 3 down to 2, so the active index stays
                            // 2 and now shows the former slot 3. Deleting 3 instead leaves nothing
                            // above, so the active index drops to 2. Enum.Parse accepts the number
                            // as a string.
                            if (allPresetsEmptyAbove)
                                helper.Preset = (WELLERO.Model.ComposePreset)Enum.Parse(typeof(WELLERO.Model.ComposePreset), (activePreset - 1).ToString());
                            else
                                helper.Preset = (WELLERO.Model.ComposePreset)Enum.Parse(typeof(WELLERO.Model.ComposePreset), (activePreset).ToString());
                            break;
                        // No and Cancel both leave the presets untouched.
                        case WPFMessageBox.ButtonClickedEnum.No:
                            break;
                        case WPFMessageBox.ButtonClickedEnum.Cancel:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// After confirmation, empties every slot from 1 to 96 and makes the default preset active.
        /// Slot 0 is kept, and unlike single deletion, the dropped presets' Changes lists are not
        /// cleared.
        /// </summary>
        protected void btnDeleteAllPresets_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase btn = (ButtonBase)sender;
            PropertyItemValue pair = (PropertyItemValue)btn.DataContext;
            TELBENIAComposeSerializationHelper helper = (TELBENIAComposeSerializationHelper)pair.ParentProperty.Component;

            WPFMessageBox wpfMessageBox = new WPFMessageBox();
            wpfMessageBox.Message = "Delete all presets except the default?";
            wpfMessageBox.ShowDialog();

            switch (wpfMessageBox.ButtonClicked)
            {
                case WPFMessageBox.ButtonClickedEnum.Yes:
                    for (int i = 1; i < 97; ++i)
                    {
                        helper.Presets[i] = null;
                    }
                    helper.Preset = WELLERO.Model.ComposePreset.PrDefault;
                    break;
                case WPFMessageBox.ButtonClickedEnum.No:
                    break;
                case WPFMessageBox.ButtonClickedEnum.Cancel:
                    break;
            }
        }

        /// <summary>
        /// The cast requires the property value to be an XmlLocalString; the modal dialog receives
        /// that same instance.
        /// </summary>
        protected void btnEditLongText_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase btn = (ButtonBase)sender;
            PropertyItemValue pair = (PropertyItemValue)btn.DataContext;

            EditLongTextDialog eltd = new EditLongTextDialog((XmlLocalString)pair.Value);
            eltd.ShowDialog();
        }
    }
}
