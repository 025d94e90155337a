/*
 * Acts as the root of a home drawing. It owns the observable list of floors, a CorrelationsManager
 * built around this drawing, and internal ROM and RAM headers, with the ROM header built from that
 * same correlations object. Clear resets all of these in place, so the collection and manager
 * instances stay the same for any code holding them. A link to a HomeDrawingViewModel is kept only
 * when the second constructor is used.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using VelviBex.Utils;
using WELLERO.Model;
using WELLERO.PropertiesOfVisuals;

//------------------------------------------------------------------------------------------

namespace VelviBex.Model
{
  //----------------------------------------------------------------------------------------
  public class HomeDrawing: System.ComponentModel.INotifyPropertyChanged
  {
    /// <summary>
    /// Null when the parameterless constructor is used.
    /// </summary>
    public VelviBex.ViewModel.HomeDrawingViewModel HomeDrawingViewModel { get; set; }

    #region INotifyPropertyChanged Members
    //----------------------------------------------------------------------------------------
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    //----------------------------------------------------------------------------------------
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Verification runs only in DEBUG builds, because VerifyPropertyName is Conditional.
      this.VerifyPropertyName(propertyName);

      var handler = this.PropertyChanged;
      if (handler != null)
      {
        var e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
        handler(this, e);
      }
    }
    //----------------------------------------------------------------------------------------
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.DebuggerStepThrough]
    public void VerifyPropertyName(string propertyName)
    {
      if (String.IsNullOrEmpty(propertyName))
        return;

      // Verify that the property name matches a real, public, instance property on this object.
      if (System.ComponentModel.TypeDescriptor.GetProperties(this)[propertyName] == null)
      {
        // The message prefix comes from the HomeDrawing_Res resources rather than from a literal
        // string.
        string msg = HomeDrawing_Res.InvalidPropertyName_Message + propertyName;

        // ThrowOnInvalidPropertyName is false here unless a subclass overrides it, so a bad name
        // goes to Debug.Fail.
        if (this.ThrowOnInvalidPropertyName)
          throw new System.Exception(msg);
        else
          System.Diagnostics.Debug.Fail(msg);
      }
    }
    //----------------------------------------------------------------------------------------
    protected virtual bool ThrowOnInvalidPropertyName { get; private set; }
    #endregion // INotifyPropertyChanged Members

    #region Constructor
    //----------------------------------------------------------------------------------------
    public HomeDrawing()
    {
      this.Floors = new ObservableCollection<Floor>();
      // Correlations must exist before the ROM header is created, since the header receives it in
      // its constructor.
      this.Correlations = new CorrelationsManager(this);
      this.HomeDrawingRomHeader = new HomeDrawingRomHeader(this.Correlations);
      this.HomeDrawingRamHeader = new HomeDrawingRamHeader();
    }
    //----------------------------------------------------------------------------------------
    public HomeDrawing(VelviBex.ViewModel.HomeDrawingViewModel homeDrawingViewModel)
    {
      // Same setup as the parameterless constructor, plus the view-model link.
      this.HomeDrawingViewModel = homeDrawingViewModel;
      this.Floors = new ObservableCollection<Floor>();
      this.Correlations = new CorrelationsManager(this);
      this.HomeDrawingRomHeader = new HomeDrawingRomHeader(this.Correlations);
      this.HomeDrawingRamHeader = new HomeDrawingRamHeader();
    }
    #endregion Constructor

    #region Methods
    //----------------------------------------------------------------------------------------
    public void Clear()
    {
      // Correlations are cleared first, then each floor (and through it each room) before the list
      // is emptied, and finally both headers.
      this.Correlations.Clear();
      foreach (Floor floor in this.Floors)
        floor.Clear();
      // The Floors setter is private, so this same collection instance is reused after Clear and
      // existing bindings to it stay valid.
      this.Floors.Clear();
      this.HomeDrawingRomHeader.Clear();
      this.HomeDrawingRamHeader.Clear();
    }
    //----------------------------------------------------------------------------------------
    #endregion // Methods
    //----------------------------------------------------------------------------------------
    #region Properties
    //----------------------------------------------------------------------------------------
    internal HomeDrawingRomHeader HomeDrawingRomHeader { get; set; }
    //----------------------------------------------------------------------------------------
    internal HomeDrawingRamHeader HomeDrawingRamHeader { get; set; }
    //----------------------------------------------------------------------------------------
    public ObservableCollection<Floor> Floors { get; private set; }
    //----------------------------------------------------------------------------------------
    public CorrelationsManager Correlations { get; private set; }
    //----------------------------------------------------------------------------------------
    #endregion // Properties
  }
}
