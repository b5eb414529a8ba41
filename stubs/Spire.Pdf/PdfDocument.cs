// Stand-in for the Spire.Pdf package (not served). A PDF renderer is not rebuilt here: the document is
// loaded and checked to be a PDF, and saving it as XPS reports that no converter is installed, which the
// caller's print path catches and logs.
using System;
using System.IO;

namespace Spire.Pdf
{
    public enum FileFormat
    {
        XPS
    }

    public class PdfDocument
    {
        byte[] content;

        public void LoadFromFile(string fileName)
        {
            content = File.ReadAllBytes(fileName);
            if (content.Length < 5 || content[0] != '%' || content[1] != 'P' || content[2] != 'D' || content[3] != 'F')
                throw new InvalidDataException("Not a PDF file: " + fileName);
        }

        public void SaveToFile(string fileName, FileFormat fileFormat)
        {
            if (content == null)
                throw new InvalidOperationException("No document loaded.");
            throw new NotSupportedException("PDF to XPS conversion is not available in this build.");
        }

        public void Close() => content = null;
    }
}
