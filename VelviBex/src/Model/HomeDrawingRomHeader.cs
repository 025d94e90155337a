using System.ComponentModel;
using VelviBex.IL;

namespace VelviBex.Model
{
    /// <summary>
    /// The project header of a drawing: the ROM header fields with validation for the header
    /// editor.
    /// </summary>
    public class HomeDrawingRomHeader : BrinotiaRomHeaderDTO, IDataErrorInfo
    {
        private readonly CorrelationsManager iCorrelations;

        public HomeDrawingRomHeader(CorrelationsManager correlations)
        {
            iCorrelations = correlations;
        }

        /// <summary>
        /// An independent copy for editing: the people in the header are copied too.
        /// </summary>
        public HomeDrawingRomHeader CloneAsHomeDrawingRomHeader()
        {
            var header = new HomeDrawingRomHeader(iCorrelations);
            header.AssignBrinotiaRomHeaderDTO(CloneAsBrinotiaRomHeaderDTO());
            header.InstallerPhone = CopyOf(InstallerPhone);
            header.SecurityPhone = CopyOf(SecurityPhone);
            header.User1Phone = CopyOf(User1Phone);
            header.User2Phone = CopyOf(User2Phone);
            header.User3Phone = CopyOf(User3Phone);
            header.User4Phone = CopyOf(User4Phone);
            header.Notes = new System.Collections.Generic.List<BrinotiaNoteDTO>(Notes);
            header.VersionRevision = VersionRevision;
            return header;
        }

        /// <summary>
        /// Takes over every field of a loaded header.
        /// </summary>
        public void AssignBrinotiaRomHeaderDTO(BrinotiaRomHeaderDTO headerDTO)
        {
            foreach (var property in typeof(BrinotiaRomHeaderDTO).GetProperties())
                if (property.CanWrite)
                    property.SetValue(this, property.GetValue(headerDTO, null), null);
        }

        private static BrinotiaUserDTO CopyOf(BrinotiaUserDTO user)
        {
            return user == null ? null : new BrinotiaUserDTO { Name = user.Name, Number = user.Number };
        }

        #region IDataErrorInfo Members
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Latitude must lie in &lt;-90;90&gt; and longitude in &lt;-180;180&gt;.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "Latitude" && (Latitude < -90 || Latitude > 90))
                    return HomeDrawingRomHeader_Res.LatitudeIsNotInValidRange + " <-90;90>";
                if (columnName == "Longitude" && (Longitude < -180 || Longitude > 180))
                    return HomeDrawingRomHeader_Res.LongitudeIsNotInValidRange + " <-180;180>";
                return null;
            }
        }

        public bool IsValid
        {
            get { return this["Latitude"] == null && this["Longitude"] == null; }
        }
        #endregion
    }
}
