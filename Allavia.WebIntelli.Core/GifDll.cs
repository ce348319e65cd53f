/*
 * Recolors the global palette of a GIF file and adjusts the saturation or luminance of single
 * colors, working in an integer HLS space where each component runs from 0 to 240 and logging each
 * step to the Win32 debug output. GifDll converts colors through RGB_HLS. ColorRGBToHLS rescales
 * System.Drawing's hue, brightness and saturation, and HLSToRGB rebuilds RGB with integer
 * arithmetic. GIFChangeRGB turns a target color into HLS and hands it to GIFChangeHLS, which
 * copies the file and rewrites only the palette entries. RGB_HLS shares one piece of state,
 * HLSmax, which is set on the first HLSToRGB call.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

/// <summary>
/// Gif 涉及到颜色的一个DLL
/// </summary>
public class GifDll
{
    [DllImport("kernel32", EntryPoint = "OutputDebugString")]
    private static extern void OutputDebugString(string lpszOutputString);

    /// <summary>
    /// Every diagnostic in this class goes through here to the Win32 OutputDebugString, so the
    /// messages reach only an attached debugger or debug-output listener.
    /// </summary>
    public static void DebugOut( string debugMsg )
    {
        OutputDebugString( debugMsg );
    }

    /// <summary>
    /// 把HLS值转换回RGB并输出
    /// </summary>
    public static void ReRGB( int hue, int luminance, int saturation )
    {
        // Get the RGB values from HLS
        Color color = RGB_HLS.ColorHLSToRGB( hue, luminance, saturation );
        // Only logs the round-tripped color in hex; GIFChangeHLS calls it so each palette entry
        // can be compared with its original bytes.
        DebugOut( String.Format( "ReRGB -- R G B( {0:x}, {1:x}, {2:x} )", color.R, color.G, color.B ) );
    }

    /// <summary>
    /// Logging counterpart of ReRGB: it shows the HLS values of a color that has just been rebuilt,
    /// so rounding drift in both directions becomes visible.
    /// </summary>
    public static void LookHLS( Color color )
    {
        int hue = 0;
        int luminance=0;
        int saturation=0;
        // Calculate HLS values
        RGB_HLS.ColorRGBToHLS( color, ref hue, ref luminance, ref saturation );
        DebugOut( String.Format( "Look HLS -- H L S( {0:d}, {1:d}, {2:d} )", hue, luminance, saturation ) );
    }

    /// <summary>
    /// 根据百分比得到颜色
    /// </summary>
    public static int RGB_SPercent( int rgb, int percent )
    {
        // Color.FromArgb(int) reads the top byte as alpha, but the result comes from HLSToRGB with
        // alpha 255, so the input's alpha is not carried through.
        Color color = Color.FromArgb( rgb );
        DebugOut( String.Format( "RGB_SPercent 进来的参数RGB ={0:x} 得到的  COLOR-- R G B {1:x}, {2:x}, {3:x}", rgb, color.R, color.G, color.B ) );
        // Calculate values
        int hue = 0;
        int luminance = 0;
        int saturation = 0;
        RGB_HLS.ColorRGBToHLS( color, ref hue, ref luminance, ref saturation );
        DebugOut( String.Format( "得到的 H S L -- {0:d} {1:d} {2:d} ",  hue, saturation , luminance ) );
        // Saturation is scaled linearly and kept within 240, the top of the HLS scale.
        saturation = Math.Min( RGB_HLS.kHLSmax, (int)(saturation * (percent * 1.0) / 100 ) );
        // For example, saturation 120 at percent 150 becomes 180, and 200 at percent 150 is capped
        // at 240; hue and luminance pass through unchanged.
        DebugOut( String.Format( "乘以百分比后的 H S L -- {0:d} {1:d} {2:d} ",  hue, saturation, luminance ) );
        Color retColor = RGB_HLS.ColorHLSToRGB(hue, luminance, saturation);
        return retColor.ToArgb();
    }

    public static int GIFChangeHLS( string inFile, string outFile, int h, int s, int l )
    {
        int rc = 0;
        int nRead = 0;
        // 打开源文件
        System.IO.FileStream fromFile = null;
        System.IO.FileStream toFile = null;
        try
        {
            // The output is created only after the input opens; if either open fails, the input is
            // disposed and -1 is returned.
            fromFile = System.IO.File.Open( inFile, System.IO.FileMode.Open );
            toFile = System.IO.File.Open( outFile, System.IO.FileMode.Create );
        }
        catch ( Exception ex )
        {
            DebugOut( "打开输入文件有错误" );
            if ( fromFile != null )
                fromFile.Dispose();
            return -1;
        }
        // Every return inside this block still runs the finally, so both streams are closed on the
        // -2 and -4 exits too; outFile keeps whatever was written before the exit.
        try
        {
            // 读取前11个字节
            byte[] bytes = new byte[256];
            // These 11 bytes are the GIF signature and version, the logical screen width and
            // height, and the packed flags byte at offset 10. They are copied unchanged.
            nRead = fromFile.Read( bytes, 0, 11 );
            if ( fromFile.Length < 11 || nRead < 11 )
            {
                DebugOut( "文件有错误，不是GIF" );
                return -2;
            }
            toFile.Write( bytes, 0, 11 );
            DebugOut( String.Format( "色盘的位数: {0:x}", bytes[10] ) );
            // The low three bits of the packed byte give the palette size: 2 << n is 2^(n+1)
            // entries, so 7 gives 256 and 0 gives 2.
            int sepicLen = bytes[10] & 0x7;
            // 色盘的个数
            rc = 2 << sepicLen;
            DebugOut( String.Format( "色盘的个数: {0:d}", rc ) );
            // 读取两个字节
            nRead = fromFile.Read( bytes, 0, 2 );
            toFile.Write( bytes, 0, 2 );
            int _h = 0, _s = 0, _l = 0;
            // 读取RGB喽。
            for ( int i = 0; i < rc; i++ )
            {
                DebugOut( " - - - # # #" );
                nRead = fromFile.Read( bytes, 0, 3 );
                if ( nRead < 3 )
                {
                    DebugOut( "居然这么早就到了底，说明gif残缺，退出" );
                    return -4;
                }
                DebugOut( String.Format( "最初的 -- R G B {0:x}, {1:x}, {2:x}", bytes[0], bytes[1], bytes[2] ) );

                Color originalColor = Color.FromArgb( bytes[0], bytes[1], bytes[2] );
                // 转小HLS，再返回回来
                RGB_HLS.ColorRGBToHLS( originalColor, ref _h, ref _l, ref _s );
                DebugOut( String.Format( "转换之前的 -- H L S {0:d}, {1:d}, {2:d}", _h, _l, _s ) );
                ReRGB( _h, _l, _s );

                // Luminance is mapped linearly from 0..240 onto l..240, so the target sets the
                // darkest tone and lighter entries stay lighter. With l = 60, an entry at 120
                // becomes 120/240*180+60 = 150. When l is 240 or more, the original luminance is
                // kept.
                if ( RGB_HLS.kHLSmax - l > 0 )
                {
                    _l = (int)( (double)_l / RGB_HLS.kHLSmax * (RGB_HLS.kHLSmax - l) + l );
                }
                // Hue and saturation are replaced outright, so every entry shares the target's hue
                // and saturation and differs only in luminance.
                _h = h;
                _s = s;
                DebugOut( String.Format( "即将转换的 -- H L S {0:d}, {1:d}, {2:d}", _h, _l, _s ) );
                Color _c = RGB_HLS.ColorHLSToRGB( _h, _l, _s );
                DebugOut( String.Format( "转换回来到 -- R G B {0:x}, {1:x}, {2:x}", _c.R, _c.G, _c.B ) );
                // 取回喽。
                LookHLS( _c );

                byte[] rgb = new byte[3] { _c.R, _c.G, _c.B };
                toFile.Write( rgb, 0, 3 );
            }
            // 写到文件里面去
            while ( true )
            {
                // Everything after the palette is copied in 128-byte chunks. A short read,
                // including zero at end of file, writes what was read and ends the loop.
                nRead = fromFile.Read( bytes, 0, 128 );
                toFile.Write( bytes, 0, nRead );
                if ( nRead < 128 )
                {
                    break;
                }
            }
            DebugOut( "================================================== 文件长度：" + toFile.Position );
        }
        finally
        {
            fromFile.Dispose();
            toFile.Dispose();
        }
        return 0;
    }

    public static int RGB_LPercent(int rgb, int percent)
    {
        Color color = Color.FromArgb( rgb );
        DebugOut( String.Format( "[RGB_LPercent] 进来的参数RGB ={0:x} 得到的  COLOR-- R G B {1:x}, {2:x}, {3:x}", rgb, color.R, color.G, color.B ) );
        // Calculate values
        int hue = 0;
        int luminance = 0;
        int saturation = 0;
        RGB_HLS.ColorRGBToHLS( color, ref hue, ref luminance, ref saturation );
        DebugOut( String.Format( "[RGB_LPercent] 得到的 H S L -- {0:d} {1:d} {2:d} ",  hue, saturation, luminance ) );

        // Percent 100 keeps luminance. Below 100 it moves toward 240 (lighter) and above 100
        // toward 0 (darker), in proportion to the remaining distance. 200 or more gives 0, and 0
        // or less gives 240.
        if ( percent >= 200 )
        {
            luminance = 0;
        }
        else if ( percent <= 0 )
        {
            luminance = RGB_HLS.kHLSmax;
        }
        else if ( percent != 100 )
        {
            if ( ( luminance >= RGB_HLS.kHLSmax && percent < 100 ) )
            {
                luminance = RGB_HLS.kHLSmax;
            }
            else if ( (luminance <= 0 && percent > 100) )
            {
                luminance = 0;
            }
            else
            {
                float x = 0;
                if ( percent < 100 )
                {
                    // Example: luminance 120 at percent 50 gives 120 + 1.2*50 = 180; at percent
                    // 150 the else branch gives 120 - 1.2*50 = 60.
                    x = RGB_HLS.kHLSmax - luminance;
                    luminance = (int)( luminance + (x / 100.0f) * (100 - percent) );
                }
                else
                {
                    x = luminance;
                    luminance = (int)( luminance - (x / 100.0f) * (percent - 100) );
                }
            }
        }

        DebugOut( String.Format( "乘以百分比后的 H S L -- {0:d} {1:d} {2:d} ",  hue, saturation, luminance ) );
        Color retColor = RGB_HLS.ColorHLSToRGB(hue, luminance, saturation);
        return retColor.ToArgb();
    }

    public static int GIFChangeRGB(string inFile, string outFile, int r, int g, int b )
    {
        Color color = Color.FromArgb( r, g, b );
        // Calculate values
        int hue = 0;
        int luminance = 0;
        int saturation = 0;
        RGB_HLS.ColorRGBToHLS( color, ref hue, ref luminance, ref saturation );
        DebugOut( String.Format( "得到的 H S L-- {0}, {1}, {2} ",  hue, saturation, luminance ) );
        // The color's luminance becomes the floor l in GIFChangeHLS, so the output palette runs
        // from that color's lightness up to white; the return code is passed through unchanged.
        return GIFChangeHLS( inFile, outFile, hue, saturation, luminance );
    }
}

public static class RGB_HLS
{
    public static int kRGBmax = 255;
    public static int kHLSmax = 240;
    /// <summary>
    /// This is a copy of kHLSmax taken on the first HLSToRGB call. zHueToRGB divides by it and is
    /// reached only from HLSToRGB after the copy is set. Later changes to the public kHLSmax reach
    /// the RGB-to-HLS helpers but not this copy.
    /// </summary>
    static int HLSmax = 0;

    public static Color ColorFromHLS(int hue, int luminance, int saturation)
    {
        return ColorHLSToRGB( hue, luminance, saturation );
    }

    /// <summary>
    /// C Sharp version of GetColorHue in shlwapi.dll. 
    /// GetColorHue: Convert System.Color to an integer representing hue.
    /// </summary>
    private static int GetColorHue(Color color)
    {
        // GetHue returns degrees from 0 up to 360, rescaled here to 0..240: 180° becomes 120, and
        // a value near 360 rounds to 240, the same hue as 0.
        return
            (int) Math.Round(
                color.GetHue() * kHLSmax / 360f );
    }

    /// <summary>
    /// C Sharp version of GetColorLum in shlwapi.dll.
    /// GetColorLuminance: Convert System.Color to an integer representing luminance.
    /// </summary>
    private static int GetColorLuminance(Color color)
    {
        // GetBrightness and GetSaturation both lie in 0..1, so 0.5 becomes 120 on this scale.
        return (int) Math.Round( color.GetBrightness() * kHLSmax );
    }

    /// <summary>
    /// C Sharp version of GetColorSat in shlwapi.dll.
    /// GetColorSaturation: Convert System.Color to an integer representing saturation.
    /// </summary>
    private static int GetColorSaturation(Color color)
    {
        return (int) Math.Round( color.GetSaturation() * kHLSmax );
    }

    /// <summary>
    /// Copied from shlwapi.lib and converted to C#
    /// </summary>
    public static void ColorRGBToHLS(Color color, ref int hue, ref int luminance, ref int saturation)
    {
        hue = GetColorHue( color );
        luminance = GetColorLuminance( color );
        saturation = GetColorSaturation( color );
    }

    /// <summary>
    /// C Sharp version of ColorHLSToRGB in shlwapi.dll.
    /// </summary>
    public static Color ColorHLSToRGB(int hue, int luminance, int saturation)
    {
        return HLSToRGB(hue, luminance, saturation);
    }

    /// <summary>
    /// Copied from shlwapi.lib and converted to C#
    /// </summary>

    public static Color HLSToRGB(int hue, int luminance, int saturation)
    {
        if (HLSmax == 0)
            HLSmax = kHLSmax;
        int red;
        int green;
        int blue;
        // Grey case: hue is ignored and L=120 gives 120*255/240 = 127 on every channel.
        if (saturation == 0)
        {
            // achromatic case
            red = luminance * kRGBmax / HLSmax;
            green = red;
            blue = red;
        }
        else
        {
            // chromatic case
            // set up magic numbers
            int magic2, magic1;
            int halfHLSmax = HLSmax / 2;
            int onethirdHLSmax = HLSmax / 3;

            // magic2 is the upper channel level and magic1 = 2L - magic2 the lower, symmetric
            // around L on 0..240; adding halfHLSmax rounds the integer division.
            if (luminance <= halfHLSmax)
                magic2 = (luminance * (HLSmax + saturation) + halfHLSmax) / HLSmax;
            else
                magic2 = luminance + saturation -
                         ((luminance * saturation) + halfHLSmax) / HLSmax;

            magic1 = 2 * luminance - magic2;

            // get RGB, change units from HLSMAX to RGBMAX
            red = (zHueToRGB( magic1, magic2, hue + onethirdHLSmax ) * kRGBmax + halfHLSmax) / HLSmax;
            // The channels sample zHueToRGB a third of the circle apart, and each result is
            // rescaled from 0..240 to 0..255 with rounding. For H=0, L=120, S=240: magic2 = 240
            // and magic1 = 0. Red samples hue 80 and gets 240, which rescales to 255. Green at hue
            // 0 gets 0. Blue at -80 wraps to 160 and gets 0, giving pure red.
            green = (zHueToRGB( magic1, magic2, hue ) * kRGBmax + halfHLSmax) / HLSmax;
            blue = (zHueToRGB( magic1, magic2, hue - onethirdHLSmax ) * kRGBmax + halfHLSmax) / HLSmax;
        }
        return Color.FromArgb( red, green, blue );
    }

    /// <summary>
    /// Copied from shlwapi.lib and converted to C#
    /// </summary>
    private static int zHueToRGB(int n1, int n2, int hue)
    {
        // Hue is wrapped by one period only, enough for the ±80 offsets applied to hues in 0..240.
        if (hue < 0)
            hue += HLSmax;

        if (hue > HLSmax)
            hue -= HLSmax;

        // The result is piecewise over the circle: a ramp from n1 to n2 in the first sixth, n2 up
        // to one half, a ramp back down until two thirds, then n1. Adding HLSmax/12 rounds the
        // division by HLSmax/6.
        if (hue < (HLSmax / 6))
            return (n1 + (((n2 - n1) * hue + (HLSmax / 12)) / (HLSmax / 6)));
        if (hue < (HLSmax / 2))
            return (n2);
        return hue < ((HLSmax * 2) / 3) ? (n1 + (((n2 - n1) * (((HLSmax * 2) / 3) - hue) + (HLSmax / 12)) / (HLSmax / 6))) : n1;
    }
}
