/*
 * Maps a free-text postal address to a site number and site name using four XML lookup tables,
 * loaded once from a caller-given directory and cached in a dictionary. AddressToArrival loads the
 * tables on first use. It normalises the address and then tries rule sets in a fixed order:
 * special roads with door-number ranges, then city plus district, then a city-only fallback for
 * three cities, then Taipei roads, then Taoyuan roads. The first match returns a two-element list;
 * if nothing matches, it returns null. Loading is all-or-nothing: if any of the four files is
 * missing or cannot be read, the cache is left null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace AddressFind
{
    public class AddressFindingHandler
    {
        /// <summary>
        /// Cache of loaded tables, keyed by file name without extension. Null means the tables have
        /// not been loaded yet or the last load failed.
        /// </summary>
        private Dictionary<string, DataTable> XmlDatas;

        /// <summary>
        /// The set of files LoadXml must find. Its length is also the count that decides whether a
        /// load succeeded.
        /// </summary>
        private string[] XmlFiles = new string[]
        {
            "vPostalBase.xml",
            "vPostalSpecialRoads.xml",
            "vPostalTaipeiRoads.xml",
            "vPostalTaoyuanRoads.xml"
        };

        /// <summary>
        /// Initializes a new instance of the AddressFindingHandler class.
        /// </summary>
        public AddressFindingHandler()
        {
        }

        /// <summary>
        /// 取得版本號
        /// </summary>
        /// <returns></returns>
        public ArrayList Get_Version_Number()
        {
            // Returns a single-element list holding a fixed version string.
            ArrayList result = new ArrayList();
            result.Add("2020-03-11 10:20:00");
            return result;
        }

        /// <summary>
        /// 卸除 XML 資料集
        /// </summary>
        private void UnloadXml()
        {
            // Clearing before nulling lets a caller that still holds the dictionary see it
            // emptied.
            if (XmlDatas != null)
            {
                XmlDatas.Clear();
                XmlDatas = null;
            }
        }

        /// <summary>
        /// Rebuilds the cache from XmlPath. On return, XmlDatas is either a dictionary holding
        /// exactly the four tables or null.
        /// </summary>
        private void LoadXml(string XmlPath)
        {
            string filePath;
            DataSet dataSet;

            // Drops any earlier cache so tables from a previous path cannot mix with new ones.
            if (XmlDatas != null) UnloadXml();
            XmlDatas = new Dictionary<string, DataTable>();

            // The try/finally makes the completeness check below run even on the early return for
            // a missing directory. There the count is 0, not 4, so the cache ends up null.
            try
            {
                /* ---------- Directory Check ---------- */
                if (!Directory.Exists(XmlPath)) return;

                /* ---------- Ready To Read The Specified XML File ---------- */
                foreach (var fileName in XmlFiles)
                {
                    // Trimming first avoids a doubled separator. For example, both "C:\data\" and
                    // "C:\data" give "C:\data\vPostalBase.xml".
                    filePath = XmlPath.TrimEnd('\\') + '\\' + fileName;

                    if (!File.Exists(filePath))
                    {
                        // A missing file is skipped here, but the count check in finally then
                        // discards the whole cache.
                        continue;
                    }

                    dataSet = new DataSet();
                    try
                    {
                        // Only the first table of each file is kept. A read error is swallowed and
                        // that file is left out, which again makes the final count check fail.
                        dataSet.ReadXml(filePath);
                        XmlDatas.Add(Path.GetFileNameWithoutExtension(filePath), dataSet.Tables[0]);
                    }
                    catch { }
                }
            }
            finally
            {
                // All-or-nothing rule: fewer than four loaded tables means no cache at all.
                if (XmlDatas.Count != XmlFiles.Length) UnloadXml();
            }
        }

        /// <summary>
        /// 地址查詢局機場及機號
        /// </summary>
        /// <param name="Address"></param>
        /// <param name="XmlPath"></param>
        /// <returns>[0]機場機號 [1]機場機號名稱</returns>
        public ArrayList AddressToArrival(string Address, string XmlPath)
        {
            // Loads lazily on the first call. Once a load succeeds, later calls reuse the cache
            // and ignore their XmlPath argument. After a failed load, the next call tries again,
            // because XmlDatas is null again.
            if (XmlDatas == null) LoadXml(XmlPath);
            if (XmlDatas == null) return null;

            DataTable Table_vPostalBase;
            // The keys are the file names without extension, as stored by LoadXml.
            if (!XmlDatas.TryGetValue("vPostalBase", out Table_vPostalBase)) return null;

            DataTable Table_vPostalSpecialRoads;
            if (!XmlDatas.TryGetValue("vPostalSpecialRoads", out Table_vPostalSpecialRoads)) return null;

            DataTable Table_vPostalTaipeiRoads;
            if (!XmlDatas.TryGetValue("vPostalTaipeiRoads", out Table_vPostalTaipeiRoads)) return null;

            DataTable Table_vPostalTaoyuanRoads;
            if (!XmlDatas.TryGetValue("vPostalTaoyuanRoads", out Table_vPostalTaoyuanRoads)) return null;

            // Turns section numbers written as Chinese numerals or full-width digits into ASCII
            // digits. The order matters: "十一段" and "十二段" must be replaced before "一段" and "二段", or
            // they would become "十1段" and "十2段". The same holds for "１１段" before "１段". For
            // example, "中山北路二段" becomes "中山北路2段".
            Address = Address.Replace("十一段", "11段")
                .Replace("十二段", "12段")
                .Replace("一段", "1段")
                .Replace("二段", "2段")
                .Replace("三段", "3段")
                .Replace("四段", "4段")
                .Replace("五段", "5段")
                .Replace("六段", "6段")
                .Replace("七段", "7段")
                .Replace("八段", "8段")
                .Replace("九段", "9段")
                .Replace("十段", "10段")
                .Replace("１１段", "11段")
                .Replace("１２段", "12段")
                .Replace("１段", "1段")
                .Replace("２段", "2段")
                .Replace("３段", "3段")
                .Replace("４段", "4段")
                .Replace("５段", "5段")
                .Replace("６段", "6段")
                .Replace("７段", "7段")
                .Replace("８段", "8段")
                .Replace("９段", "9段")
                .Replace("１０段", "10段");

            // Removes all whitespace so that table values, which are matched by substring, still
            // match an address typed with spaces. For example, "台北市 中正區" becomes "台北市中正區".
            string compactAddress = "";
            foreach (Char ch in Address)
            {
                if (!Char.IsWhiteSpace(ch)) compactAddress = compactAddress + ch;
            }
            Address = compactAddress;

            // First pass: rows of the special-roads table are tried in table order, and the first
            // road name found inside the address decides the result.
            foreach (DataRow dr in Table_vPostalSpecialRoads.Rows)
            {
                String Road = dr["Road"].ToString();
                String SiteNo = dr["SiteNo"].ToString();
                String Site = dr["Site"].ToString();

                if (Address.Contains(Road))
                {
                    // Doubling single quotes keeps a quote inside the road name from ending the
                    // filter literal. If the road has only one row, that row's site is returned
                    // without checking the door number.
                    DataRow[] drs = Table_vPostalSpecialRoads.Select("Road='" + Road.Replace("'", "''") + "'");
                    if (drs.Length == 1)
                    {
                        ArrayList retArr = new ArrayList();
                        retArr.Add(SiteNo);
                        retArr.Add(Site);
                        return retArr;
                    }
                    // When a road has several rows, each row is a door-number range. The rows are
                    // tried in Select order until one accepts the number.
                    foreach (DataRow dr2 in drs)
                    {
                        // A non-numeric BegDoorNo or EndDoorNo throws out of this method, because
                        // Parse is used here rather than TryParse.
                        Int32 BegDoorNo = Int32.Parse(dr2["BegDoorNo"].ToString());
                        Int32 EndDoorNo = Int32.Parse(dr2["EndDoorNo"].ToString());
                        Boolean IsOdd = dr2["IsOdd"].ToString() == "True";
                        Boolean IsEven = dr2["IsEven"].ToString() == "True";
                        String insertDoorNo = "";
                        String RowSiteNo = dr2["SiteNo"].ToString();
                        String RowSite = dr2["Site"].ToString();
                        String StopMark = "號";

                        // If "巷" appears anywhere in the address, the number is read up to "巷"
                        // instead of up to "號". The text scanned starts right after the first
                        // occurrence of the road name.
                        if (Address.Contains("巷")) StopMark = "巷";

                        //取出門牌號碼
                        for (Int32 d = Address.IndexOf(Road) + Road.Length; d < Address.Length; d++)
                        {
                            if (Address[d].ToString() != StopMark)
                            {
                                insertDoorNo = insertDoorNo + Address[d];
                            }
                            else
                            {
                                break;
                            }
                        }

                        // TryParse overwrites the -1 with 0 when the text is not a plain integer.
                        // For example, "2段5" gives 0, while "123" from "中山路123號" gives 123.
                        Int32 doorNumber = -1;
                        Int32.TryParse(insertDoorNo, out doorNumber);

                        // Odd-only rows accept a positive odd number in range, so 123 fits 1–199
                        // but 124 does not. Even-only rows are the mirror case. A row that is
                        // neither accepts any number in range, which includes 0 from a failed
                        // parse if BegDoorNo is 0 or less. If no row accepts the number, the outer
                        // loop moves on to later road rows.
                        if (IsOdd)
                        {
                            if (doorNumber > 0)
                            {
                                if (doorNumber % 2 == 1)
                                {
                                    if (doorNumber >= BegDoorNo && doorNumber <= EndDoorNo)
                                    {
                                        ArrayList retArr = new ArrayList();
                                        retArr.Add(RowSiteNo);
                                        retArr.Add(RowSite);
                                        return retArr;
                                    }
                                }
                            }
                        }
                        else if (IsEven)
                        {
                            if (doorNumber > 0)
                            {
                                if (doorNumber % 2 == 0)
                                {
                                    if (doorNumber >= BegDoorNo && doorNumber <= EndDoorNo)
                                    {
                                        ArrayList retArr = new ArrayList();
                                        retArr.Add(RowSiteNo);
                                        retArr.Add(RowSite);
                                        return retArr;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (doorNumber >= BegDoorNo && doorNumber <= EndDoorNo)
                            {
                                ArrayList retArr = new ArrayList();
                                retArr.Add(RowSiteNo);
                                retArr.Add(RowSite);

                                return retArr;
                            }
                        }
                    }
                }
            }

            // Second pass: the first base row whose City and County, joined with no separator,
            // appear in the address wins.
            foreach (DataRow dr in Table_vPostalBase.Rows)
            {
                String City = dr["City"].ToString();
                String County = dr["County"].ToString();
                String SiteNo = dr["SiteNo"].ToString();
                String Site = dr["Site"].ToString();

                if (Address.Contains(City + County))
                {
                    ArrayList retArr = new ArrayList();
                    retArr.Add(SiteNo);
                    retArr.Add(Site);

                    return retArr;
                }
            }

            // City-only fallback: it applies only when the address names none of the cities with
            // their own road tables and names one of these three cities. In that case the first
            // special-roads row whose City value appears in the address is returned.
            if (!(Address.Contains("台北市") || Address.Contains("臺北市") || Address.Contains("桃園市")))
            {
                if (Address.Contains("台中市") || Address.Contains("台南市") || Address.Contains("高雄市"))
                {
                    foreach (DataRow dr in Table_vPostalSpecialRoads.Rows)
                    {
                        String City = dr["City"].ToString();
                        String SiteNo = dr["SiteNo"].ToString();
                        String Site = dr["Site"].ToString();
                        if (Address.Contains(City))
                        {
                            ArrayList retArr = new ArrayList();
                            retArr.Add(SiteNo);
                            retArr.Add(Site);
                            return retArr;
                        }
                    }
                }
            }
            // Taipei addresses are matched against road names, with the longest names tried first.
            // This way a road whose name contains a shorter road's name is found before the
            // shorter one.
            if (Address.Contains("台北市") || Address.Contains("臺北市"))
            {
                // The length expression column is added to the cached table itself and persists
                // across calls. The check keeps a second call from adding it twice.
                if (!Table_vPostalTaipeiRoads.Columns.Contains("Road_Length")) Table_vPostalTaipeiRoads.Columns.Add("Road_Length", typeof(Int32), "len(Road)");

                DataView v = Table_vPostalTaipeiRoads.DefaultView;
                v.Sort = "Road_Length desc";

                // ToTable gives a sorted copy used only for the order of trying roads. The range
                // rows are still selected from the original table.
                DataTable sortedDT = v.ToTable();

                foreach (DataRow dr in sortedDT.Rows)
                {
                    String SiteNo = dr["SiteNo"].ToString();
                    String Road = dr["Road"].ToString();
                    String Site = dr["Site"].ToString();

                    if (Address.Contains(Road))
                    {
                        // From here the logic matches the special-roads pass: a single row returns
                        // directly, and several rows are tried as odd, even or plain door-number
                        // ranges.
                        DataRow[] drs = Table_vPostalTaipeiRoads.Select("Road='" + Road.Replace("'", "''") + "'");
                        if (drs.Length == 1)
                        {
                            ArrayList retArr = new ArrayList();
                            retArr.Add(SiteNo);
                            retArr.Add(Site);
                            return retArr;
                        }
                        foreach (DataRow dr2 in drs)
                        {
                            Int32 BegDoorNo = Int32.Parse(dr2["BegDoorNo"].ToString());
                            Int32 EndDoorNo = Int32.Parse(dr2["EndDoorNo"].ToString());
                            Boolean IsOdd = dr2["IsOdd"].ToString() == "True";
                            Boolean IsEven = dr2["IsEven"].ToString() == "True";
                            String insertDoorNo = "";
                            String RowSiteNo = dr2["SiteNo"].ToString();
                            String RowSite = dr2["Site"].ToString();
                            String StopMark = "號";

                            if (Address.Contains("巷")) StopMark = "巷";

                            for (Int32 d = Address.IndexOf(Road) + Road.Length; d < Address.Length; d++)
                            {
                                if (Address[d].ToString() != StopMark)
                                {
                                    insertDoorNo = insertDoorNo + Address[d];
                                }
                                else
                                {
                                    break;
                                }
                            }

                            Int32 doorNumber = -1;
                            Int32.TryParse(insertDoorNo, out doorNumber);

                            if (IsOdd)
                            {
                                if (doorNumber > 0)
                                {
                                    if (doorNumber % 2 == 1)
                                    {
                                        if (doorNumber >= BegDoorNo && doorNumber <= EndDoorNo)
                                        {
                                            ArrayList retArr = new ArrayList();
                                            retArr.Add(RowSiteNo);
                                            retArr.Add(RowSite);
                                            return retArr;
                                        }
                                    }
                                }
                            }
                            else if (IsEven)
                            {
                                if (doorNumber > 0)
                                {
                                    if (doorNumber % 2 == 0)
                                    {
                                        if (doorNumber >= BegDoorNo && doorNumber <= EndDoorNo)
                                        {
                                            ArrayList retArr = new ArrayList();
                                            retArr.Add(RowSiteNo);
                                            retArr.Add(RowSite);
                                            return retArr;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (doorNumber >= BegDoorNo && doorNumber <= EndDoorNo)
                                {
                                    ArrayList retArr = new ArrayList();
                                    retArr.Add(RowSiteNo);
                                    retArr.Add(RowSite);

                                    return retArr;
                                }
                            }
                        }
                    }
                }
            }
            // Taoyuan roads are tried only for addresses in this one district, under either of its
            // two written forms. The first road found in the address wins, with no door-number
            // check.
            if (Address.Contains("桃園市龜山區") || Address.Contains("桃園縣龜山鄉"))
            {
                foreach (DataRow dr in Table_vPostalTaoyuanRoads.Rows)
                {
                    String SiteNo = dr["SiteNo"].ToString();
                    String Road = dr["Road"].ToString();
                    String Site = dr["Site"].ToString();

                    if (Address.Contains(Road))
                    {
                        ArrayList retArr = new ArrayList();
                        retArr.Add(SiteNo);
                        retArr.Add(Site);
                        return retArr;
                    }
                }
            }

            // Reached when no rule set matched. Callers get null here, just as they do when the
            // tables could not be loaded.
            return null;
        }
    }
}
