/*
 * Converts an HTML string to PDF by running wkhtmltopdf as a child process. It writes the HTML to
 * the process's input and reads the PDF from its output, then returns the bytes as Base64 or
 * writes them to the current HTTP response.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;

namespace Cylaza.Mediware.PdfGenerator
{
    /// <summary>Turns SourceHtmlString into a PDF with wkhtmltopdf (HTML on its input, the PDF on its output).</summary>
    public class PDFGenerator
    {
        public string SourceHtmlString { get; set; }
        public string ErrorString { get; private set; } = "";
        public bool DebugMode { get; set; }

        /// <summary>With writeToResponse, sends the PDF's bytes as the current response's whole body and returns "";
        /// else returns the PDF as Base64. Failures leave ErrorString set.</summary>
        public string GeneratePdfDocument(bool writeToResponse)
        {
            byte[] pdf;
            try
            {
                // The two dashes make standard input and standard output the input and output
                // files. The program is found on the PATH.
                var info = new ProcessStartInfo("wkhtmltopdf", "-q --encoding utf-8 - -")
                {
                    UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
                };
                using (Process process = Process.Start(info))
                using (var output = new MemoryStream())
                {
                    // Both output streams are read while the input is still being written, so the
                    // child process cannot block on a full pipe.
                    var error = process.StandardError.ReadToEndAsync();
                    var copy = process.StandardOutput.BaseStream.CopyToAsync(output);
                    byte[] html = Encoding.UTF8.GetBytes(SourceHtmlString ?? "");
                    process.StandardInput.BaseStream.Write(html, 0, html.Length);
                    // Closing the input marks the end of the HTML; without this, wkhtmltopdf would
                    // keep waiting for more.
                    process.StandardInput.Close();
                    copy.Wait();
                    process.WaitForExit();
                    // A nonzero exit code only sets ErrorString; the bytes already read are still
                    // returned or written below.
                    ErrorString = process.ExitCode == 0 ? "" : "wkhtmltopdf exit code " + process.ExitCode + ": " + error.Result;
                    pdf = output.ToArray();
                }
            }
            catch (Exception ex)
            {
                ErrorString = ex.Message;
                return "";
            }
            if (!writeToResponse)
            {
                return Convert.ToBase64String(pdf);
            }
            HttpResponse response = HttpContext.Current.Response;
            response.BinaryWrite(pdf);
            response.Flush();
            // SuppressContent stops the page's own markup from being sent after the PDF.
            response.SuppressContent = true;
            return "";
        }
    }
}
