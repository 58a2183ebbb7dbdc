using AutoMapper;
using ClosedXML.Excel;
using valdaRia.Core.Domain;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Delivery.Domain.Models;
using valdaRia.Domain;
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
using System.Collections.Concurrent;
using System.Web;
using TKSLibrary;
using ZonedDateTime;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace valdaRia.Core.Generator.Services
{
	public partial class ConvertorService : IConvertorService
	{
	}
}
