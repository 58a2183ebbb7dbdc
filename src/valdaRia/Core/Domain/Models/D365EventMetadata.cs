/*
 * One entry of D365EventConsumeModel.Value: a subscription id, client state, change type and
 * resource, all strings.
 */
namespace valdaRia.Core.Domain.Models;

public class D365EventMetadata
{
    public string SubscriptionId { get; set; }
    public string ClientState { get; set; }
    public string ChangeType { get; set; }
    public string Resource { get; set; }
}
