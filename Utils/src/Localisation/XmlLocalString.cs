/*
 * A serializable localisable string: Phrase returns the provider's localized text for Id when one
 * exists, otherwise DefaultPhrase. Setting DefaultPhrase gives an empty Id the first six
 * characters of a new Guid, then raises PropertyChanged. Setting Type raises PropertyChanged only
 * when the value differs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Utils.Localisation
{
   [Serializable]
   public class XmlLocalString : INotifyPropertyChanged
   {
      private String fDefaultPhrase;
      private XmlLocalStringType fType;

      public event PropertyChangedEventHandler PropertyChanged;

	   private void OnPropertyChanged(string propertyName)
	   {
		   VerifyPropertyName(propertyName);

		   if (PropertyChanged != null)
		   {
			   PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		   }
      }
	   /// <summary>
	   /// Calls to this method are compiled in only when DEBUG is defined; an unknown name throws,
	   /// which catches misspelled names passed to OnPropertyChanged.
	   /// </summary>
	   [Conditional("DEBUG"), DebuggerStepThrough]
	   public void VerifyPropertyName(string propertyName)
	   {
		   PropertyDescriptor pd = TypeDescriptor.GetProperties(this)[propertyName];
		   if (pd == null)
		   {
			   string msg = "Invalid property name: " + propertyName;
			   throw new Exception(msg);
		   }
	   }

      public XmlLocalString()
      {
         Id = String.Empty;
      }

      public string Id
      {
         get;
         set;
      }

      /// <summary>
      /// Left out of XML because it is computed from Id on every read.
      /// </summary>
      [XmlIgnore]
      public string Phrase
      {
         get
         {
            if (XmlStringProvider.HasPhraseForId(Id))
               return XmlStringProvider.GetLocalizedString(Id);
            else return DefaultPhrase;
         }
      }


      public string DefaultPhrase
      {
         get
         {
            return fDefaultPhrase;
         }
         set
         {
            fDefaultPhrase = value;

            // Only an empty Id is replaced, so an Id that is already set is kept when the phrase
            // changes.
            if (Id == String.Empty)
               Id = Guid.NewGuid().ToString().Substring(0, 6);

            OnPropertyChanged("DefaultPhrase");
         }
      }

      [XmlAttribute]
      public XmlLocalStringType Type
      {
         get
         {
            return fType;
         }
         set
         {
            // An equal value returns early, so no event fires.
            if (fType == value)
               return;
            fType = value;
            OnPropertyChanged("Type");
         }
      }
   }
}
