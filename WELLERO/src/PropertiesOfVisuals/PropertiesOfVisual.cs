/*
 * Holds the drawing state that shape description objects share: pen, brush, names, visibility,
 * anti-aliasing, the names of shared brush and pen files, and a six-slot WPF TransformGroup that
 * is rebuilt slot by slot as scale, translation, rotation and mirroring change. Derived classes
 * supply the geometry through CreateVisual, Clone, Contains and BoundingRect. They use
 * CompleteVisual and CompleteClone to carry the common values over. Freezed makes the Pen, Brush,
 * ShapeName, GroupName and Visible setters throw, while transforms, anti-aliasing and shared names
 * stay writable. Binary serialization stores the brush and pen as colour bytes plus settings, and
 * the frozen state is applied only after every constructor has run.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using WELLERO.Visuals.DisplayOnly;
using Utils.IO;

namespace WELLERO.PropertiesOfVisuals
{
	/// <summary>
	/// XmlInclude lets XmlSerializer write and read SolidColorBrush and MatrixTransform values held
	/// in members declared with their base types.
	/// </summary>
	[Serializable()]
	[XmlInclude(typeof(SolidColorBrush))]
	[XmlInclude(typeof(MatrixTransform))]
	public abstract class PropertiesOfVisual : INotifyPropertyChanged, ISerializable
	{
		/// <summary>
		/// Slots by index: 0 translate, 1 rotate, 2 anti-rotate, 3 mirror, 4 anti-mirror, 5 scale.
		/// WPF applies the children in that order, so translation happens before scaling and is
		/// itself scaled.
		/// </summary>
		private TransformGroup tg;
		private double fScale;
		private Vector fTranslateVector;
		private double fRotateAngle;
		private Point fRotateOrigin;
		private MirrorType fMirrorType;
		private Point fMirrorOrigin;
		private Pen fPen;
		private Brush fBrush;
		private String fShapeName;
		private String fGroupName;
		private Boolean fVisible = true;
		private Boolean fAntiAliased;
		private String fSharedBrushName;
		private String fSharedPenName;

		private int iDebugID;

		public abstract T CreateVisual<T>() where T : DisplayOnlyVisual;
		public abstract PropertiesOfVisual Clone();
		public abstract Boolean Contains(Point p);
		public abstract Rect BoundingRect
		{
			get;
		}

		/// <summary>
		/// Every constructor calls this first, because the setters below replace children by index
		/// and need all six identity placeholders to exist already.
		/// </summary>
		private void Initialize()
		{
			iDebugID = GetHashCode();

			fAntiAliased = false;

			fTranslateVector = new Vector(0, 0);
			fScale = 1;
			fRotateAngle = 0;
			fRotateOrigin = new Point(0, 0);
			fMirrorOrigin = new Point(0, 0);

			tg = new TransformGroup();
			tg.Children.Add(new TranslateTransform(0, 0));
			tg.Children.Add(new RotateTransform(0, 0, 0));
			tg.Children.Add(new RotateTransform(0, 0, 0));
			tg.Children.Add(new ScaleTransform(1, 1, 0, 0));
			tg.Children.Add(new ScaleTransform(1, 1, 0, 0));
			tg.Children.Add(new ScaleTransform(1, 1, 0, 0));
		}

		protected PropertiesOfVisual(SerializationInfo info, StreamingContext context)
		{
			// Initialize has to run before SetRotate and SetMirror, which write into the transform
			// group.
			Initialize();

			SetRotate(info.GetDouble("RotateAngle"), (Point)info.GetValue("RotateOrigin", typeof(Point)));
			SetMirror((MirrorType)info.GetValue("MirrorType", typeof(MirrorType)), (Point)info.GetValue("MirrorOrigin", typeof(Point)));
			BinaryDeserializeBrush(info, context);
			BinaryDeserializePen(info, context);
			ShapeName = info.GetString("ShapeName");
			GroupName = info.GetString("GroupName");
			// The value read under the "Freezed" key goes into the backing field that
			// RestoreFreezed reads, not into Freezed itself.
			fFreezedWhenSerialized = info.GetBoolean("Freezed");
			fAntiAliased = info.GetBoolean("AntiAliased");
			fSharedBrushName = info.GetString("SharedBrushName");
			fSharedPenName = info.GetString("SharedPenName");
		}

		public PropertiesOfVisual()
		{
			Initialize();
		}

		/// <summary>
		/// The setters run while Freezed is still false, so none of them throw. Each raises
		/// PropertyChanged, though nothing can be subscribed yet.
		/// </summary>
		protected PropertiesOfVisual(
			Pen pen,
			Brush brush,
			String shapeName,
			String groupName,
			bool visible,
			int id)
		{
			Initialize();

			Pen = pen;
			Brush = brush;
			ShapeName = shapeName;
			GroupName = groupName;
			Visible = visible;
			ID = id;
		}

		/// <summary>
		/// Precondition: a non-null Brush must be a SolidColorBrush, or the cast throws
		/// InvalidCastException. Only its ARGB bytes are stored, and the BrushPresent flag lets a
		/// null brush round-trip as null.
		/// </summary>
		protected void BinarySerializeBrush(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("BrushPresent", Brush != null);
			if (Brush == null) return;
			var brush = (SolidColorBrush)Brush;
			Color color = brush.Color;
			info.AddValue("Brush.ColorA", color.A);
			info.AddValue("Brush.ColorR", color.R);
			info.AddValue("Brush.ColorG", color.G);
			info.AddValue("Brush.ColorB", color.B);
		}

		/// <summary>
		/// Builds a new SolidColorBrush and assigns it through the Brush setter. That setter would
		/// throw on a frozen object, but in the deserialization constructor Freezed is still false.
		/// </summary>
		protected void BinaryDeserializeBrush(SerializationInfo info, StreamingContext context)
		{
			var brushPresent = info.GetBoolean("BrushPresent");
			if (!brushPresent) return;
			var a = info.GetByte("Brush.ColorA");
			var r = info.GetByte("Brush.ColorR");
			var g = info.GetByte("Brush.ColorG");
			var b = info.GetByte("Brush.ColorB");
			var color = Color.FromArgb(a, r, g, b);
			Brush = new SolidColorBrush(color);
		}

		/// <summary>
		/// Reads the field rather than the Pen getter, so the stored thickness is the one that was
		/// set, not the minimum-width copy. Needs a non-null DashStyle and a SolidColorBrush pen
		/// brush; line joins are not stored.
		/// </summary>
		protected void BinarySerializePen(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("PenPresent", fPen != null);
			if (fPen == null) return;
			info.AddValue("Pen.Thickness", fPen.Thickness);
			info.AddValue("Pen.StartLineCap", fPen.StartLineCap);
			info.AddValue("Pen.EndLineCap", fPen.EndLineCap);
			info.AddValue("Pen.DashOffset", fPen.DashStyle.Offset);
			// ToArray turns the DoubleCollection into a double[], which the formatter stores and
			// BinaryDeserializePen reads back as the same type.
			info.AddValue("Pen.Dashes", fPen.DashStyle.Dashes.ToArray());
			Color color = ((SolidColorBrush)fPen.Brush).Color;
			info.AddValue("Pen.ColorA", color.A);
			info.AddValue("Pen.ColorR", color.R);
			info.AddValue("Pen.ColorG", color.G);
			info.AddValue("Pen.ColorB", color.B);
		}

		/// <summary>
		/// Assigns fPen directly, which bypasses the Freezed check and raises no PropertyChanged.
		/// </summary>
		protected void BinaryDeserializePen(SerializationInfo info, StreamingContext context)
		{
			var penPresent = info.GetBoolean("PenPresent");
			if (!penPresent) return;
			var thickness = info.GetDouble("Pen.Thickness");
			var dashOffset = info.GetDouble("Pen.DashOffset");
			var startLineCap = (PenLineCap)info.GetValue("Pen.StartLineCap", typeof(PenLineCap));
			var endLineCap = (PenLineCap)info.GetValue("Pen.EndLineCap", typeof(PenLineCap));
			var dashes = (double[])info.GetValue("Pen.Dashes", typeof(double[]));
			var a = info.GetByte("Pen.ColorA");
			var r = info.GetByte("Pen.ColorR");
			var g = info.GetByte("Pen.ColorG");
			var b = info.GetByte("Pen.ColorB");
			var color = Color.FromArgb(a, r, g, b);
			fPen = new Pen(new SolidColorBrush(color), thickness);
			fPen.StartLineCap = startLineCap;
			fPen.EndLineCap = endLineCap;
			fPen.DashStyle = new DashStyle(dashes, dashOffset);
		}

		/// <summary>
		/// Derived overrides that add their own geometry need to call this, so that every key read
		/// by the deserialization constructor is present.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Freezed", Freezed);
			info.AddValue("RotateAngle", fRotateAngle);
			info.AddValue("RotateOrigin", fRotateOrigin);
			info.AddValue("MirrorType", fMirrorType);
			info.AddValue("MirrorOrigin", fMirrorOrigin);
			info.AddValue("ShapeName", ShapeName);
			info.AddValue("GroupName", fGroupName);
			info.AddValue("AntiAliased", fAntiAliased);
			info.AddValue("SharedBrushName", fSharedBrushName);
			info.AddValue("SharedPenName", fSharedPenName);

			BinarySerializeBrush(info, context);
			BinarySerializePen(info, context);
		}

		public Boolean Freezed { get; set; }

		public void Freeze()
		{
			Freezed = true;
		}

		public void Unfreeze()
		{
			Freezed = false;
		}

		/// <summary>
		/// The frozen state read by the deserialization constructor is applied only once the
		/// derived constructors have set their own properties, whose setters refuse a frozen object.
		/// </summary>
		[OnDeserialized]
		private void RestoreFreezed(StreamingContext context)
		{
			Freezed = fFreezedWhenSerialized;
		}

		private Boolean fFreezedWhenSerialized;

		[XmlIgnore()]
		public int ID { get; set; }

		[XmlIgnore()]
		public double Scale
		{
			get
			{
				return fScale;
			}
			// Slot 5 is replaced only when the value changes, so ScaleTransform stays null until
			// Scale first differs from its initial 1.
			set
			{
				if (fScale != value)
				{
					fScale = value;

					// Change ScaleTransform
					ScaleTransform = new ScaleTransform(fScale, fScale, 0, 0);
					tg.Children[5] = ScaleTransform;
				}
			}
		}

		[XmlIgnore()]
		public Vector TranslateVector
		{
			get
			{
				return fTranslateVector;
			}
			// Slot 0 is replaced only on change, so TranslateTransform stays null until a non-zero
			// vector is set.
			set
			{
				if (fTranslateVector != value)
				{
					fTranslateVector = value;

					// Change TranslateTransform.
					TranslateTransform = new TranslateTransform(fTranslateVector.X, fTranslateVector.Y);
					tg.Children[0] = TranslateTransform;
				}
			}
		}

		public void SetTranslateVectorRelativeToScale(double x, double y)
		{
			SetTranslateVectorRelativeToScale(new Point(x, y));
		}

		/// <summary>
		/// Divides the point by Scale. Because translation runs before scaling, the final offset
		/// then equals pt when rotation and mirroring are identity. Example: pt (10, 20) at Scale 2
		/// stores (5, 10), which scaling turns back into (10, 20).
		/// </summary>
		public void SetTranslateVectorRelativeToScale(Point pt)
		{
			var st = new ScaleTransform(1 / Scale, 1 / Scale);
			Point relPt = st.Transform(pt);
			TranslateVector = new Vector(relPt.X, relPt.Y);
		}

		/// <summary>
		/// Always rebuilds slot 1, even when the values are unchanged. The angle is in degrees, as
		/// in WPF RotateTransform, and the rotation turns about rotateOrigin.
		/// </summary>
		public void SetRotate(double rotateAngle, Point rotateOrigin)
		{
			fRotateAngle = rotateAngle;
			fRotateOrigin = rotateOrigin;

			// Change RotateTransform.
			RotateTransform = new RotateTransform(fRotateAngle, fRotateOrigin.X, fRotateOrigin.Y);
			tg.Children[1] = RotateTransform;
		}

		/// <summary>
		/// Writes slot 2 only. RotateAngle, RotateOrigin, RotateTransform and IsRotateSet do not
		/// reflect it, and CopyNamesAndTransformsTo and GetObjectData do not carry it.
		/// </summary>
		protected void SetAntiRotate(double rotateAngle, Point rotateOrigin)
		{
			var rt = new RotateTransform(rotateAngle, rotateOrigin.X, rotateOrigin.Y);
			tg.Children[2] = rt;
		}

		public double RotateAngle
		{
			get
			{
				return fRotateAngle;
			}
		}

		public Point RotateOrigin
		{
			get
			{
				return fRotateOrigin;
			}
		}

		/// <summary>
		/// A factor of -1 flips that axis about the origin's coordinate. Example: LeftToRight with
		/// origin (50, 0) maps x = 10 to 50 - (10 - 50) = 90 and leaves y unchanged.
		/// </summary>
		public void SetMirror(MirrorType mirrorType, Point mirrorOrigin)
		{
			fMirrorType = mirrorType;
			fMirrorOrigin = mirrorOrigin;

			// Change mirror factors for mirror transform.
			Double horizontal = 1;
			Double vertical = 1;
			switch (fMirrorType)
			{
				case MirrorType.None:
					break;
				case MirrorType.LeftToRight:
					horizontal *= -1;
					break;
				case MirrorType.TopToBottom:
					vertical *= -1;
					break;
				case MirrorType.Both:
					horizontal *= -1;
					vertical *= -1;
					break;
			}

			MirrorTransform = new ScaleTransform(horizontal, vertical, fMirrorOrigin.X, fMirrorOrigin.Y);
			tg.Children[3] = MirrorTransform;
		}

		/// <summary>
		/// Uses the same factors as SetMirror but writes slot 4. It also overwrites MirrorType,
		/// MirrorOrigin and MirrorTransform, so afterwards those describe this slot rather than
		/// slot 3.
		/// </summary>
		public void SetAntiMirror(MirrorType mirrorType, Point mirrorOrigin)
		{
			fMirrorType = mirrorType;
			fMirrorOrigin = mirrorOrigin;

			// Change mirror factors for mirror transform.
			Double horizontal = 1;
			Double vertical = 1;
			switch (fMirrorType)
			{
				case MirrorType.None:
					break;
				case MirrorType.LeftToRight:
					horizontal *= -1;
					break;
				case MirrorType.TopToBottom:
					vertical *= -1;
					break;
				case MirrorType.Both:
					horizontal *= -1;
					vertical *= -1;
					break;
			}

			MirrorTransform = new ScaleTransform(horizontal, vertical, fMirrorOrigin.X, fMirrorOrigin.Y);
			tg.Children[4] = MirrorTransform;
		}

		public MirrorType MirrorType
		{
			get
			{
				return fMirrorType;
			}
		}

		public Point MirrorOrigin
		{
			get
			{
				return fMirrorOrigin;
			}
		}

		[XmlIgnore()]
		public double ActualPenThickness
		{
			// Inside the 0.999 to 1.001 band the Pen thickness is returned unchanged; otherwise
			// the scaled thickness is raised to at least 1. Example: 4 at Scale 2 gives 8. A set
			// thickness of 0.2 at Scale 0.5 first becomes 2 in the Pen getter, then max(1, 1) = 1.
			// Needs a non-null Pen.
			get
			{
				if (!IsScaleSet)
					return Pen.Thickness;
				var ret = (Pen.Thickness * Scale);
				return Math.Max(ret, 1);
			}
		}

		[XmlIgnore()]
		public Boolean IsScaleSet
		{
			get
			{
				// The tolerance keeps rounding noise around 1 from counting as a scale.
				return Scale < 0.999 || Scale > 1.001;
			}
		}

		[XmlIgnore()]
		public Boolean IsTranslateSet
		{
			get
			{
				// Compares exactly, unlike the tolerances used for scale and rotation.
				if (TranslateVector.X != 0.0)
					return true;

				if (TranslateVector.Y != 0.0)
					return true;

				return false;
			}
		}

		[XmlIgnore()]
		public Boolean IsRotateSet
		{
			get
			{
				// Angles within 0.001 degrees of zero count as unrotated.
				return fRotateAngle < -0.001 || fRotateAngle > 0.001;
			}
		}

		[XmlIgnore()]
		public Boolean IsMirrorSet
		{
			get
			{
				return fMirrorType != MirrorType.None;
			}
		}

		[XmlIgnore()]
		public Boolean IsAnyTransformSet
		{
			// Checks scale, translation, rotation and mirror type. The anti-rotate and anti-mirror
			// slots are not part of the check.
			get
			{
				if (IsScaleSet) return true;
				if (IsTranslateSet) return true;
				if (IsRotateSet) return true;
				if (IsMirrorSet) return true;

				return false;
			}
		}

		public Pen Pen
		{
			get
			{
                // When the set thickness times Scale falls below 1, returns a copy whose thickness
                // is 1/Scale, so it draws at least one unit wide after scaling. Example: 0.5 at
                // Scale 0.5 gives 0.25, so the copy gets 2, which draws as 1. The stored pen is
                // left unchanged.
                if (fPen == null || fPen.Thickness * Scale >= 1)
                    return fPen;
                Pen newPen = fPen.CloneCurrentValue();
                newPen.Thickness = 1 / Scale;
                return newPen;
            }
			set
			{
				// ThrowPropertiesFreezedException always throws, so the assignment below is
				// skipped.
				if (Freezed)
					ThrowPropertiesFreezedException("Pen");
				
				// Compares by reference, so changing a member of the same Pen object raises no
				// PropertyChanged.
				if (fPen != value)
				{
					fPen = value;
					OnPropertyChanged("Pen");
				}
			}
		}

		[XmlIgnore()]
		public Pen ActualPen
		{
			// Starts from the Pen getter, so the minimum-width copy may be cloned again.
			// CloneCurrentValue yields a modifiable copy, so its Thickness can be set even when
			// the source pen is frozen.
			get
			{
				// A copy of the pen, so dashes, caps and joins are kept at the drawn thickness.
				Pen actualPen = Pen.CloneCurrentValue();
				actualPen.Thickness = ActualPenThickness;
				return actualPen;
			}
		}

		public Brush Brush
		{
			get
			{
				return fBrush;
			}
			set
			{
				if (Freezed)
					ThrowPropertiesFreezedException("Brush");

				if (fBrush != value)
				{
					fBrush = value;
					OnPropertyChanged("Brush");
				}
			}
		}

		public String ShapeName
		{
			get
			{
				return fShapeName;
			}
			set
			{
				if (Freezed)
					ThrowPropertiesFreezedException("ShapeName");

				if (fShapeName != value)
				{
					fShapeName = value;
					OnPropertyChanged("ShapeName");
				}
			}
		}

		public String GroupName
		{
			get
			{
				return fGroupName;
			}
			set
			{
				if (Freezed)
					ThrowPropertiesFreezedException("GroupName");

				if (fGroupName != value)
				{
					fGroupName = value;
					OnPropertyChanged("GroupName");
				}
			}
		}

		[XmlIgnore()]
		public Boolean Visible
		{
			get
			{
				return fVisible;
			}
			set
			{
				if (Freezed)
					ThrowPropertiesFreezedException("Visible");

				if (fVisible != value)
				{
					fVisible = value;
					OnPropertyChanged("Visible");
				}
			}
		}

		public Boolean IsAntiAliased
		{
			get
			{
				return fAntiAliased;
			}
			// IsAntiAliased is not guarded by Freezed, so it can change on a frozen object and
			// still raises PropertyChanged.
			set
			{
				if (fAntiAliased != value)
				{
					fAntiAliased = value;
					OnPropertyChanged("IsAntiAliased");
				}
			}
		}

		public String SharedBrushName
		{
			get
			{
				return fSharedBrushName;
			}

			// The shared names are neither Freezed-guarded nor announced through PropertyChanged.
			// ApplySharedProperties reads them to load the files.
			set
			{
				if (fSharedBrushName != value)
				{
					fSharedBrushName = value;
				}
			}
		}

		public String SharedPenName
		{
			get
			{
				return fSharedPenName;
			}

			set
			{
				if (fSharedPenName != value)
				{
					fSharedPenName = value;
				}
			}
		}

		public virtual void Normalize()
		{
		}

		public T CreateVisual<T>(int id) where T : DisplayOnlyVisual
		{
			// The ID is set on the visual's own Properties, which the derived CreateVisual
			// supplies.
			T dov = CreateVisual<T>();
			dov.Properties.ID = id;
			return dov;
		}

		/// <summary>
		/// Gives a visual built from this object's geometry the names, visibility, transforms and
		/// shared names of this object, then draws it. Freezed is not passed on.
		/// </summary>
		protected TVisual CompleteVisual<TVisual>(TVisual visual) where TVisual : DisplayOnlyVisual
		{
			CopyNamesAndTransformsTo(visual.Properties);
			// The drawing is refreshed only after the copy, so it sees the copied transforms and
			// visibility.
			visual.RefreshDrawing(false);
			return visual;
		}

		/// <summary>
		/// Gives a clone built from this object's geometry the names, visibility, transforms and
		/// shared names of this object, and Freezed last, because the setters throw once it is set.
		/// </summary>
		protected TProperties CompleteClone<TProperties>(TProperties clone) where TProperties : PropertiesOfVisual
		{
			CopyNamesAndTransformsTo(clone);
			clone.Freezed = Freezed;
			return clone;
		}

		private void CopyNamesAndTransformsTo(PropertiesOfVisual target)
		{
			// The target must be unfrozen, because the ShapeName, GroupName and Visible setters
			// throw otherwise. Pen, Brush and ID are not copied here.
			target.ShapeName = ShapeName;
			target.GroupName = GroupName;
			target.Visible = Visible;
			// Scale and TranslateVector replace the target's slots only when the values differ,
			// while SetRotate and SetMirror always rebuild slots 1 and 3. Slots 2 and 4 are not
			// copied.
			target.Scale = Scale;
			target.TranslateVector = TranslateVector;
			target.SetRotate(RotateAngle, RotateOrigin);
			target.SetMirror(MirrorType, MirrorOrigin);
			target.IsAntiAliased = IsAntiAliased;
			target.SharedBrushName = SharedBrushName;
			target.SharedPenName = SharedPenName;
		}

		/// <summary>
		/// A point of the shape as drawn: through TransformGroup when any transform is set,
		/// otherwise unchanged.
		/// </summary>
		protected Point ToActualPoint(Point point)
		{
			// When none of the checks is set, the point is returned without going through the
			// matrix.
			return IsAnyTransformSet ? TransformGroup.Transform(point) : point;
		}

		public void ScalePenThickness(double scale)
		{
			// Changes fPen in place, bypassing the Freezed check and PropertyChanged. fPen must be
			// non-null and not a frozen WPF Freezable, and every holder of that Pen instance sees
			// the new thickness.
			fPen.Thickness *= scale;
		}

		public void ApplySharedProperties(ResourceDescriptor rootResDes)
		{
			// Example: SharedBrushName "Red" passes "SharedProperties\Brushes\Red.xml" to
			// rootResDes.RootClone. Loaded values go straight into the fields, so frozen objects
			// accept them and no PropertyChanged is raised. A null or empty name leaves the
			// current brush or pen in place.
			if (!String.IsNullOrEmpty(SharedBrushName))
			{
				var sBrush = SharedBrushSerializationHelper.XmlDeserialize(
					rootResDes.RootClone("SharedProperties\\Brushes\\" + SharedBrushName + ".xml"));
				fBrush = sBrush.Brush;
			}
			if (!String.IsNullOrEmpty(SharedPenName))
			{
				var sPen = SharedPenSerializationHelper.XmlDeserialize(
					rootResDes.RootClone("SharedProperties\\Pens\\" + SharedPenName + ".xml"));
				fPen = sPen.Pen;
			}
		}

		// Transforms ///////////////////////////////////////////////////////////////////////////
		protected internal ScaleTransform ScaleTransform { get; private set; }
		protected internal TranslateTransform TranslateTransform { get; private set; }
		protected internal RotateTransform RotateTransform { get; private set; }
		protected internal ScaleTransform MirrorTransform { get; private set; }
		protected internal TransformGroup TransformGroup
		{
			get
			{
				return tg;
			}
		}

		// Exceptions ///////////////////////////////////////////////////////////////////////////
		protected void ThrowPropertiesFreezedException(String propertyName)
		{
			// The message carries the ID so the refusing object can be identified.
			// AccessedPropertyName lets callers that catch the exception tell which property was
			// refused.
			string msg = "Tried to set property on freezed object. Object ID = " + ID + ", property name = " + propertyName + ".";
			var ex = new PropertiesFreezedException(msg);
			ex.AccessedPropertyName = propertyName;

			throw ex;
		}
		
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Use this to raise PropertyChanged event
		/// </summary>
		/// <param name="propName">Name of property that has changed</param>
		protected void OnPropertyChanged(String propName)
		{
			// Because of Conditional("DEBUG"), this call is removed from release builds, so a
			// misspelt name throws only in debug builds.
			VerifyPropertyName(propName);

			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		public void VerifyPropertyName(String propertyName)
		{
			// Verify that the property name matches a real,  
			// public, instance property on this object.
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
				String msg = "Invalid property name: " + propertyName;
				throw new Exception(msg);
			}
		}

		internal void RemovePreviousHandlerForDisplayOnlyVisual()
		{
			// Handles only subscribers that are DisplayOnlyVisuals: with exactly one, its
			// Properties_Changed is removed; with more than one, the method throws. Other
			// subscribers are left in place.
			if (PropertyChanged == null) return;
			var handlers = from tgt in PropertyChanged.GetInvocationList()
						   where tgt.Target is DisplayOnlyVisual
						   select tgt.Target as DisplayOnlyVisual;
			// The query is lazy, so Count() and First() each walk the invocation list again.
			if (handlers.Count() > 1) throw new Exception("PropertiesOfVisual.RemovePreviousHandler: count of DisplayOnlyVisuals is greater than 1!");
			if (handlers.Count() == 1)
			{
				PropertyChanged -= handlers.First().Properties_Changed;
			}
		}
	}
}
