/*
 * Base class that raises PropertyChanged for a named property after VerifyPropertyName checks the
 * name against the instance's TypeDescriptor properties. Because VerifyPropertyName is marked
 * Conditional("DEBUG"), the call to it is dropped from builds where DEBUG is undefined.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace VelviBex.CommonData
{
  public class NotificationObject : INotifyPropertyChanged
  {
    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <param name="propertyName"> </param>
    protected virtual void OnPropertyChanged(string propertyName)
    {
      VerifyPropertyName(propertyName);

      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    [Conditional("DEBUG")]
    [DebuggerStepThrough]
    public void VerifyPropertyName(string propertyName)
    {
      // A null or empty name signals that all properties changed, so it skips the lookup.
      if (string.IsNullOrEmpty(propertyName))
      {
        return;
      }

      // Verify that the property name matches a real,  
      // public, instance property on this object.
      if (TypeDescriptor.GetProperties(this)[propertyName] == null)
      {
        string msg = "Invalid property name: " + propertyName;

        if (ThrowOnInvalidPropertyName)
          throw new Exception(msg);
        Debug.Fail(msg);
      }
    }

    /// <summary>
    /// Stays false here because the private setter is never called; only an override makes bad
    /// names throw instead of calling Debug.Fail.
    /// </summary>
    protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

    #endregion
  }
}
