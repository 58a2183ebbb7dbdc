/*
 * Wraps a company address list, which stays null until assigned.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace valdaRia.Core.Generator.ViewModels;

public class SendDataSellerResponse
{
    public List<CompanyAddress> CompanyAddresses { get; set; }
}
