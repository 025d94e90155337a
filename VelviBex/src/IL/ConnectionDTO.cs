/*
 * Describes a named line from a source cell to a target cell and object id, with its path points,
 * colour, thickness and flags.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;

namespace VelviBex.IL
{
 public class ConnectionDTO 
 {
   public string SourceCellName { get; set; }
   /// <summary>
   /// A public field rather than a property, starting as an empty list so points can be added at
   /// once.
   /// </summary>
   public List<Point> PointConnection=new List<Point>();
   public string TargetCellName { get; set; }
   public int TargetObjectId { get; set; }
   public bool FlagConnectionDesignatedChange { get; set; }
   public Color ColorLine { get; set; }
   public double  ThicknessBrush { get; set; }
   public string Name { get; set; }
   public bool AnchorName { get; set; }
   public bool IsRichConnection { get; set; }
 }
}
