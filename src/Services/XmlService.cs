/*
 * Calls a remote XML generator through the named "XmlServiceClient" HttpClient, posting either a
 * whole DataImportModel or an eTax number with a document number. Before an import is sent, seller
 * and buyer building names in every document header are trimmed and limited to 70 characters. A
 * non-success HTTP status is returned as a GenerateXmlResult with IsSuccess false and "(status):
 * body" as the message, not thrown. Other exceptions are reported and rethrown. The eTax-number
 * overload also publishes an upload integration event after a successful call.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Xml.Serialization;
using Exceptionless;
using valdaRia.Delivery.Domain.IntegrationEvents;
using Microsoft.Extensions.Logging.Abstractions;
using valdaRia.Core.Generator.Models;
using System.Text.Json.Serialization;
using valdaRia.Core.Domain.Interfaces;
using EventBus.Abstractions;

namespace valdaRia.Core.Generator.Services
{
    public class XmlService : IXmlService
    {
        private readonly IGeneratorContext generatorContext;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILogger<XmlService> _logger;
        private readonly IEventBus _eventBus;

        public XmlService(IHttpClientFactory httpClientFactory,
            IGeneratorContext generatorContext,
            ILogger<XmlService> logger,
            IEventBus eventBus)
        {
            this.httpClientFactory = httpClientFactory;
            this.generatorContext = generatorContext;
            _logger = logger;
            _eventBus = eventBus;
        }

        /// <summary>
        /// Cleans building names in the DataImportModel to ensure they're within length limits.
        /// </summary>
        private DataImportModel CleanDataImportModel(DataImportModel dataImport)
        {
            // A null import or null DeliveryModels is returned unchanged, and null deliveries,
            // documents or headers are skipped.
            if (dataImport?.DeliveryModels == null)
                return dataImport;

            // The names are changed on the caller's own objects, and the same reference is
            // returned, so the caller's DataImportModel is modified too.
            foreach (var delivery in dataImport.DeliveryModels)
            {
                if (delivery?.Documents == null)
                    continue;

                foreach (var document in delivery.Documents)
                {
                    if (document?.Header == null)
                        continue;

                    // Clean SellerTradeParty.BuildingName
                    var sellerTradeParty = document.Header.SellerTradeParty;
                    if (sellerTradeParty != null && !string.IsNullOrEmpty(sellerTradeParty.BuildingName))
                    {
                        sellerTradeParty.BuildingName = CleanBuildingName(sellerTradeParty.BuildingName);
                    }

                    // Clean BuyerTradeParty.BuildingName
                    var buyerTradeParty = document.Header.BuyerTradeParty;
                    if (buyerTradeParty != null && !string.IsNullOrEmpty(buyerTradeParty.BuildingName))
                    {
                        buyerTradeParty.BuildingName = CleanBuildingName(buyerTradeParty.BuildingName);
                    }
                }
            }

            return dataImport;
        }

        /// <summary>
        /// Cleans a building name by trimming whitespace and truncating to 70 characters.
        /// </summary>
        private string CleanBuildingName(string buildingName)
        {
            const int maxLength = 70;
            var trimmed = buildingName.Trim();

            // For example, an 85-character name (after trimming) becomes its first 70 characters,
            // while a 40-character name is returned trimmed but otherwise intact.
            if (trimmed.Length <= maxLength)
                return trimmed;

            return trimmed.Substring(0, maxLength);
        }

        public async Task<GenerateXmlResult> GenerateXml(DataImportModel dataImport, byte[] xmlFile = null)
        {
            try
            {
                GenerateXmlResult result = new GenerateXmlResult();
                var httpClient = httpClientFactory.CreateClient("XmlServiceClient");

                // ReferenceHandler.Preserve writes $id/$ref metadata, so shared or cyclic object
                // references in the import serialize without error. The remote endpoint has to
                // accept that format.
                var jsonOptions = new JsonSerializerOptions
                {
                    ReferenceHandler = ReferenceHandler.Preserve,
                    WriteIndented = false,
                };

                // Clean building names before sending to XML service
                var cleanedDataImport = CleanDataImportModel(dataImport);

                // The optional original XML is sent as a Base64 string, or as null when no bytes
                // are given.
                var response = await httpClient.PostAsJsonAsync("api/Generator/generate-xml", new
                {
                    DataImport = cleanedDataImport,
                    XmlFile = xmlFile != null ? Convert.ToBase64String(xmlFile) : null,
                }, jsonOptions);

                if (!response.IsSuccessStatusCode)
                {
                    // An error response produces a failed result such as "(500): <response body>"
                    // instead of an exception, so callers must check IsSuccess.
                    var content = await response.Content.ReadAsStringAsync();
                    result.IsSuccess = false;
                    result.ErrorMessage = $"({(int)response.StatusCode}): {content}";
                    return result;
                }

                // The success body is read with the default web JSON options, not with
                // jsonOptions.
                result = await response.Content.ReadFromJsonAsync<GenerateXmlResult>();

                return result;
            }
            catch (Exception ex)
            {
                // Network, serialization and deserialization failures are submitted to
                // Exceptionless with the whole import attached and then rethrown to the caller.
                ex.ToExceptionless()
                    .SetMessage("Error generating XML")
                    .AddObject(dataImport, "DataImport")
                    .Submit();
                throw;
            }
        }

        public async Task<GenerateXmlResult> ReGenerateXml(DataImportModel dataImport)
        {
            try
            {
                GenerateXmlResult result = new GenerateXmlResult();
                // The eight-hour timeout is set on this newly created client before its first
                // request, so it applies only to this call.
                var httpClient = httpClientFactory.CreateClient("XmlServiceClient");
                // Timeout 8 hours
                httpClient.Timeout = TimeSpan.FromHours(8);

                var jsonOptions = new JsonSerializerOptions
                {
                    ReferenceHandler = ReferenceHandler.Preserve,
                    WriteIndented = false,
                };

                // Clean building names before sending to XML service
                var cleanedDataImport = CleanDataImportModel(dataImport);

                // Unlike GenerateXml, this overload sends no original XML file.
                var response = await httpClient.PostAsJsonAsync("api/Generator/re-generate-xml", new
                {
                    DataImport = cleanedDataImport,
                }, jsonOptions);

                if (!response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    result.IsSuccess = false;
                    result.ErrorMessage = $"({(int)response.StatusCode}): {content}";
                    return result;
                }

                response.EnsureSuccessStatusCode(); // Ensures the response is successful before proceeding
                result = await response.Content.ReadFromJsonAsync<GenerateXmlResult>();

                return result;
            }
            catch (Exception ex)
            {
                ex.ToExceptionless()
                    .SetMessage("Error generating XML")
                    .AddObject(dataImport, "DataImport")
                    .Submit();
                throw;
            }
        }

        public async Task<GenerateXmlResult> ReGenerateXml(string etaxNo, string documentNo)
        {
            try
            {
                _logger.LogInformation($"[Request to regenerate xml] EtaxNo: {etaxNo}, DocumentNo: {documentNo}");

                GenerateXmlResult result = new GenerateXmlResult();
                var httpClient = httpClientFactory.CreateClient("XmlServiceClient");

                // Log the URL before making the request
                var endpoint = "api/Generator/re-generate-xml-v2";
                // The full URL is built only for logging. The request itself posts the relative
                // endpoint against the client's BaseAddress.
                var fullUrl = $"{httpClient.BaseAddress}{endpoint}";

                _logger.LogInformation($"[ReGenerateXml] Full URL: {fullUrl}");

                var jsonOptions = new JsonSerializerOptions
                {
                    ReferenceHandler = ReferenceHandler.Preserve,
                    WriteIndented = false,
                };
                // Only the two identifiers are posted, so the remote service has to locate the
                // stored data itself.
                var response = await httpClient.PostAsJsonAsync(endpoint, new
                {
                    EtaxNo = etaxNo,
                    DocumentNo = documentNo,
                }, jsonOptions);

                if (!response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    result.IsSuccess = false;
                    result.ErrorMessage = $"({(int)response.StatusCode}): {content}";
                    _logger.LogInformation("Failed to re generating XML: " + result.ErrorMessage);
                    return result;
                }

                response.EnsureSuccessStatusCode();

                // if success regenerate xml of etax no and document no pdf need regenerate as well
                await this._eventBus.PublishAsync(new UploadEbXmlIntegrationEvent(etaxNo, documentNo, false, true));

                result = await response.Content.ReadFromJsonAsync<GenerateXmlResult>();
                return result;
            }
            catch (Exception ex)
            {
                // Exceptions in this overload are written only to the logger, not to
                // Exceptionless, before being rethrown.
                _logger.LogError("Error re generating XML: " + ex.Message);
                throw;
            }
        }
    }
}
