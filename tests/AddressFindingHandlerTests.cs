/*
 * These tests call AddressFindingHandler against the data tables folder, with either one handler
 * per lookup or one handler shared across calls. They check the version string and station lookups
 * for special roads. They also check numeral and space normalisation, the city fallback and the
 * Taipei roads. Finally they check that an unmatched address gives null, and that a handler still
 * loads after a failed load from a missing folder.
 */
using System;
using System.Collections;
using System.IO;
using Xunit;

namespace AddressFind.Tests
{
    public class AddressFindingHandlerTests
    {
        // The shipped tables, passed as a full path as a caller does.
        private static readonly string DataPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../data"));

        /// <summary>
        /// Joins the station number and name with a space so each assertion compares one string; a
        /// null result stays null.
        /// </summary>
        private static string Station(string Address)
        {
            ArrayList result = new AddressFindingHandler().AddressToArrival(Address, DataPath);
            return result == null ? null : result[0] + " " + result[1];
        }

        [Fact]
        public void Get_Version_Number_ReturnsTheVersionString()
        {
            ArrayList result = new AddressFindingHandler().Get_Version_Number();

            // The version list is expected to hold exactly one element.
            Assert.Equal(new object[] { "2020-03-11 10:20:00" }, result.ToArray());
        }

        [Fact]
        public void AddressToArrival_ReturnsStationNumberAndName()
        {
            ArrayList result = new AddressFindingHandler().AddressToArrival("新北市板橋區文化路1段100號", DataPath);

            Assert.Equal(new object[] { "220", "板橋郵局" }, result.ToArray());
        }

        [Fact]
        public void SpecialRoad_HeldByOneRow_BelongsWhole()
        {
            Assert.Equal("241 三重重新郵局", Station("新北市三重區重新路11段8號"));
        }

        [Fact]
        public void SpecialRoad_Split_ByHouseNumberOrLane()
        {
            // The addresses for 15, 20 and 150 on the same road and section are each expected to
            // reach a different station.
            Assert.Equal("300 新竹光復單號郵局", Station("新竹市東區光復路2段15號"));
            Assert.Equal("301 新竹光復雙號郵局", Station("新竹市東區光復路2段20號"));
            Assert.Equal("302 新竹光復東段郵局", Station("新竹市東區光復路2段150號"));
            // Lane 5 is odd, house number 20 is even: the lane's number is the one compared.
            Assert.Equal("300 新竹光復單號郵局", Station("新竹市東區光復路2段5巷20號"));
        }

        [Fact]
        public void SectionNumeralsAndSpaces_AreNormalised()
        {
            // The Chinese numeral and the full-width digits are both expected to resolve like the
            // plain "11段".
            Assert.Equal("241 三重重新郵局", Station("新北市三重區重新路十一段8號"));
            Assert.Equal("241 三重重新郵局", Station("新北市三重區重新路１１段8號"));
            Assert.Equal("241 三重重新郵局", Station("新北市 三重區 重新路 11段　8號"));
        }

        [Fact]
        public void Fallback_ForTaichungTainanKaohsiung()
        {
            // No table names this road: the first special-road row of the same city answers.
            Assert.Equal("407 台中工業區郵局", Station("台中市北屯區崇德路2段100號"));
        }

        [Fact]
        public void TaipeiRoads_LongestNameFirst_SplitByNumber()
        {
            // 中正區 is also a district of 基隆市 in vPostalBase; the city tells them apart.
            Assert.Equal("102 台北重慶雙號郵局", Station("台北市中正區重慶南路1段122號"));
            // The 臺 spelling and a Chinese section numeral are expected to be accepted here.
            Assert.Equal("106 台北公館郵局", Station("臺北市大安區羅斯福路四段1號"));
        }

        [Fact]
        public void TaoyuanGuishanRoads()
        {
            Assert.Equal("333 龜山郵局", Station("桃園市龜山區萬壽路1段100號"));
        }

        [Fact]
        public void NothingMatches_ReturnsNull()
        {
            Assert.Null(Station("花蓮縣花蓮市中山路1號"));
        }

        [Fact]
        public void MissingFolder_ReturnsNull_ThenNextCallLoadsAgain()
        {
            AddressFindingHandler handler = new AddressFindingHandler();

            // The same handler is reused, so the second call proves a failed load does not block a
            // later successful one.
            Assert.Null(handler.AddressToArrival("新北市板橋區文化路1段100號", Path.Combine(DataPath, "missing")));
            Assert.Equal("220", handler.AddressToArrival("新北市板橋區文化路1段100號", DataPath)[0]);
        }
    }
}
