/*
 * Opens the offset help workflow for each offset type and label, and checks its title and the
 * bitmap named after the label and type, with Close as the only command.
 */
using Xunit;

namespace Brimeto.SCS900.Reports.Tests
{
    public class OffsetHelpTests
    {
        [Theory]
        [InlineData("StationOffset", "Fitting", "== Station offset", "bitmap Fitting_Station_Offset")]
        [InlineData("InwardOffset", "Fitting", "== Inward offset", "bitmap Fitting_Inward_Offset")]
        [InlineData("VerticalOffset", "Fitting", "== Vertical offset", "bitmap Fitting_Vertical_Offset")]
        [InlineData("InwardOffset", "Headwall", "== Inward offset", "bitmap Headwall_Inward_Offset")]
        public void ShowsTitleAndBitmapOfTheOffsetTypeWithCloseOnly(string type, string label, string title, string bitmap)
        {
            var host = new TestHost("ShowOffsetHelpBitmapWorkfow", "Check.OffsetHelpType = " + type, "Check.OffsetLabel = " + label);

            // Ok is not one of the commands, so the screen stays up until cancel closes it and the
            // run ends false.
            Assert.False(host.Run("ok", "cancel"));

            Assert.Contains(title + "\n  1. " + bitmap + "\ncancel: Close > ok\n", host.Screen.Replace("\r", ""));
        }
    }
}
