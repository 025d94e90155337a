/*
 * Describes one vector sub-element placed inside a larger element. Its descriptive fields are
 * serialized, while its shape data (VSEProperties) is loaded lazily from a resource path relative
 * to an injected root resource descriptor, as either XML or binary. Once loaded, the shapes are
 * used to compute a transformed bounding rectangle, using preset shifts, offsets, mirroring and
 * the angle stored by Rotate, and to build display-only sub-elements. Visibility is decided from
 * preset changes and the input/output flags. VSEProperties holds the array of shape property
 * objects, computes their union bounds and looks them up by name or group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using WELLERO.PropertiesOfVisuals;
using WELLERO.VectorSubElements;
using Utils.Extensions;
using Utils.IO;
using Utils.Localisation;

namespace WELLERO.Model
{
    [Serializable]
    public class VSEInVEProperties
    {
        /// <summary>
        /// BinaryFormatter skips this field, so an instance it restores has no root descriptor and
        /// needs InjectRootResourceDescriptor again before VSE is read.
        /// </summary>
        [NonSerialized] private ResourceDescriptor fRootResourceDescriptor;
        [NonSerialized] private bool fIsBinarySerialized;
        /// <summary>
        /// Cache for the loaded shape data; null means not yet loaded, and the VSE getter then
        /// reads it from the resource.
        /// </summary>
        [NonSerialized] private VSEProperties fVSE;
        /// <summary>
        /// Empties the cached shape array and drops the cache, so the next VSE read reloads from
        /// the resource; any other holder of the old VSEProperties object also sees an empty array.
        /// </summary>
        public void Clear()
        {
            if (fVSE != null) fVSE.Clear();
            fVSE = null;
        }

        /// <summary>
        /// Copies the descriptive values, deep-clones the shapes only if already loaded and
        /// re-roots the descriptor, which must be non-null or the RootClone call throws; ID, fixed
        /// bounds, visibility flags and rotation state get constructor defaults instead.
        /// </summary>
        public VSEInVEProperties CloneAsVSEInVEProperties()
        {
            var clone = new VSEInVEProperties();
            clone.VisualsInVSELibRelativePath = this.VisualsInVSELibRelativePath;
            clone.Name = this.Name;
            clone.ToolTip = this.ToolTip;
            clone.Type = this.Type;
            clone.MemCellId = this.MemCellId;
            clone.IsBinarySerialized = this.IsBinarySerialized;
            clone.fVSE = fVSE != null ? fVSE.CloneAsVSEProperties() : null;
            clone.RootResourceDescriptor = this.RootResourceDescriptor.RootClone(this.RootResourceDescriptor.Path);
            return clone;
        }

        /// <summary>
        /// One serializer shared by all instances, since building an XmlSerializer for a type is
        /// costly.
        /// </summary>
        static readonly XmlSerializer iVSEPropertiesXMLSerializer = new XmlSerializer(typeof(VSEProperties));
        [NonSerialized] int fID;
        [NonSerialized] Rect fFixedBoundingRect;
        [NonSerialized] bool fIsOnUserView;
        [NonSerialized] bool fAreInputsVisible;
        [NonSerialized] bool fAreOutputsVisible;

        /// <summary>Constructor.
        /// <para>Default values:</para>
        /// <para><see cref="AreInputsVisible"/> = true;</para>
        /// <para><see cref="AreOutputsVisible"/> = true;</para>
        /// </summary>
        public VSEInVEProperties()
        {
            // Gives a non-null tooltip by default, and inputs and outputs start visible while
            // IsOnUserView starts false.
            ToolTip = new XmlLocalString();
            IsOnUserView = false;
            AreInputsVisible = true;
            AreOutputsVisible = true;
        }


        /// <summary>
        /// <para>Use it before use <see cref="VSE"/> property!</para>
        /// </summary>
        public void InjectRootResourceDescriptor(ResourceDescriptor rootResDes)
        {
            // Keeps the result of RootClone at the descriptor's own path rather than the argument
            // itself.
            RootResourceDescriptor = rootResDes.RootClone(rootResDes.Path);
        }

        ResourceDescriptor RootResourceDescriptor
        {
            get { return fRootResourceDescriptor; }
            set { fRootResourceDescriptor = value; }
        }

        public string VisualsInVSELibRelativePath { get; set; }

        public string Name { get; set; }
        public XmlLocalString ToolTip { get; set; }
        public WELLERO.VectorSubElements.VectorSubElementType Type { get; set; }
        public int? MemCellId { get; set; }

        /// <summary>
        /// Read only when the VSE getter first loads, so changing it after loading has no effect
        /// until Clear drops the cache.
        /// </summary>
        public bool IsBinarySerialized
        {
            get { return fIsBinarySerialized; }
            set
            {
                if (fIsBinarySerialized == value) return;
                fIsBinarySerialized = value;
            }
        }

        [XmlIgnore]
        public VSEProperties VSE
        {
            get
            {
                // First read: resolve the stream, deserialize in the chosen format, validate and
                // apply shared properties; later reads return the cache.
                if (fVSE == null)
                {
                    var xmlSerializer = iVSEPropertiesXMLSerializer;
                    if (ReferenceEquals(RootResourceDescriptor, null))
                        throw new Exception(
                            "RootResourceDescriptor must be injected by InjectRootResourceDescriptor before calling this property.");
                    // Resolves the relative path against the root descriptor; the using block
                    // disposes the stream once deserialization ends.
                    using (var stream = RootResourceDescriptor.RootClone(VisualsInVSELibRelativePath).GetStream())
                    {
                        if (IsBinarySerialized)
                        {
                            // Binary format uses the binder that
                            // VEProperties.CreateBinaryFileBinder returns.
                            IFormatter formatter = new BinaryFormatter { Binder = VEProperties.CreateBinaryFileBinder() };
                            fVSE = (VSEProperties) formatter.Deserialize(
                                stream);
                        }
                        else
                        {
                            fVSE = (VSEProperties) xmlSerializer.Deserialize(
                                stream);
                        }
                    }

                    // A null result throws with the path in the message; the cache stays null, so
                    // the next read tries to load again.
                    if (fVSE == null)
                    {
                        string errMsg = "VSEInVEProperties.VSE: invalid xml data file - '" +
                                        VisualsInVSELibRelativePath + "'";
                        throw new Exception(errMsg);
                    }

                    // Each visual receives shared properties from the root descriptor, only once
                    // per load.
                    foreach (var property in fVSE.Properties)
                    {
                        property.ApplySharedProperties(RootResourceDescriptor);
                    }
                }

                return fVSE;
            }
        }

        /// <summary>
        /// Excluded from XML by XmlIgnore and from binary by NonSerialized, so it must be set again
        /// after loading.
        /// </summary>
        [XmlIgnore]
        public int ID
        {
            get { return fID; }
            set { fID = value; }
        }

        /// <summary>
        /// VectorSubElement bounding and filling in <see cref="FixBoundingRect"/> call can change this rect
        /// </summary>
        public Rect FixedBoundingRect
        {
            get { return fFixedBoundingRect; }
        }


        /// <summary>
        /// Reading VSE here triggers loading; one display-only visual is created per shape entry,
        /// in array order, then identity and display values are copied.
        /// </summary>
        public DisplayOnlyVectorSubElement CreateDisplayOnlyVSE(Visual parent, double scale)
        {
            DisplayOnlyVectorSubElement vse = new DisplayOnlyVectorSubElement(parent);
            foreach (var visProps in this.VSE.Properties)
            {
                vse.Add(visProps.CreateVisual<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>());
            }

            vse.ID = this.ID;
            vse.Name = this.Name;
            vse.Type = this.Type;
            vse.Scale = scale;
            vse.ToolTip = ToolTip;
            vse.MemCellId = MemCellId;
            return vse;
        }

        public DisplayOnlyVectorSubElement CreateDisplayOnlyVSEWithNewID(Visual parent, double scale)
        {
            var vse = CreateDisplayOnlyVSE(parent, scale);
            // Replaces the copied ID with the hash code of the new object, so the result does not
            // share this instance's ID.
            vse.ID = vse.GetHashCode();
            return vse;
        }

        /// <summary>
        /// This mehod calculates the fixed bounding rectangle <see cref="FixedBoundingRect"/>
        /// adding additional translation.
        ///<para>These changes has to made for rectangle <paramref name="globalBoundings"/> too.</para>
        /// </summary>
        public void FixBoundingRect(double offsetX, double presetX, double offsetY, double presetY, double rotateAngle, MirrorType mirror, Rect globalBoundings, bool separatePreset)
        {
            // Setting the fixed bounding rect copying this.VSE.BoundingRect
            fFixedBoundingRect = this.VSE.BoundingRect;

            // Some preparation for rotation
            if (!separatePreset && _rotate != 0)
            {
                // globalBoundings is a Rect struct parameter, so only the local copy changes;
                // Transform replaces it with the axis-aligned bounds of the rotated rect, e.g.
                // 100x50 at (0,0) rotated 90 about (50,25) becomes (25,-25,50,100).
                var mx = new Matrix();
                mx.RotateAt(_rotate, globalBoundings.GetCenterPoint().X,
                    globalBoundings.GetCenterPoint().Y);
                globalBoundings.Transform(mx);
            }

            // Mirroring becomes scale factors of -1 on the mirrored axes.
            double scX = 1.0;
            double scY = 1.0;
            switch (mirror)
            {
                case MirrorType.LeftToRight:
                    scX *= -1.0;
                    break;
                case MirrorType.TopToBottom:
                    scY *= -1.0;
                    break;
                case MirrorType.Both:
                    scX *= -1.0;
                    scY *= -1.0;
                    break;
                default:
                    break;
            }

            // Applying presets
            var translation = new Matrix();
            // The preset shift is applied first so the center computed next already includes it.
            translation.Translate(presetX, presetY);
            fFixedBoundingRect.Transform(translation);

            // Some prearing the rotation 
            double cx = fFixedBoundingRect.GetCenterPoint().X + offsetX;
            // Mirror and rotation pivot on the shifted center plus the offset, i.e. the center
            // after the translate step, so they happen in place; e.g. rect (10,20,40,20), preset
            // (5,0), offset (100,0) gives (15,20,40,20) and pivot (135,30).
            double cy = fFixedBoundingRect.GetCenterPoint().Y + offsetY;

            // Creating a mergerd transformation equivalent above two transformations
            TranslateTransform translateTransform = new TranslateTransform(offsetX, offsetY);
            var rotateTransform = new RotateTransform(rotateAngle, cx, cy);
            ScaleTransform scaleTransform = new ScaleTransform(scX, scY, cx, cy);
            // Children apply in order: translate, then mirror, then rotate; TransformBounds
            // returns axis-aligned bounds. Continuing the example with LeftToRight and 90 degrees:
            // (115,20,40,20), mirrored in place, then (125,10,20,40).
            var transformGroup = new TransformGroup();
            transformGroup.Children.Add(translateTransform);
            transformGroup.Children.Add(scaleTransform);
            transformGroup.Children.Add(rotateTransform);
            fFixedBoundingRect = transformGroup.TransformBounds(fFixedBoundingRect);

            // View bounds, possibly rotated above, moved by the same offset to give the pivot for
            // the stored angle.
            Rect rotatingViewBounds = globalBoundings;
            rotatingViewBounds.Offset(offsetX, offsetY);
            translation = new Matrix();
            // With shared presets and a stored angle, the rect is turned about the view center by
            // that angle and the method ends here.
            if (!separatePreset && _rotate != 0)
            {
                translation.RotateAt(_rotate, rotatingViewBounds.GetCenterPoint().X, rotatingViewBounds.GetCenterPoint().Y);
                fFixedBoundingRect.Transform(translation);
                return;
            }
            else
            {
                // Otherwise only a stored angle of 270 acts, as a point reflection through the
                // view center (the same as a 180 degree turn); other angles leave the rect
                // unchanged.
                if (_rotate == 270)
                {
                    Matrix m = new Matrix();
                    m.ScaleAt(-1, -1, (rotatingViewBounds.GetCenterPoint().X), (rotatingViewBounds.GetCenterPoint().Y));
                    fFixedBoundingRect.Transform(m);
                }
            }
        }

        public bool IsOnUserView
        {
            get { return fIsOnUserView; }
            set { fIsOnUserView = value; }
        }

        /// <summary>
        /// Indicates if the VE input parameters are visible
        /// </summary>
        public bool AreInputsVisible
        {
            get { return fAreInputsVisible; }
            set { fAreInputsVisible = value; }
        }

        /// <summary>
        /// Indicates if the VE output parameters are visible
        /// </summary>
        public bool AreOutputsVisible
        {
            get { return fAreOutputsVisible; }
            set { fAreOutputsVisible = value; }
        }

        /// <summary>
        /// Checks if VSE is visible <c>true</c> or not <c>false</c>
        /// basing on many criteria:
        /// <para>- Preset visibility</para>
        /// <para>- visibility for input and output</para>
        /// <para>- Are outputs and inputs are going to be viewed</para>
        /// <para>- Is this on a user view?</para>
        /// </summary>
        public bool ActualIsVisible(Preset preset)
        {
            // Looks up this element's preset change by Name; checks run in order and the first
            // failing one returns false.
            PresetVSEChanges change = preset.GetChangeFor(this.Name);
            /* Is VSE visible */
            if (!change.IsVisible) return false;

            /* Is input and inputs are not visible? */
            if (this.Type == VectorSubElementType.Input && !this.fAreInputsVisible) return false;

            /* Is output and outputs are not visible? */
            if (this.Type == VectorSubElementType.Output && !this.fAreOutputsVisible) return false;

            /* Is this VSE hidden on a user view and is this user view is the current one? */
            if (change.IsHiddenOnUserView && this.IsOnUserView) return false;

            // Ok. This VSE will be visible.
            return true;
        }

        /// <summary>
        /// Only records state; FixBoundingRect reads _rotate, so Rotate must come first for a
        /// global angle to count, and the default 0 means none.
        /// </summary>
        internal void Rotate(int Rotate, Point globalCenter, bool addVETranslation, double TranslateX, double TranslateY, double scale)
        {
            _rotate = Rotate;
            _globalCenter = globalCenter;
            _addVeTranslation = addVETranslation;
            _translateX = TranslateX;
            _translateY = TranslateY;
            _scale = scale;
        }

        /// <summary>
        /// Unlike the fields above, these lack NonSerialized, so BinaryFormatter includes them.
        /// </summary>
        int _rotate;
        Point _globalCenter;
        bool _addVeTranslation;
        double _translateX;
        double _translateY;
        double _scale;
    }

    /// <summary>
    /// Contain all visual properties for Vector Sub Element.
    /// </summary>
    [Serializable]
    [XmlRoot("VectorSubElement")]
    public class VSEProperties
    {
        public void Clear()
        {
            // Uses an empty array rather than null, so loops over Properties still run.
            Properties = new PropertiesOfVisual[0];
        }
        /// <summary>
        /// XmlSerializer can read and write only these listed concrete types as array items.
        /// </summary>
        [XmlArrayItem(typeof(PropertiesOfLine))]
        [XmlArrayItem(typeof(PropertiesOfEllipse))]
        [XmlArrayItem(typeof(PropertiesOfRectangle))]
        [XmlArrayItem(typeof(PropertiesOfTriangle))]
        [XmlArrayItem(typeof(PropertiesOfBezier))]
        [XmlArrayItem(typeof(PropertiesOfText))]
        [XmlArrayItem(typeof(PropertiesOfPolyline))]
        public PropertiesOfVisual[] Properties { get; set; }
        public VSEProperties CloneAsVSEProperties()
        {
            var vseProperties = new VSEProperties();
            // Deep copy: each entry is cloned into a new array of equal length; a null Properties
            // array throws here.
            vseProperties.Properties = new PropertiesOfVisual[this.Properties.Length];
            for (int i = 0; i < this.Properties.Length; i++)
            {
                vseProperties.Properties[i] = this.Properties[i].Clone();
            }
            return vseProperties;
        }

        /// <summary>
        /// The VectorSubElement's bounding rectangle
        /// </summary>
        public Rect BoundingRect
        {
            get
            {
                // Starts at extreme values so the first visual sets all bounds; with no visuals
                // the width becomes negative infinity and the Rect constructor throws. E.g.
                // (0,0,10,10) and (5,-2,10,4) give (0,-2,15,12).
                double minX = double.MaxValue;
                double minY = double.MaxValue;
                double maxX = double.MinValue;
                double maxY = double.MinValue;

                foreach (var vis in Properties)
                {
                    Rect visRect = vis.BoundingRect;
                    if (visRect.Left <= minX) minX = visRect.Left;
                    if (visRect.Top <= minY) minY = visRect.Top;
                    if (visRect.Right >= maxX) maxX = visRect.Right;
                    if (visRect.Bottom >= maxY) maxY = visRect.Bottom;
                }
                return new Rect(minX, minY, maxX - minX, maxY - minY);
            }
        }

        /// <summary>
        /// Finds a visual in the VSE.Properties by it's name.
        /// </summary>
        /// <param name="visualName">Name of looking for visual</param>
        public PropertiesOfVisual GetNamedVisual(string visualName)
        {
            // Single throws when no visual or more than one has this exact, case-sensitive name; a
            // null name throws too.
            return (from PropertiesOfVisual visualRV in Properties where visualName.Equals(visualRV.ShapeName) select visualRV).Single();
        }

        /// <summary>
        /// Finds a visual in the VSE.Properties by it's group name.
        /// </summary>
        /// <param name="groupName">Name of group</param>
        public List<PropertiesOfVisual> GetVisualsInGroup(string groupName)
        {
            // Rejects null or empty names before matching; the match is exact and case-sensitive.
            if (String.IsNullOrEmpty(groupName)) throw new ArgumentException("groupName cannot be null or empty!");
                
            var visuals = from PropertiesOfVisual visual in Properties where groupName.Equals(visual.GroupName) select visual;

            // Returns an empty list when nothing matches.
            return visuals.ToList();
        }
    }
}
