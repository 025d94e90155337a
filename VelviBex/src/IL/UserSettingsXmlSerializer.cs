/*
 * Writes a UserSettingsDTO to XML in the layout the deserializer reads: a UserSettings root
 * holding one UserSetting per entry, with ObjectId and VectorElementName attributes and a MemCell
 * per cell with Name and Value children. Entries with no cells are still written, though reading
 * drops them. A null element name makes the XAttribute constructor throw; a null cell value gives
 * an empty Value element, read back as "".
 */
using System.Xml.Linq;

namespace VelviBex.IL
{
  public class UserSettingsXmlSerializer
  {
    #region Properties
    /// <summary>
    /// Each call to SerializeUserSettings replaces this, and the same object is returned.
    /// </summary>
    private XDocument XmlDoc
    {
      get;
      set;
    }
    #endregion Properties

    #region Interface
    /// <summary>
    /// Serializes user settings to xml document.
    /// </summary>
    /// <param name="settingsDTO">The VE user settings.</param>
    /// <returns>
    /// Xml document with user settings.
    /// </returns>
    public XDocument SerializeUserSettings( UserSettingsDTO settingsDTO )
    {
      XmlDoc = new XDocument( new XDeclaration( "1.0" , "utf-8" , "yes" ) );
      var userSettingsElement = new XElement( "UserSettings" );

      foreach ( UserSettingDTO setting in settingsDTO.UserSettings )
      {
        SerializeUserSetting( setting , userSettingsElement );
      }

      XmlDoc.Add( userSettingsElement );
      return XmlDoc;
    }

    #endregion

    #region Utils
    private void SerializeUserSetting( UserSettingDTO settingDTO, XContainer container )
    {
      // ObjectId goes out as a decimal string so the deserializer's int.Parse reads it back.
      var UserSettingElement = new XElement( "UserSetting" , 
        new XAttribute( "ObjectId" , settingDTO.ObjectId.ToString() ),
        new XAttribute( "VectorElementName" , settingDTO.VectorElementName ) );
      foreach ( MemCellDTO cell in settingDTO.Settings )
      {
        var memCellsElement = new XElement( "MemCell" );
        memCellsElement.Add( new XElement( "Name" , cell.CellName ) );
        memCellsElement.Add( new XElement( "Value" , cell.CellValue ) );
        UserSettingElement.Add( memCellsElement );
      }

      container.Add( UserSettingElement );
    }
    #endregion
  }
}
