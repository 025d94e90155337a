namespace WELLERO.Model
{
    /// <summary>
    /// Contains information on the dynamic text variable and its newly assigned value
    /// </summary>
    public class DynamicRomEntry
    {

        public int addressOffset;
        public MemoryVectorCellDescriptor[] values;
        public bool unicode;
        public VEInVDProperties Ve;
        public MEMCellData realMemCell;


        /// <summary>
        /// Matches this entry to the decoded Ve property.
        /// </summary>
        public int VeID;   // to be able to match with the right decoded Ve property
        /// <summary>
        /// Throws when Ve or realMemCell is null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Ve={0}, {1},realmemcell={2}, {3}"
                            , Ve.ID, Ve.VE.Class,realMemCell.Id,realMemCell.SubType);
        }
        
    }
}
