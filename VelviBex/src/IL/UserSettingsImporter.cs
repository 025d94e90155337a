/*
 * Prunes deserialized user settings against the loaded project in two passes. The first drops each
 * setting whose object id is unknown, does not map to a VEInVDProperties, or whose name is empty
 * or differs from that element's default name. The second removes cells within each remaining
 * setting. The order matters: the second pass casts the looked-up object without checks and relies
 * on the first pass having removed every unmatched id. A setting whose cells are all removed stays
 * in the list.
 */
using VelviBex.Model;
using System.Linq;
using WELLERO.Helpers;
using WELLERO.Model;
using System.Xml.XPath;
using Utils.Localisation;

namespace VelviBex.IL
{
  public class UserSettingsImporter
  {
    #region Interface

    public void ImportProject( UserSettingsDTO userSettingsDto , CorrelationsManager correlations )
    {
      RemoveAbsentOrInvalidElements( userSettingsDto , correlations );
      RemoveInvalidMemCells( userSettingsDto , correlations );
    }

    #endregion

    #region Utils

    private void RemoveAbsentOrInvalidElements( UserSettingsDTO settingsDto , CorrelationsManager correlations )
    {
      // Walks backwards so RemoveAt does not shift entries that are still to be checked.
      for ( int i = settingsDto.UserSettings.Count - 1; i >= 0; i-- )
      {
        int objId = settingsDto.UserSettings[ i ].ObjectId;
        string name = settingsDto.UserSettings[ i ].VectorElementName;

        if ( !correlations.IdsToReferences.ContainsKey( objId ) ||
          !( correlations.IdsToReferences[ objId ] is VEInVDProperties ) ||
          string.IsNullOrEmpty( name ) ||
          ( ( (VEInVDProperties)correlations.IdsToReferences[ objId ] ).VE.VectorElementName.IsNullOrEmpty() ) ||
          !name.Equals( ( (VEInVDProperties)correlations.IdsToReferences[ objId ] ).VE.VectorElementName.DefaultPhrase ) )
        {
          settingsDto.UserSettings.RemoveAt( i );
        }
      }
    }

    private void RemoveInvalidMemCells( UserSettingsDTO settingsDto , CorrelationsManager correlations )
    {
      foreach ( UserSettingDTO userDto in settingsDto.UserSettings )
      {
        int objId = userDto.ObjectId;
        // Safe only after RemoveAbsentOrInvalidElements; an unknown id here would throw on the
        // indexer or the cast.
        var ve = (VEInVDProperties)correlations.IdsToReferences[ objId ];

        for ( int j = userDto.Settings.Count - 1; j >= 0; j-- )
        {
          var memCell = userDto.Settings[ j ];
          //check inputs -- outputs
          var currentMemcell = ve.VE.RAMCells.Where( rc => rc.Name.DefaultPhrase.Equals( memCell.CellName ) ).SingleOrDefault();
          // Cells the element does not have, or whose editor type is ToReadMemCell, are not kept.
          if ( currentMemcell == null || currentMemcell.MemCellValueEditor == MemCellValueEditorTypes.ToReadMemCell )
          {
            userDto.Settings.RemoveAt( j );
            continue;
          }

          // A value that fails validation for its size is dropped, except for RichInput cells,
          // which keep any value.
          if ( !MemCellHelper.IsValid( memCell.CellValue , currentMemcell.CellSize ) &&
            currentMemcell.CellSize != MEMCellSize.RichInput )
          {
            userDto.Settings.RemoveAt( j );
          }
        }
      }
    }

    #endregion
  }
}
