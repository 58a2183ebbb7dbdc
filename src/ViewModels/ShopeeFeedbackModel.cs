/*
 * Feedback for one imported document: number, type, validation flag and error message.
 */
namespace valdaRia.Core.Generator.ViewModels;

public class ShopeeFeedbackModel
{
    public string DocumentNo { get; set; }
    public string DocumentType { get; set; }
    public bool Validate { get; set; }
    public string ErrorMessage { get; set; }
}
