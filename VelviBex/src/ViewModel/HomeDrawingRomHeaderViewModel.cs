/*
 * Lets a settings window edit a copy of the home drawing's ROM header. The constructor clones the
 * header from the parent HomeDrawingViewModel, and the editing properties read and write only that
 * clone, so nothing reaches the model until Save runs through AcceptCommand. Validation is
 * delegated to the clone's IDataErrorInfo, and each validation query also asks WPF to re-query
 * commands, so AcceptCommand's check against the clone's IsValid is run again. Country is held in
 * the clone as an index into the Countries resource list. Longitude and latitude are held as
 * signed float degrees, which the view edits as separate degree, minute and second parts.
 * Temperature and length units are exposed as lazily built option lists whose selection handlers
 * write the chosen unit back into the clone.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using VelviBex.Command;
using VelviBex.CommonData;
using VelviBex.Model;

namespace VelviBex.ViewModel
{

    #region HomeDrawingRomHeaderViewModel implementation

    /// <summary>
    /// This class provides Project data for the ViewModel.  It exposes a HomeDrawingRomHeaderClone
    /// object which can be bound to the View.  Users of this View can then either cancel
    /// the potential changes made to the clone or request that the original object copy its
    /// content from the clone.
    /// </summary>
    public class HomeDrawingRomHeaderViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Properties

        /// <summary>
        /// Returns the clone's validation message for the named property, where an empty or null
        /// result means no error, as IDataErrorInfo defines it. WPF calls this once for each
        /// validated binding, so the requery below runs on every such check.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                string result = ((IDataErrorInfo)HomeDrawingRomHeaderClone)[propertyName];
                // Due to bug in ICommand implementation.  Window, which uses this ViewModel as
                // its DataContext, does actually doesn't listen to propertychanged events but instead
                // will raise its own.  Thus manually raise this if some bound property has changed.
                CommandManager.InvalidateRequerySuggested();
                return result;
            }
        }


        /// <summary>
        /// The whole-object error text, taken unchanged from the clone.
        /// </summary>
        public string Error
        {
            get
            {
                return ((IDataErrorInfo)HomeDrawingRomHeaderClone).Error;
            }
        }

        /// <summary>
        /// Built on the first read of AcceptCommand and reused after that.
        /// </summary>
        private RelayCommand fAcceptCommand;
        /// <summary>
        /// Both option lists stay null until their properties are first read, which fills them from
        /// the clone's current units.
        /// </summary>
        private ReadOnlyCollection<OptionViewModel<TemperatureUnits>> fTemperatureUnits;
        private ReadOnlyCollection<OptionViewModel<LengthUnits>> fLengthUnits;


        #endregion Properties

        #region Constructors

        /// <summary>
        /// Builds the clone once, here, from the parent's current header, and all later edits go to
        /// that clone. A null parent throws ArgumentNullException before anything is read.
        /// </summary>
        public HomeDrawingRomHeaderViewModel(HomeDrawingViewModel homeDrawingViewModel)
        {
            if (homeDrawingViewModel == null)
                throw new ArgumentNullException("homeDrawingViewModel");
            HomeDrawingViewModel = homeDrawingViewModel;
            HomeDrawingRomHeaderClone = HomeDrawingViewModel.HomeDrawing.HomeDrawingRomHeader.CloneAsHomeDrawingRomHeader();
        }

        #endregion Constructors

        /// <summary>
        /// Kept so that Save can reach the model's header again.
        /// </summary>
        private HomeDrawingViewModel HomeDrawingViewModel { get; set; }
        /// <summary>
        /// The working copy that every editing property reads and writes, and the object Save hands
        /// to the model.
        /// </summary>
        private HomeDrawingRomHeader HomeDrawingRomHeaderClone { get; set; }

        public string FirstName
        {
            get { return HomeDrawingRomHeaderClone.FirstName; }
            set
            {
                // Returning early on an unchanged value stops PropertyChanged from firing on no-op
                // writes, such as the view writing back a value it just read. The other simple
                // string and bool properties below use the same pattern.
                if (value == HomeDrawingRomHeaderClone.FirstName) return;
                HomeDrawingRomHeaderClone.FirstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        public string LastName
        {
            get { return HomeDrawingRomHeaderClone.LastName; }
            set
            {
                if (value == HomeDrawingRomHeaderClone.LastName) return;
                HomeDrawingRomHeaderClone.LastName = value;
                OnPropertyChanged("LastName");
            }
        }

        public string Email
        {
            get { return HomeDrawingRomHeaderClone.Email; }
            set
            {
                if (value == HomeDrawingRomHeaderClone.Email) return;
                HomeDrawingRomHeaderClone.Email = value;
                OnPropertyChanged("Email");
            }
        }


        /// <summary>
        /// Each read builds a new array of the 247 resource strings Country0 to Country246. The
        /// position in this array is what the clone stores as its Country value, so reordering the
        /// entries changes which entry a stored index refers to.
        /// </summary>
        public string[] Countries
        {
            get { return new []{ Countries_Res.Country0,
                    Countries_Res.Country1 ,
                    Countries_Res.Country2 ,
                    Countries_Res.Country3 ,
                    Countries_Res.Country4 ,
                    Countries_Res.Country5 ,
                    Countries_Res.Country6 ,
                    Countries_Res.Country7 ,
                    Countries_Res.Country8 ,
                    Countries_Res.Country9 ,
                    Countries_Res.Country10 ,
                    Countries_Res.Country11 ,
                    Countries_Res.Country12 ,
                    Countries_Res.Country13 ,
                    Countries_Res.Country14 ,
                    Countries_Res.Country15 ,
                    Countries_Res.Country16 ,
                    Countries_Res.Country17 ,
                    Countries_Res.Country18 ,
                    Countries_Res.Country19 ,
                    Countries_Res.Country20 ,
                    Countries_Res.Country21 ,
                    Countries_Res.Country22 ,
                    Countries_Res.Country23 ,
                    Countries_Res.Country24 ,
                    Countries_Res.Country25 ,
                    Countries_Res.Country26 ,
                    Countries_Res.Country27 ,
                    Countries_Res.Country28 ,
                    Countries_Res.Country29 ,
                    Countries_Res.Country30 ,
                    Countries_Res.Country31 ,
                    Countries_Res.Country32 ,
                    Countries_Res.Country33 ,
                    Countries_Res.Country34 ,
                    Countries_Res.Country35 ,
                    Countries_Res.Country36 ,
                    Countries_Res.Country37 ,
                    Countries_Res.Country38 ,
                    Countries_Res.Country39 ,
                    Countries_Res.Country40 ,
                    Countries_Res.Country41 ,
                    Countries_Res.Country42 ,
                    Countries_Res.Country43 ,
                    Countries_Res.Country44 ,
                    Countries_Res.Country45 ,
                    Countries_Res.Country46 ,
                    Countries_Res.Country47 ,
                    Countries_Res.Country48 ,
                    Countries_Res.Country49 ,
                    Countries_Res.Country50 ,
                    Countries_Res.Country51 ,
                    Countries_Res.Country52 ,
                    Countries_Res.Country53 ,
                    Countries_Res.Country54 ,
                    Countries_Res.Country55 ,
                    Countries_Res.Country56 ,
                    Countries_Res.Country57 ,
                    Countries_Res.Country58 ,
                    Countries_Res.Country59 ,
                    Countries_Res.Country60 ,
                    Countries_Res.Country61 ,
                    Countries_Res.Country62 ,
                    Countries_Res.Country63 ,
                    Countries_Res.Country64 ,
                    Countries_Res.Country65 ,
                    Countries_Res.Country66 ,
                    Countries_Res.Country67 ,
                    Countries_Res.Country68 ,
                    Countries_Res.Country69 ,
                    Countries_Res.Country70 ,
                    Countries_Res.Country71 ,
                    Countries_Res.Country72 ,
                    Countries_Res.Country73 ,
                    Countries_Res.Country74 ,
                    Countries_Res.Country75 ,
                    Countries_Res.Country76 ,
                    Countries_Res.Country77 ,
                    Countries_Res.Country78 ,
                    Countries_Res.Country79 ,
                    Countries_Res.Country80 ,
                    Countries_Res.Country81 ,
                    Countries_Res.Country82 ,
                    Countries_Res.Country83 ,
                    Countries_Res.Country84 ,
                    Countries_Res.Country85 ,
                    Countries_Res.Country86 ,
                    Countries_Res.Country87 ,
                    Countries_Res.Country88 ,
                    Countries_Res.Country89 ,
                    Countries_Res.Country90 ,
                    Countries_Res.Country91 ,
                    Countries_Res.Country92 ,
                    Countries_Res.Country93 ,
                    Countries_Res.Country94 ,
                    Countries_Res.Country95 ,
                    Countries_Res.Country96 ,
                    Countries_Res.Country97 ,
                    Countries_Res.Country98 ,
                    Countries_Res.Country99 ,
                    Countries_Res.Country100 ,
                    Countries_Res.Country101 ,
                    Countries_Res.Country102 ,
                    Countries_Res.Country103 ,
                    Countries_Res.Country104 ,
                    Countries_Res.Country105 ,
                    Countries_Res.Country106 ,
                    Countries_Res.Country107 ,
                    Countries_Res.Country108 ,
                    Countries_Res.Country109 ,
                    Countries_Res.Country110 ,
                    Countries_Res.Country111 ,
                    Countries_Res.Country112 ,
                    Countries_Res.Country113 ,
                    Countries_Res.Country114 ,
                    Countries_Res.Country115 ,
                    Countries_Res.Country116 ,
                    Countries_Res.Country117 ,
                    Countries_Res.Country118 ,
                    Countries_Res.Country119 ,
                    Countries_Res.Country120 ,
                    Countries_Res.Country121 ,
                    Countries_Res.Country122 ,
                    Countries_Res.Country123 ,
                    Countries_Res.Country124 ,
                    Countries_Res.Country125 ,
                    Countries_Res.Country126 ,
                    Countries_Res.Country127 ,
                    Countries_Res.Country128 ,
                    Countries_Res.Country129 ,
                    Countries_Res.Country130 ,
                    Countries_Res.Country131 ,
                    Countries_Res.Country132 ,
                    Countries_Res.Country133 ,
                    Countries_Res.Country134 ,
                    Countries_Res.Country135 ,
                    Countries_Res.Country136 ,
                    Countries_Res.Country137 ,
                    Countries_Res.Country138 ,
                    Countries_Res.Country139 ,
                    Countries_Res.Country140 ,
                    Countries_Res.Country141 ,
                    Countries_Res.Country142 ,
                    Countries_Res.Country143 ,
                    Countries_Res.Country144 ,
                    Countries_Res.Country145 ,
                    Countries_Res.Country146 ,
                    Countries_Res.Country147 ,
                    Countries_Res.Country148 ,
                    Countries_Res.Country149 ,
                    Countries_Res.Country150 ,
                    Countries_Res.Country151 ,
                    Countries_Res.Country152 ,
                    Countries_Res.Country153 ,
                    Countries_Res.Country154 ,
                    Countries_Res.Country155 ,
                    Countries_Res.Country156 ,
                    Countries_Res.Country157 ,
                    Countries_Res.Country158 ,
                    Countries_Res.Country159 ,
                    Countries_Res.Country160 ,
                    Countries_Res.Country161 ,
                    Countries_Res.Country162 ,
                    Countries_Res.Country163 ,
                    Countries_Res.Country164 ,
                    Countries_Res.Country165 ,
                    Countries_Res.Country166 ,
                    Countries_Res.Country167 ,
                    Countries_Res.Country168 ,
                    Countries_Res.Country169 ,
                    Countries_Res.Country170 ,
                    Countries_Res.Country171 ,
                    Countries_Res.Country172 ,
                    Countries_Res.Country173 ,
                    Countries_Res.Country174 ,
                    Countries_Res.Country175 ,
                    Countries_Res.Country176 ,
                    Countries_Res.Country177 ,
                    Countries_Res.Country178 ,
                    Countries_Res.Country179 ,
                    Countries_Res.Country180 ,
                    Countries_Res.Country181 ,
                    Countries_Res.Country182 ,
                    Countries_Res.Country183 ,
                    Countries_Res.Country184 ,
                    Countries_Res.Country185 ,
                    Countries_Res.Country186 ,
                    Countries_Res.Country187 ,
                    Countries_Res.Country188 ,
                    Countries_Res.Country189 ,
                    Countries_Res.Country190 ,
                    Countries_Res.Country191 ,
                    Countries_Res.Country192 ,
                    Countries_Res.Country193 ,
                    Countries_Res.Country194 ,
                    Countries_Res.Country195 ,
                    Countries_Res.Country196 ,
                    Countries_Res.Country197 ,
                    Countries_Res.Country198 ,
                    Countries_Res.Country199 ,
                    Countries_Res.Country200 ,
                    Countries_Res.Country201 ,
                    Countries_Res.Country202 ,
                    Countries_Res.Country203 ,
                    Countries_Res.Country204 ,
                    Countries_Res.Country205 ,
                    Countries_Res.Country206 ,
                    Countries_Res.Country207 ,
                    Countries_Res.Country208 ,
                    Countries_Res.Country209 ,
                    Countries_Res.Country210 ,
                    Countries_Res.Country211 ,
                    Countries_Res.Country212 ,
                    Countries_Res.Country213 ,
                    Countries_Res.Country214 ,
                    Countries_Res.Country215 ,
                    Countries_Res.Country216 ,
                    Countries_Res.Country217 ,
                    Countries_Res.Country218 ,
                    Countries_Res.Country219 ,
                    Countries_Res.Country220 ,
                    Countries_Res.Country221 ,
                    Countries_Res.Country222 ,
                    Countries_Res.Country223 ,
                    Countries_Res.Country224 ,
                    Countries_Res.Country225 ,
                    Countries_Res.Country226 ,
                    Countries_Res.Country227 ,
                    Countries_Res.Country228 ,
                    Countries_Res.Country229 ,
                    Countries_Res.Country230 ,
                    Countries_Res.Country231 ,
                    Countries_Res.Country232 ,
                    Countries_Res.Country233 ,
                    Countries_Res.Country234 ,
                    Countries_Res.Country235 ,
                    Countries_Res.Country236 ,
                    Countries_Res.Country237 ,
                    Countries_Res.Country238 ,
                    Countries_Res.Country239 ,
                    Countries_Res.Country240 ,
                    Countries_Res.Country241 ,
                    Countries_Res.Country242 ,
                    Countries_Res.Country243 ,
                    Countries_Res.Country244 ,
                    Countries_Res.Country245 ,
                    Countries_Res.Country246}; }
        }

        public string Country
        {
            get
            {
                // The clone stores an index, not text. Any index outside 0 to 246, including the
                // -1 left by an unmatched set, is shown as the first entry.
                int countryIndex = HomeDrawingRomHeaderClone.Country;
                if (countryIndex < 0 || countryIndex >= Countries.Length)
                    return Countries[0];
                return Countries[countryIndex];
            }
            set
            {
                // FindIndex compares with string Equals, so the match is exact and case-sensitive,
                // and a value that is not in the list, or null, stores -1. Unlike the other
                // setters, this one raises PropertyChanged even when the index stays the same.
                int countryIndex = Array.FindIndex(Countries, (string country) => country.Equals(value));
                HomeDrawingRomHeaderClone.Country = countryIndex;
                OnPropertyChanged("Country");
            }
        }

        public string City
        {
            get { return HomeDrawingRomHeaderClone.City; }
            set
            {
                if (value == HomeDrawingRomHeaderClone.City) return;
                HomeDrawingRomHeaderClone.City = value;
                OnPropertyChanged("City");
            }
        }

        public string PostCode
        {
            get { return HomeDrawingRomHeaderClone.PostCode; }
            set
            {
                if (value == HomeDrawingRomHeaderClone.PostCode) return;
                HomeDrawingRomHeaderClone.PostCode = value;
                OnPropertyChanged("PostCode");
            }
        }


        public string Street
        {
            get { return HomeDrawingRomHeaderClone.Street; }
            set
            {
                if (value == HomeDrawingRomHeaderClone.Street) return;
                HomeDrawingRomHeaderClone.Street = value;
                OnPropertyChanged("Street");
            }
        }


        public string SecurityPhone
        {
            // Reads through the clone's SecurityPhone object, so that object must exist on the
            // clone. The same holds for User1Phone and User2Phone below.
            get { return HomeDrawingRomHeaderClone.SecurityPhone.Number; }
            set
            {
                if (value == HomeDrawingRomHeaderClone.SecurityPhone.Number) return;
                HomeDrawingRomHeaderClone.SecurityPhone.Number = value;
                OnPropertyChanged("SecurityPhone");
            }
        }

        public string User1Phone
        {
            get { return HomeDrawingRomHeaderClone.User1Phone.Number; }
            set
            {
                if (value == HomeDrawingRomHeaderClone.User1Phone.Number) return;
                HomeDrawingRomHeaderClone.User1Phone.Number = value;
                OnPropertyChanged("User1Phone");
            }
        }

        public string User2Phone
        {
            get { return HomeDrawingRomHeaderClone.User2Phone.Number; }
            set
            {
                if (value == HomeDrawingRomHeaderClone.User2Phone.Number) return;
                HomeDrawingRomHeaderClone.User2Phone.Number = value;
                OnPropertyChanged("User2Phone");
            }
        }

        /// <summary>
        /// Combines the three decimal parameters to one float representing
        /// the Longitude or Latitude (respectively).
        /// </summary>
        /// <param name="deg">[-180°, 180°]</param>
        /// <param name="min">[0', 60']</param>
        /// <param name="sec">[0", 60"]</param>
        /// <returns>[-180°, 180°]</returns>
        private float FormLongitudeOrLatitude(decimal deg, decimal min, decimal sec)
        {
            // The sign comes only from the degrees, and the minutes and seconds are added to its
            // absolute value. For example, deg -12, min 30, sec 36 gives 12 + (30 + 36/60)/60 =
            // 12.51, which is returned as -12.51. The sum is worked out in decimal and converted
            // to float at the end, and a degrees value of 0 can never give a negative result here.
            bool isNegative = deg < 0;
            float value = (float)(Math.Abs(deg) + ((min + sec/60)/60));
            return isNegative ? -value : value;
        }

        /// <summary>
        /// Puts the sign of the stored coordinate onto a newly formed one, so current -0.5 with
        /// value 0.75 returns -0.75. This restores the sign that FormLongitudeOrLatitude drops when
        /// the degrees part is 0. When current is zero or positive, value is returned as it is.
        /// </summary>
        private static float KeepSign(float current, float value)
        {
            return current < 0 ? -Math.Abs(value) : value;
        }


        public decimal LongitudeDegrees
        {
            get
            {
                float value = HomeDrawingRomHeaderClone.Longitude;
                // Truncates toward zero, so -12.51 gives -12 degrees, matching how
                // FormLongitudeOrLatitude reads the sign. A value between -1 and 0 gives 0 degrees;
                // the minute and second setters keep its sign.
                return (int)value;
            }
            set
            {
                // Combines the new degrees with the minutes and seconds read from the value stored
                // now. The sign follows the new degrees alone because KeepSign is not applied
                // here, so entering 0 always gives a non-negative coordinate.
                HomeDrawingRomHeaderClone.Longitude = FormLongitudeOrLatitude(value, LongitudeMinutes, LongitudeSeconds);
            }
        }

        public decimal LongitudeMinutes
        {
            get
            {
                // Takes the fractional part of the degrees, made positive, and scales it to
                // minutes. For -12.51 the fraction is 0.51, which gives 30.6 and then 30 minutes
                // after truncation.
                float value = Math.Abs(HomeDrawingRomHeaderClone.Longitude - (int)HomeDrawingRomHeaderClone.Longitude)*60;
                return (int)value;
            }
            set
            {
                // Degrees and seconds are read from the stored value before it is replaced. With
                // -12.51 stored, setting 45 forms -(12 + (45 + 36/60)/60) = -12.76, and KeepSign
                // keeps the result negative.
                HomeDrawingRomHeaderClone.Longitude = KeepSign(HomeDrawingRomHeaderClone.Longitude, FormLongitudeOrLatitude(LongitudeDegrees, value, LongitudeSeconds));
            }
        }

        public decimal LongitudeSeconds
        {
            get
            {
                // Carries on from the minutes: 30.6 minutes leaves 0.6, and 0.6 times 60 gives 36
                // seconds. Each step truncates a float, so a result that lands just below a whole
                // number reads back one lower.
                float value = Math.Abs(HomeDrawingRomHeaderClone.Longitude - (int)HomeDrawingRomHeaderClone.Longitude) * 60;
                float rest = (value - (int)value) * 60;
                return (int)rest;
            }
            set
            {
                // Rebuilds the coordinate from the current degrees and minutes plus the new
                // seconds, and keeps the stored sign.
                HomeDrawingRomHeaderClone.Longitude = KeepSign(HomeDrawingRomHeaderClone.Longitude, FormLongitudeOrLatitude(LongitudeDegrees, LongitudeMinutes, value));
            }
        }

        /// <summary>
        /// The latitude parts work exactly like the longitude parts above, including the sign
        /// handling and truncation, but on the clone's Latitude value.
        /// </summary>
        public decimal LatitudeDegrees
        {
            get
            {
                float value = HomeDrawingRomHeaderClone.Latitude;
                return (int)value;
            }
            set
            {
                HomeDrawingRomHeaderClone.Latitude = FormLongitudeOrLatitude(value, LatitudeMinutes, LatitudeSeconds);
            }
        }

        public decimal LatitudeMinutes
        {
            get
            {
                float value = Math.Abs(HomeDrawingRomHeaderClone.Latitude - (int)HomeDrawingRomHeaderClone.Latitude) * 60;
                return (int)value;
            }
            set
            {
                HomeDrawingRomHeaderClone.Latitude = KeepSign(HomeDrawingRomHeaderClone.Latitude, FormLongitudeOrLatitude(LatitudeDegrees, value, LatitudeSeconds));
            }
        }

        public decimal LatitudeSeconds
        {
            get
            {
                float value = Math.Abs(HomeDrawingRomHeaderClone.Latitude - (int)HomeDrawingRomHeaderClone.Latitude) * 60;
                float rest = (value - (int)value) * 60;
                return (int)rest;
            }
            set
            {
                HomeDrawingRomHeaderClone.Latitude = KeepSign(HomeDrawingRomHeaderClone.Latitude, FormLongitudeOrLatitude(LatitudeDegrees, LatitudeMinutes, value));
            }
        }

        /// <summary>
        /// The zone is picked from UTCTimeZones and stored on the clone as the TimeZoneInfo object
        /// itself.
        /// </summary>
        public TimeZoneInfo UTCZone
        {
            get
            {
                return HomeDrawingRomHeaderClone.UTCZone;
            }
            set
            {
                if (value == HomeDrawingRomHeaderClone.UTCZone) return;
                HomeDrawingRomHeaderClone.UTCZone = value;
                OnPropertyChanged("UTCZone");
            }
        }

        public bool IsSummerTimeUsed
        {
            get { return HomeDrawingRomHeaderClone.IsSummerTimeUsed; }
            set
            {
                if (value == HomeDrawingRomHeaderClone.IsSummerTimeUsed) return;
                HomeDrawingRomHeaderClone.IsSummerTimeUsed = value;
                OnPropertyChanged("IsSummerTimeUsed");
            }
        }

        public string BrinotiaServerAddress
        {
            get { return HomeDrawingRomHeaderClone.BrinotiaServerAddress; }
            set
            {
                if (value == HomeDrawingRomHeaderClone.BrinotiaServerAddress) return;
                HomeDrawingRomHeaderClone.BrinotiaServerAddress = value;
                OnPropertyChanged("BrinotiaServerAddress");
            }
        }

        /// <summary>
        /// Gets whether the contained clone-HomeDrawingRomHeader is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return HomeDrawingRomHeaderClone.IsValid;
            }
        }


        #region AcceptCommand

        /// <summary>
        /// Returns a command that will update the original HomeDrawingRomHeader to reflect
        /// the values of the clone that this object decorates.
        /// </summary>
        public ICommand AcceptCommand
        {
            get
            {
                if (fAcceptCommand == null)
                {
                    // The lambda is passed as the command's can-execute check, so the command is
                    // meant to be enabled only while the clone reports itself valid.
                    fAcceptCommand = new RelayCommand(Save, () => CanSave);
                }
                return fAcceptCommand;
            }
        }

        public void Save()
        {
            // Only this assignment makes the edits visible to the model. Before Save runs, every
            // change made through this view model exists only in the clone.
            HomeDrawingViewModel.HomeDrawing.HomeDrawingRomHeader = HomeDrawingRomHeaderClone;
        }

        /// <summary>
        /// Runs the same test as IsValid and serves as the predicate of AcceptCommand.
        /// </summary>
        private bool CanSave
        {
            get { return IsValid; }
        }

        #endregion // AcceptCommand

        #region TemperatureUnits

        /// <summary>
        /// Returns a read-only list of all the Temperature Unit options base on the clone-HomeDrawingRomHeader and
        /// available to the user.
        /// </summary>
        public ReadOnlyCollection<OptionViewModel<TemperatureUnits>> TemperatureUnits
        {
            get
            {
                // Built lazily, so the first selection matches the clone's unit at the time of the
                // first read, not at construction.
                if (fTemperatureUnits == null)
                    CreateAvailableTemperatureUnits();
                return fTemperatureUnits;
            }
        }

        void CreateAvailableTemperatureUnits()
        {
            fTemperatureUnits = OptionViewModel<TemperatureUnits>.CreateAvailableOptions(TemperatureUnits_IsSelectedChanged);
            foreach (OptionViewModel<TemperatureUnits> s in fTemperatureUnits)
            {
                // Marks the option that matches the clone's current unit. The break leaves at most
                // one option selected, and when nothing matches, no option is selected.
                if (s.GetValue().Equals(HomeDrawingRomHeaderClone.TemperatureUnit))
                {
                    s.IsSelected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// This method applies the selected option to the clone HomeDrawingRomHeader.
        /// </summary>
        void TemperatureUnits_IsSelectedChanged(object sender, PropertyChangedEventArgs e)
        {
            var obj = (OptionViewModel<TemperatureUnits>) sender;
            // Only an option turning selected is acted on, so events from options being deselected
            // leave the clone unchanged. The cast throws if this handler is attached to anything
            // other than an option of this type.
            if (obj.IsSelected) HomeDrawingRomHeaderClone.TemperatureUnit = obj.GetValue();
        }

        #endregion TemperatureUnits

        #region LengthUnits

        /// <summary>
        /// Returns a read-only list of all the Length Units options base on the clone-HomeDrawingRomHeader and
        /// available to the user.
        /// </summary>
        public ReadOnlyCollection<OptionViewModel<LengthUnits>> LengthUnits
        {
            get
            {
                if (fLengthUnits == null)
                    CreateAvailableLengthUnits();
                return fLengthUnits;
            }
        }

        /// <summary>
        /// Uses the same lazy build and first selection as the temperature units, but matches
        /// against the clone's LengthUnit.
        /// </summary>
        void CreateAvailableLengthUnits()
        {
            fLengthUnits = OptionViewModel<LengthUnits>.CreateAvailableOptions(LengthUnits_IsSelectedChanged);
            foreach (OptionViewModel<LengthUnits> s in fLengthUnits)
            {
                if (s.GetValue().Equals(HomeDrawingRomHeaderClone.LengthUnit))
                {
                    s.IsSelected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// This method applies the selected option to the clone HomeDrawingRomHeader.
        /// </summary>
        void LengthUnits_IsSelectedChanged(object sender, PropertyChangedEventArgs e)
        {
            var obj = (OptionViewModel<LengthUnits>)sender;
            // As with temperature, only an option becoming selected writes to the clone.
            if (obj.IsSelected) HomeDrawingRomHeaderClone.LengthUnit = obj.GetValue();
        }

        #endregion LengthUnits

        public ReadOnlyCollection<TimeZoneInfo> UTCTimeZones
        {
            // Lists the time zones known to the local system, as TimeZoneInfo.GetSystemTimeZones
            // returns them, on every read.
            get { return TimeZoneInfo.GetSystemTimeZones(); }
        }
    }
    #endregion HomeDrawingRomHeaderViewModel implementation
}
