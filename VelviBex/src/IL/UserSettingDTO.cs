/*
 * Holds saved memory cell name/value pairs for one element, keyed by object id and element name;
 * Settings is built once in the constructor.
 */
using System.Collections.Generic;
namespace VelviBex.IL
{
  public class UserSettingDTO
  {

    public UserSettingDTO()
    {
      Settings = new List<MemCellDTO>( 48 );
    }

    public int ObjectId
    {
      get;
      set;
    }
    public string VectorElementName
    {
      get;
      set;
    }

    public List<MemCellDTO> Settings
    {
      get;
      private set;
    }
  }
}
