using System;
using System.Globalization;
using System.IO;
using TELRIVIA.MLV5.SpecialEdit;
using Xunit;

namespace SpecialEdit.Tests
{
    public class EditSpecial01Tests
    {
        [Theory]
        [InlineData("500", "A5 ")]       // under 1000 there is no leading part; padded to the input length
        [InlineData("12340", "12A34")]   // "A" separates the thousands
        [InlineData("abc", "A  ")]       // input that is not a number gives 0
        [InlineData("5", "A005")]        // zero padding keeps the place value; a longer result is not cut
        public void Edit_GivesThousandsAndRemainder(string sTarget, string sExpected)
        {
            Assert.True(new EditSpecial01().Edit(sTarget, "", out string sOut));
            Assert.Equal(sExpected, sOut);
        }
    }

    public class EditSpecial20Tests
    {
        [Theory]
        [InlineData("1234", "4321")]
        [InlineData("0120", "021 ")]     // leading zeros are lost, then padded
        public void Edit_ReversesDigits(string sTarget, string sExpected)
        {
            Assert.True(new EditSpecial20().Edit(sTarget, "", out string sOut));
            Assert.Equal(sExpected, sOut);
        }
    }

    [Collection("Culture")]
    public class EditSpecial93Tests
    {
        [Theory]
        [InlineData("2500", "400", "1000")]
        [InlineData("2500", "x", "0   ")]  // an argument that is not a number gives 0
        public void Edit_MultipliesAndDividesByThousand(string sTarget, string sArgument, string sExpected)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.True(new EditSpecial93().Edit(sTarget, sArgument, out string sOut));
            Assert.Equal(sExpected, sOut);
        }
    }

    [Collection("Culture")]
    public class EditSpecial94Tests
    {
        [Theory]
        [InlineData("2500", "400/3", "0003")] // 3000 reversed
        [InlineData("2500", "400", "0   ")]   // no separator: the second factor is 0
        [InlineData("2500", "/3", "0   ")]    // a leading separator makes the first factor 0
        public void Edit_MultipliesTwoFactorsAndReverses(string sTarget, string sArgument, string sExpected)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.True(new EditSpecial94().Edit(sTarget, sArgument, out string sOut));
            Assert.Equal(sExpected, sOut);
        }
    }

    public class SpecialEditDemoTests
    {
        [Fact]
        public void Demo_LoadsThePlugInByNumberAndPrintsTheResult()
        {
            var oWriter = new StringWriter();
            var oOld = Console.Out;
            Console.SetOut(oWriter);
            try
            {
                Assert.Equal(0, SpecialEditDemo.Program.Main(new[] { "20", "1234" }));
            }
            finally
            {
                Console.SetOut(oOld);
            }
            Assert.Equal("True [4321]", oWriter.ToString().Trim());
        }
    }
}
