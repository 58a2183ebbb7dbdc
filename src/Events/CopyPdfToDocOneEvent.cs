/*
 * Carries what the PDF copy handler needs: the source PDF path, the DocOne root, the issue date
 * string and metadata for the DocOne command. CompanyCode, DateCycle, EnabledFeatures and the
 * DocOne id also go to the base event.
 */
using valdaRia.Domain.Core.Enums;
using System;

namespace valdaRia.Core.Generator.Events
{
    public class CopyPdfToDocOneEvent : BaseCopyToDocOneEvent
    {
        /// <summary>
        /// A missing dateCycle makes the handler use today's date, and a missing docOneId makes it
        /// send DocId 0.
        /// </summary>
        public CopyPdfToDocOneEvent(string issueDateTime, string pathDocOne, string eTaxNo, string companyCode, string productCode, string typeCode, string buyerTradePartyName, string pdfPath, DateTime? dateCycle = null, EnabledFeatures enabledFeatures = EnabledFeatures.Default, long? docOneId = null) : base(companyCode, dateCycle, enabledFeatures, docOneId)
        {
            IssueDateTime = issueDateTime;
            PathDocOne = pathDocOne;
            ETaxNo = eTaxNo;
            ProductCode = productCode;
            TypeCode = typeCode;
            BuyerTradePartyName = buyerTradePartyName;
            PdfPath = pdfPath;
            DateCycle = dateCycle;
            EnabledFeatures = enabledFeatures;
        }
        /// <summary>
        /// Must be in the form "yyyy-MM-ddTHH:mm:ss", because the handler parses it exactly.
        /// </summary>
        public string IssueDateTime { get; set; }
        public string PathDocOne { get; set; }
        public string ETaxNo { get; set; }
        public string ProductCode { get; set; }
        public string TypeCode { get; set; }
        public string BuyerTradePartyName { get; set; }
        public string PdfPath { get; set; }
    }
}
