namespace valdaRia.Core.Domain.Models;

public class D365AuthResponseModel
{
    public string AccessToken { get; set; }
}
