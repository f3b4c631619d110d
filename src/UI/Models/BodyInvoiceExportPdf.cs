/*
 * Renders a trade document to PDF with the host's report service and wraps the file as a base64
 * JSON body for the invoice PATCH call. GetByDokument calls GenerateDokumentPdf, which builds a
 * report request through SetReportResultAndContextProperties. It then writes the report stream to
 * a temporary file and returns the path. The template, the reporting mechanism and the print
 * parameters all come from ConfigEnova.
 */
using enova365.TorbeLor.UI._config;
using Microsoft.Extensions.DependencyInjection;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Handel;
using Soneta.Tools;
using System;
using System.IO;

namespace enova365.TorbeLor.UI.Models
{
    public class BodyInvoiceExportPdf
    {
        /// <summary>
        /// Base64 of the whole PDF file; this property name is the JSON field the API receives.
        /// </summary>
        public string file { get; set; }

        public static BodyInvoiceExportPdf GetByDokument(ConfigEnova config, DokumentHandlowy dokument)
        {
            // The temporary PDF file is deleted once it is read.
            var filePath = GenerateDokumentPdf(config, dokument);
            var fileBytes = File.ReadAllBytes(filePath);
            File.Delete(filePath);
            return new BodyInvoiceExportPdf
            {
                file = Convert.ToBase64String(fileBytes)
            };
        }

        public static string GenerateDokumentPdf(ConfigEnova config, DokumentHandlowy dokument)
        {
            // Slashes in the document number would act as path separators, so FV/12/A becomes
            // FV-12-A followed by a timestamp to hundredths of a second.
            var fileName = dokument.Numer.NumerPelny.Replace("/", "-") + "-" + DateTime.Now.ToString("yyyyMMddHHmmssff") + ".pdf";
            var filePath = Path.GetTempPath() + fileName;

            // A fresh context on the document's session keeps the print parameters out of the
            // caller's context.
            var context = Context.Empty.Clone(dokument.Session);
            var reportResult = SetReportResultAndContextProperties(config, dokument, context);

            var reportService = dokument.Session.GetRequiredService<IReportService>();
            using (Stream strm = reportService.GenerateReport(reportResult))
            {
                strm.CopyToFile(filePath);
            }

            // Once the report is written, the document and the ASPX print parameters are taken out
            // of the temporary context.
            context.Remove(typeof(DokumentHandlowy));
            context.Remove(typeof(ParametryWydrukuDokumentu));
            return filePath;
        }

        public static ReportResult SetReportResultAndContextProperties(ConfigEnova config, DokumentHandlowy dokument, Context context)
        {
            if (string.IsNullOrEmpty(config.PdfPath))
                throw new Exception("Nie wprowadzono ścieżki do wydruku w konfiguracji dodatku.");

            var result = new ReportResult();
            result.OutputFormat = ReportFormats.PDF;

            // ASPX templates read the original, duplicate and copy-count flags from a
            // ParametryWydrukuDokumentu object placed in the context.
            if (config.PdfMechanizmRaportowania == ConfigPdfType.ASPX)
            {
                result.TemplateFileSource = AspxSource.File;
                result.TemplateFileName = config.PdfPath;
                var parametryWyd = new ParametryWydrukuDokumentu(context)
                {
                    Oryginał = config.PdfParamOryginal,
                    Duplikat = config.PdfParamDuplikat,
                    IloscKopii = config.PdfParamKopie
                };
                context.Set(parametryWyd);
            }
            else
            {
                result.DataType = typeof(DokumentHandlowy);
                result.TemplateFileName = config.PdfPath;
                // Only this exact file name gets snippet parameters: the duplicate flag from
                // config, with Rabat and WgCen false. Other repx templates get none.
                if (result.TemplateFileName == "Sprzedaz.repx")
                {
                    var myParam = new Soneta.Handel.Reports.SprzedazSnippet.MyParametryWydruku(context)
                    {
                        Duplikat = config.PdfParamDuplikat,
                        Rabat = false,
                        WgCen = false
                    };
                    context.Set(myParam);
                }
            }

            // Both mechanisms need the document in the context before the context is attached to
            // the result.
            context.Set(dokument);

            result.Context = context;

            return result;
        }
    }
}
