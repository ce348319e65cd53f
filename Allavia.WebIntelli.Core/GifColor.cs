/*
 * Colour helpers around the native GifDll. They work on six-hex-digit RGB strings without "#".
 * ChangeColor packs the string into an int, asks GifDll for a lightness-adjusted value and unpacks
 * it back to a string. ChangeGif splits the colour into three ints and has GifDll write a
 * recoloured copy of a GIF, reusing an existing output file named after the colour.
 * RegularColorStr turns free input into the six-digit form the parsers need. The parsers throw on
 * shorter or non-hex strings.
 */
using System;

using System.Text.RegularExpressions;
using Allavia.WebIntelli.Common;
using Allavia.Quick;

namespace Allavia.WebIntelli.Core
{
    /// <summary> Gif 图片颜色变更方法。
    /// 
    /// </summary>
    public  static class GifColor
    {
        /// <summary>
        ///  由颜色值 (16进制命名法，  如 'ffFF00'不区分大小写) 和 亮度百分值 (0-100)
        ///  得出新的颜色值 (16进制命名法)。
        /// </summary>
        /// <param name="borderColor"> 颜色值 如 'fcFC00' 为 黄色。</param>
        /// <param name="lightness"> 亮度百分值，范围为 0-100 ，亮度要与 borderColor的亮度相协调，一般在 5 ~ 65 之间。</param>
        /// <returns> 新的颜色值。</returns>
        internal static string ChangeColor(string borderColor, int lightness)
        {
            // Trace for "ffa000": packed to 0xa0ff with red in the low byte, adjusted by GifDll,
            // then unpacked to lowercase hex.
            int iRGB = sRgb2iRgb(borderColor);
            int iTmpRGB = RGB_LPercent(iRGB, lightness);
            return iRgb2sRgb(iTmpRGB);
        }

        /// <summary>
        /// 实现边框颜色更改，并返回变更后 GIF 图片的地址，
        /// </summary>
        /// <param name="borderColor">期待得到的颜色，如 'fcfc00'。</param>
        /// <param name="srcFile">变更前的源GIF文件名。</param>
        /// <param name="dstFile">期待生成的目标GIF文件名。</param>
        /// <param name="imageSrcFolder">源 GIF图片文件存放的文件夹。</param>
        /// <param name="imageDstFolder">目标 GIF图片文件存放的文件夹。</param>
        /// <param name="imagePath">变更前的 GIF 文件的 WEB 路径。</param>
        /// <returns></returns>
        internal static string ChangeGif(string borderColor, string srcFile, string dstFile,
            string imageSrcFolder, string imageDstFolder,
            string imagePath)
        {
            int R;
            int G;
            int B;
            // Each pair is parsed separately, so "fcfc00" gives R=252, G=252, B=0.
            sRgb2iRiGiB(borderColor, out R, out G, out B);

            // Folders are joined by plain concatenation, so they must end with a separator for the
            // file to land inside them.
            string infile = imageSrcFolder + srcFile;
            // The colour text replaces every "*", so "border_*.gif" with "fcfc00" becomes
            // "border_fcfc00.gif"; case is kept, so "FCFC00" and "fcfc00" name different files.
            dstFile = dstFile.Replace("*",borderColor);
            string outfile = imageDstFolder + dstFile;
            //判断目标图片是否已经存在，存在则就直接返回图片的路径
            if (FileDo.IsExists(outfile))
                return imagePath + dstFile;
            int r = GIFChangeRGB(infile, outfile, R, G, B);
            // GifDll reports success as 0; any other value gives an empty path.
            if (r != 0)
                return "";
            else
                return imagePath + dstFile;

        }
        /// <summary>
        /// Anchored at the start, with an optional "#" and exactly six hex digits captured; any
        /// trailing characters are ignored.
        /// </summary>
        static Regex colorRg = new Regex(@"^#?([0-9a-f]{6})", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        internal static string RegularColorStr(string srcColor)
        {
            // "#FFcc0012" gives "FFcc00" with its case kept; "red" or "#fff" fail the match and
            // give mid-grey "808080".
            Match m = colorRg.Match(srcColor);
            if (m.Success)
            {
                return m.Groups[1].Value;
            }
            else
                return "808080";
        }
        
        #region RGB 变换相关

        /// <summary> sRGB -> iRGB
        /// </summary>
        /// <param name="sRGB"> TRGB_String 格式颜色数值</param>
        /// <returns> iRGB 格式颜色数值</returns>
        private static int sRgb2iRgb(string sRGB)
        {
            // The fourth byte stays 0, so the packed value never has its top byte set.
            byte[] RGBs = new byte[4];
            RGBs[0] = byte.Parse(sRGB.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            RGBs[1] = byte.Parse(sRGB.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            RGBs[2] = byte.Parse(sRGB.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            RGBs[3] = 0;
            int l1 = 0;
            int iRGB = 0;
            // Bytes are shifted in from index 3 down to 0, so the red byte ends lowest: "ffa000"
            // becomes 0x0000a0ff.
            for (int i = 0; i < 4; i++)
            {
                iRGB <<= 8;
                int l2 = RGBs[3 - i];
                l1 = l2 & 0xff;
                iRGB |= l1;
            }
            return iRGB;
        }

        /// <summary> iRGB -> sRGB
        /// </summary>
        /// <param name="iRGB">iRGB 格式颜色数值</param>
        /// <returns> TRGB_String 格式颜色数值</returns>
        private static string iRgb2sRgb(int iRGB)
        {
            int i;
            byte[] RGBs = new byte[4];
            for (i = 0; i < 4; i++)
            {
                // Reverses the packing: byte 0 is red, byte 1 green and byte 2 blue; the top byte
                // is dropped by the three-pair output.
                RGBs[i] = (byte)(iRGB >> (i * 8));
            }
            // "x2" writes lowercase with zero padding, so 0x0000a0ff becomes "ffa000".
            return RGBs[0].ToString("x2") + RGBs[1].ToString("x2") + RGBs[2].ToString("x2");
        }

        private static void sRgb2iRiGiB(string sRGB, out int iR, out int iG, out int iB)
        {

            // int.Parse is used here instead of byte.Parse, but two hex digits still limit each
            // value to 0-255.
            iR = int.Parse(sRGB.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            iG = int.Parse(sRGB.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            iB = int.Parse(sRGB.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        }

        private static int GIFChangeRGB(string infile, string outfile, int R, int G, int B)
        {
            return GifDll.GIFChangeRGB(infile, outfile, R, G, B);

        }
        // 色彩亮度调整算法
        private static int RGB_LPercent(int RGB, int L_Percent)
        {
            // Takes and returns the packed form from sRgb2iRgb, with red in the low byte.
            return GifDll.RGB_LPercent(RGB, L_Percent);
        }
        #endregion  //end of RGB 变换相关

    }
}
