/*
 * Groups shapes of type T into one element whose children live in a WPF VisualCollection owned by
 * a parent visual. The element keeps its own placement settings (translation, rotation, scale and
 * mirroring), which Refresh pushes onto every shape before redrawing it, with the rotation and
 * mirror origin at the shifted centre of the untransformed bounds. Size, centre and snap distances
 * come from the union of the shapes' transformed bounds. XmlSerialize and XmlDeserialize move the
 * shapes' properties through PropertiesSerializationHelper, and a successful load replaces the
 * whole collection; shapes can also be looked up by shape name or group name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;

using Utils.Localisation;
using Utils.IO;
using log4net;

using WELLERO.Visuals.DisplayOnly;
using WELLERO.PropertiesOfVisuals;

namespace WELLERO.VectorSubElements
{
    public class VectorSubElement<T> : IVectorSubElement, IEnumerable<T> where T : DisplayOnlyVisual
    {
        /// <summary>
        /// Created once with the parent visual, so every added shape becomes a visual child of that
        /// parent.
        /// </summary>
        private readonly VisualCollection iVisualCollection;

        #region IVectorSubElement Members

        public string VisualsInVSELibRelativePath { get; set; }

        public string Name { get; set; }

        public XmlLocalString ToolTip { get; set; }

        public VectorSubElementType Type { get; set; }

        public int? MemCellId { get; set; }

        public int ID { get; set; }

        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
        public double RotateAngle { get; set; }
        public double Scale { get; set; }
        public MirrorType Mirror { get; set; }

        /// <summary>
        /// Follows ActualBoundingRect, including its empty-collection case.
        /// </summary>
        public Double Width
        {
            get
            {
                return ActualBoundingRect.Width;
            }
        }
        public double Height
        {
            get
            {
                return ActualBoundingRect.Height;
            }
        }
        public Double CenterX
        {
            get
            {
                // Bounds at X 10 with Width 20 give a centre X of 20; CenterY works the same way
                // with Y and Height.
                return ActualBoundingRect.X + Width / 2;
            }
        }
        public Double CenterY
        {
            get
            {
                return ActualBoundingRect.Y + Height / 2;
            }
        }
        public double GetCenterXDistanceToSnapLine(double snapGridSize)
        {
            // Distance to move the centre onto the nearest grid line, with halves rounded to even:
            // grid 10 with CenterX 23 gives -3, with 25 gives -5 (2.5 rounds to 2) and with 35
            // gives +5 (3.5 rounds to 4). A grid size of 0 yields NaN.
            return Math.Round(CenterX / snapGridSize, MidpointRounding.ToEven) * snapGridSize - CenterX;
        }
        public double GetCenterYDistanceToSnapLine(double snapGridSize)
        {
            return Math.Round(CenterY / snapGridSize, MidpointRounding.ToEven) * snapGridSize - CenterY;
        }
        public Rect ActualBoundingRect
        {
            get
            {
                // Starting from the extreme values means any shape's rect replaces them; with no
                // shapes the result is Rect.Empty.
                double min_left = double.MaxValue;
                double min_top = double.MaxValue;
                double max_right = double.MinValue;
                double max_bottom = double.MinValue;
                // Uses each shape's transformed bounds, so the union covers the shapes as drawn.
                foreach (var visRV in iVisualCollection)
                {
                        var currentRect = ((DisplayOnlyVisual)visRV).ActualBoundingRect;
                        if (currentRect.Left <= min_left) min_left = currentRect.Left;
                        if (currentRect.Top <= min_top) min_top = currentRect.Top;
                        if (currentRect.Right >= max_right) max_right = currentRect.Right;
                        if (currentRect.Bottom >= max_bottom) max_bottom = currentRect.Bottom;
                }
                // Tested after the loop, so an empty collection never builds a Rect from the
                // starting extremes.
                if (iVisualCollection.Count == 0) return Rect.Empty;
                // Rects (0,0,10,5) and (8,2,6,6) give left 0, top 0, right 14 and bottom 8, so
                // Rect(0, 0, 14, 8).
                return new Rect(min_left, min_top, max_right - min_left, max_bottom - min_top);
            }
        }
        /// <summary>
        /// Union of the shapes' untransformed bounds; Refresh takes the rotation origin from its
        /// centre.
        /// </summary>
        public Rect BoundingRect
        {
            get
            {
                double min_left = double.MaxValue;
                double min_top = double.MaxValue;
                double max_right = double.MinValue;
                double max_bottom = double.MinValue;
                foreach (DisplayOnlyVisual visRV in iVisualCollection)
                {
                        var currentRect = visRV.BoundingRect;
                        if (currentRect.Left <= min_left) min_left = currentRect.Left;
                        if (currentRect.Top <= min_top) min_top = currentRect.Top;
                        if (currentRect.Right >= max_right) max_right = currentRect.Right;
                        if (currentRect.Bottom >= max_bottom) max_bottom = currentRect.Bottom;
                }
                return new Rect(min_left, min_top, max_right - min_left, max_bottom - min_top);
            }
        }

        public List<String> NamedVisuals
        {
            get
            {
                // Names come in drawing order and duplicates are kept; shapes with a null or empty
                // name are skipped.
                var allNamedVisuals = from vis in iVisualCollection.Cast<T>().Where(vis => !String.IsNullOrEmpty(vis.Properties.ShapeName))
                                      select vis.Properties.ShapeName;
                return allNamedVisuals.ToList();
            }
        }
        public List<String> Groups
        {
            get
            {
                // Distinct leaves each group name once, however many shapes share it.
                var allGroups = (from vis in iVisualCollection.Cast<T>().Where(vis => !String.IsNullOrEmpty(vis.Properties.GroupName))
                                 select vis.Properties.GroupName).Distinct();
                return allGroups.ToList();
            }
        }
        #endregion

        public VectorSubElement(Visual parent)
        {
            iVisualCollection = new VisualCollection(parent);
            Type = VectorSubElementType.Visual;
            ToolTip = new XmlLocalString();
            // The ID starts as this object's hash code until a caller assigns another.
            ID = GetHashCode();

            // Scale starts at 1.0 because Refresh copies it to every shape; otherwise the double
            // default of 0 would be copied instead.
            Scale = 1.0;
            Mirror = MirrorType.None;
        }

        public void Clear()
        {
            iVisualCollection.Clear();
        }
        public void Add(T shape)
        {
            iVisualCollection.Add(shape);
        }
        public void AddRange(IList<T> range)
        {
            foreach (var rv in range)
                iVisualCollection.Add(rv);
        }
        public void Remove(T shape)
        {
            iVisualCollection.Remove(shape);
        }
        public void RemoveAt(int index)
        {
            iVisualCollection.RemoveAt(index);
        }
        public void Insert(int index, T shape)
        {
            iVisualCollection.Insert(index, shape);
        }
        public void InsertRange(int index, IList<T> range)
        {
            // index advances with each insert so the range keeps its order: inserting [a, b] at 2
            // puts a at 2 and b at 3.
            foreach (var rv in range)
                iVisualCollection.Insert(index++, rv);
        }
        public T this[int index]
        {
            get
            {
                // Both a negative index and one at or past Count throw ArgumentException.
                if (index < 0)
                {
                    throw new ArgumentException("VectorSubElement.this[]: index is less than 0!");
                }
                if (index >= Count)
                {
                    throw new ArgumentException("VectorSubElement.this[]: index is out of bounds!");
                }
                // A stored visual that is not a T comes back as null rather than throwing.
                return iVisualCollection[index] as T;
            }
        }
        public Int32 Count
        {
            get
            {
                return iVisualCollection.Count;
            }
        }
        public Visual VisualAtIndex(int index)
        {
            // Goes through the indexer, so the same bounds checks apply.
            return this[index];
        }
        /// <summary>
        /// The shapes in drawing order; a stored visual that is not a T throws on the cast.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return iVisualCollection.Cast<T>().GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        Visual IVectorSubElement.GetNamedVisual(string visualName)
        {
            return GetNamedVisual(visualName);
        }
        public T GetNamedVisual(string visualName)
        {
            // Single throws when no shape or more than one shape carries the name, so shape names
            // must be unique within the element for this lookup.
            return (from visRV in iVisualCollection.Cast<T>()
                    where visualName.Equals(visRV.Properties.ShapeName)
                    select visRV).Single();
        }
        List<Visual> IVectorSubElement.GetVisualsInGroup(string groupName)
        {
            // Same filter as the public overload, but each shape is returned as a Visual for the
            // interface; no match gives an empty list.
            var visuals = from visRV in iVisualCollection.Cast<T>()
                          where groupName.Equals(visRV.Properties.GroupName)
                          select visRV as Visual;
            return visuals.ToList();
        }
        public List<T> GetVisualsInGroup(string groupName)
        {
            var visuals = from visRV in iVisualCollection.Cast<T>()
                          where groupName.Equals(visRV.Properties.GroupName)
                          select visRV;
            return visuals.ToList();
        }
        /// <summary>
        /// Helper method finds all visuals in the iVisualCollection of type T or inherited and serializes them to file
        /// </summary>
        /// <param name="fileName">
        /// Destination/Source relative file path of serialized data
        /// </param>
        public void XmlSerialize(string fileName)
        {
            // step 1: prepare the visual collection for serialization
            var propsHelper = new PropertiesSerializationHelper();
            // Gathers the properties of the shapes in the collection into the helper, which is
            // what is written to the file.
            propsHelper.InitializeFrom<T>(iVisualCollection);
            // step 2: prepare the serializer and serialize
            var xs = new XmlSerializer(typeof(PropertiesSerializationHelper));
            // Creates or overwrites the target file, and the helper is written as one XML
            // document.
            using (Stream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                xs.Serialize(fs, propsHelper);
            }
        }
        /// <summary>
        /// Helper method reaed serialized data from file and populates the iVisualCollection with deserialized visuals.
        /// </summary>        
        /// <param name="resDescriptor">
        /// ResourceDescriptor including all info about vector sub element based visual comoment
        /// </param>
        public void XmlDeserialize(ResourceDescriptor resDescriptor)
        {
            PropertiesSerializationHelper propsHelper = null;
            var xs = new XmlSerializer(typeof(PropertiesSerializationHelper));
            // Any failure while reading, including the null-result exception thrown below, is only
            // written to debug output, so a failed load leaves the current shapes untouched and no
            // exception reaches the caller.
            try
            {
                using (Stream fs = resDescriptor.GetStream())
                {
                    propsHelper = (PropertiesSerializationHelper)xs.Deserialize(fs);
                }
                if (propsHelper == null)
                {
                    var errMsg = "VectorSubElement.XmlDeserialize: invalid xml data file - '" + resDescriptor + "'";
                    throw new Exception(errMsg);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            if (propsHelper != null)
            {
                foreach (var props in propsHelper.Properties)
                {
                    // Shared properties are resolved against the same descriptor before any visual
                    // is built from these settings.
                    props.ApplySharedProperties(resDescriptor);
                }
                // Existing shapes are removed first, so a successful load replaces rather than
                // extends the collection.
                iVisualCollection.Clear();
                propsHelper.Fill<T>(iVisualCollection);
                // The path is recorded only after a successful load.
                VisualsInVSELibRelativePath = resDescriptor.Path;
            }
        }
        /// <summary>
        /// Helper method refreshes drawing of all visuals this vector subelement visual collection 
        /// based on its current property settings
        /// </summary>        
        public void Refresh(bool isSelected = false)
        {
            foreach (Visual v in iVisualCollection)
            {
                // The cast to T throws if a stored visual is of another type.
                DisplayOnlyVisual rv = (T)v;
                rv.Properties.Scale = Scale;
                rv.Properties.TranslateVector = new Vector(TranslateX, TranslateY);
                // BoundingRect is recomputed on each access, so the origin is the centre of the
                // current untransformed bounds moved by the translation: bounds (0,0,10,20) with
                // translation (5,5) give (10,15).
                var rotOrigin = new Point(BoundingRect.Left + BoundingRect.Width / 2 + TranslateX,
                                          BoundingRect.Top + BoundingRect.Height / 2 + TranslateY);
                rv.Properties.SetRotate(RotateAngle, rotOrigin);
                // Mirroring uses the same origin as the rotation.
                rv.Properties.SetMirror(Mirror, rotOrigin);
                // isSelected is passed unchanged to every shape's redraw.
                rv.RefreshDrawing(isSelected);
            }
        }
    }
}
