/*
 * Names two kinds of localized string: ShortText and LongText.
 */
namespace Utils.Localisation
{
    public enum XmlLocalStringType { ShortText, LongText }
}
