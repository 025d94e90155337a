/*
 * Models one room: its walls polyline, an optional name label, ZigBee ROM properties and an
 * eight-byte RoomRAM block. When a room is loaded as an IRomObject, FinishCreation attaches it to
 * its parent Floor, and FillRam writes its RAM cells at the caller's offset. CreateVisuals returns
 * the scaled walls plus, when a name is set, a text label. That label's box starts at the walls'
 * top-left corner, is sized to the measured text and is shifted by NameTranslationX and
 * NameTranslationY. The constructor never sets Walls, so it must be assigned before Clear,
 * CreateVisuals or CreateNameProperties run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using WELLERO.Model;
using VelviBex.Utils;

namespace VelviBex.Model
{
  /// <summary>
  /// A room is both a ROM object and a visual, and its visual id is its ROM ObjectId.
  /// </summary>
  public class Room : System.ComponentModel.INotifyPropertyChanged, IRomObject, IVisualRepresentation
  {
    /// <summary>
    /// Multiplied by 8 wherever it is used, so the label is drawn at size 192 and its initial box
    /// is 24 * 8 + 50 = 242 high.
    /// </summary>
    private const int NameFontSize = 24;
    private const string NameFontName = "Arial";
    #region INotifyPropertyChanged Members
    //----------------------------------------------------------------------------------------
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    //----------------------------------------------------------------------------------------
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // The check runs only in DEBUG builds, because VerifyPropertyName is Conditional.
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
        // The message prefix comes from the Room_Res resources; the exception path needs a
        // subclass that makes ThrowOnInvalidPropertyName true.
        string msg = Room_Res.InvalidPropertyName_Message + propertyName;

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
    public Room()
    {
      this.StandardROMObjectProperties = new StandardROMObjectProperties();
      // Class and Protocol tag this ROM object as a room that uses ZigBee.
      this.StandardROMObjectProperties.Class = Consts.RoomTypeNumber;
      this.StandardROMObjectProperties.Protocol = WELLERO.Model.VEProtocol.ZigBee.ToString();

      // Rooms get the Room display priority, and CreateVisuals copies it onto both the walls
      // visual and the name visual.
      this.DisplayZOrderPriority = (int)DisplayOrderPriority.Room;
      // A new struct value has all eight bytes zero.
      this.RoomAdditionalRAM = new RoomRAM();

      this.Visible = true;
    }
    #endregion Constructor

    #region Methods
    //----------------------------------------------------------------------------------------
    public void Clear()
    {
      // Name and the name offsets are kept; only the ROM properties, the RAM block and the wall
      // points are reset.
      this.StandardROMObjectProperties.Clear();
      // Replaced rather than cleared, because RoomRAM.Clear on the getter's copy would leave the
      // stored value untouched.
      this.RoomAdditionalRAM = new RoomRAM();
      // Throws NullReferenceException if Walls was never assigned.
      this.Walls.Points = new Point[] { };
    }
    #endregion Methods

    #region IRomObject Members
    //----------------------------------------------------------------------------------------
    [System.Xml.Serialization.XmlIgnore]
    public int DesiredRAMSize
    {
      get
      {
        // 8 + 0 = 8
        return Consts.RoomRAMSize;
      }
    }
    //----------------------------------------------------------------------------------------
    public StandardROMObjectProperties StandardROMObjectProperties { get; set; }
    //----------------------------------------------------------------------------------------
    public int FillRam(MemoryVectorCellDescriptor[] memory, int offset, List<DynamicRomEntry> dynamicRom)
    {
      // Writes cells offset through offset + 7, so memory must be long enough; a shorter array
      // throws IndexOutOfRangeException.
      offset += this.RoomAdditionalRAM.FillRAM(memory, offset);

      // The cells used are reported as DesiredRAMSize, not as the count of 8 that FillRAM returns.
      return this.DesiredRAMSize;
    }
    //----------------------------------------------------------------------------------------
    public RoomRAM RoomAdditionalRAM { get; set; }
    //----------------------------------------------------------------------------------------
    public IRomObject FinishCreation(IRomObject parent)
    {
      // parent must be a Floor: for any other type the as-cast yields null and the next line
      // throws NullReferenceException.
      Floor parentFloor = parent as Floor;

      // Adding through AddRoom makes the floor's Rooms collection raise its "Rooms" notice.
      parentFloor.AddRoom(this);

      // Returns the same parent floor it was given.
      return parent;
    }
    #endregion // IRomObject Members

    #region IVisualRepresentation Members
    //----------------------------------------------------------------------------------------
    public int VisualRepresentationId
    {
      get { return this.StandardROMObjectProperties.ObjectId; }
    }
    //----------------------------------------------------------------------------------------
    public bool Visible { get; set; }
    //----------------------------------------------------------------------------------------
    public WELLERO.Model.VisualRepresentationState VisualRepresentationState { get; set; }
    //----------------------------------------------------------------------------------------
    public int DisplayZOrderPriority { get; set; }
    //----------------------------------------------------------------------------------------
    public void ResetRepresentationState()
    {
      // Here VisualRepresentationState names the enum type, since C# resolves a member whose name
      // matches its type either way.
      this.VisualRepresentationState = VisualRepresentationState.PersistentState;
    }
    //----------------------------------------------------------------------------------------
    public IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual> CreateVisuals(double scale)
    {
      // At most two visuals are added, walls first and then the name.
      List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual> visuals = new List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>(64);

      // Scale is set on the object that CloneAsPropertiesOfPolyline returns, not on Walls itself.
      WELLERO.PropertiesOfVisuals.PropertiesOfPolyline walls = this.Walls.CloneAsPropertiesOfPolyline();
      walls.Scale = scale;
      WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual visual = walls.CreateVisual<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>();
      // Both visuals take the room's z-order and the NoInteraction role, so they are drawn but
      // never react to input.
      visual.DisplayZOrderPriority = this.DisplayZOrderPriority;
      visual.VisualRole = WELLERO.Visuals.DisplayOnly.VisualRole.NoInteraction;
      visuals.Add(visual);

      // Null when Name is null or empty, in which case only the walls visual is returned.
      WELLERO.PropertiesOfVisuals.PropertiesOfText nameProperties = this.CreateNameProperties();
      if (nameProperties != null)
      {
        nameProperties.Scale = scale;
        visual = nameProperties.CreateVisual<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>();
        visual.DisplayZOrderPriority = this.DisplayZOrderPriority;
        visual.VisualRole = WELLERO.Visuals.DisplayOnly.VisualRole.NoInteraction;
        visuals.Add(visual);
      }

      return visuals;
    }
    //----------------------------------------------------------------------------------------
    public event EventHandler<AdornerPaintEventArgs> AdornerPaint;
    //----------------------------------------------------------------------------------------
    protected void OnAdornerPaint(AdornerPaintEventArgs ea)
    {
      if (this.AdornerPaint != null)
        this.AdornerPaint(this, ea);
    }
    #endregion // IVisualRepresentation Members
    //----------------------------------------------------------------------------------------
    public WELLERO.PropertiesOfVisuals.PropertiesOfPolyline Walls { get; set; }
    //----------------------------------------------------------------------------------------
    public WELLERO.PropertiesOfVisuals.PropertiesOfText CreateNameProperties()
    {
      // No label is made for a null or empty name, so callers must handle a null result.
      if (String.IsNullOrEmpty(this.Name))
        return null;

      // The label is anchored at the top-left corner of the walls' bounding rectangle.
      double left = this.Walls.BoundingRect.Left;
      double top = this.Walls.BoundingRect.Top;
      double right = left + 1000000; // Set initial width to a huge number, so that the text gets wrapped.
      // With NameFontSize at 24 this gives top + 242.
      double bottom = top + Room.NameFontSize * 8 + 50;
      WELLERO.PropertiesOfVisuals.PropertiesOfText properties = new WELLERO.PropertiesOfVisuals.PropertiesOfText(
        new Pen(Brushes.Black, 1),
        left, top, right, bottom,
        this.Name,
        NameFontSize * 8,
        Room.NameFontName,
        this.NameFontStyle,
        this.NameFontWeight,
        this.NameFontStretch);
      // The right edge is replaced by the measured text width plus 50, and then all four edges
      // shift by the translations. For example, a bounding rect at left 100, top 200 with text
      // width 400, NameTranslationX 10 and NameTranslationY -5 gives Left 110, Top 195, Right 560
      // and Bottom 437.
      properties.Right = properties.Left + properties.FormattedTextWidth + 50;
      properties.Left += this.NameTranslationX;
      properties.Top += this.NameTranslationY;
      properties.Right += this.NameTranslationX;
      properties.Bottom += this.NameTranslationY;

      return properties;
    }
    //----------------------------------------------------------------------------------------
    public string Name { get; set; }
    //----------------------------------------------------------------------------------------
    public short NameTranslationX { get; set; }
    //----------------------------------------------------------------------------------------
    public short NameTranslationY { get; set; }
    //----------------------------------------------------------------------------------------
    private System.Windows.FontStyle NameFontStyle
    {
      // The label style is fixed at Normal; these private getters have no setters.
      get { return FontStyles.Normal; }
    }
    //----------------------------------------------------------------------------------------
    private System.Windows.FontWeight NameFontWeight
    {
      get { return FontWeights.Normal; }
    }
    //----------------------------------------------------------------------------------------
    private System.Windows.FontStretch NameFontStretch
    {
      get { return FontStretches.Normal; }
    }
    //----------------------------------------------------------------------------------------
    public override string ToString()
    {
      StringBuilder b = new StringBuilder();

      // Same layout as Floor.ToString but without IsVisibleOnRemoteControl; a null Name shows as
      // empty text.
      b.Append(
        "Room: " + this.StandardROMObjectProperties +
        "; Name = " + this.Name + 
        "; DesiredRAMSize = " + this.DesiredRAMSize);

      return b.ToString();
    }
    //
    //
    ////////////////////////////////////////////////////////////////////////////////////////
    public struct RoomRAM
    {
      //--------------------------------------------------------------------------------------
      public byte LightOff { get; set; }
      //--------------------------------------------------------------------------------------
      public byte Space1 { get; set; }
      //--------------------------------------------------------------------------------------
      public byte Space2 { get; set; }
      //--------------------------------------------------------------------------------------
      public byte Space3 { get; set; }
      //--------------------------------------------------------------------------------------
      public byte Space4 { get; set; }
      //--------------------------------------------------------------------------------------
      public byte Space5 { get; set; }
      //--------------------------------------------------------------------------------------
      public byte Space6 { get; set; }
      //--------------------------------------------------------------------------------------
      public byte Space7 { get; set; }
      //--------------------------------------------------------------------------------------
      public void Clear()
      {
        // Changes the struct in place, so it only resets a stored RoomRAM variable, not a copy
        // returned by the property getter.
        this.LightOff = 0;
        this.Space1 = 0;
        this.Space2 = 0;
        this.Space3 = 0;
        this.Space4 = 0;
        this.Space5 = 0;
        this.Space6 = 0;
        this.Space7 = 0;
      }
      //--------------------------------------------------------------------------------------
      public int FillRAM(MemoryVectorCellDescriptor[] memory, int offset)
      {
        // Same fixed layout as FloorRAM: LightOff first, flagged as FirstCell, then Space1 to
        // Space7. Because offset is a local copy, the caller's offset does not move.
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.LightOff, Description = "LightOff", FirstCell = true };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space1, Description = "Space1" };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space2, Description = "Space2" };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space3, Description = "Space3" };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space4, Description = "Space4" };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space5, Description = "Space5" };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space6, Description = "Space6" };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space7, Description = "Space7" };

        // Always eight, the number of cells written above.
        return 8;
      }
    }
  }
}
