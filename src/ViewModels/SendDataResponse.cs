/*
 * Response for a send operation. It starts with Validate false and the other members it sets to
 * null. A null IsSuccess, ValidateEmail or ValidateSms therefore means the value was never set,
 * not false.
 */
using System;

namespace valdaRia.Core.Generator.ViewModels;

public class SendDataResponse
{
    public SendDataResponse()
    {
        Validate = false;
        ValidateEmail = null;
        ValidateSms = null;
        ErrorMessage = null;
        WarningMessage = null;
        BatchId = null;
        Pdf = null;
        IsSuccess = null;
        TemplateToken = null;
    }

    public bool Validate { get; set; }
    public bool? ValidateEmail { get; set; }
    public bool? ValidateSms { get; set; }
    public string ErrorMessage { get; set; }
    public string WarningMessage { get; set; }
    public string BatchId { get; set; }
    public byte[] Pdf { get; set; }
    public bool? IsSuccess { get; set; }
    /// <summary>
    /// PrintQty is not set in the constructor and stays null as a nullable int until assigned.
    /// </summary>
    public Nullable<int> PrintQty { get; set; }
    public string TemplateToken { get; set; }
}
