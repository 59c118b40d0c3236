using System;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace LorraVo.Report
{
    /// <summary>
    /// The TrueType font of PDF and XPS reports: Arial, DejaVu Sans or Liberation Sans (else any TTF) from the system's
    /// font folders; bold is simulated where no bold face is found. Serves PDFsharp as its font resolver.
    /// </summary>
    internal class ReportFonts : IFontResolver
    {
        public const string FamilyName = "LorraVo Report";

        private static readonly Lazy<string[]> Files = new Lazy<string[]>(Find);

        private static readonly object Sync = new object();

        private static bool registered;

        /// <summary>Regular face, then bold face (null when missing).</summary>
        public static string RegularFile => Files.Value[0];

        public static string BoldFile => Files.Value[1];

        /// <summary>
        /// Makes PDFsharp resolve every font through this class (once per process).
        /// </summary>
        public static void Register()
        {
            lock (Sync)
            {
                if (!registered)
                {
                    GlobalFontSettings.FontResolver = new ReportFonts();
                    registered = true;
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return isBold && BoldFile != null ? new FontResolverInfo("Bold", false, isItalic) : new FontResolverInfo("Regular", isBold, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName == "Bold" ? BoldFile : RegularFile);
        }

        private static string[] Find()
        {
            var folders = new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts" };
            var files = folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f))
                .SelectMany(f => Directory.EnumerateFiles(f, "*.ttf", SearchOption.AllDirectories)).ToList();
            string Pick(params string[] names)
            {
                return names.Select(n => files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), n, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(f => f != null);
            }
            var regular = Pick("arial.ttf", "DejaVuSans.ttf", "LiberationSans-Regular.ttf") ?? files.FirstOrDefault()
                ?? throw new FileNotFoundException("No TrueType font (.ttf) found for the report.");
            return new[] { regular, Pick("arialbd.ttf", "DejaVuSans-Bold.ttf", "LiberationSans-Bold.ttf") };
        }
    }
}
