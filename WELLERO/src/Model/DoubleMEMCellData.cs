namespace WELLERO.Model
{
    /// <summary>
    /// Klasa pozwalająca na wiązanie dwóch wartości odczytanych z bazy danych z suwakiem.
    /// </summary>
    public class DoubleMEMCellData : MEMCellData
    {
        private MEMCellData _secondMemCellData;

        public DoubleMEMCellData(MEMCellData mcd)
        {
            // The fields of the given cell are copied, so this object is built as a copy of mcd
            // and not as a wrapper around it.
            CopyFrom(mcd);
        }

        /// <summary>
        /// This property holds the second cell value bound to the same slider. It stays null until
        /// it is assigned.
        /// </summary>
        public MEMCellData SecondMemCellData
        {
            get { return _secondMemCellData; }
            set { _secondMemCellData = value; }
        }
    }
}
