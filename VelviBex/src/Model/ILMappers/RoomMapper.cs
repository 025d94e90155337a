/*
 * Converts a room's common properties, name, name label offset and wall polygon to a DTO and
 * rebuilds a room from one. Export copies the vertex points into a new array, and import replaces
 * Walls with a new polyline created from the DTO vertices.
 */
using System.Windows;
using VelviBex.IL;
using VelviBex.Utils;
using WELLERO.PropertiesOfVisuals;

namespace VelviBex.Model.ILMappers
{
    public static class RoomMapper
    {
        public static BrinotiaRoomDTO ToDTO(Room room)
        {
            var dto = new BrinotiaRoomDTO
                          {
                              StandardRomObjectPropertiesDTO =
                                  StandardRomObjectPropertiesMapper.ToDTO(room.StandardROMObjectProperties),
                              Name = room.Name,
                              NameTranslationX = room.NameTranslationX,
                              NameTranslationY = room.NameTranslationY,
                              Vertices = new Point[room.Walls.Points.Length]
                          };
            // Point is a struct, so the loop copies values, and later edits to the DTO array leave
            // the room's walls unchanged.
            for (int i = 0; i < dto.Vertices.Length; i++)
            {
                dto.Vertices[i] = room.Walls.Points[i];
            }
            return dto;
        }

        public static void ToRealObject(Room room, BrinotiaRoomDTO roomDTO,
                                         DisplayTransformProjection dtp)
        {
            StandardRomObjectPropertiesMapper.ToRealObject(room.StandardROMObjectProperties,
                                                           roomDTO.StandardRomObjectPropertiesDTO);
            room.Name = roomDTO.Name;
            room.NameTranslationX = roomDTO.NameTranslationX;
            room.NameTranslationY = roomDTO.NameTranslationY;
            // The wall pen thickness is scaled by the projection; for example, a thickness
            // constant of 2 with AsRealInversedScale 0.5 gives a pen 1 unit wide.
            room.Walls = new PropertiesOfPolyline(new System.Windows.Media.Pen(Consts.RoomWallsColor, (Consts.RoomWallsThickness * dtp.AsRealInversedScale)),
                                                  System.Windows.Media.Brushes.Beige, roomDTO.Vertices, true, 0);
        }
    }
}
