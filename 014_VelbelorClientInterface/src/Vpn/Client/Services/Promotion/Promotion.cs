// Written for the callers in 014 (no file held it).
namespace Vpn.Client.Services.Promotion
{
    public class Promotion
    {
        public string Id { get; init; }

        public string TemplateId { get; init; }

        public string BannerContent { get; init; }

        public string Content { get; init; }
    }
}
