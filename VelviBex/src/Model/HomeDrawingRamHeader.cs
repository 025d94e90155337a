/*
 * Holds one header's clock timestamp and battery state, checks them for data binding, and converts
 * them to and from a byte-level RAM layout. FillRam writes battery status, battery level, four
 * skipped positions, then the year as an offset from 2000, month, day, hour, minute and second as
 * cell descriptors. ReadFromRam reads the same order back from a raw byte array. Setters raise
 * PropertyChanged only when a value really changes. Validation runs each name in
 * ValidatedProperties through a fixed range check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics; // Debug
using System.Windows;
using WELLERO.Model;
using VelviBex.Utils;

namespace VelviBex.Model
{
    public class HomeDrawingRamHeader : IDataErrorInfo, ICloneable, INotifyPropertyChanged
    {
        private int fSecond;
        private int fMinute;
        private int fHour;
        private int fDay;
        private int fMonth;
        private int fYear;
        private int fBatteryStatus;
        private int fBatteryLevel;

        /// <summary>
        /// Added to the caller's offset in FillRam and used as the start index in ReadFromRam, so
        /// with 0 both layouts begin exactly at their starting position.
        /// </summary>
        private const int RESERVED_OFFSET = 0;

        public HomeDrawingRamHeader()
        {
            // Defaults are assigned through the setters, but no handler can be subscribed yet, so
            // no notification reaches anyone.
            this.Clear();
        }

        /// <summary>
        /// Defaults are 00:00:00 on day 1, month 1, year 2000, status 0 and level 100. All of them
        /// lie inside the validation ranges, so a fresh header is valid, and year 2000 encodes to a
        /// year byte of 0.
        /// </summary>
        public void Clear()
        {
            Second = 0;
            Minute = 0;
            Hour = 0;
            Day = 1;
            Month = 1;
            Year = 2000;
            BatteryStatus = 0;
            BatteryLevel = 100;
        }

        /// <summary>
        /// Returns null for a valid property and a message otherwise. An unknown name falls to the
        /// default branch and also yields null.
        /// </summary>
        public string this[string propertyName]
        {
            get { return GetValidationError(propertyName); }  
        }

        public string Error
        {
            get 
            { 
                if( IsValid ) return null;
                // Each failing message is followed by "; ", so the result ends with a trailing
                // separator. For example, a bad Hour and a bad Day give "…<0;23>; …<1;31>; ".
                string result = "";
                foreach (string eachProperty in ValidatedProperties)
                {
                    if (GetValidationError(eachProperty) != null)
                    {
                        result += GetValidationError(eachProperty) + "; ";
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// The setters store any int without a range check. Out-of-range values are kept and only
        /// reported through the indexer, Error and IsValid. The early return stops repeated
        /// notifications for an unchanged value.
        /// </summary>
        public int Second
        { 
            get { return fSecond; }
            set
            {
                if (fSecond == value) return;
                fSecond = value;
                OnPropertyChanged("Second");
            }
        }

        public int Minute
        {
            get { return fMinute; }
            set
            {
                if (fMinute == value) return;
                fMinute = value;
                OnPropertyChanged("Minute");
            }
        }

        public int Hour
        {
            get { return fHour; }
            set
            {
                if (fHour == value) return;
                fHour = value;
                OnPropertyChanged("Hour");
            }
        }

        public int Day
        {
            get { return fDay; }
            set
            {
                if (fDay == value) return;
                fDay = value;
                OnPropertyChanged("Day");
            }
        }

        public int Month
        {
            get { return fMonth; }
            set
            {
                if (fMonth == value) return;
                fMonth = value;
                OnPropertyChanged("Month");
            }
        }

        public int Year
        {
            get { return fYear; }
            set
            {
                if (fYear == value) return;
                fYear = value;
                OnPropertyChanged("Year");
            }
        }

        public int BatteryStatus
        {
            get { return fBatteryStatus; }
            set
            {
                if (fBatteryStatus == value) return;
                fBatteryStatus = value;
                OnPropertyChanged("BatteryStatus");
            }
        }

        public int BatteryLevel
        {
            get { return fBatteryLevel; }
            set
            {
                if (fBatteryLevel == value) return;
                fBatteryLevel = value;
                OnPropertyChanged("BatteryLevel");
            }
        }

        /// <summary>
        /// Fills positions offset to offset+11. Status goes at +0, level at +1, +2 to +5 are left
        /// untouched, and year, month, day, hour, minute and second go at +6 to +11. Every
        /// descriptor uses mask 0x01 and FirstCell false. The return value comes from
        /// Consts.RAMVectorHeaderSize, not from how far offset moved.
        /// </summary>
        public int FillRam(MemoryVectorCellDescriptor[] memory, int offset)
        {
            offset = RESERVED_OFFSET + offset;
            // The byte casts keep only the low eight bits. The validation ranges keep every field
            // within 0 to 255 apart from Year, which is reduced separately below.
            byte tmpBatteryStatus = (byte)this.BatteryStatus;
            byte tmpBatteryLevel = (byte)this.BatteryLevel;
            memory[offset++] = new MemoryVectorCellDescriptor() { 
                FirstCell = false, 
                MaskValue = (byte)0x01,
                Value = tmpBatteryStatus,
                Description = "BatteryStatus"
            };
            memory[offset++] = new MemoryVectorCellDescriptor()
            {
                FirstCell = false,
                MaskValue = (byte)0x01,
                Value = tmpBatteryLevel,
                Description = "BatteryLevel"
            };
            // These four positions get no new descriptor, so whatever the array already holds
            // there stays. The same four bytes are skipped in ReadFromRam.
            offset++; // Byte alignment reserved
            offset++;
            offset++;
            offset++;
            byte tmpSecond = (byte)(this.Second);
            byte tmpMinute = (byte)(this.Minute);
            byte tmpHour = (byte)(this.Hour);
            byte tmpDay = (byte)(this.Day);
            byte tmpMonth = (byte)(this.Month);
            // The year is stored relative to 2000 and masked to its low byte. For example, 2024
            // gives 24, which ReadFromRam turns back into 2024.
            int modifyTmpYear = (this.Year - 2000);
            byte tmpYear = (byte)(modifyTmpYear & 0x00FF);
            // The date and time go from year down to second, the same order ReadFromRam expects.
            memory[offset++] = new MemoryVectorCellDescriptor()
            {
                FirstCell = false,
                MaskValue = (byte)0x01,
                Value = tmpYear,
                Description = "yearByte"
            };
            memory[offset++] = new MemoryVectorCellDescriptor()
            {
                FirstCell = false,
                MaskValue = (byte)0x01,
                Value = tmpMonth,
                Description = "Month"
            };
            memory[offset++] = new MemoryVectorCellDescriptor()
            {
                FirstCell = false,
                MaskValue = (byte)0x01,
                Value = tmpDay,
                Description = "Day"
            };
            memory[offset++] = new MemoryVectorCellDescriptor()
            {
                FirstCell = false,
                MaskValue = (byte)0x01,
                Value = tmpHour,
                Description = "Hour"
            };
            memory[offset++] = new MemoryVectorCellDescriptor()
            {
                FirstCell = false,
                MaskValue = (byte)0x01,
                Value = tmpMinute,
                Description = "Minute"
            };
            memory[offset++] = new MemoryVectorCellDescriptor()
            {
                FirstCell = false,
                MaskValue = (byte)0x01,
                Value = tmpSecond,
                Description = "Second"
            };
            return Consts.RAMVectorHeaderSize;
        }

        /// <summary>
        /// Reads from index 0 of ramVector, whatever position FillRam was given, and needs at least
        /// 12 bytes or the indexing throws. Each assignment goes through a setter, so every changed
        /// value raises its own notification. A byte such as 13 for Month is stored as is and then
        /// flagged by ValidateMonth.
        /// </summary>
        public void ReadFromRam(byte[] ramVector)
        {
            int tmpOffset = RESERVED_OFFSET;
            BatteryStatus = ramVector[tmpOffset++];
            BatteryLevel = ramVector[tmpOffset++];
            tmpOffset++; // Byte alignment reserved
            tmpOffset++;
            tmpOffset++;
            tmpOffset++;
            // The stored offset is added back, so byte 24 becomes 2024.
            Year = ramVector[tmpOffset++] + 2000;
            Month = ramVector[tmpOffset++];
            Day = ramVector[tmpOffset++];
            Hour = ramVector[tmpOffset++];
            Minute = ramVector[tmpOffset++];
            Second = ramVector[tmpOffset++];
        }

        public bool IsValid
        {
            get
            {
                // Stops at the first property with an error, so it costs at most one full pass
                // over the list.
                foreach (string eachProperty in ValidatedProperties)
                  if (GetValidationError(eachProperty) != null)
                    return false;

                return true;
            }
        }

        #region Validation

        /// <summary>
        /// Maps a property name to its range check. Any name not listed fails a debug assertion and
        /// returns null, so it counts as valid.
        /// </summary>
        private string GetValidationError(string propertyName)
        {
            string error = null;

            switch (propertyName)
            {
                case "Second":
                    error = ValidateSecond();
                    break;
                case "Minute":
                    error = ValidateMinute();
                    break;
                case "Hour":
                    error = ValidateHour();
                    break;

                case "Day":
                    error = ValidateDay();
                    break;
                case "Month":
                    error = ValidateMonth();
                    break;
                case "Year":
                    error = ValidateYear();
                    break;
                case "BatteryStatus":
                    error = ValidateBatteryStatus();
                    break;
                case "BatteryLevel":
                    error = ValidateBatteryLevel();
                    break;

                default:
                    Debug.Fail(HomeDrawingRamHeader_Res.DebugFail_UnexpectedPropertyBeingValidatedOnHomeDrawingRamHeader + propertyName);
                    break;
            }

            return error;
        }

        private string ValidateSecond()
        {
            // Each message appends its inclusive range in angle brackets, here " <0;59>".
            if (Second < 0 || Second > 59)
                return HomeDrawingRamHeader_Res.SecondIsNotInValidRange + " <0;59>";

            return null;
        }

        private string ValidateMinute()
        {
            if (Minute < 0 || Minute > 59)
                return HomeDrawingRamHeader_Res.MinuteIsNotInValidRange + " <0;59>";

            return null;
        }

        private string ValidateHour()
        {
            if (Hour < 0 || Hour > 23)
                return HomeDrawingRamHeader_Res.HourIsNotInValidRange + " <0;23>";

            return null;
        }

        private string ValidateDay()
        {
            // Day is checked against 1 to 31 without looking at Month, so day 31 of month 2
            // passes.
            if (Day < 1 || Day > 31)
                return HomeDrawingRamHeader_Res.DayIsNotInValidRange + " <1;31>";

            return null;
        }

        private string ValidateMonth()
        {
            if (Month < 1 || Month > 12)
                return HomeDrawingRamHeader_Res.MonthIsNotInValidRange + " <1;12>";

            return null;
        }
        private string ValidateYear()
        {
            // Accepts 2000 to 3000 inclusive, a wider range than the single year byte written by
            // FillRam holds.
            if (Year < 2000 || Year > 3000)
                return HomeDrawingRamHeader_Res.YearIsNotInValidRange + " <2000;3000>";

            return null;
        }

        private string ValidateBatteryStatus()
        {
            // Status accepts only 0, 1, 2 or 3.
            if (BatteryStatus < 0 || BatteryStatus > 3)
                return HomeDrawingRamHeader_Res.BatteryStatusIsNotInValidRange + " <0;3>";

            return null;
        }

        private string ValidateBatteryLevel()
        {
            // The level is checked as 0 to 100 inclusive.
            if (BatteryLevel < 0 || BatteryLevel > 100)
                return HomeDrawingRamHeader_Res.BatteryLevelIsNotInValidRange + " <0;100>";

            return null;
        }

        /// <summary>
        /// Drives both Error and IsValid. Each entry must match a case in GetValidationError and a
        /// real property name, or it fails the debug assertion and is skipped as valid.
        /// </summary>
        private static readonly List<string> ValidatedProperties = new List<string>
       {
           "Second", "Minute", "Hour", "Day", "Month", "Year", "BatteryStatus", "BatteryLevel"
       };
        #endregion Validation

        #region Clone
        /// <summary>
        /// Returns the same copy as CloneAsHomeDrawingRamHeader, typed as object for ICloneable.
        /// </summary>
        public object Clone()
        {
            return this.CloneAsHomeDrawingRamHeader();
        }

        public HomeDrawingRamHeader CloneAsHomeDrawingRamHeader()
        {
            // The new instance starts from the Clear defaults and then takes every value through
            // its setters. PropertyChanged subscribers are not copied.
            HomeDrawingRamHeader clone = new HomeDrawingRamHeader();
            clone.Second = this.Second;
            clone.Minute = this.Minute;
            clone.Hour = this.Hour;
            clone.Day = this.Day;
            clone.Month = this.Month;
            clone.Year = this.Year;
            
            clone.BatteryStatus = this.BatteryStatus;
            clone.BatteryLevel = this.BatteryLevel;
            
            return clone;
        }
        #endregion Clone

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks the name first in debug builds, then raises the event only if someone is
        /// subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.VerifyPropertyName(propertyName);

            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot leave a null delegate being invoked.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Calls to this method are compiled away unless DEBUG is defined, so a misspelled property
        /// name throws only in debug builds. TypeDescriptor.GetProperties looks up the public
        /// property by its exact name.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = HomeDrawingRamHeader_Res.InvalidPropertyName_Message + propertyName;
                throw new Exception(msg);
            }
        }

        #endregion  INotifyPropertyChanged Members

    }
}
