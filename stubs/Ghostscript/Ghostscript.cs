/*
 * Stand-in for the Ghostscript.NET package, which is not served here: only the members that
 * PdfPrinter.cs calls, handing the work on to Debian's Ghostscript (the gs program) instead of its
 * library. The PDF is kept in a temporary file, gs counts its pages and renders each asked page
 * to a PNG at the asked dpi.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace Ghostscript.NET
{
    public enum GhostscriptLicense
    {
        GPL = 1
    }

    public class GhostscriptVersionInfo
    {
        public string DllPath { get; private set; }

        // Fails when no gs program can be run.
        public static GhostscriptVersionInfo GetLastInstalledVersion(GhostscriptLicense licenseType, GhostscriptLicense licenseTypeUsed)
        {
            Gs("gs", "--version");
            return new GhostscriptVersionInfo { DllPath = "gs" };
        }

        internal static string Gs(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"Ghostscript failed: {error}");
                return output;
            }
        }
    }
}

namespace Ghostscript.NET.Rasterizer
{
    public class GhostscriptRasterizer : IDisposable
    {
        private GhostscriptVersionInfo _version;
        private string _file;

        public int PageCount { get; private set; }

        public void Open(Stream stream, GhostscriptVersionInfo versionInfo, bool dllFromMemory)
        {
            _version = versionInfo;
            _file = Path.GetTempFileName();
            using (var file = File.Create(_file))
                stream.CopyTo(file);
            PageCount = int.Parse(GhostscriptVersionInfo.Gs(_version.DllPath,
                $"-q -dNODISPLAY --permit-file-read=\"{_file}\" -c \"({_file}) (r) file runpdfbegin pdfpagecount = quit\"").Trim());
        }

        public Image GetPage(int dpi, int pageNumber)
        {
            var png = _file + ".png";
            try
            {
                GhostscriptVersionInfo.Gs(_version.DllPath,
                    $"-q -dSAFER -dBATCH -dNOPAUSE -sDEVICE=png16m -r{dpi} -dFirstPage={pageNumber} -dLastPage={pageNumber} -sOutputFile=\"{png}\" \"{_file}\"");
                return new Bitmap(new MemoryStream(File.ReadAllBytes(png)));
            }
            finally
            {
                File.Delete(png);
            }
        }

        public void Dispose()
        {
            if (_file != null)
                File.Delete(_file);
        }
    }
}
