using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;

namespace WELLERO.Visuals.DisplayOnly
{
    /// <summary>
    /// An image stretched into its box. The whole transform group is applied to the image, so a
    /// mirror flips the picture and not only its place; the pen is kept but not drawn.
    /// </summary>
    public class DisplayOnlyImageSource : DisplayOnlyVisual
    {
        public DisplayOnlyImageSource(Pen pen, ImageSource imageSource,
                                      double left, double top, double right, double bottom)
            : this(pen, imageSource, left, top, right, bottom, null, null, true)
        {
        }

        public DisplayOnlyImageSource(Pen pen, ImageSource imageSource,
                                      double left, double top, double right, double bottom,
                                      string shapeName, string groupName, bool visible)
            : base(new PropertiesOfImageSource(pen, imageSource, left, top, right, bottom, shapeName, groupName, visible, 0))
        {
        }

        public new PropertiesOfImageSource Properties
        {
            get
            {
                return (PropertiesOfImageSource)base.Properties;
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            dc.PushTransform(Properties.TransformGroup);
            dc.DrawImage(Properties.ImageSource, Properties.Rectangle);
            dc.Pop();
        }
    }
}
