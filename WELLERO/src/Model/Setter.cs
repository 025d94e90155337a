/*
 * Describes one setter: which VSE and RAM cell it targets, the target name, and the property it
 * writes, with that property's type and an optional converter and parameter. Every property setter
 * raises PropertyChanged for its own name, even if the value is unchanged. IEditableObject works
 * on a shallow MemberwiseClone snapshot, and CancelEdit restores it through CopyFrom.
 * IDataErrorInfo validates only TargetVSEName.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using Utils;
using Utils.Localisation;

namespace WELLERO.Model
{
    [Serializable]
    public class Setter : INotifyPropertyChanged, ICloneable, IDataErrorInfo, IEditableObject
    {
        #region Setter specific

        /// <summary>
        /// These backing fields are written only through the matching property setters, so every
        /// change, including those made by CopyFrom and CancelEdit, raises a notification.
        /// </summary>
        string fTargetVSEName;

        int fRAMCellId;

        SetterTarget fSetterTarget;

        string fTargetName;

        string fPropertyName;

        /// <summary>
        /// Property type
        /// </summary>
        string fPropertyType;

        string fConverter;

        string fConverterParameter;
        #endregion

        #region INotifyProperty implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        private void OnPropertyChanged(string propertyName)
        {
            // In DEBUG builds, a misspelt name passed by a setter throws here instead of sending a
            // notification that bindings would ignore.
            this.VerifyPropertyName(propertyName);

            if (this.PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                this.PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. Calls to this
        /// method are left out of a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName]==null)
            {
                // The resource message is followed by the offending name, for example the resource
                // text plus "TargetVSENam" for a typo.
                string msg = HVDL_Res.InvalidPropertyName + propertyName;
                throw new Exception(msg);
            }
        }
        #endregion

        #region ICloneable implementation
        public object Clone()
        {
            // This is a shallow copy: strings and the int are copied by value, and SetterTarget
            // keeps whatever reference or value the field holds.
            return this.MemberwiseClone();
        }
        #endregion

        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            get { return null; }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get {
                // A null result means the column is valid. Only "TargetVSEName" is checked; every
                // other column name falls through and returns null.
                string message = null;
                switch (columnName)
                {
                        
                    case "TargetVSEName":
                        {                            
                            // Both null and "" produce the message. The resource format text gets
                            // the localised field name inserted.
                            if (string.IsNullOrEmpty(TargetVSEName))
                                message = string.Format(HVDL_Res.XCannotBeNullOrEmpty, HVDL_Res.TargetVSEName);                        
                        }
                        break;
                }
                return message;
            }
        }
        #endregion

        #region IEditableObject members

        /// <summary>
        /// This is the snapshot from BeginEdit. It is null before the first BeginEdit and after
        /// EndEdit, and then CancelEdit changes nothing.
        /// </summary>
        Setter iCopy;
        public void BeginEdit()
        {
            iCopy = (Setter)this.Clone();
        }

        public void CancelEdit()
        {
            // Restoring goes through the property setters, so cancelling raises eight
            // PropertyChanged events and bound views refresh to the old values.
            CopyFrom(iCopy);
        }

        public void EndEdit()
        {
            iCopy = null;
        }
        #endregion

        public Setter() { }

        public string TargetVSEName
        {
            get { return fTargetVSEName; }
            set 
            {
                // The field is assigned before notifying, so a handler that reads the property
                // sees the new value. Null or empty is accepted here and only reported by the
                // IDataErrorInfo indexer.
                fTargetVSEName = value;
                OnPropertyChanged("TargetVSEName");
            }
        }

        public int RAMCellId
        {
            get { return fRAMCellId; }
            set
            {
                fRAMCellId = value;
                OnPropertyChanged("RAMCellId");
            }
        }

        public SetterTarget SetterTarget
        {
            get { return fSetterTarget; }
            set
            {
                fSetterTarget = value;
                OnPropertyChanged("SetterTarget");
            }
        }

        public string TargetName
        {
            get { return fTargetName; }
            set
            {
                fTargetName = value;
                OnPropertyChanged("TargetName");
            }
        }

        public string PropertyName
        {
            get { return fPropertyName; }
            set
            {
                fPropertyName = value;
                OnPropertyChanged("PropertyName");
            }
        }

        public string PropertyType
        {
            get { return fPropertyType; }
            set
            {
                fPropertyType = value;
                OnPropertyChanged("PropertyType");
            }
        }

        public string Converter
        {
            get { return fConverter; }
            set
            {
                fConverter = value;
                OnPropertyChanged("Converter");
            }
        }
        public string ConverterParameter
        {
            get { return fConverterParameter; }
            set
            {
                fConverterParameter = value;
                OnPropertyChanged("ConverterParameter");
            }
        }

        

        /// <summary>
        /// If the argument is null this does nothing. Otherwise it copies all eight properties
        /// through their setters, raising one PropertyChanged per property in the order below.
        /// </summary>
        public void CopyFrom(Setter setterSerializationHelperData)
        {
            if (setterSerializationHelperData != null)
            {
                this.RAMCellId = setterSerializationHelperData.RAMCellId;
                this.TargetVSEName = setterSerializationHelperData.TargetVSEName;
                this.SetterTarget = setterSerializationHelperData.SetterTarget;
                this.TargetName = setterSerializationHelperData.TargetName;
                this.PropertyName = setterSerializationHelperData.PropertyName;
                this.PropertyType = setterSerializationHelperData.PropertyType;
                this.Converter = setterSerializationHelperData.Converter;
                this.ConverterParameter = setterSerializationHelperData.ConverterParameter;
            }
        }

        public override string ToString()
        {
            // SetterTarget and PropertyType are left out. Null strings concatenate as empty, so a
            // setter with TargetVSEName "A", RAMCellId 5 and nothing else gives "A; 5; ; ; ; ".
            return TargetVSEName + "; " + RAMCellId + "; " + TargetName + "; " + PropertyName +"; " + Converter + "; " + ConverterParameter;
        }
    }
}
