using System;
using VelviBex.ViewModel.Converters;
using WELLERO.Helpers;
using WELLERO.Model;
using Xunit;

/// <summary>
/// The memory-cell editor dialog and its value converters are WPF types that Mono does not load;
/// these go through NumericConverter and MemCellHelper beneath them.
/// </summary>
public class MemCellEditorTests
{
    [Fact]
    public void ShorterTypedTextReplacesTheShownTextInBytesOfTheSameLength()
    {
        var cell = new MEMCellData(MEMCellSize.Array8) { MemCellValueEditor = MemCellValueEditorTypes.Text };
        MemCellHelper.ParseMemCellValueFromByteArray(MemCellHelper.GetValueFromAsciiCharacters("Kitchen"), cell);
        Assert.Equal("Kitchen", MemCellHelper.GetAsciiCharacters(cell.Value));

        MemCellHelper.ParseMemCellValueFromByteArray(MemCellHelper.GetValueFromAsciiCharacters("Hall"), cell);

        Assert.Equal("Hall", MemCellHelper.GetAsciiCharacters(cell.Value));
        Assert.Equal(10, cell.Value.Length);
    }

    [Fact]
    public void TypedNegativeIntegerIsWrittenAtTheCellSizeAndShownAgain()
    {
        var cell = new MEMCellData(MEMCellSize.Word) { Value = new byte[] { 2, 1 } };
        Assert.Equal(258, NumericConverter.Convert(cell.Value));

        // IntegerMemCellValueConverter.ConvertBack gives the binding the typed number's four bytes.
        cell.Value = BitConverter.GetBytes(int.Parse("-2"));
        var written = MemCellHelper.MemCellValueAsByteArray(cell);

        Assert.Equal(new byte[] { 0xFE, 0xFF }, written);
        Assert.Equal(-2, NumericConverter.Convert(written));
    }
}
