/*
 * Holds a named preset whose Changes list has one PresetVSEChanges entry per VSE name, plus a
 * localised display name. The entries can be looked up by name, or looked up and created on
 * demand. IEditableObject support works on a snapshot: BeginEdit stores a Clone, CancelEdit copies
 * that snapshot's values back through CopyFrom, and EndEdit drops it.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using Utils;
using Utils.Localisation;

namespace WELLERO.Model
{
    /// <summary>
    /// Used for gathering presets from the H-Convertor files
    /// </summary>
    [Serializable]
    public class Preset : INotifyPropertyChanged, ICloneable, IDataErrorInfo, IEditableObject
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        private void OnPropertyChanged(string propertyName)
        {
            // In a DEBUG build, a name that matches no public property throws here before any
            // handler runs.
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
                // The resource text is prefixed to the bad name. The exception stops the caller,
                // but only in builds where DEBUG is defined.
                string msg = HVDL_Res.InvalidPropertyName + propertyName;
                throw new Exception(msg);
            }
        }

        public object Clone()
        {
            // The clone gets its own Changes list, with each entry cloned individually, so editing
            // the clone's entries leaves this preset's entries untouched.
            Preset clone = new Preset();
            // The clone always gets a list, even when this preset's Changes is null, so a clone of
            // an empty preset has an empty list rather than null.
            clone.Changes = new List<PresetVSEChanges>();
            if (Changes != null)
            {
                foreach (PresetVSEChanges change in Changes)
                    clone.Changes.Add(change.CloneAsPresetVSEChanges());
            }

            // Name and DisplayName are assigned, not cloned, so the clone refers to the same
            // DisplayName object.
            clone.Name = this.Name;
            clone.DisplayName = this.DisplayName;
            return clone;
        }

        string IDataErrorInfo.Error
        {
            get { return null; }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get {
                return null;
            }
        }
        /// <summary>
        /// This is the snapshot taken by BeginEdit. It is null outside an edit, and in that case
        /// CancelEdit does nothing because CopyFrom ignores null.
        /// </summary>
        Preset iCopy;
        public void BeginEdit()
        {
            iCopy = (Preset)this.Clone();
        }

        public void CancelEdit()
        {
            // This adopts the snapshot's Changes list itself, not a copy, so after a cancel this
            // preset holds the list that was built in BeginEdit.
            CopyFrom(iCopy);
        }

        public void EndEdit()
        {
            iCopy = null;
        }

        public Preset() {}

        public List<PresetVSEChanges> Changes { get; set; }
        public string Name { get; set; }
        public XmlLocalString DisplayName { get; set; }

        public PresetVSEChanges GetChangeFor(string name)
        {
            if (Changes == null)
                return null;

            // This is a linear scan that returns the first entry whose VSEName equals name with a
            // case-sensitive comparison. It returns null if there is no match; a null name never
            // matches.
            foreach (PresetVSEChanges change in Changes)
            {
                if (change.VSEName != null && change.VSEName.Equals(name))
                    return change;
            }
            return null;
        }

        public PresetVSEChanges CreateOrGetPresetVSEChanges(string vseName) 
        {
            if(Changes == null)
                Changes = new List<PresetVSEChanges>();

            // SingleOrDefault throws if two entries share vseName. A null vseName matches nothing
            // because of the null check, so each call with null appends a new entry.
            var presetValue = (from presetChangesRV in Changes
                              where presetChangesRV.VSEName != null &&
                              presetChangesRV.VSEName == vseName
                              select presetChangesRV).SingleOrDefault();
            // A missing name gets a fresh entry that is added to Changes, so a later call with the
            // same name returns that same object.
            if (presetValue == null)
            {
                presetValue = new PresetVSEChanges();
                presetValue.VSEName = vseName;
                Changes.Add(presetValue);
            }
            return presetValue;
        }

        public void CopyFrom(Preset presetData)
        {
            if (presetData != null)
            {
                // The list reference is shared with presetData, not copied, so a later change to
                // either preset's list shows in both.
                this.Changes = presetData.Changes;
                this.Name = presetData.Name;
                this.DisplayName = presetData.DisplayName;
            }
        }
    }
}
