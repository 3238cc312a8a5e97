/*
 * Static helpers for text: one-way hashes and a reversible DES round trip, spelling amounts in
 * Chinese uppercase money characters, HTML and SQL escaping, validation by parsing or regular
 * expressions, half-width/full-width and byte-length measures, padding, Excel column and GUID
 * conversion, and rounding and number formatting. The methods need no call order, and the only
 * field the code writes is intRndIndex, which varies random seeds. Some methods build on others.
 * Retract and HtmlEncodeBR escape through HtmlEncode, and Md5SHA1Encrypt hashes Encrypt's output.
 * The GUID converters validate with IsGUID, and GetSubstr reads characters through CharCodeAt.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using System.Data;

namespace Sky.Tax.UpdateDataBase
{
public sealed class MyString
{
    public MyString(){}

    /// <summary>
    /// HTML meta element that declares the page charset as gb2312.
    /// </summary>
    public const string GB2312 = "<meta http-equiv=\"Content-type\" content=\"text/html;charset=gb2312\" />";

    /// <summary>
    /// Initialization vector shared by EncryptDES and DecryptDES; decryption reverses encryption
    /// only while both use these same eight bytes and the same key.
    /// </summary>
    private static byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    /// <summary>
    /// Indent prefixes indexed by level: entry n is n ideographic spaces (U+3000), from 0 to 12.
    /// </summary>
    private static string[] RetractArr = new string[]
    {
        "",
        "\u3000",
        "\u3000\u3000",
        "\u3000\u3000\u3000",
        "\u3000\u3000\u3000\u3000",
        "\u3000\u3000\u3000\u3000\u3000",
        "\u3000\u3000\u3000\u3000\u3000\u3000",
        "\u3000\u3000\u3000\u3000\u3000\u3000\u3000",
        "\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000",
        "\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000",
        "\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000",
        "\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000",
        "\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000"
    };

#region Encryption algorithm
    /// <summary>
    /// SHA-1 over the UTF-8 bytes, returned as Base64, so the result cannot be turned back into s;
    /// the 20 hash bytes always give 28 characters.
    /// </summary>
    public static string Encrypt(string s)
    {
        SHA1Managed sha = new SHA1Managed();
        return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(s)));
    }

    /// <summary>
    /// DES in the provider's default CBC mode with PKCS7 padding. The key is the UTF-8 bytes of the
    /// first 8 characters of the key string, and the IV is Keys. Output is the Base64 of the cipher
    /// bytes. Any exception, such as a null input, is caught, and the input is returned unchanged.
    /// </summary>
    public static string EncryptDES(string encryptString)
    {
        try
        {
            string encryptKey="KEY_HERE";
            byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
            byte[] rgbIV = Keys;
            byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            return Convert.ToBase64String(mStream.ToArray());
        } 
        catch 
        {
            return encryptString;
        }
    }
    /// <summary>
    /// Reverses EncryptDES with the same key and IV. Text that is not valid Base64, or that fails
    /// padding checks, throws inside the try, so the input comes back as given.
    /// </summary>
    public static string DecryptDES(string decryptString)
    {
        try
        {
            string decryptKey = "KEY_HERE";
            byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
            byte[] rgbIV = Keys;
            byte[] inputByteArray = Convert.FromBase64String(decryptString);
            DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            return Encoding.UTF8.GetString(mStream.ToArray());
        }
        catch
        {
            return decryptString;
        }
    }
#endregion

    /// <summary>
    /// Gives each nonzero digit a unit from strLeves, chosen by its distance i from the end. With a
    /// decimal point the last two digits take 分 and 角 (strLeves[i-1]); without one the last digit
    /// takes 元 (strLeves[i+1]). Commas and minus signs are dropped, so the sign is lost, and any
    /// other non-digit makes Convert.ToInt32 throw. Example: "123.45" gives 壹佰贰拾叁元肆角伍分.
    /// </summary>
    public static string changeMoneyFromLowerToUpper(string money)
    {
        string[] strLeves = new string[]{"分","角","元","拾","佰","仟","万","拾万","佰万","仟万","亿","拾亿","佰亿","仟亿"};
        string[] daxie = new string[]{"零","壹","贰","叁","肆","伍","陆","柒","捌","玖"};
        string temp = "";
        bool isPoint = false;
        if (money.IndexOf(".") != -1)
        {
            // A single fraction digit is padded ("12.5" becomes "12.50") so that the last two
            // digits line up with 角 and 分.
            if (money.IndexOf(".") == money.Length - 2)
            {
                money = money + "0";
            }
            money = money.Remove(money.IndexOf("."),1);
            isPoint = true;
        }
        money = money.Replace(",","");
        money = money.Replace("-","");
        for (int i = money.Length; i > 0; i--)
        {
            int number = Convert.ToInt32(money[money.Length-i].ToString());
            // A zero is written only when the text does not already end in 零, so runs of zeros
            // collapse, and zeros never get a unit. "100" builds 壹佰零; the trailing 零 is cut below
            // and 元整 is added, giving 壹佰元整.
            if (!temp.EndsWith("零") || number != 0)
            {
                temp += daxie[number];
            }
            if (number > 0)
            {
                if (isPoint) //如果有小数点
                {
                    temp += strLeves[i-1];
                }
                else
                {
                    temp += strLeves[i+1];
                }
            }
        }
        // Compound units repeat 万 or 亿: "120000" builds 壹拾万贰万零. Every occurrence before the last
        // is removed, giving 壹拾贰万零, which ends as 壹拾贰万元整.
        foreach (string unit in new string[] { "万", "亿" })
        {
            int last = temp.LastIndexOf(unit);
            if (last > 0)
            {
                temp = temp.Substring(0, last).Replace(unit, "") + temp.Substring(last);
            }
        }
        // Cuts one trailing 零, unless the whole result is 零.
        if (!temp.Equals("零") && temp.EndsWith("零"))
        {
            temp = temp.Remove(temp.LastIndexOf("零"));
        }
        // After 元 or 角 the code adds 整, and after 分 it adds nothing. Any other ending, such as 拾,
        // 万 or a lone 零, gets 元整.
        if (temp.EndsWith("元"))
        {
            temp += "整"; //如果单使用元，就加整
        }
        else if (temp.EndsWith("角")) //如果单使用角，也加整
        {
            temp += "整";
        }
        else if (!temp.EndsWith("分"))
        {
            temp += "元整";
            
        }

        return temp;

    }

    /// <summary>
    /// 转换成 人名币大写
    /// </summary>
    /// <param name="LowerMoney"></param>
    /// <returns></returns>
    public static string MoneyToChinese(string LowerMoney)
    {
        // Pads the fraction to two digits, then walks the digits from the right. Each digit's
        // uppercase character is joined with a unit set by its position iTemp. The '.' at position
        // 3 supplies 元, so the units digit at position 4 adds nothing. Ordered replacements then
        // clean up the raw text.
        string functionReturnValue = null;
        bool isNegative = false;
        // The sign is stripped before parsing and restored as 负. Blank input makes Substring
        // throw.
        if (LowerMoney.Trim().Substring(0, 1) == "-")
        {
            // 去除负数符号，返回中文后再加上
            LowerMoney = LowerMoney.Trim().Remove(0, 1);
            isNegative = true;
        }
        string strLower = null;
        string strUpart = null;
        string strUpper = null;
        int iTemp = 0;
        //保留两位小数 123.489→123.49　　123.4→123.4
        LowerMoney = System.Math.Round(double.Parse(LowerMoney), 2).ToString();
        // "1005.3" becomes "1005.30" and "12" becomes "12.00", so positions 1 and 2 from the right
        // hold 分 and 角. The '.' test assumes that the current culture prints '.' as the decimal
        // separator.
        if (LowerMoney.IndexOf(".") > 0)
        {
            if (LowerMoney.IndexOf(".") == LowerMoney.Length - 2)
            {
                LowerMoney = LowerMoney + "0";
            }
        }
        else
        {
            LowerMoney = LowerMoney + ".00";
        }
        strLower = LowerMoney;
        iTemp = 1;
        strUpper = "";
        while (iTemp <= strLower.Length)
        {
            switch (strLower.Substring(strLower.Length - iTemp, 1))
            {
                case ".":
                    strUpart = "元";
                    break;
                case "0":
                    strUpart = "零";
                    break;
                case "1":
                    strUpart = "壹";
                    break;
                case "2":
                    strUpart = "贰";
                    break;
                case "3":
                    strUpart = "叁";
                    break;
                case "4":
                    strUpart = "肆";
                    break;
                case "5":
                    strUpart = "伍";
                    break;
                case "6":
                    strUpart = "陆";
                    break;
                case "7":
                    strUpart = "柒";
                    break;
                case "8":
                    strUpart = "捌";
                    break;
                case "9":
                    strUpart = "玖";
                    break;
            }
            // Positions from the right are 1 分, 2 角, 3 the '.', and 4 the units digit. Then 拾 佰 仟
            // repeat, with 万 at 8, 亿 at 12 and 万 at 16; past 16 no unit is added.
            switch (iTemp)
            {
                case 1:
                    strUpart = strUpart + "分";
                    break;
                case 2:
                    strUpart = strUpart + "角";
                    break;
                case 3:
                    strUpart = strUpart + "";
                    break;
                case 4:
                    strUpart = strUpart + "";
                    break;
                case 5:
                    strUpart = strUpart + "拾";
                    break;
                case 6:
                    strUpart = strUpart + "佰";
                    break;
                case 7:
                    strUpart = strUpart + "仟";
                    break;
                case 8:
                    strUpart = strUpart + "万";
                    break;
                case 9:
                    strUpart = strUpart + "拾";
                    break;
                case 10:
                    strUpart = strUpart + "佰";
                    break;
                case 11:
                    strUpart = strUpart + "仟";
                    break;
                case 12:
                    strUpart = strUpart + "亿";
                    break;
                case 13:
                    strUpart = strUpart + "拾";
                    break;
                case 14:
                    strUpart = strUpart + "佰";
                    break;
                case 15:
                    strUpart = strUpart + "仟";
                    break;
                case 16:
                    strUpart = strUpart + "万";
                    break;
                default:
                    strUpart = strUpart + "";
                    break;
            }

            strUpper = strUpart + strUpper;

            iTemp = iTemp + 1;
        }


        // Order matters: zero units become 零, repeated 零 merge, zero fractions become 整, then 零
        // before 亿/万/元 is absorbed. 壹仟零佰零拾伍元叁角零分 becomes 壹仟零零伍元叁角零分, then 壹仟零伍元叁角零分, then
        // 壹仟零伍元叁角整.
        strUpper = strUpper.Replace("零拾", "零");
        strUpper = strUpper.Replace("零佰", "零");
        strUpper = strUpper.Replace("零仟", "零");
        strUpper = strUpper.Replace("零零零", "零");
        strUpper = strUpper.Replace("零零", "零");
        strUpper = strUpper.Replace("零角零分", "整");
        strUpper = strUpper.Replace("零分", "整");
        strUpper = strUpper.Replace("零角", "零");
        strUpper = strUpper.Replace("零亿零万零元", "亿元");
        strUpper = strUpper.Replace("亿零万零元", "亿元");
        strUpper = strUpper.Replace("零亿零万", "亿");
        strUpper = strUpper.Replace("零万零元", "万元");
        strUpper = strUpper.Replace("零亿", "亿");
        strUpper = strUpper.Replace("零万", "万");
        strUpper = strUpper.Replace("零元", "元");
        strUpper = strUpper.Replace("零零", "零");
        // 对壹元以下的金额的处理,最一个字符为元的时候，将其去掉
        if (strUpper.Substring(0, 1) == "元")
        {
            // For "0.5" the cleaned text is 元伍角整 (from 零元伍角零分), and cutting the 元 leaves 伍角整.
            strUpper = strUpper.Substring(1, strUpper.Length - 1);
        }
        if (strUpper.Substring(0, 1) == "零")
        {
            // 对以零开头的也进行取消处理。
            strUpper = strUpper.Substring(1, strUpper.Length - 1);
        }
        if (strUpper.Substring(0, 1) == "角")
        {
            strUpper = strUpper.Substring(1, strUpper.Length - 1);
        }
        if (strUpper.Substring(0, 1) == "分")
        {
            strUpper = strUpper.Substring(1, strUpper.Length - 1);
        }
        // For a zero amount, 零元零角零分 becomes 零元整, then 元整, and after the strips above just 整; it is
        // rebuilt as 零元整.
        if (strUpper.Substring(0, 1) == "整")
        {
            strUpper = "零元整";
        }
        functionReturnValue = strUpper;
        if (isNegative == true)
        {
            return "负" + functionReturnValue;
        }
        return functionReturnValue;
    }

    /// <summary>
    /// Prepends chrAdd to the text of srcS (null gives "") until the length reaches len: AddChar(7,
    /// 3, "0") gives "007". An empty chrAdd returns at once, because the loop would never end. A
    /// multi-character chrAdd can overshoot len.
    /// </summary>
    public static string AddChar(object srcS, int len, string chrAdd)
    {
        string s = srcS + "";
        if (chrAdd.Equals("")) return s;
        while (s.Length < len) s = chrAdd + s; //强制编码数据长度
        return s;
    }

    /// <summary>
    /// Adds one ideographic space per full five characters of sortCode (a 10-character code gives
    /// two), then HTML-escapes the trimmed text. A code of 65 or more characters indexes past
    /// RetractArr and throws.
    /// </summary>
    public static string Retract(object sortCode, object srcS)
    {
        return RetractArr[sortCode.ToString().Length / 5] + HtmlEncode(srcS.ToString().Trim());
    }

    /// <summary>
    /// Spaces are removed and separators turned into spaces, so Trim and the collapse loop drop
    /// leading, trailing and repeated separators; then they are turned back. ",a, ,b,," with ","
    /// gives "a,b". Null or empty text, a space separator, or one not a single character returns
    /// the input unchanged.
    /// </summary>
    public static string RuleSplit(string StrForSplit, string SplitChr)
    {
        if (StrForSplit == null || StrForSplit.Length == 0
            || SplitChr == null || SplitChr.Equals(" ") || SplitChr.Length != 1) return StrForSplit;
        string StrTemp = StrForSplit.Replace(" ", "").Replace(SplitChr, " ").Trim();
        while (StrTemp.IndexOf("  ") >= 0) StrTemp = StrTemp.Replace("  ", " ");
        return StrTemp.Replace(" ", SplitChr);
    }

    #region 生成随机字符串
    //去特殊字符后，63
    //去容易混淆的0-9，1，1，O，63->37
    private const string strRnd = "0123456789abcdefghijklmnopqrstuvwxyz_ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    /// <summary>
    /// 63 is the whole of strRnd. 37 covers only its first part: the digits, the lowercase letters
    /// and '_'.
    /// </summary>
    private const int intRndLenLong = 63;
    private const int intRndLenShort = 37;
    /// <summary>
    /// Added to the tick-based seed and advanced on each call, so calls within one clock tick still
    /// get different seeds. It wraps to 0 at 100000.
    /// </summary>
    private static int intRndIndex = 0;
    public static string GetRndString(int len)
    {
        return GetRndString(len, true);
    }
    /// <summary>
    /// Each random byte (0-255) picks a character by modulo: % 37 with simple, otherwise % 63. Byte
    /// 200 gives 200 % 37 = 15, the letter 'f'.
    /// </summary>
    public static string GetRndString(int len, bool simple)
    {
        Random rnd = new Random((int)DateTime.Now.Ticks + intRndIndex++);
        if (intRndIndex >= 100000) intRndIndex = 0;
        byte[] rndarr = new byte[len];
        string strArr = "";
        rnd.NextBytes(rndarr);
        for (int i = 0; i < len; i++)
        {
            strArr += strRnd.Substring(rndarr[i] % (simple ? intRndLenShort : intRndLenLong), 1);
        }
        return strArr;
    }
    #endregion

    /// <summary>
    /// '&amp;' is replaced first so that the '&amp;' in the references added afterwards is not
    /// escaped again.
    /// </summary>
    public static string HtmlEncode(string str)
    {
        return str.Replace("&", "&#38;").Replace("<", "&#60;").Replace("'", "&#39;").Replace("\"", "&#34;");
    }

    public static string HtmlEncodeBR(string str)
    {
        // Each double space becomes "&nbsp; ", so browsers keep runs of spaces instead of
        // collapsing them.
        return HtmlEncode(str).Replace("\r\n", "<BR>").Replace("  ", "&nbsp; ");
    }

    public static string BrEncode(string str)
    {
        return str.Replace("\r\n", "<BR>");
    }

    public static string TrimHtml(string str)
    {
        //目前只屏蔽会引发埋单的字符
        return str.Replace("&", "").Replace("<", "").Replace("'", "").Replace("\"", "").Replace("\\", "");
    }

    /// <summary>
    /// ‘ → ’
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static string SqlEncode(string str)
    {
        // Doubling each single quote keeps it literal inside a SQL string; null or empty input
        // becomes "".
        str = String.IsNullOrEmpty(str) ? "" : str.Replace("'", "''");
        return str;
    }

    #region 判断是否为空
    /// <summary>
    /// 判断是否有空格或空字符
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static bool IsBlankString(string str)
    {
        // Only ASCII spaces, U+3000 and CRLF pairs are removed, so a tab or a lone '\n' still
        // counts as content.
        return str == null || str.Replace(" ", "").Replace("　", "").Replace("\r\n", "").Equals("");
    }
    /// <summary>
    /// 判断字段前后是否有空格
    /// </summary>
    /// <param name="s1"></param>
    /// <param name="s2"></param>
    /// <returns></returns>
    public static bool BooleanChanged(string s1, string s2)
    {
        // True when the strings differ after both are trimmed and stripped of CRLF, ASCII spaces
        // and U+3000, so edits to whitespace alone are not a change. A null argument throws.
        return !s1.Trim().Replace("\r\n", "").Replace(" ", "").Replace("　", "")
            .Equals(s2.Trim().Replace("\r\n", "").Replace(" ", "").Replace("　", ""));
    }
    #endregion
    #region 取得编码的层次（5位为一层）
    public static int LevelOfSortCode(string m_sortcode)
    {
        // Truncates, so a 12-character code is level 2, the same depth that Retract indents.
        return m_sortcode.Length / 5;
    }
    #endregion

    public static string FirstUpper(string s)
    {
        // "tAX" gives "Tax"; an empty string throws in Substring.
        return s.Substring(0, 1).ToUpper() + s.Substring(1).ToLower();
    }

    #region 判断是整数
    public static bool IsInt(object s)
    {
        // TryParse fails without throwing; the catch covers a null s, whose ToString call throws.
        try
        {
            int result = 0;
            return int.TryParse(s.ToString(), out result);
        }
        catch
        {
            return false;
        }
    }

    #endregion

    #region 判断是长整数
    public static bool IsLong(object s)
    {
        try
        {
            // Round-trip test: "007", "+5" and " 5" parse, but they do not print back identically,
            // so they give false.
            string temp = s.ToString();
            long l = long.Parse(s.ToString());
            return temp.Equals(l.ToString());
        }
        catch
        {
            return false;
        }
    }
    #endregion

    #region 判断是实数
    public static bool IsDouble(object s)
    {
        try
        {
            double result = 0;
            // Null is read as "", which does not parse, so it gives false.
            return double.TryParse((s ?? "").ToString(), out result);
        }
        catch
        {
            return false;
        }
    }

    #endregion

    #region 判断是日期格式
    public static bool IsDate(object s)
    {
        try
        {
            // Any text that DateTime.Parse accepts under the current culture counts as a date.
            DateTime time = DateTime.Parse(s.ToString());
            return true;
        }
        catch
        {
            return false;
        }
    }
    #endregion

    #region 判断是字母和数字
    public static bool IsAllCharNumber(object s)
    {
        // The * quantifiers let "" match, so empty text passes this test and the two below.
        return IsMatch(s, @"^[0-9]*$");
    }
    public static bool IsAllCharVariable(object s)
    {
        // With IgnoreCase and the repeated group, any mix of ASCII letters and digits in any order
        // matches.
        return IsMatch(s, @"^([0-9]*[a-z]*[A-Z]*)*$");
    }
    public static bool IsAllCharLetter(object s)
    {
        return IsMatch(s, @"^([a-z]*[A-Z]*)*$");
    }
    public static bool IsMatch(object s, string validateExp)
    {
        Regex regex = new Regex(validateExp, RegexOptions.IgnoreCase);
        return regex.IsMatch(s.ToString());
    }
    #endregion

    #region 判断字符串是否是空字符串
    public static bool IsEmpty(object s)
    {
        return (s == null || s.ToString() == null || s.ToString().Length == 0);
    }
    #endregion

    #region 字符串转换成全角函数
    /// <summary>
    /// 字符串转换成全角函数
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static string ToSBC(string input)
    {
        //半角转全角：
        char[] c = input.ToCharArray();
        // Space (32) becomes U+3000 (12288), and other characters below 127 shift up by 65248: 'A'
        // (65) becomes 65313.
        for (int i = 0; i < c.Length; i++)
        {
            if (c[i] == 32) c[i] = (char)12288;
            else if (c[i] < 127) c[i] = (char)(c[i] + 65248);
        }
        return new string(c);
    }
    #endregion

    #region 字符串全角转半角函数
    /// <summary>
    /// 字符串转换成半角函数
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static string ToDBC(string input)
    {
        //全角转半角
        char[] c = input.ToCharArray();
        // 12288 becomes a space, and 65281-65374 shift down by 65248 to 33-126; everything else is
        // left unchanged.
        for (int i = 0; i < c.Length; i++)
        {
            if (c[i] == 12288) c[i] = (char)32;
            else if (c[i] > 65280 && c[i] < 65375) c[i] = (char)(c[i] - 65248);
        }
        return new string(c);
    }
    #endregion

    #region 获取字符串的字节长度
    /// <summary>
    /// 获取字符串的字节长度
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static int GetByteLen(object s)
    {
        // Counts characters above 127 as two bytes, on the trimmed text: "ab中" gives 4. Text of
        // 1000 or more characters, and any running count past 1000, returns 1000.
        if (s == null || s.ToString() == null || s.ToString().Length == 0) return 0;
        if (s.ToString().Length >= 1000) return 1000; //最大支持999个string
        char[] c = s.ToString().Trim().ToCharArray();
        int ByteLen = 0;
        for (int i = 0; i < c.Length; i++)
        {
            ByteLen += c[i] > 127 ? 2 : 1;
            if (ByteLen > 1000) return 1000;
        }
        return ByteLen;
    }
    #endregion

    #region 截取字符串
    /// <summary>
    /// 截取制定字节长度的字符串
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static string GetSubstr(object s, int byteCount)
    {
        string result = "";
        if (s == null || s.ToString() == null || s.ToString().Length == 0) return "";
        string st = s.ToString();
        int blen = st.Length;
        // If the text would fit even at two bytes per character, it is returned whole: 4
        // characters with byteCount 9.
        if (blen * 2 < byteCount)
        {
            return st;
        }
        //为了提高运行效率，定义了一些局部变量
        int tempByteLeft = 0;       //截取后多余的字节数
        int tempCharLen = 0;        //当前的字符长度 单字节为1，双字节为2
        // Characters are kept while the count stays within byteCount - 2. "abcdef" with byteCount
        // 5 keeps "abc", because 'd' would make 4.
        for (int i = 0; i < blen; i++)
        {
            //判断当前字符字节数
            tempCharLen = CharCodeAt(st, i) > 127 ? 2 : 1;
            //如果加上当前字符所占用的字节数


            //没有超过规定的长度，那么当前字符可以累积
            if (tempCharLen + tempByteLeft <= byteCount - 2)
            {
                result += st.Substring(i, 1);
                tempByteLeft += tempCharLen;
            }
            else //当前字符超过规定的长度
            {
                //如果当前字符串是最后一个字符 并且可以放下它，那么也可以返回
                if (i == blen - 1)
                {
                    result = st;
                    break;
                }
                //如果当前字符是倒数第二个字符，但后面的字符当前长度可以放下它，这种情况也是有可能的
                if (i == blen - 2)
                {
                    // The whole text is returned only when it fills exactly byteCount: the current
                    // character brings the count to byteCount - 1, and the last character is
                    // single-byte.
                    if (tempCharLen + tempByteLeft == byteCount - 1 && CharCodeAt(st, i + 1) <= 127)
                    {
                        result = st;
                        break;
                    }
                    else
                    {
                        result += "";
                        break;
                    }
                }

                //结束循环
                result += "";
                break;
            }
        }
        return result;
    }
    /// <summary>
    /// 从指定的字符串返回Unicode字符在当前字符串中指定位置的值
    /// </summary>
    /// <param name="s">源字符串</param>
    /// <param name="index">指定位置字符</param>
    /// <returns></returns>
    public static int CharCodeAt(string s, int index)
    {
        // Returns the UTF-16 code unit at index, or 0 past the end.
        if (s.Length <= index) return 0;
        return Convert.ToChar(s.Substring(index, 1));
    }
    #endregion

    #region 判断两对象的值相等
    public static bool IsSameValue(object a, object b)
    {
        string str1 = "";
        string str2 = "";
        // Null counts as "", so null equals "", and 5 equals "5".
        if (!(a == null)) { str1 = a.ToString(); }
        if (!(b == null)) { str2 = b.ToString(); }
        return (str1.Equals(str2));
    }
    #endregion

    #region Excel列名（字母）转为列号（1-256）
    /// <summary>
    /// Base 26 with A = 1: "AB" gives 1 * 26 + 2 = 28, and "IV" gives 9 * 26 + 22 = 256. Only the
    /// first two characters are read, case is ignored, a non-letter throws, blank gives 0, and
    /// anything over 256 throws.
    /// </summary>
    public static int LetterToInt(string letter)
    {
        int n = 0;
        if (letter.Trim().Length == 0) return n;
        if (letter.Length >= 2)
        {
            char[] tochars = letter.ToCharArray(0, 2);
            char first = tochars[0];
            char second = tochars[1];
            if (!Char.IsLetter(first) || !Char.IsLetter(second))
                throw (new Exception("格式不正确，必须是字母！"));
            first = Char.ToUpper(first);
            second = Char.ToUpper(second);
            int f = Convert.ToInt32(first) - 64;
            int s = Convert.ToInt32(second) - 64;
            n = f * 26 + s;
        }
        if (letter.Length == 1)
        {
            char[] tochars = letter.ToCharArray();
            char first = tochars[0];
            if (!Char.IsLetter(first)) throw (new Exception("格式不正确，必须是字母！"));
            n = Convert.ToInt32(Char.ToUpper(first)) - 64;
        }
        if (n > 256) throw (new Exception("索引超出范围，Excel的列索引不能超过256！"));
        return n;
    }
    #endregion
    #region 列号（1-256）转为Excel的列名（字母）
    /// <summary>
    /// s is the first letter and f the second, and a remainder of 0 borrows 26 from s. 28 gives
    /// "AB"; 52 gives s 2 and f 0, which becomes 1 and 26, so "AZ". 26 is handled on its own
    /// because it gives f 0.
    /// </summary>
    public static string IntToLetter(int n)
    {
        if (n > 256) throw (new Exception("索引超出范围，Excel的列索引不能超过256！"));
        int s = Convert.ToInt32(n / 26);
        int f = n % 26;
        if (f == 0 && n > 26)
        {
            s = s - 1;
            f = 26;
        }
        char l1 = Convert.ToChar(s + 64);
        char l2 = Convert.ToChar(f + 64);
        if (n > 26) return l1.ToString() + l2.ToString();
        if (n == 26) return "Z";
        return l2.ToString();
    }
    #endregion
    #region 转换字符串，替换非正常的空格字符Char(160) to space
    public static string ConvertChar160To(string s, string replacedString)
    {
        // Replaces each no-break space (U+00A0) with replacedString.
        return s.Replace(Convert.ToChar(160).ToString(), replacedString);
    }
    #endregion
    #region 检查是否是GUID
    public static bool IsGUID(string s_guid)
    {
        string temp = s_guid;
        // Braces, hyphens, underscores and 列 are stripped wherever they appear; then exactly 32
        // ASCII letters or digits must remain. A null s throws.
        temp = temp.Replace("_", "").Replace("{", "").Replace("}", "").Replace("列", "").Replace("-", "").ToUpper();
        Regex re = new Regex("^[A-Za-z0-9]+$");
        if (re.Match(temp).Success && temp.Length == 32) return true;
        return false;
    }
    #endregion
    #region 转换我的GUID格式为标准的GUID格式
    //VS格式标准：  {C653E43A-5FFF-46be-A178-B80834563CAE}
    //VS变量格式：  列C653E43A_5FFF_46be_A178_B80834563CAE

    public static string ConvertVarstringToGUID(string s_varstring)
    {
        string temp = s_varstring;
        if (IsGUID(temp))
        {
            // 列C653E43A_5FFF_46be_A178_B80834563CAE becomes
            // {C653E43A-5FFF-46BE-A178-B80834563CAE}, in uppercase 8-4-4-4-12 groups.
            temp = temp.Replace("_", "").Replace("{", "").Replace("}", "").Replace("列", "").Replace("-", "").ToUpper();
            temp = "{" + temp.Substring(0, 8) + "-" + temp.Substring(8, 4)
                     + "-" + temp.Substring(12, 4) + "-" + temp.Substring(16, 4) + "-" + temp.Substring(20, 12) + "}";
            return temp;
        }
        return "";
    }
    //转换标准的GUID格式为我的GUID格式
    //VS格式标准：  {C653E43A-5FFF-46be-A178-B80834563CAE}
    //转为新的VS格式：  列C653E43A_5FFF_46be_A178_B80834563CAE
    public static string ConvertGUIDToVarstring(string s_guid)
    {
        string temp = s_guid;
        if (IsGUID(temp))
        {
            temp = temp.Replace("_", "").Replace("{", "").Replace("}", "").Replace("列", "").Replace("-", "").ToUpper();
            temp = "{" + temp.Substring(0, 8) + "-" + temp.Substring(8, 4)
                     + "-" + temp.Substring(12, 4) + "-" + temp.Substring(16, 4) + "-" + temp.Substring(20, 12) + "}";
            // The braced form becomes 列C653E43A_5FFF_46BE_A178_B80834563CAE, with letters in
            // uppercase.
            temp = temp.Replace("{", "列").Replace("}", "").Replace("-", "_");
            return temp;
        }
        return "";
    }
    #endregion
    /// <summary>
    /// SHA1+MD5加密方法
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static string Md5SHA1Encrypt(string s)
    {
        // The Base64 SHA-1 text from Encrypt is hashed again with MD5, and the result comes out as
        // 24 Base64 characters.
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(Encrypt(s))));
    }
    /// <summary>
    /// 加密方法-MD5
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static string Md5Encrypt(string s)
    {
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(s)));
    }

    /// <summary>
    /// 加密方法-MD5-不转Base64
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static string Md5NoBase64(string s)
    {

        byte[] bs = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(s);

        bs = System.Security.Cryptography.MD5.Create().ComputeHash(bs);

        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        foreach (byte b in bs)
        {

            sb.Append(b.ToString("x2"));

        }


        //所以字符串转成16进制后是 32 个字符

        return sb.ToString();
    }
    /// <summary>
    /// 日期格式转化为8位字符串
    /// </summary>
    /// <param name="dateTime"></param>
    /// <returns></returns>
    public static string DateTimeConvertToString(object dateTime)
    {
        // Removes every '-' from the text that MyDate.GetString gives for YYYY_MM_DD.
        return MyDate.GetString(dateTime, DateFormatType.YYYY_MM_DD).Replace("-", "");
    }
    /// <summary>
    /// 八位字符串转化为年月日格式
    /// </summary>
    /// <param name="dateTime"></param>
    /// <returns></returns>
    public static string StringConvertToDateTime(string dateTime)
    {
        // Index 7 already counts the first dash: "yyyyMMdd" becomes "yyyy-MMdd", then
        // "yyyy-MM-dd". Input shorter than 6 characters makes Insert throw.
        return MyDate.GetString(dateTime.Insert(4, "-").Insert(7, "-"), DateFormatType.YYYY_MM_DD);
    }

    #region 右补空格
    /// <summary>
    /// 右补空格
    /// </summary>
    /// <param name="oldstr">原始字符串</param>
    /// <param name="addstr">补充字符</param>
    /// <param name="totallength">补充后总长度</param>
    /// <returns></returns>
    public static string PadRightStr(string oldstr, char addstr, int totallength)
    {
        // Length is counted in GB2312 bytes, where a Chinese character takes two. Padding stops
        // once the length reaches totallength, so a two-byte pad character can overshoot by one.
        int oldbytelength = System.Text.Encoding.GetEncoding("GB2312").GetBytes(oldstr).Length;
        if (oldbytelength >= totallength)
        {
            return oldstr;
        }
        else
        {
            string newstr = oldstr;
            int newbytelength = oldbytelength;
            while (newbytelength < totallength)
            {
                newstr = newstr + addstr.ToString();
                newbytelength = System.Text.Encoding.GetEncoding("GB2312").GetBytes(newstr).Length;
            }
            return newstr;
        }

    }
    #endregion

    #region 使字符串长度足够,左补
    /// <summary>
    /// 左补空格
    /// </summary>
    /// <param name="oldstr">原始字符串</param>
    /// <param name="addstr">补充字符</param>
    /// <param name="totallength">补充后总长度</param>
    /// <returns></returns>
    public static string PadLeftStr(string oldstr, char addstr, int totallength)
    {
        int oldbytelength = System.Text.Encoding.GetEncoding("GB2312").GetBytes(oldstr).Length;
        if (oldbytelength >= totallength)
        {
            return oldstr;
        }
        else
        {
            string newstr = oldstr;
            int newbytelength = oldbytelength;
            while (newbytelength < totallength)
            {
                newstr = addstr.ToString() + newstr;
                newbytelength = System.Text.Encoding.GetEncoding("GB2312").GetBytes(newstr).Length;
            }
            return newstr;
        }

    }
    #endregion

    /// <summary>
    /// 数据格式化-double型
    /// </summary>
    /// <param name="nSourceData"></param>
    /// <returns></returns>
    public static string ConvertDataToFmt(double nSourceData)
    {
        // With the culture that ThreadHelper installs, 1234.5 gives "1,234.50".
        return nSourceData.ToString("n2");
    }
    /// <summary>
    /// 数据格式化-int型
    /// </summary>
    /// <param name="nSourceData"></param>
    /// <returns></returns>
    public static string ConvertDataToFmt(int nSourceData)
    {
        return nSourceData.ToString("n2");
    }
    //数据格式化-string型
    public static string ConertBlankToZero(string src)
    {
        //如果数据为空
        if (src.Trim().Length == 0)
        {
            // Whitespace-only input becomes "0"; a null src throws on Trim.
            return "0";
        }
        else
        {
            return src;
        }
    }

    /// <summary>
    /// xml发现周区分用字符串截取
    /// </summary>
    /// <param name="rawDatagram"></param>
    /// <param name="endTag"></param>
    /// <returns></returns>
    public static string[] Resolve(ref string rawDatagram, string endTag)
    {
        // Each packet keeps its endTag, and only the unmatched tail stays in rawDatagram.
        // "a</p>b</p>c" with "</p>" yields "a</p>" and "b</p>" and leaves "c". If the tag ends the
        // data, rawDatagram becomes "".
        ArrayList seperatedPackets = new ArrayList();
        int sepIndex = -1;
        while (true)
        {
            sepIndex = rawDatagram.IndexOf(endTag, sepIndex + 1);
            if (sepIndex == -1) break;
            string packet = rawDatagram.Substring(0, sepIndex + endTag.Length);
            seperatedPackets.Add(packet);
            if (sepIndex + endTag.Length >= rawDatagram.Length)
            {
                rawDatagram = ""; break;
            }
            rawDatagram = rawDatagram.Substring(sepIndex + endTag.Length, rawDatagram.Length - packet.Length);
            sepIndex = 0;
        }
        string[] packets = new string[seperatedPackets.Count];
        seperatedPackets.CopyTo(packets);
        return packets;
    }

    /// <summary>
    /// 将字符串转为decimal
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static decimal ToDecimal(string str)
    {
        // Null, empty and unparsable text all give 0, because TryParse leaves d at 0 on failure.
        if (String.IsNullOrEmpty(str))
            return 0;

        decimal d;
        d = 0;
        Decimal.TryParse(str, out d);
        return d;
    }

    /// <summary>
    /// 四舍五入（扩展）
    /// </summary>
    /// <param name="number">要操作的数字</param>
    /// <param name="rigor">舍入精度</param>
    /// <returns></returns>
    public static string ExRound(string number, int rigor)
    {
        // Appending a '1' past the last digit makes decimal.Round, whose default rounding is to
        // even, round halves away from zero: "2.5" at rigor 0 becomes "2.51", which gives 3, not
        // 2. Integers are padded first, so "7" at rigor 2 becomes "7.001" and returns "7.00". Text
        // that does not parse yields zero.
        decimal answer;

        if (number.IndexOf('.') < 0)//如果number为整数
        {
            number += ".";
            for (int i = 0; i < rigor; i++)
                number += "0";
            number += "1";

            try
            {
                answer = decimal.Parse(number);
            }
            catch
            {
                answer = 0.00M;
            }
            answer = decimal.Round(answer, rigor);
            return answer.ToString();
        }//end of if

        else//如果number含有小数点
        {
            string[] strTemp = number.Split('.');
            decimal ExChange;
            decimal Round;

            if (strTemp[1].Length <= rigor)//如果小数点后的位数小于精度
            {
                // "1." has an empty fraction: at rigor 2 it becomes "1.0001" and returns "1.00".
                if (strTemp[1] == "")
                    number += "0";
                for (int i = 0; i < rigor - strTemp[1].Length; i++)
                    number += "0";
                number += "1";
                try
                {
                    ExChange = decimal.Parse(number);
                }
                catch
                {
                    ExChange = 0.00M;
                }
                ExChange = decimal.Round(ExChange, rigor);
                return ExChange.ToString();

            }//end of if

            else//如果小数点后的位数大于精度
            {
                // "2.45" at rigor 1 becomes "2.451" and rounds to 2.5.
                number += "1";
                try
                {
                    Round = decimal.Parse(number);
                }
                catch
                {
                    Round = 0.00M;
                }
                Round = decimal.Round(Round, rigor);
                return Round.ToString();

            }//end of else

        }// end of else

    }//end of function

    /// <summary>
    /// 格式化字符串，小数点后面几位就是几位
    /// </summary>
    /// <param name="sResult"></param>
    /// <returns></returns>
    public static string FormatStringSub(string sResult)
    {
        // "1234.50" uses {0:N2} and gives "1,234.50" under the ThreadHelper culture; "1234" uses
        // N0. Any failure returns "".
        string format;
        try
        {
            format = "{0:N0}";
            if (sResult.IndexOf('.') > 0)
            {
                var i = sResult.Split('.')[1].Length;
                format = "{0:N" + i + "}";
            }
            return string.Format(format, Convert.ToDouble(sResult));
        }
        catch
        {
            return "";
        }

    }
    /// <summary>
    /// 取得文件的散列值，如果文件不存在，抛出异常，供数字签名服务器使用，不供其他地方调用
    /// </summary>
    /// <param name="filepath"></param>
    /// <returns></returns>
    public static string GetFileHash(string filepath)
    {
        // FileShare.Read lets other readers open the file while it is hashed. The result is 32
        // uppercase hex characters.
        using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider(); //new md5签名服务提供者
            return BitConverter.ToString(provider.ComputeHash(fs)).Replace("-", "");
        }
    }
    #region 扩展18.0
    public static string Md5Encrypt1(string s)
    {
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(s)));
    }
    #endregion

    #region 扩展18.1
    /// <summary>
    /// 字段名转换为XSD支持的命名方式
    /// </summary>
    /// <param name="dbfname"></param>
    /// <returns></returns>
    public static string GetXsdColname(string dbfname)
    {
        // "TAX_PAYER_ID" gives "taxPayerId". Empty segments from extra underscores add nothing.
        if (string.IsNullOrEmpty(dbfname))
            return "";
        var strs = dbfname.ToLower().Split('_');
        string col = strs[0];
        for (int i = 1; i < strs.Length; i++)
        {
            col = col + FirstUpper_New(strs[i]);
        }

        return col;
    }
    public static string FirstUpper_New(string s)
    {
        if (string.IsNullOrEmpty(s))
            return s;
        if (s.Length > 1)
            return s.Substring(0, 1).ToUpper() + s.Substring(1);
        else return s.Substring(0, 1).ToUpper();
    }
    #endregion

    #region MD5获取字符串keyhash值
    public static string StringToMD5Hash(string inputString, bool isascii)
    {
        MD5 md5Hasher = MD5.Create();
        byte[] data = md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(inputString));
        // ASCII turns every non-ASCII character into '?', so different Chinese strings can hash
        // alike; Encoding.Default uses the process's default encoding.
        if (isascii)
        {
            // 编码ASCII
            data = md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(inputString));
        }
        else
        {
            // 编码Default
            data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(inputString));
        }
        StringBuilder sBuilder = new StringBuilder();
        // Loop through each byte of the hashed data 
        // and format each one as a hexadecimal string.
        for (int i = 0; i < data.Length; i++)
        {
            sBuilder.Append(data[i].ToString("x2"));
        }
        // Return the hexadecimal string.
        return sBuilder.ToString();
    }
    #endregion
}
}
