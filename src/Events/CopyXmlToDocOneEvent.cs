/*
 * Carries what the XML copy handler needs: the DocOne root, the source XML path, the target file
 * name, the issue date string and command metadata. The shared values also go to
 * BaseCopyToDocOneEvent.
 */
using valdaRia.Domain.Core.Enums;
using System;

namespace valdaRia.Core.Generator.Events
{
    public class CopyXmlToDocOneEvent : BaseCopyToDocOneEvent
    {
        /// <summary>
        /// Omitted optional values lead the handler to use today's date for DateCycle and 0 for
        /// DocId.
        /// </summary>
        public CopyXmlToDocOneEvent(string issueDateTime, string pathDocOne, string pathOutputXml, string eTaxNo, string xmlFilename, string companyCode, string productCode, string typeCode, string buyerTradePartyName, DateTime? dateCycle = null,
            EnabledFeatures enabledFeatures = EnabledFeatures.Default, long? docOneId = null) : base(companyCode, dateCycle, enabledFeatures, docOneId)
        {
            IssueDateTime = issueDateTime;
            PathDocOne = pathDocOne;
            PathOutputXml = pathOutputXml;
            ETaxNo = eTaxNo;
            XmlFilename = xmlFilename;
            ProductCode = productCode;
            TypeCode = typeCode;
            BuyerTradePartyName = buyerTradePartyName;
            DateCycle = dateCycle;
            EnabledFeatures = enabledFeatures;
        }
        /// <summary>
        /// Parsed by the handler with the exact format "yyyy-MM-ddTHH:mm:ss".
        /// </summary>
        public string IssueDateTime { get; set; }
        public string PathDocOne { get; set; }
        public string PathOutputXml { get; set; }
        public string ETaxNo { get; set; }
        /// <summary>
        /// Used as the file name in DocOne regardless of the name in PathOutputXml.
        /// </summary>
        public string XmlFilename { get; set; }
        public string ProductCode { get; set; }
        public string TypeCode { get; set; }
        public string BuyerTradePartyName { get; set; }
    }
}
