/*
 * Wraps a single Pen so it can be saved to and loaded from an XML file whose root element is
 * SharedPen. The XmlInclude attributes let the serializer handle a SolidColorBrush and a
 * MatrixTransform inside the pen. XmlSerialize writes this wrapper to a file path, and
 * XmlDeserialize reads one back from the stream a ResourceDescriptor provides.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Media;

using Utils.IO;

namespace WELLERO.PropertiesOfVisuals
{
    [XmlRoot("SharedPen")]
    [XmlInclude(typeof(SolidColorBrush))]
    [XmlInclude(typeof(MatrixTransform))]
    public class SharedPenSerializationHelper
    {
        private Pen fPen;

        public SharedPenSerializationHelper()
        {
        }
        public Pen Pen
        {
            get
            {
                return fPen;
            }
            set
            {
                if (fPen != value)
                {
                    fPen = value;
                }
            }
        }
        public void XmlSerialize(string filePath)
        {
            var xs = new XmlSerializer(typeof(SharedPenSerializationHelper));
            // Creates or overwrites the file and blocks other access to it until writing ends and
            // the stream is disposed.
            using (Stream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                xs.Serialize(fs, this);
            }
        }
        public static SharedPenSerializationHelper XmlDeserialize(ResourceDescriptor resDes)
        {
            var xs = new XmlSerializer(typeof(SharedPenSerializationHelper));
            SharedPenSerializationHelper result;
            using (Stream fs = resDes.GetStream())
            {
                result = (SharedPenSerializationHelper)xs.Deserialize(fs);
            }
            // A null result throws, naming the descriptor the data came from.
            if (result == null)
            {
                string errMsg = "SharedPenSerializationHelper.XmlDeserialize: invalid xml data file - '" +
                                resDes + "'";
                throw new Exception(errMsg);
            }
            return result;
        }
    }
}
