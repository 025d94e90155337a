/*
 * An XmlLocalString counts as empty when it is null or when either its Id or its Phrase is null or
 * empty. Being an extension method, it also works on a null reference.
 */
namespace Utils.Localisation
{
    public static class XmlLocalStringExtensions
    {
        public static bool IsNullOrEmpty(this XmlLocalString xmlLocalString)
        {
            if (xmlLocalString == null || string.IsNullOrEmpty(xmlLocalString.Id) || string.IsNullOrEmpty(xmlLocalString.Phrase))
                return true;

            return false;
        }
    }
}
