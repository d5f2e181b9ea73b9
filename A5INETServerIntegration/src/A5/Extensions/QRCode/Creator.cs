using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using Gma.QrCodeNet.Encoding;
using System.IO;
using Gma.QrCodeNet.Encoding.Windows.Render;

namespace A5.Extensions.QRCode
{
  public sealed class Creator
  {
    ///
    /// flags:
    /// LOW 7%: L  MEDIUM 15%: M  QUARTILE 25%: Q  HIGH 30%: H
    ///
    private static void FlagsParse(string flags, out ErrorCorrectionLevel elevel)
    {
      elevel = ErrorCorrectionLevel.H;

      flags = flags.ToLower();
      if (flags.Contains("l"))
      {
        elevel = ErrorCorrectionLevel.L;
        return;
      }

      if (flags.Contains("m"))
      {
        elevel = ErrorCorrectionLevel.M;
        return;
      }

      if (flags.Contains("h"))
      {
        elevel = ErrorCorrectionLevel.H;
        return;
      }

      if (flags.Contains("q"))
      {
        elevel = ErrorCorrectionLevel.Q;
        return;
      }

      return;
    }

    /// <summary>
    /// Renders dark modules in black on a white background.
    /// </summary>
    private static byte[] GenerateImageLow(string text, string flags, ImageFormat iFormat)
    {
      ErrorCorrectionLevel elevel = ErrorCorrectionLevel.H;
      // Each module is 5 pixels square with a two-module quiet zone, so a 21-module code becomes
      // (21 + 4) * 5 = 125 pixels per side.
      int iModule = 5;
      Brush darkBrush = Brushes.Black;
      Brush lightBrush = Brushes.White;

      FlagsParse(flags, out elevel);

      QrEncoder encoder = new QrEncoder(elevel);
      QrCode code = encoder.Encode(text);
      GraphicsRenderer gre = new GraphicsRenderer(
                             new FixedModuleSize(iModule, QuietZoneModules.Two), 
                             darkBrush,
                             lightBrush);

      byte[] imgBytes = null;

      using (MemoryStream ms = new MemoryStream())
      {
        gre.WriteToStream(code.Matrix, iFormat, ms);
        imgBytes = ms.ToArray();
      }

      return imgBytes;
    }

    private static bool GenerateImageFileLow(string text, string flags, string filename, ImageFormat iFormat)
    {
      ErrorCorrectionLevel elevel = ErrorCorrectionLevel.H;
      FlagsParse(flags, out elevel);

      QrEncoder encoder = new QrEncoder(elevel);
      QrCode code = encoder.Encode(text);
      GraphicsRenderer gre = new GraphicsRenderer(
                             new FixedModuleSize(5, QuietZoneModules.Two),
                             Brushes.Black,
                             Brushes.White);

      bool bReturn = false;
      // FileMode.Create overwrites any existing file of that name.
      using (FileStream fs = new FileStream(filename, FileMode.Create))
      {
        gre.WriteToStream(code.Matrix, iFormat, fs);
        if( System.IO.File.Exists(filename))
        {
          bReturn = true;
        }
      }
      return bReturn;
    }

    /// <param name="text">Content to encode</param>
    /// <param name="flags">Construction parameters: LOW 7%: L  MEDIUM 15%: M  QUARTILE 25%: Q  HIGH 30%: H</param>
    /// <returns>Returns PNG picture.</returns>
    public static byte[] GeneratePng(string text, string flags)
    {
      return GenerateImageLow(text, flags, ImageFormat.Png);
    }

    /// <param name="text">Content to encode</param>
    /// <param name="flags">Construction parameters: LOW 7%: L  MEDIUM 15%: M  QUARTILE 25%: Q  HIGH 30%: H</param>
    public static byte[] GenerateBmp(string text, string flags)
    {
      return GenerateImageLow(text, flags, ImageFormat.Bmp);
    }


    /// <param name="text">Content to encode</param>
    /// <param name="flags">Construction parameters: LOW 7%: L  MEDIUM 15%: M  QUARTILE 25%: Q  HIGH 30%: H</param>
    public static byte[] GenerateJpeg(string text, string flags)
    {
      return GenerateImageLow(text, flags, ImageFormat.Jpeg);
    }

    ///
    /// text:content to encode
    /// filename:file to be saved
    /// flags: low(7%): L  medium(15%): M  quartile(25%): Q  high(30%): H
    ///
    public static bool GeneratePngFile(string text, string filename, string flags)
    {
      return GenerateImageFileLow(text, flags, filename, ImageFormat.Png);
    }

    ///
    /// text:content to encode
    /// filename:file to be saved
    /// flags: low(7%): L  medium(15%): M  quartile(25%): Q  high(30%): H
    ///
    public static bool GenerateBmpFile(string text, string filename, string flags)
    {
      return GenerateImageFileLow(text, flags, filename, ImageFormat.Bmp);
    }

    ///
    /// text:content to encode
    /// filename:file to be saved
    /// flags: low(7%): L  medium(15%): M  quartile(25%): Q  high(30%): H
    ///
    public static bool GenerateJPegFile(string text, string filename, string flags)
    {
      return GenerateImageFileLow(text, flags, filename, ImageFormat.Jpeg);
    }

    ///
    /// text:content to encode
    /// flags: low(7%): L  medium(15%): M  quartile(25%): Q  high(30%): H
    ///
    public static string GenerateSVG(string text, string flags)
    {
      ErrorCorrectionLevel elevel = ErrorCorrectionLevel.H;
      int iModule = 5;
      FormColor formDark = new FormColor(Color.Black);
      FormColor formLight = new FormColor(Color.White);

      FlagsParse(flags, out elevel);

      QrEncoder encoder = new QrEncoder(elevel);
      QrCode code = encoder.Encode(text);
      SVGRenderer gre = new SVGRenderer(
                             new FixedModuleSize(iModule, QuietZoneModules.Two),
                             formDark,
                             formLight);

      return gre.WriteToString(code.Matrix);
    }

    /// <summary>
    /// Lowercase hex, two digits per byte, no separators: {0x0A, 0xFF} gives "0aff".
    /// </summary>
    private static string ByteArrayToString(byte[] ba)
    {
      StringBuilder hex = new StringBuilder(ba.Length * 2);
      foreach (byte b in ba)
        hex.AppendFormat("{0:x2}", b);
      return hex.ToString();
    }

    ///
    /// text:content to encode
    /// flags: low(7%): L  medium(15%): M  quartile(25%): Q  high(30%): H
    ///
    public static string GenerateRTF(string text, string flags, int width, int height)
    {
      string rtfcode = null;
      byte [] imgdata = GeneratePng(text, flags);
      if (imgdata != null)
      {
        Image img = null;
        using (MemoryStream ms = new MemoryStream())
        {
          ms.Write(imgdata, 0, imgdata.Length);
          ms.Seek(0, System.IO.SeekOrigin.Begin);
          // The bitmap is decoded only to read the pixel width and height.
          img = new Bitmap(ms);
        }

        // RTF picture group: picw and pich carry the PNG's pixel size, picwgoal and pichgoal the
        // requested display size, and pngblip marks the hex that follows as PNG data.
        rtfcode = "{\\*\\shppict{\\pict{\\*\\picprop\r\n{\\sp{\\sn fLayoutInCell}{\\sv 1}}}\r\n";
        rtfcode += String.Format("\\picw{0}\\pich{1}\\picwgoal{2}\\pichgoal{3}\\pngblip\r\n", img.Width, img.Height, width, height);
        // RTF takes picture bytes as hex text, which doubles their size: a 1,000-byte PNG adds
        // 2,000 characters.
        rtfcode += ByteArrayToString(imgdata);
        // Closes both the pict and the shppict groups.
        rtfcode += "}}";
      }

      return rtfcode;
    }
  }
}
