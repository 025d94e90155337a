using VelviBex.ViewModel.Converters;
using Xunit;

public class AppTests
{
    // Zoom in then out, as the main view model does for + and -: whole step, next step, back.
    [Fact]
    public void ZoomInThenOutReturnsToOneToOne()
    {
        double zoomIn = ZoomSteps.Transformx_1((int)(ZoomSteps.Transform1_x(1) + 0.55555) + 1);
        double zoomOut = ZoomSteps.Transformx_1((int)(ZoomSteps.Transform1_x(zoomIn) + 0.55555) - 1);
        Assert.True(zoomIn > 1);
        Assert.Equal(1, zoomOut, 9);
    }

    // The 1:2, 1:1 and 2:1 presets and the ends of the slider sit on whole steps 1..19.
    [Theory]
    [InlineData(0.125, 1)]
    [InlineData(0.5, 7)]
    [InlineData(1, 10)]
    [InlineData(2, 13)]
    [InlineData(8, 19)]
    public void ZoomFactorsMapToWholeSteps(double zoom, int step)
    {
        Assert.Equal(step, (int)(ZoomSteps.Transform1_x(zoom) + 0.55555));
        Assert.Equal(zoom, ZoomSteps.Transformx_1(step), 9);
    }
}
