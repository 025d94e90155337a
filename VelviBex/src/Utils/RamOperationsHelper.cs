using System;
using System.Collections.Generic;
using System.Linq;
using VelviBex.Model;
using VelviBex.Model.RamQuery;
using WELLERO.Helpers;
using WELLERO.Model;

namespace VelviBex.Utils
{
  /// <summary>
  /// Class that provides helpful methods for working with
  /// RAM data.
  /// </summary>
  public static class RamOperationsHelper
  {

    /// <summary>
    /// Updates the values of given vector element by given values.
    /// </summary>
    /// <param name="cells">The list of cells with final values.</param>
    /// <param name="ve">The given vector element.</param>
    public static void UpdateVERamCellValues(IEnumerable<MEMCellData> cells , VEInVDProperties ve)
    {
      // Each changed cell must match exactly one RAM cell of the vector element by Id; Single
      // throws on zero or several matches.
      foreach ( var changedCell in cells )
      {
        var memCell = ve.VE.RAMCells.Where(cell => cell.Id.Equals( changedCell.Id )).Single();

        // When lengths differ the existing array is kept and only the overlapping prefix is
        // copied, so the cell keeps its own size; e.g. 4 stored bytes and 2 new bytes give the 2
        // new bytes followed by 2 zeros.
        if ( memCell.Value.Length != changedCell.Value.Length )
        {
          Array.Clear( memCell.Value , 0 , memCell.Value.Length );
          int lengthToCopy = System.Math.Min( memCell.Value.Length , changedCell.Value.Length );
          Array.Copy( changedCell.Value , memCell.Value , lengthToCopy );
        }
        else
        {
          // Equal lengths replace the reference, so the cell then shares the array with the
          // changed cell.
          memCell.Value = changedCell.Value;
        }
      }
    }

    /// <summary>
    /// Creates array of RAM write blocks for the given VE.
    /// </summary>
    /// <param name="cells">List of cells read from RAM.</param>
    /// <param name="ve">The vector element whom the <paramref name="cells"/> belongs to.</param>
    /// 
    /// <param name="correlations">The correlations.</param>
    /// <param name="ramIndexTable">The RAM index table.</param>
    /// 
    /// <returns>The created array of blocks.</returns>
    public static RamWriteBlockData[] CreateRamWriteBlocksForVE( IEnumerable<MEMCellData> cells , VEInVDProperties ve , CorrelationsManager correlations , int[] ramIndexTable)
    {
      // One write block per changed cell, in the order of the input; the packing step relies on
      // that order to merge adjacent addresses.
      var result = new RamWriteBlockData[cells.Count()];
      int blockIndex = 0;

      foreach ( var changedCell in cells )
      {
        var memCell = ve.VE.RAMCells.Where(cell => cell.Id.Equals( changedCell.Id )).Single();
        var block = new RamWriteBlockData();
        result[ blockIndex++ ] = block;
        // The start address comes from the RAM index table and is later written as two
        // little-endian bytes, so only its low 16 bits reach the command.
        block.StartAddress =  correlations.CalcRamVectorIndex(ve, memCell, ramIndexTable);
        block.Value = MemCellHelper.MemCellValueToString( memCell );
        block.CellSize = memCell.CellSize;
        // RealSize is filled only for rich-input-serializable cells; for other cells it stays 0
        // and the cell size alone defines the byte count.
        block.RealSize = MemCellHelper.IsMemCellRichInputSerializable( memCell.CellSize ) ? MemCellHelper.GetInOutSizeInBytes( memCell , false ) : 0;
      }

      return result;
    }

    /// <summary>
    /// Gets array of RAM write blocks and returns SCI-2 RAM
    /// write command body that writes the given ram blocks.
    /// </summary>
    /// <param name="ramBlocks">Array of ram blocks.</param>
    /// 
    /// <returns>The SCI-2 RAM write command body.</returns>
    public static byte[] RamWriteBlocksToRamWriteBytes( RamWriteBlockData[] ramBlocks )
    {
      // The working buffer is twice the 65536-byte limit, leaving headroom for the last block
      // written before the limit check runs.
      var arr = new byte[ 131072 ];
      int index = 0;

      // The -1 start and -1 size make the first comparison expect address -2, so the first block
      // always opens a new header.
      int previousBlockStartIndex = -1;
      int previousBlockSize = -1;
      int integralBlocksSize = 0;
      int integralBlocksHeaderStartIndex = 0;
      for ( int i = 0; i < ramBlocks.Length; i++ )
      {
        // The check runs before each block, so output can exceed 65536 bytes by at most one block.
        if ( index >= 65536 )
        {
          throw new Exception( RamOperationsHelper_Res.Exception_QuantityOfGeneratedIIsOverLimit );
        }

        // A new run starts when this block does not follow the previous one in memory or the
        // current run has reached 2000 bytes; each run has a 2-byte address and a 2-byte length.
        if ( ramBlocks[ i ].StartAddress != previousBlockStartIndex + previousBlockSize ||
             integralBlocksSize >= 2000 )
        {
          // new IIT block is starting
          arr[ integralBlocksHeaderStartIndex++ ] = (byte)( integralBlocksSize & 0xFF );
          // The length of the run just closed goes into the slot reserved earlier; on the first
          // pass this writes a zero length at offset 0 that is then overwritten by the address.
          arr[ integralBlocksHeaderStartIndex++ ] = (byte)( ( integralBlocksSize >> 8 ) & 0xFF );
          arr[index++] = (byte)( ramBlocks[ i ].StartAddress & 0xFF );
          arr[index++] = (byte)( ( ramBlocks[ i ].StartAddress >> 8 ) & 0xFF );
          // Two bytes are reserved for this run's length, filled in once the run closes.
          integralBlocksHeaderStartIndex = index;
          index += 2;
          integralBlocksSize = 0;
        }

        previousBlockStartIndex = ramBlocks[ i ].StartAddress;
        // Adjacency uses the rich-input real size, or the fixed byte size for simple cells; e.g. a
        // block at 100 with size 2 lets a block at 102 join the run.
        previousBlockSize = ramBlocks[ i ].CellSize == MEMCellSize.RichInput ? ramBlocks[ i ].RealSize : MemCellHelper.CalcMemCellSizeInBytesForSimpleCells( ramBlocks[ i ].CellSize );
        byte[] memCellData = MemCellHelper.MemCellStringRepresentationAsByteArray( ramBlocks[ i ].Value , ramBlocks[ i ].CellSize );
        for ( int j = 0; j < memCellData.Length; j++ )
        {

          arr[index++] = memCellData[ j ];
        }

        int cellSize = ramBlocks[ i ].CellSize == MEMCellSize.RichInput ? ramBlocks[ i ].RealSize : MemCellHelper.CalcMemCellSizeInBytesForSimpleCells( ramBlocks[ i ].CellSize );
        integralBlocksSize += cellSize;
      }

      //add header for last II block
      arr[ integralBlocksHeaderStartIndex++ ] = (byte)( integralBlocksSize & 0xFF );
      // The final run's length is never written inside the loop, so it is patched here; with no
      // blocks this writes two zero bytes that are cut off because index stays 0.
      arr[ integralBlocksHeaderStartIndex++ ] = (byte)( ( integralBlocksSize >> 8 ) & 0xFF );

      // Only the used part of the buffer is returned.
      var result = new byte[ index ];
      for ( int i = 0; i < index; i++ )
        result[ i ] = arr[i];

      return result;
    }

    /// <summary>
    /// Updates the currently held ram vector with the vector element RAM cells.
    /// </summary>
    /// <param name="ve">The given vector element.</param>
    /// 
    /// <param name="correlations">The correlations.</param>
    /// <param name="ramIndexTable">The RAM index table.</param>
    /// <param name="ramQueryManager">The ram query manager.</param>
    public static void UpdateCurrentlyHoldRamVectorWithVECells(VEInVDProperties ve, CorrelationsManager correlations, int[] ramIndexTable, RamQueryManager ramQueryManager)
    {
      // The array is sized to the desired RAM size; slots that FillRam leaves null become zero
      // bytes.
      var ram = new MemoryVectorCellDescriptor[ ve.DesiredRAMSize ];
 
      // The controller address of the first RAM cell is the base at which the whole local vector
      // is placed.
      var start = correlations.CalcRamVectorIndex(ve, ve.VE.GetRAMCell(0), ramIndexTable);
      var entries = new List<DynamicRomEntry>();
      ve.FillRam(ram, 0, entries);

      var inputVector = new byte[ram.Length];
      for ( int i = 0; i < inputVector.Length; i++ )
      {
        if ( ram[ i ] != null )
          inputVector[ i ] = ram[ i ].Value;
      }

      ramQueryManager.UpdateCurrentRamVector(start, inputVector);
    }

    /// <summary>
    /// Returns the RAM mask value with its highest bit cleared.
    /// </summary>
    public static byte QuickMaskValue(byte ramMask)
    {
      // Example: 0x85 gives 0x05.
      return (byte) ( ramMask & 0x7F );
    }
  }
}
