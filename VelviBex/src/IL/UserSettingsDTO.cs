/*
 * Holds a list of per-element settings and merges two such sets. The merge walks the local list in
 * order. Where a remote entry has the same object id and element name, it uses a fresh copy of the
 * remote cells; otherwise it keeps the local entry. Remote entries with no local match are
 * dropped. For example, local (5,"A"),(7,"B") and remote (5,"A"),(9,"C") give (5,"A") with remote
 * cells, then the local (7,"B").
 */
using System.Collections.Generic;
using System.Linq;

namespace VelviBex.IL
{
  public class UserSettingsDTO
  {
    #region Constructor

    public UserSettingsDTO()
    {
      UserSettings = new List<UserSettingDTO>( 2048 );
    }

    #endregion

    #region Properties

    public List<UserSettingDTO> UserSettings
    {
      get;
      private set;
    }

    #endregion

    #region Interface
    /// <summary>
    /// Merge user settings
    /// </summary>
    /// <param name="remote">Remote user settings</param>
    /// <param name="local">Local user settings</param>
    /// <returns>
    /// Merged user setings
    /// </returns>
    public static UserSettingsDTO MergeUserSettings( UserSettingsDTO remote , UserSettingsDTO local )
    {
      var ret = new UserSettingsDTO();
      foreach ( var lse in local.UserSettings )
      {
        UserSettingDTO lseCopy = lse;
        // SingleOrDefault throws if the remote list holds two entries with the same id and name.
        var remoteSetting = remote.UserSettings.SingleOrDefault( r => r.ObjectId == lseCopy.ObjectId && r.VectorElementName == lseCopy.VectorElementName );

        if ( remoteSetting != null )
        {
          var romSetting = new UserSettingDTO();
          romSetting.ObjectId = lseCopy.ObjectId;
          romSetting.VectorElementName = lseCopy.VectorElementName;
          foreach ( MemCellDTO cell in remoteSetting.Settings )
            romSetting.Settings.Add( new MemCellDTO {
              CellName = cell.CellName ,
              CellValue = cell.CellValue
            } );

          ret.UserSettings.Add( romSetting );
          continue;
        }

        // The local object is added itself, not copied, so the result and local share it.
        ret.UserSettings.Add( lseCopy );
      }

      return ret;
    }
    #endregion
  }
}
