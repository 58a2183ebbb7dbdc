/*
 * Result of PDF generation. The constructor starts it as a failure with no messages and no PDF
 * bytes, so a caller must set IsSuccess to report success.
 */
namespace valdaRia.Core.Generator.ViewModels;

    public class GeneratePdfResult
    {
        public GeneratePdfResult()
        {
            IsSuccess = false;
            ErrorMessage = null;
            WarningMessage = null;
            Pdf = null;
        }

        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public string WarningMessage { get; set; }
        public byte[] Pdf { get; set; }
    }
