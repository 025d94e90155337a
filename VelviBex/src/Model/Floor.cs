/*
 * Models one floor of a home drawing. It owns an observable list of rooms, a vector drawing and a
 * schematic image, and it finds which room contains a point by asking each room's walls in list
 * order. As an IRomObject it writes an eight-byte FloorRAM block into a memory cell array at an
 * offset the caller gives. As an IVisualRepresentation it builds one display-only polyline visual
 * per room at a given scale. Adding or removing rooms raises a "Rooms" property change, and Clear
 * empties rooms, images and ROM properties while keeping the parent HomeDrawing reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using WELLERO.Model;
using WELLERO.PropertiesOfVisuals;
using VelviBex.Utils;

//------------------------------------------------------------------------------------------
namespace VelviBex.Model
{
  //----------------------------------------------------------------------------------------
  public class Floor: System.ComponentModel.INotifyPropertyChanged, IRomObject, IVisualRepresentation
  {
    #region INotifyPropertyChanged Members
    //----------------------------------------------------------------------------------------
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    //----------------------------------------------------------------------------------------
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // The name is checked only in DEBUG builds, because VerifyPropertyName is marked Conditional
      // and calls to it are dropped otherwise.
      this.VerifyPropertyName(propertyName);

      // The delegate is copied first, so a handler that unsubscribes between the null check and
      // the call cannot leave a null to invoke.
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
      // A null or empty name is accepted, since by the INotifyPropertyChanged convention it means
      // all properties changed.
      if (String.IsNullOrEmpty(propertyName))
        return;

      // Verify that the property name matches a real, public, instance property on this object.
      if (System.ComponentModel.TypeDescriptor.GetProperties(this)[propertyName] == null)
      {
        string msg = "Invalid property name:" + propertyName;

        // ThrowOnInvalidPropertyName has a private setter that this class never uses, so it stays
        // false unless a subclass overrides it. A bad name then reaches Debug.Fail instead of an
        // exception.
        if (this.ThrowOnInvalidPropertyName)
          throw new Exception(msg);
        else
          System.Diagnostics.Debug.Fail(msg);
      }
    }
    //----------------------------------------------------------------------------------------
    protected virtual bool ThrowOnInvalidPropertyName { get; private set; }
    #endregion // INotifyPropertyChanged Members

    #region Public Members
    //----------------------------------------------------------------------------------------
    public Floor(HomeDrawing parent)
    {
      // The parent is stored without a check, so a floor built with null has no ParentHomeDrawing.
      this.ParentHomeDrawing = parent;

      this.Rooms = new ObservableCollection<Room>();
      // The handler is attached only to the collection created here; a collection later assigned
      // through the Rooms setter raises no "Rooms" notice.
      this.Rooms.CollectionChanged += new NotifyCollectionChangedEventHandler(Rooms_CollectionChanged);
      this.VectorDrawing = new VDProperties();
      this.SchematicImage = new SchematicImage(this);

      this.StandardROMObjectProperties = new StandardROMObjectProperties();
      // Class and Protocol tag this ROM object as a floor that uses ZigBee; ObjectId is not set
      // here.
      this.StandardROMObjectProperties.Class = Consts.FloorTypeNumber;
      this.StandardROMObjectProperties.Protocol = WELLERO.Model.VEProtocol.ZigBee.ToString();

      // FloorRAM is a struct, so a new value starts with all eight bytes zero.
      this.FloorAdditionalRAM = new FloorRAM();

      this.Visible = true;
    }
    //----------------------------------------------------------------------------------------
    public void Clear()
    {
      // Contents are cleared, but ParentHomeDrawing, Visible and IsVisibleOnRemoteControl keep
      // their values.
      this.Name = null;
      this.VectorDrawing.Clear();
      this.SchematicImage.Clear();
      // Each room is cleared before the list is emptied, so rooms still referenced elsewhere also
      // lose their walls and ROM data. Room.Clear needs every room's Walls to be assigned.
      foreach (Room room in this.Rooms)
        room.Clear();
      // Emptying the list raises CollectionChanged, so listeners get a "Rooms" notice here.
      this.Rooms.Clear();
      this.StandardROMObjectProperties.Clear();
      // A fresh value replaces the old one because FloorRAM is a struct: calling Clear on the
      // property would only reset the copy the getter returns.
      this.FloorAdditionalRAM = new FloorRAM();
    }
    //----------------------------------------------------------------------------------------
    public ObservableCollection<Room> Rooms { get; set; }
    //----------------------------------------------------------------------------------------
    private VDProperties fVectorDrawing;
    public VDProperties VectorDrawing
    {
      get
      {
        return this.fVectorDrawing;
      }
      set
      {
        // Assigning the same reference does nothing; no change notification is raised in either
        // case.
        if (this.fVectorDrawing == value)
          return;

        this.fVectorDrawing = value;
      }
    }
    //----------------------------------------------------------------------------------------
    public string Name { get; set; }
    //----------------------------------------------------------------------------------------
    bool fIsVisibleOnRemoteControl = true;
    /// <summary>
    /// Starts true and is not reset by Clear; within this class only ToString reads it.
    /// </summary>
    public bool IsVisibleOnRemoteControl
    {
      get { return fIsVisibleOnRemoteControl; }
      set { fIsVisibleOnRemoteControl = value; }
    }
    //----------------------------------------------------------------------------------------
    private SchematicImage fImageSchematic;
    public SchematicImage SchematicImage
    {
      get { return this.fImageSchematic; }
      set
      {
        if (this.fImageSchematic == value)
          return;

        this.fImageSchematic = value;
      }
    }
    //----------------------------------------------------------------------------------------
    /// <summary>
    /// Reference to the HomeDrawing object that this instance "belongs" to.
    /// </summary>
    public HomeDrawing ParentHomeDrawing { get; set; }
    //----------------------------------------------------------------------------------------
    public void AddRoom(Room room)
    {
      // Null rooms are dropped silently, so this method never adds a null that
      // IsPointInsideAnyRoom or CreateVisuals would then dereference through room.Walls.
      if (room != null)
        this.Rooms.Add(room);
    }
    //----------------------------------------------------------------------------------------
    private void Rooms_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
    {
      // Raised for every add, remove, replace, move or reset of the rooms list.
      this.OnPropertyChanged("Rooms");
    }
    //----------------------------------------------------------------------------------------
    /// <summary>
    /// Checks if this point is (or border is) inside any of the existing rooms' walls.
    /// </summary>
    public bool IsPointInsideAnyRoom(Point p)
    {
      // Rooms are tested in list order and the first hit ends the search; an empty list gives
      // false.
      foreach (Room room in this.Rooms)
      {
        if (room.Walls.Contains(p))
          return true;
      }
      return false;
    }
    //----------------------------------------------------------------------------------------
    public Room TryGetRoomAtPoint(Point p)
    {
      // This pre-check walks the rooms once before the loop below walks them again, so a match
      // costs two Contains calls on the matching room.
      if (!IsPointInsideAnyRoom(p))
        return null;

      foreach (Room room in this.Rooms)
      {
        // When rooms overlap, the one earliest in Rooms wins. For example, if rooms A then B both
        // contain p, A is returned.
        if (room.Walls.Contains(p))
          return room;
      }

      return null;
    }
    #endregion // Public Members

    #region IRomObject Members
    //----------------------------------------------------------------------------------------
    [XmlIgnore]
    public int DesiredRAMSize
    {
      // Reports the fixed size of the floor's RAM block; FillRam returns this value rather than
      // the count that FloorRAM.FillRAM reports.
      get {
        // 8 + 0 = 8
        return Consts.FloorRAMSize;
      }
    }
    //----------------------------------------------------------------------------------------
    public StandardROMObjectProperties StandardROMObjectProperties { get; set; }
    //----------------------------------------------------------------------------------------
    public int FillRam(MemoryVectorCellDescriptor[] memory, int offset, List<DynamicRomEntry> dynamicRom)
    {
      // Writes eight cells starting at offset, so memory must have room for indexes offset through
      // offset + 7, or IndexOutOfRangeException is thrown.
      offset += this.FloorAdditionalRAM.FillRAM(memory, offset);

      // The number of cells reported as used is DesiredRAMSize, so that constant must cover the
      // eight cells written above.
      return this.DesiredRAMSize;
    }
    //----------------------------------------------------------------------------------------
    public IRomObject FinishCreation(IRomObject parent)
    {
      // A floor attaches to nothing when creation finishes and returns null. Room.FinishCreation,
      // by contrast, adds the room to its parent floor and returns that floor.
      return null;
    }
    //----------------------------------------------------------------------------------------
    public FloorRAM FloorAdditionalRAM { get; set; }
    #endregion // IRomObject Members

    #region IVisualRepresentation Members
    //----------------------------------------------------------------------------------------
    public int VisualRepresentationId
    {
      // The visual id is the ROM ObjectId, so StandardROMObjectProperties must be non-null.
      get { return this.StandardROMObjectProperties.ObjectId;  }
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
      // Sets the state back to PersistentState, whatever it was before.
      this.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.PersistentState;
    }
    //----------------------------------------------------------------------------------------
    public IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual> CreateVisuals(double scale)
    {
      // 64 is only the starting capacity; a floor with more rooms still gets one visual per room.
      List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual> visuals = new List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>(64);

      foreach (Room room in this.Rooms)
      {
        // Scale is set on the object that CloneAsPropertiesOfPolyline returns, not on room.Walls
        // itself. Unlike Room.CreateVisuals, no z-order, role or name label is added to these
        // visuals.
        WELLERO.PropertiesOfVisuals.PropertiesOfPolyline walls = room.Walls.CloneAsPropertiesOfPolyline();
        walls.Scale = scale;
        visuals.Add(walls.CreateVisual<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>());
      }

      return visuals;
    }
    //----------------------------------------------------------------------------------------
    public event EventHandler<AdornerPaintEventArgs> AdornerPaint;
    //----------------------------------------------------------------------------------------
    protected void OnAdornerPaint(AdornerPaintEventArgs ea)
    {
      // Does nothing when no handler is attached.
      if (this.AdornerPaint != null)
        this.AdornerPaint(this, ea);
    }
    #endregion // IVisualRepresentation Members
    //----------------------------------------------------------------------------------------
    public override string ToString()
    {
      StringBuilder b = new StringBuilder();

      // StandardROMObjectProperties is concatenated through its own ToString, and a null Name
      // shows as empty text.
      b.Append(
        "Floor: " + this.StandardROMObjectProperties +
        "; Name = " + this.Name + 
        "; DesiredRAMSize = " + this.DesiredRAMSize + 
        "; IsVisibleOnRemoteControl = " + this.IsVisibleOnRemoteControl.ToString());

      return b.ToString();
    }
    //
    //
    ////////////////////////////////////////////////////////////////////////////////////////
    public struct FloorRAM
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
        // Clear changes this struct in place, so it only affects a stored variable; called on a
        // copy returned by a property getter, it changes nothing the owner keeps.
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
        // Cells are written in a fixed order: LightOff first, flagged as FirstCell, then Space1 to
        // Space7. Because offset is a local copy, the caller's offset does not move.
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.LightOff, Description = "LightOff", FirstCell = true };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space1, Description = "Space1" };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space2, Description = "Space2" };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space3, Description = "Space3" };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space4, Description = "Space4" };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space5, Description = "Space5" };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space6, Description = "Space6" };
        memory[offset++] = new MemoryVectorCellDescriptor() { Value = this.Space7, Description = "Space7" };

        // Always eight, matching the cells written above.
        return 8;
      }
    }
  }
}
