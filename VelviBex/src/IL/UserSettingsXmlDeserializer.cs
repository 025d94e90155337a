/*
 * Reads saved user settings from XML into a UserSettingsDTO. UserSetting elements are taken from a
 * UserSettings child of the root if there is one, otherwise straight from the root. Each needs
 * ObjectId and VectorElementName attributes and holds MemCell children with Name and Value
 * elements. A missing attribute or child, or a non-numeric ObjectId, makes the read throw.
 * Settings with no MemCell children are not added, so they do not survive a save and reload.
 */
using System.Xml.Linq;
using System.Xml.XPath;

namespace VelviBex.IL
{
  public class UserSettingsXmlDeserializer
  {
    /// <summary>
    /// Deserializes the user settings.
    /// </summary>
    /// <param name="xDoc">The saved user settings.</param>
    /// <returns>
    /// User settings.
    /// </returns>
    public UserSettingsDTO DeserializeUserSettings( XDocument xDoc )
    {
      var result = new UserSettingsDTO();

      // If the UserSettings wrapper exists, root-level UserSetting elements are ignored.
      XElement userSettings = xDoc.Root.XPathSelectElement( "./UserSettings" );
      if ( userSettings == null )
      {
        foreach ( XElement sciUserSettingsTag in xDoc.Root.XPathSelectElements( "./UserSetting" ) )
        {
          DeserializeUserSetting( sciUserSettingsTag , result );
        }
      }
      else
      {
        foreach ( XElement sciUserSettingsTag in userSettings.XPathSelectElements( "./UserSetting" ) )
        {
          DeserializeUserSetting( sciUserSettingsTag , result );
        }
      }

      return result;
    }

    private void DeserializeUserSetting( XElement container , UserSettingsDTO userSettingsDTO )
    {
      var userSettingDTO = new UserSettingDTO();
      userSettingDTO.ObjectId = int.Parse( container.Attribute( "ObjectId" ).Value );
      userSettingDTO.VectorElementName = container.Attribute( "VectorElementName" ).Value;

      foreach ( XElement memCellsTag in container.XPathSelectElements( "./MemCell" ) )
      {
        var memCellDTO = new MemCellDTO();
        memCellDTO.CellName = memCellsTag.XPathSelectElement( "./Name" ).Value;
        memCellDTO.CellValue = memCellsTag.XPathSelectElement( "./Value" ).Value;
        userSettingDTO.Settings.Add( memCellDTO );
      }

      // An element with no cells is skipped, so the result holds only settings that carry values.
      if ( userSettingDTO.Settings.Count > 0 )
        userSettingsDTO.UserSettings.Add( userSettingDTO );
    }
  }
}
