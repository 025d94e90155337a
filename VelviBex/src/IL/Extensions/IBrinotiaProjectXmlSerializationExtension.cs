using System.Xml.Linq;

namespace VelviBex.IL.Extensions
{
    /// <summary>
    /// Adds data of its own to the XML of each vector element while a project is serialized.
    /// </summary>
    public interface IBrinotiaProjectXmlSerializationExtension
    {
        void ProcessVectorElementDto(BrinotiaVectorElementDTO veDto, XElement veXmlElement);
    }
}
