/*
 * Holds the display settings for a MemCell element: the cell name and type, the text shown before
 * and after its value, and the font size.
 */
using WELLERO.Model;

namespace VelviBex.IL
{
   public class BrinotiaMemCellInVEPropertiesDTO : BrinotiaSpecialVEPropertiesDTO
   {
       public string MemCellName { get; set; }
       
       public MemCellType MemCellType { get; set; }
       
       public string TextBeforeValue { get; set; }
       
       public string TextAfterValue { get; set; }
        
       public int TextFontSize { get; set; }
       public override string ToString()
       {
           // Builds a one-line text of every property for logging or debugging; a null string
           // property is printed as empty.
           return string.Format("MemCellName: {0}, MemCellType: {1}, TextBeforeValue: {2}, TextAfterValue: {3}, TextFontSize: {4}", MemCellName, MemCellType, TextBeforeValue, TextAfterValue, TextFontSize);
       }
   }
}
