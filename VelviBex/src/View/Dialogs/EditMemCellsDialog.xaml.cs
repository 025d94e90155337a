/*
 * Lets the user edit the memory cells of one vector element in a WPF dialog. Installer-editable
 * cells are edited straight away. User-editable cells wait until the element's RAM has been read
 * from the board: a worker thread sends the request, the reply arrives in ReadRam, and the UI
 * thread splits the bytes into the cells. Each editor control (slider, combo box, time picker,
 * text box) registers itself in a list when it loads. Dependency rules between cells look up other
 * editors in those lists, and ContentRendered replays the combo box and slider handlers once every
 * editor exists. Closing flushes the text bindings, checks the validation error count, and then
 * cancels, blocks the close, or runs the accept command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using VelviBex.Model;
using VelviBex.ViewModel;
using VelviBex.ViewModel.Converters;
using static VelviBex.ViewModel.HomeDrawingViewModel.EventBroker;
using WELLERO.Helpers;
using WELLERO.Model;
using Utils.Localisation;
using IRamReader = VelviBex.Model.IRamReader;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Interaction logic for EditMemCellsDialog.xaml
    /// </summary>
    public partial class EditMemCellsDialog : System.Windows.Window, IRamReader
    {
        /// <summary>
        /// The read reply starts with this many header bytes, and its first two hold the start
        /// address, low byte first. Cell bytes begin at this offset, and a valid reply is the RAM
        /// size plus this many bytes long.
        /// </summary>
        private const int ReadRamHeader = 3;

        /// <summary>
        /// Private field to keep values.
        /// </summary>
        private SuggestedMemCellsEditorWindowEventArgs fEditorParams;

        /// <summary>
        /// Combo boxes registered once each by ComboBoxOptions_OnLoaded. They are replayed on
        /// ContentRendered, and Slider_OnValueChanged checks them to see whether a combo box
        /// already owns a neighbour cell's link.
        /// </summary>
        private readonly List<ComboBox> _comboBoxesDependency = new List<ComboBox>();

        /// <summary>
        /// Filled on every slider Loaded event with no duplicate check. Lookups by cell Id always
        /// take the first matching slider.
        /// </summary>
        private readonly List<Slider> _sliders = new List<Slider>();
        /// <summary>
        /// Flushed on ContentRendered and on Closing. The entries without a binding are also
        /// refilled after a successful RAM read.
        /// </summary>
        private readonly List<TextBox> _tbs = new List<TextBox>();

        /// <summary>
        /// Filled once per picker by TimePicker_Loaded.
        /// </summary>
        private readonly List<AC.AvalonControlsLibrary.Controls.TimePicker> _timePickers =
            new List<AC.AvalonControlsLibrary.Controls.TimePicker>();

        /// <summary>
        /// Used here only to build the RAM index table that gives the element's start address.
        /// </summary>
        private readonly CorrelationsManager iCorrelations;
        /// <summary>
        /// Holds a copy of the last valid read reply, header included. It is written in ReadRam and
        /// read on the UI thread after the dispatch.
        /// </summary>
        private byte[] iReadRam;
        /// <summary>
        /// False only between the start of a RAM read in the Loaded handler and the end of
        /// ReadRamForIdThreadFinished.
        /// </summary>
        private bool iWorkFinished;
        private Uri iErrorBitmapUR32;

        /// <summary>
        /// Net count of validation errors kept by Border_Error. Closing refuses to accept while it
        /// is above zero.
        /// </summary>
        private int iErrorsCount;

        /// <summary>
        /// Both values are set in the Loaded handler before the read thread starts. They are used
        /// for the request and again to check the reply.
        /// </summary>
        private int iVEStartRamAddress;
        private int iVERamSize;

        public EditMemCellsDialog(SuggestedMemCellsEditorWindowEventArgs editorParams, CorrelationsManager correlations,
            HomeDrawingViewModel viewModel)
        {
            // Must run first: the EditorParams setter below writes to named controls that exist
            // only after this call.
            InitializeComponent();
            Closing += EditMemCellsDialog_Closing;
            this.iCorrelations = correlations;
            // Assigns through the property rather than the field, so the title and the item list
            // are filled here.
            this.EditorParams = editorParams;

            this.iWorkFinished = true;

            // User cells show the query panel until the RAM read finishes. Any other cell type
            // leaves both panels as the markup declares them.
            switch (this.EditorParams.CellType)
            {
                case MemCellType.EditableByInstaller:
                {
                    this.EditCellsPanel.Visibility = Visibility.Visible;
                    this.QueryRamPanel.Visibility = Visibility.Hidden;
                    break;
                }
                case MemCellType.EditableByUser:
                {
                    this.QueryRamPanel.Visibility = Visibility.Visible;
                    this.EditCellsPanel.Visibility = Visibility.Hidden;
                    break;
                }
            }
            // Loaded starts the RAM read for user cells. ContentRendered runs after the item
            // templates have loaded their editors, so the lists are filled by then.
            this.Loaded += EditMemCellsDialog_Loaded;
            ContentRendered += EditMemCellsDialog_ContentRendered;
            
            DataContextChanged += OnDataContextChanged;
            ParentViewModel = viewModel;
        }

        public HomeDrawingViewModel ParentViewModel { get; set; }

        #region Events

        /// <summary>
        /// Applies to installer cells only. It reruns each combo box load handler and each slider
        /// value handler with null event data, so links and clamping are applied once every editor
        /// exists. It then pushes each bound text box's text to its source so validation errors are
        /// counted.
        /// </summary>
        private void EditMemCellsDialog_ContentRendered(object sender, EventArgs e)
        {
            switch (fEditorParams.CellType)
            {
                case MemCellType.EditableByInstaller:
                {
                    foreach (var cb in _comboBoxesDependency)
                    {
                        ComboBoxOptions_OnLoaded(cb, null);
                    }

                    foreach (var slider in _sliders)
                    {
                        Slider_OnValueChanged(slider, null);
                    }

                    foreach (var tb in _tbs)
                    {
                        var bindingExpression = tb.GetBindingExpression(TextBox.TextProperty);
                        if (bindingExpression != null) bindingExpression.UpdateSource();
                    }

                    break;
                }
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            Debug.WriteLine("DataContext changed!");
        }

        /// <summary>
        /// Registers the picker once, then shows the cell as a count of minutes read from its first
        /// two bytes, low byte first. Bytes 0x5A, 0x02 give 0x025A = 602 minutes, shown as 10:02.
        /// If parsing the dependency config throws, the error is logged and the picker still loads.
        /// </summary>
        private void TimePicker_Loaded(object sender, RoutedEventArgs e)
        {
            var tp = (AC.AvalonControlsLibrary.Controls.TimePicker) sender;
            if (!this._timePickers.Contains(tp)) this._timePickers.Add(tp);

            var mcd = (MEMCellData) tp.DataContext;
            var vl = mcd.Value[0] | (mcd.Value[1] << 8);

            try
            {
                if (mcd.DependentCellsConfig != null)
                {
                    mcd.ParseDependentCellsConfig();
                }
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger("AppFlowLog").Error("TimePicker dependency setting error", ex);
            }

            tp.MaxTime = TimeSpan.FromHours(24);
            tp.HourMaxValue = 24;
            tp.MinuteMaxValue = 59;
            tp.SelectedTime = TimeSpan.FromMinutes(vl);
            // Subscribed only after the initial SelectedTime is set, so showing the loaded value
            // does not write it back to the cell.
            tp.SelectedTimeChanged += TimePicker_SelectedTimeChanged;
        }

        /// <summary>
        /// For a dependent cell, keeps the chosen time at least one minute on one side of the
        /// target cell's time. With the target at 480 (08:00) and TimeMax, a pick of 450 is reset
        /// to 481 (08:01); with TimeMin, a pick of 500 is reset to 479. The final minutes are then
        /// written back to this cell's bytes.
        /// </summary>
        private void TimePicker_SelectedTimeChanged(object sender, AC.AvalonControlsLibrary.Controls.TimeSelectedChangedRoutedEventArgs e)
        {
            var tp = (AC.AvalonControlsLibrary.Controls.TimePicker) sender;
            var mcd = (MEMCellData) tp.DataContext;

            if (mcd.DependentCellsConfig != null)
            {

                if (mcd.DependendencyConfig == null) mcd.ParseDependentCellsConfig();

                // The target cell must appear exactly once in MemCells, or Single throws.
                var targetCell = EditorParams.MemCells.Single(m => m.Id == mcd.DependendencyConfig.CellNo);

                var targetCellVl = targetCell.Value[0] | (targetCell.Value[1] << 8);
                var cellVl = tp.SelectedTime.TotalMinutes;

                switch (mcd.DependendencyConfig.GroupTargetType)
                {
                    case TargetType.TimeMax:
                    {
                        if (cellVl <= targetCellVl + 1) tp.SelectedTime = TimeSpan.FromMinutes(targetCellVl + 1);
                        break;
                    }
                    case TargetType.TimeMin:
                    {
                        if (cellVl >= targetCellVl - 1) tp.SelectedTime = TimeSpan.FromMinutes(targetCellVl - 1);
                        break;
                    }
                }
            }

            // Converts the whole minutes to a 4-byte int in the machine's byte order before
            // handing them to the parser.
            var vl = BitConverter.GetBytes((int) tp.SelectedTime.TotalMinutes);
            MemCellHelper.ParseMemCellValueFromByteArray(vl, mcd);
        }

        /// <summary>
        /// Handles two kinds of cell. A grouped cell with no config of its own is clamped against
        /// the slider of the cell just before it (Id - 1) in the same group, if that cell has a
        /// parsed config. Under Max it may not drop below that slider, so a move to 3 against a
        /// parent at 5 snaps back to 5; under Min it may not rise above it. A cell with its own
        /// config links itself to its target cell's slider through the config's action. The event
        /// data is not used, which is why ContentRendered can pass null.
        /// </summary>
        private void Slider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = (Slider) sender;
            var myMemCell = (MEMCellData) slider.DataContext;
            // The window's DataContext must be the editor parameters, or this cast throws.
            var globalDataContext = (SuggestedMemCellsEditorWindowEventArgs) DataContext;

            if ((myMemCell.CellGroupId != 0) && string.IsNullOrEmpty(myMemCell.DependentCellsConfig))
            {
                var group = globalDataContext.MemCells.Where(p => p.CellGroupId.Equals(myMemCell.CellGroupId));
                var neighbors = group.Where(z => z.Id == (myMemCell.Id - 1));
                var memCellDatas = neighbors as MEMCellData[] ?? neighbors.ToArray();
                // Nothing is clamped when the group has no previous cell or that cell's config is
                // not parsed yet.
                if (!memCellDatas.Any()) return;
                if (memCellDatas.First().DependendencyConfig == null) return;
                var parentCell = memCellDatas.First();

                switch (parentCell.DependendencyConfig.GroupTargetType)
                {
                    case TargetType.Max:
                        var parentSliders = _sliders.Where(p => p.DataContext.As<MEMCellData>().Id.Equals(parentCell.Id));
                        var sliders = parentSliders as Slider[] ?? parentSliders.ToArray();
                        if (slider.Value < sliders.First().Value)
                            slider.Value = sliders.First().Value;
                        break;
                    case TargetType.Min:
                        var parentSlidersMin = _sliders.Where(p => p.DataContext.As<MEMCellData>().Id.Equals(parentCell.Id));
                        var slidersMin = parentSlidersMin as Slider[] ?? parentSlidersMin.ToArray();
                        if (slider.Value > slidersMin.First().Value)
                            slider.Value = slidersMin.First().Value;
                        break;
                }
            }
            else
            {
                // An ungrouped cell with no dependency config has nothing to update.
                if (string.IsNullOrEmpty(myMemCell.DependentCellsConfig)) return;

                if (myMemCell.DependendencyConfig == null) myMemCell.ParseDependentCellsConfig();
                // The target cell must appear exactly once in MemCells.
                var targetCell = globalDataContext.MemCells.Where(p => p.Id == myMemCell.DependendencyConfig.CellNo).Single();
                var cellNo = myMemCell.DependendencyConfig.CellNo;

                var parents = _sliders.Where(p => p.DataContext.As<MEMCellData>().Id.Equals(cellNo));
                var targetSliders = parents as Slider[] ?? parents.ToArray();
                // Nothing is linked when the target cell has no slider.
                if (!targetSliders.Any()) return;
                var targetSlider = targetSliders.First();
                //customize min/max value
                targetSlider.Minimum = 0;
                targetSlider.Maximum = 10;

                var group = globalDataContext.MemCells.Where(q => q.CellGroupId == myMemCell.CellGroupId);
                var neighbors = group.Where(z => z.Id == (myMemCell.Id - 1));

                var memCellDatas = neighbors as MEMCellData[] ?? neighbors.ToArray();

                if (memCellDatas.Any())
                {
                    var cellDependentSetUp = false;

                    foreach (var cell in _comboBoxesDependency)
                    {
                        var memCell = (MEMCellData) cell.DataContext;
                        if (memCell.Id == memCellDatas.First().Id)
                            cellDependentSetUp = true;
                    }
                    // Links the previous cell to this one only when no registered combo box edits
                    // that previous cell.
                    if (!cellDependentSetUp)
                        myMemCell.DependendencyConfig.Action.SetDependentCell(sender, memCellDatas.First(), myMemCell,
                            new object[] {slider, myMemCell.DependendencyConfig.GroupTargetType}); 
                }
                // The last argument passes the target slider and the group target type to the
                // action.
                myMemCell.DependendencyConfig.Action.SetDependentCell(sender, myMemCell, targetCell, new object[] {targetSlider, myMemCell.DependendencyConfig.GroupTargetType});
            }
        }

        /// <summary>
        /// Gives every cell in a group the same target type, parsing configs where needed. It does
        /// so only when at least one cell in the group already has a parsed config. An empty group,
        /// or one with no parsed config, is left unchanged.
        /// </summary>
        private static void FindAndUpdateGroupSettings(SuggestedMemCellsEditorWindowEventArgs globalDataContext,
            int cellGroupId, TargetType targetType)
        {
            var group = globalDataContext.MemCells.Where(p => p.CellGroupId.Equals(cellGroupId));

            var memCellDatas = group as MEMCellData[] ?? group.ToArray();
            if (memCellDatas.Any())
            {
                var cellsDependency = memCellDatas.Where(q => q.DependendencyConfig != null);
                var memCellDatasDependency = cellsDependency as MEMCellData[] ?? cellsDependency.ToArray();
                if (!memCellDatasDependency.Any()) return;
                foreach (var memCell in memCellDatas)
                {
                    if (memCell.DependendencyConfig == null) memCell.ParseDependentCellsConfig();
                    memCell.DependendencyConfig.GroupTargetType = targetType;
                }
            }
        }

        /// <summary>
        /// A slider or float slider cell takes its range and step from its editor parameter,
        /// "minimum;maximum;step". The templates start wide, so the bound value is not clamped
        /// before this.
        /// </summary>
        private void Slider_OnLoaded(object sender, RoutedEventArgs e)
        {
            var slider = (Slider) sender;
            // Registered before the parameter check, so sliders without parameters can still be
            // found by dependency lookups.
            _sliders.Add(slider);

            var mcd = (MEMCellData) slider.DataContext;
            // Without an editor parameter, the slider keeps the range its template sets.
            if (mcd.MemCellValueEditorParameter.IsNullOrEmpty()) return;
            try
            {
                // Float sliders and integer sliders parse the same three-part parameter through
                // different helpers. For example, "10;40;2" gives the range 10 to 40 with ticks
                // every 2.
                if (mcd.MemCellValueEditor == MemCellValueEditorTypes.FloatSlider)
                {
                    var range = new MemCellEditorParametersHelper.FloatSlider(mcd.MemCellValueEditorParameter.Phrase);
                    slider.Minimum = range.Minimum;
                    slider.Maximum = range.Maximum;
                    slider.TickFrequency = range.Frequency;
                }
                else
                {
                    var range = new MemCellEditorParametersHelper.Slider(mcd.MemCellValueEditorParameter.Phrase);
                    slider.Minimum = range.Minimum;
                    slider.Maximum = range.Maximum;
                    slider.TickFrequency = range.Frequency;
                }
            }
            catch (Exception ex)
            {
                // A malformed parameter is logged. The slider keeps any limits already assigned
                // before the failure.
                log4net.LogManager.GetLogger("AppFlowLog").Error("Slider parameter error", ex);
            }
        }

        /// <summary>
        /// Reparses the cell's config on every selection. If the config names a cell that has a
        /// slider, the config's action links the two and returns a target type, which is then
        /// spread over the whole group. Finally, the first item selects Max and any other index
        /// selects Min for the group's registered sliders.
        /// </summary>
        private void Selector_OnSelected(object sender, RoutedEventArgs e)
        {
            var cbox = (ComboBox) sender;
            var memCell = (MEMCellData) cbox.DataContext;
            if (!string.IsNullOrEmpty(memCell.DependentCellsConfig))
                memCell.ParseDependentCellsConfig();

            // A combo box cell with no dependency config has no links to update.
            if (memCell.DependendencyConfig == null) return;
            var cellNo = memCell.DependendencyConfig.CellNo;

            var parents = _sliders.Where(p => p.DataContext.As<MEMCellData>().Id.Equals(cellNo));
            var parentSliders = parents as Slider[] ?? parents.ToArray();
            if (parentSliders.Any())
            {
                

                var parent = parentSliders.First();
                var pMemcell = (MEMCellData) parent.DataContext;
                var targetType = memCell.DependendencyConfig.Action.SetDependentCell(sender, memCell, pMemcell, new object[] {parent});
                var globalDataContext = (SuggestedMemCellsEditorWindowEventArgs)DataContext;
                FindAndUpdateGroupSettings(globalDataContext, memCell.CellGroupId, targetType);
            }


            memCell.DependendencyConfig.SetGroupValues(cbox.SelectedIndex == 0 ? TargetType.Max : TargetType.Min,
                _sliders);
        }


        private void ComboBoxOptions_OnLoaded(object sender, RoutedEventArgs e)
        {
            var cbox = (ComboBox) sender;
            var memCell = (MEMCellData) cbox.DataContext;
            // An option list shows the items of its editor parameter; the cell holds the index of
            // the chosen one, which each item carries as its Tag.
            if (cbox.ItemsSource == null && memCell.MemCellValueEditor == MemCellValueEditorTypes.InBoardIntegerOptionList
                && !memCell.MemCellValueEditorParameter.IsNullOrEmpty())
                cbox.ItemsSource = new MemCellEditorParametersHelper.ComboBox(memCell.MemCellValueEditorParameter.Phrase).Items
                    .Select((item, index) => new ComboBoxItem {Content = item, Tag = index.ToString()}).ToList();

            // Reparsed on each load, including the replay from ContentRendered.
            if (!string.IsNullOrEmpty(memCell.DependentCellsConfig))
                memCell.ParseDependentCellsConfig();

            if (memCell.DependendencyConfig == null) return;
            var cellNo = memCell.DependendencyConfig.CellNo;

            // A Cell dependency links to the named cell's slider and spreads the resulting target
            // type over the group, as Selector_OnSelected does.
            if (memCell.DependendencyConfig.Type == DepedendentCellConfig.DependencyType.Cell)
            {
                var parents = _sliders.Where(p => p.DataContext.As<MEMCellData>().Id.Equals(cellNo));

                var parentSliders = parents as Slider[] ?? parents.ToArray();
                if (parentSliders.Any())
                {


                    var parent = parentSliders.First();
                    var pMemcell = (MEMCellData)parent.DataContext;
                    var targetType = memCell.DependendencyConfig.Action.SetDependentCell(sender, memCell, pMemcell, new object[] { parent });
                    var globalDataContext = (SuggestedMemCellsEditorWindowEventArgs)DataContext;
                    FindAndUpdateGroupSettings(globalDataContext, memCell.CellGroupId, targetType);
                }
            }


            // A CellVEClass dependency first copies this cell's SubType to the target cell. It
            // then follows later SubType changes through MemCell_PropertyChanged.
            if (memCell.DependendencyConfig.Type == DepedendentCellConfig.DependencyType.CellVEClass)
            {
                var relatedCells = EditorParams.MemCells.Where(p => p.Id.Equals(cellNo));
                var memCellDatas = relatedCells as MEMCellData[] ?? relatedCells.ToArray();

                if (memCellDatas.Any())
                {
                    var targetMemCell = memCellDatas.First();
                    targetMemCell.SubType = memCell.SubType;
                    memCell.PropertyChanged += MemCell_PropertyChanged;
                }
            }
            // Registered after setup, once per combo box, so the ContentRendered replay does not
            // add it twice.
            if (!_comboBoxesDependency.Contains(cbox)) _comboBoxesDependency.Add(cbox);
        }

        /// <summary>
        /// When a source cell's SubType changes, the target cell takes the new SubType and its
        /// bytes are converted to that type. They are decoded to text using the old SubType, then
        /// encoded again with the new one. If the text does not fit the new type and encoding
        /// throws, the target is set to the new type's encoding of "0".
        /// </summary>
        void MemCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "SubType") return;

            var memCell = sender as MEMCellData;
            var target = EditorParams.MemCells.Where(p => p.Id == memCell.DependendencyConfig.CellNo);
            var memCellDatas = target as MEMCellData[] ?? target.ToArray();
            if (!memCellDatas.Any()) return;

            var editableMemCell = memCellDatas.First();
            // The old SubType is captured before it is overwritten, because the current bytes can
            // only be decoded with the type they were written in.
            var memCellSubType = editableMemCell.SubType;
            editableMemCell.SubType = memCell.SubType;
            
            var srcTxt = ModbusConstMemCellValueConverter.GetValueFromByteArray(memCellSubType, editableMemCell.Value);
            
            try
            {
                editableMemCell.Value = ModbusConstMemCellValueConverter.GetValueFromString(memCell.SubType, srcTxt);
            }
            catch
            {
                editableMemCell.Value = ModbusConstMemCellValueConverter.GetValueFromString(memCell.SubType, "0");
            }
        }

        /// <summary>
        /// Registers the text box and, for an unbound box, fills its text and hooks up the
        /// write-back handler.
        /// </summary>
        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            _tbs.Add(sender as TextBox);
            var tb = sender as TextBox;


            var b = tb?.GetBindingExpression(TextBox.TextProperty);
            var o = (MEMCellData) tb.DataContext;
            // A text cell has no binding: its text is read from its bytes here and written back
            // by TextBox_OnTextChanged, both through MemCellHelper.
            if (!BindingOperations.IsDataBound(tb, TextBox.TextProperty))
            {
                ShowCellText(tb);
                tb.TextChanged += TextBox_OnTextChanged;
            }
            // Focuses the box and selects all of its text when the cell Id is
            // VEProperties.NameRomId or 15. It does the same when the Id is 9 and the element's
            // class is 907.
            if (!(o.Id != VEProperties.NameRomId && o.Id != 15) || (o.Id == 9 && this.EditorParams.VE.VE.Class == 907))
            {
                tb.Focus();
                tb.SelectAll();
            }

            // A bound box pushes its text to the source straight away, so any validation error is
            // counted before the dialog can close.
            if (b == null) return;
            b.UpdateSource();
        }

        /// <summary>
        /// Writes the typed text into the cell's bytes, which keep their length: a longer text is
        /// cut and a shorter one is followed by zeros; an empty text clears the cell. The element's
        /// name and description hold the UTF-16 of the whole text, at its own length.
        /// </summary>
        private void TextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (TextBox) sender;
            var mcd = (MEMCellData) tb.DataContext;
            // The name and description cells are recognised by the default phrase of their name,
            // not by Id, and their whole value is replaced.
            if (mcd.Name.DefaultPhrase == VEProperties.NameRomName || mcd.Name.DefaultPhrase == "elementDesc")
                mcd.Value = MemCellHelper.GetValueFromUnicodeCharacters(tb.Text);
            else if (string.IsNullOrEmpty(tb.Text))
                MemCellHelper.ClearMemCellValue(mcd);
            else
                MemCellHelper.ParseMemCellValueFromByteArray(IsUnicodeText(mcd)
                    ? MemCellHelper.GetValueFromUnicodeCharacters(tb.Text)
                    : MemCellHelper.GetValueFromAsciiCharacters(tb.Text), mcd);
        }

        /// <summary>
        /// Uses the same encoding choice as TextBox_OnTextChanged, so text that is read and written
        /// back round-trips through the same encoding.
        /// </summary>
        private static void ShowCellText(TextBox tb)
        {
            var mcd = (MEMCellData) tb.DataContext;
            tb.Text = IsUnicodeText(mcd) ? MemCellHelper.GetUnicodeCharacters(mcd.Value) : MemCellHelper.GetAsciiCharacters(mcd.Value);
        }

        /// <summary>
        /// The Unicode text editors keep UTF-16; the other text editors keep ASCII.
        /// </summary>
        private static bool IsUnicodeText(MEMCellData mcd)
        {
            return mcd.MemCellValueEditor == MemCellValueEditorTypes.TextUnicode ||
                   mcd.MemCellValueEditor == MemCellValueEditorTypes.TextBlockUnicode;
        }

        private void Slider_OnLostMouseCapture(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The setter needs the named controls, so it only works after InitializeComponent. The
        /// title is the element's name when it has one; otherwise it is chosen by cell type, and
        /// other cell types leave the title as it is. The cells become the item list's source.
        /// </summary>
        private SuggestedMemCellsEditorWindowEventArgs EditorParams
        {
            get { return fEditorParams; }
            set
            {
                fEditorParams = value;

                if (!this.fEditorParams.VE.VE.VectorElementName.IsNullOrEmpty())
                    this.textBlockEditingCells.Text = fEditorParams.VE.VE.VectorElementName.Phrase;
                else
                {
                    switch (fEditorParams.CellType)
                    {
                        case MemCellType.EditableByUser:
                            this.textBlockEditingCells.Text =
                                EditMemCellsDialog_Res.textBlockEditingCells_UserSetup_Text;
                            break;
                        case MemCellType.EditableByInstaller:
                            this.textBlockEditingCells.Text =
                                EditMemCellsDialog_Res.textBlockEditingCells_InstallerSetup_Text;
                            break;
                    }
                }

                this.itemsControlMemCells.ItemsSource = fEditorParams.MemCells;
            }
        }
        #endregion


        /// <summary>
        /// Runs on a worker thread. It waits 200 ms, then asks the board for the element's RAM with
        /// a 15-second timeout, passing this dialog as the reader so the reply arrives in ReadRam.
        /// Only a failure while sending is caught here, and it is sent to the UI thread as a failed
        /// status.
        /// </summary>
        private void ReadRamForIdThread()
        {
            try
            {
                Thread.Sleep(200);
                ConToPcb.Singleton.SendReadRamForId(this.iVEStartRamAddress, this.iVERamSize, TimeSpan.FromSeconds(15),
                    this);
            }
            catch (Exception ex)
            {
                var status = new StepExecutionStatus {Success = false, ErrorMessage = ex.Message};
                this.Dispatcher.BeginInvoke(new ParameterizedThreadStart(ReadRamForIdThreadFinished), status);
            }
        }


        /// <summary>
        /// Receives the read result and checks it. The first two reply bytes, low byte first, must
        /// equal the start address, and the length must be the RAM size plus the header. With a
        /// start of 0x0120 and a size of 10, the reply must begin 0x20, 0x01 and be 13 bytes long.
        /// Whatever the outcome, the status is posted to the UI thread, which is the only place the
        /// controls are touched.
        /// </summary>
        public void ReadRam(ReadStatus status, byte[] readRam, int startAddress, int byteCount)
        {
            var s = new StepExecutionStatus();
            try
            {
                switch (status)
                {
                    case ReadStatus.ReadSuccess:
                    {
                        var a = (readRam[0] | (readRam[1] << 8));
                        if (a != iVEStartRamAddress)
                        {
                            s.Success = false;
                            s.ErrorMessage = EditMemCellsDialog_Res.ErrorMessage_ReadTemporaryError;
                        }
                        else if (readRam.Length != this.iVERamSize + ReadRamHeader)
                        {
                            s.Success = false;
                            s.ErrorMessage = EditMemCellsDialog_Res.ErrorMessage_ReadIncorrectSize;
                        }
                        else
                        {
                            s.Success = true;
                            this.iReadRam = new byte[readRam.Length];
                            for (var t = 0; t < readRam.Length; t++)
                                this.iReadRam[t] = readRam[t];
                        }

                        break;
                    }
                    default:
                    {
                        // A status other than success keeps Success at its default of false and
                        // reports a timeout.
                        s.ErrorMessage = EditMemCellsDialog_Res.ErrorMessage_ReadTimeout;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a reply shorter than two bytes, becomes a failed status
                // with the exception's message.
                s.Success = false;
                s.ErrorMessage = ex.Message;
            }

            this.Dispatcher.BeginInvoke(new ParameterizedThreadStart(ReadRamForIdThreadFinished), s);
        }

        /// <summary>
        /// Runs on the UI thread. On success it swaps to the edit panel and walks the element's RAM
        /// cells in order, advancing an offset that starts after the header. With cell sizes 2, 1
        /// and 4, the cells take reply bytes 3–4, 5 and 6–9. On failure it hides the progress bar
        /// and shows the message with an error icon. Either way it marks the work finished and
        /// restores the cursor.
        /// </summary>
        private void ReadRamForIdThreadFinished(object stat)
        {
            var status = (StepExecutionStatus) stat;
            if (status.Success)
            {
                this.QueryRamPanel.Visibility = Visibility.Hidden;
                this.EditCellsPanel.Visibility = Visibility.Visible;
                var offset = ReadRamHeader;
                for (var k = 0; k < EditorParams.VE.VE.RAMCells.Count; k++)
                {
                    MEMCellData mcd = null;
                    // Const cells have no editable cell to fill, but their bytes are still skipped
                    // below, so the later cells stay aligned. Every other cell must appear exactly
                    // once in MemCells.
                    if (EditorParams.VE.VE.RAMCells[k].MemCellValueEditor != MemCellValueEditorTypes.ConstValue
                        && EditorParams.VE.VE.RAMCells[k].MemCellValueEditor != MemCellValueEditorTypes.ConstIndexByValue)
                        mcd = EditorParams.MemCells.Where(c =>
                                c.Id.Equals(EditorParams.VE.VE.RAMCells[k].Id))
                            .Single();

                    // The cell's byte size is computed with the in/out size helper for cells
                    // marked rich-input serializable, and with the simple-cell helper otherwise.
                    var memCellSize =
                        MemCellHelper.IsMemCellRichInputSerializable(EditorParams.VE.VE.RAMCells[k].CellSize)
                            ? MemCellHelper.GetInOutSizeInBytes(EditorParams.VE.VE.RAMCells[k], false)
                            : MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(
                                EditorParams.VE.VE.RAMCells[k].CellSize);
                    if (mcd != null)
                    {
                        var b = new byte[memCellSize];
                        Array.Copy(iReadRam, offset, b, 0, memCellSize);
                        MemCellHelper.ParseMemCellValueFromByteArray(b, mcd);
                    }
                    offset += memCellSize;
                }

                // Text cells have no binding, so they show the read values here.
                foreach (var tb in _tbs.Where(t => !BindingOperations.IsDataBound(t, TextBox.TextProperty)))
                    ShowCellText(tb);
            }
            else
            {
                this.progressBarStep.Visibility = Visibility.Collapsed;
                this.ReadRamText.Text = status.ErrorMessage;

                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = iErrorBitmapUR32;
                bmp.EndInit();
                this.errorImage.Source = bmp;
                this.errorImage.Visibility = Visibility.Visible;
            }

            iWorkFinished = true;
            Mouse.OverrideCursor = null;
        }

        #region Error Handlers

        /// <summary>
        /// Only user cells need a RAM read. The start address comes from the RAM index table, keyed
        /// by the element's object id, and the size from the element's desired RAM size. Both are
        /// set before the thread starts because the thread reads them. The wait cursor stays until
        /// ReadRamForIdThreadFinished clears it.
        /// </summary>
        private void EditMemCellsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (EditorParams.CellType == MemCellType.EditableByUser)
            {
                this.iErrorBitmapUR32 = new Uri("pack://application:,,,/Resources/Icons/32/ErrorExclamationIcon.png");

                iVERamSize = EditorParams.VE.DesiredRAMSize;
                var indexTable = iCorrelations.GenerateRAMIndexTable();
                iVEStartRamAddress = indexTable[EditorParams.VE.StandardROMObjectProperties.ObjectId];

                Mouse.OverrideCursor = Cursors.Wait;
                iWorkFinished = false;
                new Thread(ReadRamForIdThread).Start();
            }
        }

        /// <summary>
        /// Text bindings are flushed first so the latest typed values get validated before the
        /// error count is checked. Cancelling closes with the false result whatever the errors,
        /// and removes a newly created element from the floor instead of keeping it.
        /// </summary>
        private void EditMemCellsDialog_Closing(Object sender, CancelEventArgs e)
        {
            // Cleared on every close attempt and set again only when errors block the close.
            this.EditorParams.HasErrors = false;
            MessageBoxResult result;
            foreach (var tb in _tbs)
            {
                var b = tb.GetBindingExpression(TextBox.TextProperty);
                if (b == null) continue;
                b.UpdateSource();
            }
            // The cancel path skips the error check entirely.
            if (_cancelled)
            {
                if (EditorParams.NewVe)
                    ParentViewModel.RemoveVectorElementFromCurrentlySelectedFloor(EditorParams.VE);
            }
            else if (this.iErrorsCount > 0)
            {
                result = MessageBox.Show(EditMemCellsDialog_Res.ThereAreErrorsMemory_Message,
                    EditMemCellsDialog_Res.ThereAreErrors_Caption,
                    MessageBoxButton.OK, MessageBoxImage.Error, true);
                // Keeps the dialog open so the user can correct the invalid cells.
                e.Cancel = true;
                this.EditorParams.HasErrors = true;
            }
            else
            {
                // The accept command runs only after the Accept button or Enter. A close with no
                // errors from anywhere else still ends with a true result but does not run the
                // command.
                if (_accepted) EditorParams.AcceptCommand.Execute(EditorParams);
                DialogResult = true;
            }
        }

        /// <summary>
        /// Bindings report each error once when it is added and once when it is removed. Any action
        /// other than Added is counted as a removal.
        /// </summary>
        private void Border_Error(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
                this.iErrorsCount++;
            else
                this.iErrorsCount--;
        }

        private bool _cancelled;

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, and the Closing handler then sees this flag
            // and takes the cancel path.
            _cancelled = true;
            DialogResult = false;
        }

        private bool _accepted;
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closing, which runs the error check before the accept command.
            _accepted = true;
            Close();
        }

        void RibbonWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape takes the same path as the Cancel button, so a newly created element is
            // removed as well.
            if (e != null && e.Key == Key.Escape)
            {
                btnCancel_Click(null, new RoutedEventArgs());
            }
            // Enter accepts and closes the dialog directly, without going through btnAccept_Click;
            // the closing checks then run the accept command.
            if (e != null && e.Key == Key.Return)
            {
                _accepted = true;
                DialogResult = true;
            }
        }

        #endregion

        #region Nested structures

        /// <summary>
        /// Carries the outcome of a RAM read to the UI thread. Success defaults to false, so any
        /// path that does not set it reports a failure.
        /// </summary>
        private class StepExecutionStatus
        {
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        #endregion
    }
}
