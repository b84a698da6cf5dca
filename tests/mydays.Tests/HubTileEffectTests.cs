/*
 * Checks the press effect that HubTileEffect attaches to hub tiles. The tilt and press strengths
 * are set as attached properties on a parent Grid, so they reach a HubTile that is a child of that
 * grid. A press should set a PlaneProjection whose values follow those strengths, and a release
 * should remove it.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Xunit;

namespace mydays.Tests
{
    public class HubTileEffectTests
    {
        [Fact]
        public void APressedTileTiltsAndSinksUntilReleasedWhileTiltIsOn()
        {
            var grid = new Grid();
            var tile = new HubTile();
            grid.Children.Add(tile);
            HubTileEffect.SetIsTiltEnabled(grid, true);
            HubTileEffect.SetTiltStrength(grid, 0.1);
            HubTileEffect.SetPressStrength(grid, 0.2);

            tile.Press();
            var projection = Assert.IsType<PlaneProjection>(tile.Projection);
            // With tilt strength 0.1, RotationX is 9; with press strength 0.2, GlobalOffsetZ is
            // -20. Both are compared to six decimal places.
            Assert.Equal(9, projection.RotationX, 6);
            Assert.Equal(-20, projection.GlobalOffsetZ, 6);

            tile.Release();
            Assert.Null(tile.Projection);
        }

        [Fact]
        public void WithTiltOffAPressDoesNothing()
        {
            var grid = new Grid();
            var tile = new HubTile();
            grid.Children.Add(tile);
            HubTileEffect.SetIsTiltEnabled(grid, true);
            HubTileEffect.SetTiltStrength(grid, 0.1);
            // Switching tilt off after it was on must stop later presses from adding a projection.
            HubTileEffect.SetIsTiltEnabled(grid, false);

            tile.Press();
            Assert.Null(tile.Projection);
        }
    }
}
