using System.Runtime.Serialization;

namespace Backend.UserApi.Responses;

/// <summary>
/// Response which is returned from the feedback endpoint.
/// </summary>
[DataContract]
public class FeedbackResponse : BaseBackendResponse
{
}
