using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using VelviBex.Resources.Strings;
using LEL.Localization;
using System.ComponentModel;


namespace VelviBex.ViewModel
{
    /// <summary>
    /// ViewModel that adapts the Option used in ALDADEX project for use with WPF.
    /// </summary>
    /// <typeparam name="TValue">The type of the value returned for this option.</typeparam>
    public class OptionCommandViewModel<TValue> : OptionViewModel<TValue>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionCommandViewModel&lt;TValue&gt;"/> class.
        /// </summary>
        /// <param name="displayName">Name of the displayed in the UI.</param>
        /// <param name="value">The value to return.</param>
        /// <param name="command">The command executed, when this Option is selected.</param>
        public OptionCommandViewModel(string displayName, TValue value, ICommand command)
            : this(displayName, value, command, UNSET_SORT_VALUE) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionCommandViewModel&lt;TValue&gt;"/> class.
        /// </summary>
        /// <param name="displayName">Name of the displayed in the UI.</param>
        /// <param name="value">The value to return.</param>
        /// <param name="command">The command executed, when this Option is selected.</param>
        /// <param name="sortValue">The index at, which this option shall be displayed (if not set the index
        /// corresponding to the sort of the enum definition is used) </param>
        public OptionCommandViewModel(string displayName, TValue value, ICommand command, int sortValue)
            : base(displayName, value, sortValue)
        {
            // The command is required because selecting the option runs it.
            if (command == null)
                throw new ArgumentNullException("command");

            // The base constructor already set DisplayName; it is set again here with the same
            // value.
            DisplayName = displayName;
            Command = command;
        }

        #endregion

        public ICommand Command { get; private set; }

    }


    /// <summary>
    /// Named command for binding in the UI; the command must not be null.
    /// </summary>
    public class CommandViewModel : ViewModelBase
    {
        public ICommand Command { get; private set; }

        public CommandViewModel(string displayName, ICommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            DisplayName = displayName;
            Command = command;
        }
    }

    /// <summary>
    /// ViewModel that adapts the Option used in ALDADEX project for use with WPF.
    /// </summary>
    /// <typeparam name="TValue">The type of the value returned for this option.</typeparam>
    public class OptionViewModel<TValue> : ViewModelBase, IComparable<OptionViewModel<TValue>>
    {
        #region Constants

        /// <summary>
        /// Int32.MinValue marks "no sort value"; options carrying it are sorted by display name
        /// after the ones that have an explicit index.
        /// </summary>
        protected const int UNSET_SORT_VALUE = Int32.MinValue;

        #endregion

        #region Variables

        /// <summary>
        /// Stores wether this option is currently selected.
        /// </summary>
        private bool iIsSelected;

        /// <summary>
        /// Stores the index at, which this option shall be displayed (if not set the index
        /// corresponding to the sort of the enum definition is used) 
        /// </summary>
        private readonly int iSortValue;

        /// <summary>
        /// The value represented by this option.
        /// </summary>
        private readonly TValue iValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionViewModel&lt;TValue&gt;"/> class.
        /// </summary>
        /// <param name="displayName">Name of the displayed in the UI.</param>
        /// <param name="value">The value to return.</param>
        public OptionViewModel(string displayName, TValue value) : this(displayName, value, UNSET_SORT_VALUE) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionViewModel&lt;TValue&gt;"/> class.
        /// </summary>
        /// <param name="displayName">Name of the displayed in the UI.</param>
        /// <param name="value">The value to return.</param>
        /// <param name="sortValue">The index at, which this option shall be displayed (if not set the index
        /// corresponding to the sort of the enum definition is used) </param>
        public OptionViewModel(string displayName, TValue value, int sortValue)
        {
            DisplayName = displayName;
            iValue = value;

            // prepare sorting by enumeration definition or sorting value
            iSortValue = sortValue;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a readonly collection list for a type that bases on <see cref="Enum"/>.
        /// </summary>
        /// <returns>A collection list that contains a list of options for a given enumeration.</returns>
        public static ReadOnlyCollection<OptionViewModel<TValue>> CreateAvailableOptions(PropertyChangedEventHandler handler)
        {
            // TValue must be an enum; any other type throws ArgumentException before options are
            // built.
            Type type = typeof(TValue);

            //validate given type
            if (!type.IsEnum)
            {
                throw new ArgumentException(String.Format(OptionViewModel_Res.Exception_TypeIsNotAnEnum, type.Name));
            }

            List<OptionViewModel<TValue>> unsortedOptions = new List<OptionViewModel<TValue>>();

            // GetValues and GetNames both come in the order of the underlying values, so the same
            // index pairs a value with its name.
            TValue[] values = (TValue[])Enum.GetValues(type);
            String[] valueNames = Enum.GetNames(type);

            // Collect prefix of the current enumeration respectively its namespace. This is needed to find the resource strings.
            string enumNameSpacePrefix = type.ToString();
            // Keeps only the text after the last dot, e.g. "A.B.Color" gives "Color", so the
            // resource key reads "Color_Red".
            enumNameSpacePrefix = enumNameSpacePrefix.Substring(enumNameSpacePrefix.LastIndexOf('.') + 1);

            // get the assembly name, which contains the resource strings for the current enumeration (this is the
            // same as the assembly to which the enumeration belongs).
            
            for (int index = 0; index < values.Length; ++index)
            {                
                // The enum member name stays the display name when no localized string is found.
                String displayName = valueNames[index];
                try
                {
                    // compile (language dependent) resource name of the options                    
                       displayName = LocalizeDictionary.Instance.GetLocizedObject<String>(
                        LocalizeDictionary.Instance.GetAssemblyName(typeof(Resources.Strings.EnumResStrings).Assembly),
                        "ResStrings",
                        enumNameSpacePrefix + "_" + valueNames[index], true, LocalizeDictionary.Instance.Culture) ;                    
                }
                catch (ArgumentException)
                {
                    // no resource string for the value found, assume that it needs no localization and use its type name instead
                }
                // Options made here get no sort value, so Sort orders them by display name alone.
                var option = new OptionViewModel<TValue>(displayName, values[index]);
                // Attaching the handler lets the caller see IsSelected changes on every option.
                if (null != handler) option.PropertyChanged += handler;

                unsortedOptions.Add(option);
            }

            // sort options properly
            unsortedOptions.Sort();

            // Read-only wrapper so that callers cannot add or remove options.
            return new ReadOnlyCollection<OptionViewModel<TValue>>(unsortedOptions);
        }

        #endregion

        #region Presentation layer properties

        /// <summary>
        /// Gets or sets a values indicating wether this option is currently selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return iIsSelected;
            }
            set
            {
                if (value == iIsSelected)
                    return;
                iIsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gets the index at, which this option shall be displayed (if not set the index
        /// corresponding to the sort of the enum definition is used) 
        /// </summary>
        public int SortValue
        {
            get
            {
                return iSortValue;
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Gets the value represented by this option.
        /// </summary>
        internal TValue GetValue()
        {
            return iValue;
        }

        #endregion

        #region IComparable Members
        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates 
        /// whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared. The return value has these meanings: 
        /// Value Meaning Less than zero This instance precedes other in the sort order. Zero This instance occurs in the same position in
        /// the sort order as other. Greater than zero This instance follows other in the sort order.</returns>
        public int CompareTo(OptionViewModel<TValue> other)
        {
            // A null other is placed after this instance.
            if (other == null) return -1;

            // compare by name, if no sort value is set for both
            if (SortValue == UNSET_SORT_VALUE && other.SortValue == UNSET_SORT_VALUE)
            {
                // Culture-sensitive string comparison; a null DisplayName here throws.
                return DisplayName.CompareTo(other.DisplayName);
            }
            // if both sort values are set, compare by index
            else if (SortValue != UNSET_SORT_VALUE && other.SortValue != UNSET_SORT_VALUE)
            {
                return SortValue.CompareTo(other.SortValue);
            }
            // set objects without sort value to end of list
            else if (SortValue != UNSET_SORT_VALUE && other.SortValue == UNSET_SORT_VALUE)
            {
                // An option with an explicit index comes before one without, e.g. a sort value of
                // 3 precedes an unset one.
                return -1;
            }
            return 1;
        }

        #endregion
    }
}
