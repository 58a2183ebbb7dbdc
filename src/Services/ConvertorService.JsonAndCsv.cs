/*
 * Converts delivery import data between JSON, the import model and a quoted-field CSV.
 * ConvertToDataImportModelV2 normalises loosely keyed JSON before binding it to a model, then
 * empties the JObject it read. It handles an optional RawData wrapper, lower-case keys, a misspelt
 * delivery key and deliveries with several documents. ConvertToCsvAsync writes each delivery with
 * the template found by its token. ConvertStandardModel parses record lines back by column
 * position, using the static layouts below and reflection helpers that share a running column
 * index.
 */
using AutoMapper;
using ClosedXML.Excel;
using valdaRia.Core.Domain;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Delivery.Domain.Models;
using valdaRia.Domain.Core.Constants;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Extensions;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Exceptionless;
using LazyCache;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using TKSLibrary;
using ZonedDateTime;

namespace valdaRia.Core.Generator.Services
{
	public partial class ConvertorService
	{
		public static IDataImportModel ConvertToDataImportModelV2(Newtonsoft.Json.Linq.JObject data)
		{
			if (data is null)
				return null;

			IDataImportModel result = null;
			string keyDocument = "Documents";
			string keyHeader = "Header";
			string keyDelivery = nameof(DataImportModel.DeliveryModels);
			string keyDeliveryTypo = "DaliveryModels";

			if (data.TryGetValue("RawData", StringComparison.OrdinalIgnoreCase, out var rawData))
			{
				// Unwraps a RawData envelope; a non-object value gives no model, as null data does.
				data = rawData as JObject;
				if (data is null)
					return null;
			}

			// Only "Documents" is tried before "documents"; any other casing finds no array and
			// skips the one-header check.
			if (!data.ContainsKey(keyDocument))
				keyDocument = "documents";

			if (data[keyDocument] is JArray documents && documents.Any()) // check document is old format.
			{
				// Only the first document decides the shape: a header that is not an array binds
				// the whole payload as DataImportModelOneHeader.
				if (!(documents[0] as JObject).ContainsKey(keyHeader))
					keyHeader = "header";

				if (documents[0][keyHeader] is not JArray)
				{
					result = data.ToObject<DataImportModelOneHeader>();
				}
			}

			if (!data.ContainsKey(keyDelivery))
				keyDelivery = "deliveryModels";

			if (!data.ContainsKey(keyDeliveryTypo))
				keyDeliveryTypo = "daliveryModels";

			// The misspelt key is moved only when the correct key is absent, so if both exist the
			// correct one wins and the misspelt one stays.
			if (data[keyDelivery] is null && data[keyDeliveryTypo] is not null)
			{
				data[keyDelivery] = data[keyDeliveryTypo];
				data.Remove(keyDeliveryTypo);
			}

			if (data[keyDelivery] is JArray deliveryModels)
			{
				var deliveryModelList = new JArray();
				var isSplit = false;

				// A delivery with more than one document becomes one copy per document, each
				// holding a single document under "Documents". For example, 3 documents give 3
				// deliveries, while deliveries with zero or one document are kept as they are.
				foreach (JObject deliveryModel in deliveryModels)
				{
					var documentList = (deliveryModel["Documents"] as JArray) ?? (deliveryModel["documents"] as JArray);

					if (documentList is not null && documentList.Count > 1)
					{
						isSplit = true;
						foreach (var doc in documentList)
						{
							var deliveryCopy = (JObject)deliveryModel.DeepClone();
							deliveryCopy["Documents"] = new JArray(doc);
							deliveryModelList.Add(deliveryCopy);
						}

						continue;
					}

					deliveryModelList.Add(deliveryModel);
				}

				// The rebuilt array replaces the original only when some delivery was split.
				if (isSplit)
					data[keyDelivery] = deliveryModelList;
			}

			// When the one-header model was bound above, this is skipped, so the delivery
			// normalisation only affects the DataImportModel path.
			if (result == null)
				result = data.ToObject<DataImportModel>();

			// Clears the caller's object, or the unwrapped RawData object, so its JSON is gone
			// after the call.
			data.RemoveAll();
			return result;
		}

		public async Task<byte[]> ConvertToCsvAsync(DataImportModel rawData)
		{
			var sb = new StringBuilder();
			for (var i = 0; i < rawData.DeliveryModels.Count; i++)
			{
				// Wrapping a clone of one delivery in its own model lets WriteCsvData run with the
				// template of just that delivery.
				var newDataImport = new DataImportModel
				{
					DeliveryModels = new List<DeliveryModel>()
				};
				newDataImport.DeliveryModels.Add(rawData.DeliveryModels[i].Clone());
				// Each delivery is written with the template of its own token.
				var token = rawData.DeliveryModels[i].DeliveryInfo.TemplateToken;

				// The lookup sits outside the try, so a repository failure ends the whole
				// conversion, not just this delivery.
				var template = await templateTokenRepository.GetByToken(token);

				try
				{
					// The custom-header writer receives the original delivery, not the clone.
					if (generatorContext.Company?.EnabledFeatures.HasFlag(EnabledFeatures.CustomFeatures) == true)
					{
						WriteCsvDataFromCustomHeaderAsync(sb, rawData.DeliveryModels[i]);
					}
					else
					{
						var countHeader = 0;
						WriteCsvData(sb, newDataImport, template, ref countHeader);
					}
				}
				catch (Exception ex)
				{
					// A failed delivery is reported with the whole input and the loop goes on;
					// anything already written for it stays in the output.
					ex.ToExceptionless().AddObject("ConvertCsv").AddObject(rawData, "dataImport").Submit();
				}
			}

			return Encoding.UTF8.GetBytes(sb.ToStringCrLf());
		}

		/// <summary>
		/// Reads back the CSV that WriteCsvData writes: an "I" line opens a delivery, an "H" line a
		/// document of it, a "D" line a detail of that document and an "SD" line a sub-detail of
		/// that detail. Fields are read in the order they are written, doubled quotes as one.
		/// </summary>
		public Task<DataImportModel> ConvertStandardModel(string data)
		{
			var result = new DataImportModel { DeliveryModels = new List<DeliveryModel>() };
			foreach (var line in data.Split('\n').Select(it => it.TrimEnd('\r')).Where(it => it.Length > 0))
			{
				// Only quoted fields are taken; text outside quotes is ignored, so "I","TOK","C1"
				// gives I, TOK and C1. A non-empty line with no quoted field makes values[0]
				// throw.
				var values = System.Text.RegularExpressions.Regex.Matches(line, "\"((?:[^\"]|\"\")*)\"").Select(it => it.Groups[1].Value.Replace("\"\"", "\"")).ToArray();
				var index = 1;
				// Unknown record types are skipped. H, D and SD attach to the latest delivery,
				// document and detail, so each needs its parent record earlier or [^1] throws.
				switch (values[0])
				{
					case "I":
						var info = new DeliveryInfo { TemplateToken = values[1], CompanyCode = values[2] };
						// Columns 3 and 4 are skipped; the seven delivery fields take columns 5 to
						// 11.
						index = 5;
						ReadCsvFields(info, values, ref index, nameof(DeliveryInfo.EmailAddress1), nameof(DeliveryInfo.EmailAddress2), nameof(DeliveryInfo.SMSTelNo1),
							nameof(DeliveryInfo.Password), nameof(DeliveryInfo.PrintDeiveryType), nameof(DeliveryInfo.eDeliveryType), nameof(DeliveryInfo.IsAlertbySMS));
						info.CustomEmailAddresses = SplitCsvList(values[index++]);
						info.CustomSMSTelNos = SplitCsvList(values[index++]);
						ReadCsvFields(info, values, ref index, CsvCustomFields(5));
						result.DeliveryModels.Add(new DeliveryModel { DeliveryInfo = info, Documents = new List<Document>() });
						break;
					case "H":
						var header = new Header();
						// Fields start at column 1 in CsvHeaderLayout order: the exchanged
						// document takes 1 to 9, seller 10 to 25, buyer 26 to 41, and Custom01 to
						// Custom150 take 66 to 215.
						foreach (var (part, fields) in CsvHeaderLayout)
							ReadCsvFields(CsvPart(header, part), values, ref index, fields);
						result.DeliveryModels[^1].Documents.Add(new Document { Header = header, Details = new List<Detail>() });
						break;
					case "D":
						var detail = new Detail { SubDetails = new List<DCustom>() };
						// Detail columns run line item 1 to 6, tax 7 to 10, allowance 11 to 14,
						// summation 15 to 17 and Custom01 to Custom50 18 to 67.
						foreach (var (part, fields) in CsvDetailLayout)
							ReadCsvFields(CsvPart(detail, part), values, ref index, fields);
						result.DeliveryModels[^1].Documents[^1].Details.Add(detail);
						break;
					case "SD":
						var subDetail = new DCustom();
						ReadCsvFields(subDetail, values, ref index, CsvCustomFields(50));
						result.DeliveryModels[^1].Documents[^1].Details[^1].SubDetails.Add(subDetail);
						break;
				}
			}

			return Task.FromResult(result);
		}

		/// <summary>
		/// Seller and buyer share this list, and allowance and charge share CsvAllowanceFields, so
		/// both parts of each pair read the same number of columns.
		/// </summary>
		private static readonly string[] CsvPartyFields = ["Id", "Name", "TaxId", "Postcode", "BuildingName", "AddressLine1", "AddressLine2", "Line3", "Line4", "Line5",
			"StreetName", "CityName", "CitySubDivisionName", "CountryId", "CountrySubDivisionName", "BuildingNumber"];
		private static readonly string[] CsvAllowanceFields = ["ChargeIndicator", "ActualAmount", "ReasonCode", "Reason"];

		/// <summary>
		/// This order fixes the column order of an H line; adding or moving a field shifts every
		/// later column.
		/// </summary>
		private static readonly (string Part, string[] Fields)[] CsvHeaderLayout =
		[
			(nameof(Header.ExchangedDocument), ["Id", "Name", "TypeCode", "IssueDateTime", "Purpose", "PurposeCode", "CreationDateTime", "Subject", "Content"]),
			(nameof(Header.SellerTradeParty), CsvPartyFields),
			(nameof(Header.BuyerTradeParty), CsvPartyFields),
			(nameof(Header.AdditionalReferencedDocument), ["IssueAssignedId", "IssueDateTime", "ReferenceTypeCode"]),
			(nameof(Header.ApplicableTradeTax), ["CurrencyCode", "TypeCode", "CalculatedRate", "BasisAmount", "CalculatedAmount"]),
			(nameof(Header.SpecifiedTradeAllowance), CsvAllowanceFields),
			(nameof(Header.SpecifiedTradeCharge), CsvAllowanceFields),
			(nameof(Header.SpecifiedTradeSettlementHeaderMonetarySummation), ["OriginalInformationAmount", "LineTotalAmount", "DifferenceSalesInformationAmount",
				"AllowanceTotalAmount", "ChargeTotalAmount", "TaxBasisTotalAmount", "TaxTotalAmount", "GrandTotalAmount"]),
			(nameof(Header.Custom), CsvCustomFields(150)),
		];

		private static readonly (string Part, string[] Fields)[] CsvDetailLayout =
		[
			(nameof(Detail.IncludedSupplyChainTradeLineItem), ["LineId", "Id", "Name", "ChargeAmount", "BilledQuantity", "BilledQuantityUnit"]),
			(nameof(Detail.ApplicableTradeTax), ["TypeCode", "CalculatedRate", "BasisAmount", "CalculatedAmount"]),
			(nameof(Detail.SpecifiedTradeAllowance), CsvAllowanceFields),
			(nameof(Detail.SpecifiedTradeSettlementMonetarySummation), ["TaxTotalAmount", "NetLineTotalAmount", "NetIncludingTaxesLineTotalAmount"]),
			(nameof(Detail.Custom), CsvCustomFields(50)),
		];

		/// <summary>
		/// Numbers are padded to two digits: 5 gives Custom01 to Custom05, and 150 runs on to
		/// Custom150.
		/// </summary>
		private static string[] CsvCustomFields(int count) => Enumerable.Range(1, count).Select(it => $"Custom{it:00}").ToArray();

		/// <summary>
		/// Null or empty gives null rather than an empty list; "a,b" gives ["a","b"] with no
		/// trimming.
		/// </summary>
		private static List<string> SplitCsvList(string value) => string.IsNullOrEmpty(value) ? null : value.Split(',').ToList();

		/// <summary>
		/// Returns the named part of the owner, creating it when it is still null.
		/// </summary>
		private static object CsvPart(object owner, string part)
		{
			// The name must match a public property whose type has a parameterless constructor.
			// The value is always written back, so a new part is attached to the owner before
			// fields are read into it.
			var property = owner.GetType().GetProperty(part);
			var value = property.GetValue(owner) ?? Activator.CreateInstance(property.PropertyType);
			property.SetValue(owner, value);
			return value;
		}

		private static void ReadCsvFields(object target, string[] values, ref int index, params string[] fields)
		{
			foreach (var field in fields)
			{
				// Columns past the end of the line set null, and the index still advances, so
				// later parts keep fixed positions; each named property must accept a string.
				target.GetType().GetProperty(field).SetValue(target, index < values.Length ? values[index] : null);
				index++;
			}
		}

	}
}
