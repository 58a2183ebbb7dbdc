using AutoMapper;
using ClosedXML.Excel;
using valdaRia.Core.Domain;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.FlowAccount;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.ViewModels.Commons;
using valdaRia.Core.Domain.ViewModels.FlowAccount;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Storage.Interfaces;
using valdaRia.Delivery.Domain.Models;
using valdaRia.Domain.Core.Common.Localization;
using valdaRia.Domain.Core.Constants;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Extensions;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Models;
using valdaRia.Infrastructure.Core.Context;
using valdaRia.Infrastructure.Core.Models;
using valdaRia.Storage.Models;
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
				// Unwraps a RawData envelope; a non-object value turns data into null.
				data = rawData as JObject;
			}

			if (!data.ContainsKey(keyDocument))
				keyDocument = "documents";

			if (data[keyDocument] is JArray documents && documents.Any()) // check document is old format.
			{
				if (!(documents[0] as JObject).ContainsKey(keyHeader))
					keyHeader = "header";

				// A non-array Header marks the single-header layout; that result is kept and the
				// later DataImportModel conversion is skipped.
				if (documents[0][keyHeader] is not JArray)
				{
					result = data.ToObject<DataImportModelOneHeader>();
				}
			}

			if (!data.ContainsKey(keyDelivery))
				keyDelivery = "deliveryModels";

			if (!data.ContainsKey(keyDeliveryTypo))
				keyDeliveryTypo = "daliveryModels";

			// The misspelled key is moved to the proper one only when the proper one is absent, so
			// the proper key wins when both exist.
			if (data[keyDelivery] is null && data[keyDeliveryTypo] is not null)
			{
				data[keyDelivery] = data[keyDeliveryTypo];
				data.Remove(keyDeliveryTypo);
			}

			if (data[keyDelivery] is JArray deliveryModels)
			{
				var deliveryModelList = new JArray();
				var removeDeliveryModelDocument = false;

				// Splits each delivery holding several documents into one clone per document; e.g.
				// a delivery with 3 documents becomes 3 deliveries of 1 document each, the rest
				// left as they are.
				foreach (JObject deliveryModel in deliveryModels)
				{
					var documentList = (deliveryModel["Documents"] as JArray) ?? (deliveryModel["documents"] as JArray);

					if (documentList is not null && documentList.Count > 1)
					{
						removeDeliveryModelDocument = true;
						foreach (var doc in documentList)
						{
							var newRow = (JObject)deliveryModel.DeepClone();
							// The clone is rebuilt under "Documents" only; a "documents" key
							// copied from the original stays on the clone.
							newRow["Documents"] = new JArray(doc);
							deliveryModelList.Add(newRow);
						}

						continue;
					}

					deliveryModelList.Add(deliveryModel);
				}

				// The array is replaced only when a split happened, so data without multi-document
				// deliveries keeps its original JArray.
				if (removeDeliveryModelDocument)
					data[keyDelivery] = deliveryModelList;
			}

			if (result == null)
				result = data.ToObject<DataImportModel>();

			// Empties the JObject after conversion, so the caller's object is cleared too.
			data.RemoveAll();
			return result;
		}

		public async Task<byte[]> ConvertToCsvAsync(DataImportModel rawData)
		{
			var sb = new StringBuilder();
			for (var i = 0; i < rawData.DeliveryModels.Count; i++)
			{
				var newDataImport = new DataImportModel
				{
					DeliveryModels = new List<DeliveryModel>()
				};
				newDataImport.DeliveryModels.Add(rawData.DeliveryModels[i].Clone());
				// The template token always comes from the first delivery, so every delivery is
				// written with that one template.
				var token = rawData.DeliveryModels[0].DeliveryInfo.TemplateToken;

				var template = await templateTokenRepository.GetByToken(token);

				try
				{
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
					// A failing delivery is reported and skipped, and the CSV goes on with the
					// rest.
					ex.ToExceptionless().AddObject("ConvertCsv").AddObject(rawData, "dataImport").Submit();
				}
			}

			return Encoding.UTF8.GetBytes(sb.ToStringCrLf());
		}

	}
}
