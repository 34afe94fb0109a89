using Newtonsoft.Json;

namespace Foundation.Sentry.Model
{
	/// <summary>
	/// Item header of one attached file in the envelope; the file bytes follow it.
	/// </summary>
	internal class AttachmentData
	{
		/// <summary>
		/// Type is fixed to "attachment" and has no setter.
		/// </summary>
		public AttachmentData()
		{
			Type = "attachment";
			FileName = string.Empty;
		}

		[JsonProperty("type")]
		public string Type { get; }

		[JsonProperty("filename")]
		public string FileName { get; init; }

		[JsonProperty("length")]
		public int Length { get; init; }
	}
}
