using Xunit;

namespace MaskUtils.Tests
{
    public class LookupTests
    {
        /// <summary>
        /// Rows -10, 20, 30: the nearest row is taken, a tie goes to the upper row, and latitudes
        /// outside the table take the end row. At off-axis 0 the rows read 50, 40 and 30.
        /// </summary>
        [Theory]
        [InlineData(4, 50)]
        [InlineData(5, 40)]
        [InlineData(26, 30)]
        [InlineData(-40, 50)]
        [InlineData(90, 30)]
        public void GetEIRP_NearestLatitudeRow(double lat, double expected)
        {
            Assert.Equal(expected, MaskFiles.EsMask().GetEIRP(lat, 0), 9);
        }

        /// <summary>
        /// Linear in the off-axis angle between the bracketing points, held at the end values
        /// outside the row; row -10 has a uniform grid (0, 10, 20), row 20 a non-uniform one (0, 5,
        /// 25).
        /// </summary>
        [Theory]
        [InlineData(-10, 4, 42)]
        [InlineData(-10, 10, 30)]
        [InlineData(-10, -5, 50)]
        [InlineData(-10, 35, 20)]
        [InlineData(20, 5, 35)]
        [InlineData(20, 15, 25)]
        [InlineData(20, 30, 15)]
        public void GetEIRP_LinearInOffAxis(double lat, double off_axis, double expected)
        {
            Assert.Equal(expected, MaskFiles.EsMask().GetEIRP(lat, off_axis), 9);
        }

        /// <summary>
        /// Bilinear in b and c within the nearest latitude row (value -150 + c - b/2, +100 on row
        /// 10); each b row is read on its own c grid and held at its ends, and b outside the table
        /// takes the end row.
        /// </summary>
        [Theory]
        [InlineData(0, -5, 5, -142.5)]
        [InlineData(0, 5, 3, -149.5)]
        [InlineData(6, 5, 3, -49.5)]
        [InlineData(-20, 0, 50, -130)]
        [InlineData(40, 0, 50, -30)]
        [InlineData(0, 5, 15, -140)]
        [InlineData(0, -30, 5, -140)]
        [InlineData(0, 30, 10, -145)]
        public void GetPFD_BilinearInNearestRow(double lat, double b, double c, double expected)
        {
            Assert.Equal(expected, MaskFiles.PfdMask("other").GetPFD(lat, b, c), 9);
        }

        [Theory]
        [InlineData(new double[] { -10, 0, 10 }, true)]
        [InlineData(new double[] { -5, 5 }, true)]
        [InlineData(new double[] { 3 }, true)]
        [InlineData(new double[] { -10, 0, 20 }, false)]
        [InlineData(new double[] { 0, 10 }, false)]
        public void SetProperties_Symmetric(double[] values, bool expected)
        {
            MaskTable table = new MaskTable();
            foreach (double value in values)
                table.AddValue(value);
            table.SetProperties();

            Assert.Equal(expected, table.isSymetric);
        }
    }
}
