/*
 * Wraps a single Brush so it can be saved to and loaded from an XML file whose root element is
 * SharedBrush. The XmlInclude attributes let the serializer write and read SolidColorBrush values
 * and MatrixTransform objects found in the brush. XmlSerialize writes this wrapper to a file path,
 * and XmlDeserialize reads one back from the stream a ResourceDescriptor provides.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Media;

using Utils.IO;

namespace WELLERO.PropertiesOfVisuals
{
    [XmlRoot("SharedBrush")]
    [XmlInclude(typeof(SolidColorBrush))]
    [XmlInclude(typeof(MatrixTransform))]
    public class SharedBrushSerializationHelper
    {
        private Brush fBrush;

        public SharedBrushSerializationHelper()
        {
        }
        public Brush Brush
        {
            get
            {
                return fBrush;
            }
            set
            {
                if (fBrush != value)
                {
                    fBrush = value;
                }
            }
        }
        public void XmlSerialize(string filePath)
        {
            var xs = new XmlSerializer(typeof(SharedBrushSerializationHelper));
            // FileMode.Create replaces any existing file, and FileShare.None keeps other openers
            // out until the stream is disposed.
            using (Stream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                xs.Serialize(fs, this);
            }
        }
        public static SharedBrushSerializationHelper XmlDeserialize(ResourceDescriptor resDes)
        {
            var xs = new XmlSerializer(typeof(SharedBrushSerializationHelper));
            SharedBrushSerializationHelper result;
            using (Stream fs = resDes.GetStream())
            {
                result = (SharedBrushSerializationHelper)xs.Deserialize(fs);
            }
            // A null result is turned into an exception whose message includes the descriptor.
            if (result == null)
            {
                string errMsg = "SharedBrushSerializationHelper.XmlDeserialize: invalid xml data file - '" +
                                resDes + "'";
                throw new Exception(errMsg);
            }
            return result;
        }
    }
}
