// Plain stand-in for the enova365 host (Soneta.Business.UI): message boxes, views and the report
// renderer's stand-in, only the members the add-on uses.
using Soneta.Handel;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Soneta.Business.UI
{
    public enum MessageBoxInformationType { Information, Warning, Error }

    public class MessageBoxInformation
    {
        public string Caption { get; set; }
        public string Text { get; set; }
        public MessageBoxInformationType Type { get; set; }
        public Func<object> YesHandler { get; set; }
    }

    public delegate void ContextEventHandler(object sender, ContextEventArgs args);

    public delegate void CreateViewEventHandler(object sender, CreateViewEventArgs args);

    public class ContextEventArgs(Context context) : EventArgs
    {
        public Context Context { get; } = context;
    }

    public class CreateViewEventArgs(Context context) : EventArgs
    {
        public Context Context { get; } = context;
        public object DataSource { get; set; }
    }

    public class ActionEventArgs(Context context, ActionEventArgs.Actions action) : EventArgs
    {
        public enum Actions { New, Delete }

        public Actions Action { get; } = action;
        public Context Context { get; } = context;
        public object FocusedData { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class NewRowAttribute(string caption, Type rowType) : Attribute
    {
        public string Caption { get; } = caption;
        public Type RowType { get; } = rowType;
    }

    /// <summary>A list view; the host raises its events through the Raise calls.</summary>
    public class ViewInfo
    {
        public event ContextEventHandler InitContext;
        public event CreateViewEventHandler CreateView;
        public event EventHandler<ActionEventArgs> Action;

        public NewRowAttribute[] NewRows { get; set; }

        public void RaiseInitContext(Context context) => InitContext?.Invoke(this, new ContextEventArgs(context));

        public object RaiseCreateView(Context context)
        {
            var args = new CreateViewEventArgs(context);
            CreateView?.Invoke(this, args);
            return args.DataSource;
        }

        /// <summary>Returns the row focused after the action.</summary>
        public object RaiseAction(Context context, ActionEventArgs.Actions action, object focusedData)
        {
            var args = new ActionEventArgs(context, action) { FocusedData = focusedData };
            Action?.Invoke(this, args);
            return args.FocusedData;
        }
    }

    public enum ReportFormats { PDF }

    public enum AspxSource { File }

    public class ReportResult
    {
        public ReportFormats OutputFormat { get; set; }
        public AspxSource TemplateFileSource { get; set; }
        public string TemplateFileName { get; set; }
        public Type DataType { get; set; }
        public Context Context { get; set; }
    }

    public interface IReportService
    {
        Stream GenerateReport(ReportResult report);
    }

    /// <summary>
    /// The renderer's stand-in: a one-page PDF that names the template and the number of the
    /// context's document.
    /// </summary>
    internal sealed class ReportService : IReportService
    {
        public Stream GenerateReport(ReportResult report)
        {
            if (string.IsNullOrEmpty(report.TemplateFileName))
                throw new InvalidOperationException("Nie wskazano szablonu wydruku.");
            var dokument = report.Context?[typeof(DokumentHandlowy), false];
            return new MemoryStream(pdf($"{report.TemplateFileName}: {dokument}"));
        }

        private static byte[] pdf(string text)
        {
            var escaped = text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var content = $"BT /F1 12 Tf 50 800 Td ({escaped}) Tj ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                $"<< /Length {Encoding.Latin1.GetByteCount(content)} >>\nstream\n{content}\nendstream",
            };
            var sb = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                offsets[i] = Encoding.Latin1.GetByteCount(sb.ToString());
                sb.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = Encoding.Latin1.GetByteCount(sb.ToString());
            sb.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                sb.Append(offset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
            sb.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(sb.ToString());
        }
    }
}
