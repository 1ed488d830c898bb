/*
 * Event record stored in the GalrarelEvents table. It holds an event name, type, activity and
 * timestamp, plus identifiers for the server and event it came from. The Display attributes take
 * their labels from resource keys in UIMessagesAndLabels. The constructor sets every string to
 * empty, so readers of a fresh instance never meet null text.
 */
using DorveBex.Common.Properties;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DorveBex.Common.Models
{
	[Table("GalrarelEvents")]
	public class GalrarelEvent
	{
		public int Id { get; set; }
		
		[Display(Name = "LBL_NAME", ResourceType = typeof(UIMessagesAndLabels))]
		public string AnalyticEventName { get; set; }
		
		[Display(Name = "LBL_TYPE", ResourceType = typeof(UIMessagesAndLabels))]
		public string Type { get; set; }
		
		[Display(Name = "LBL_ACTIVITY", ResourceType = typeof(UIMessagesAndLabels))]
		public string Activity { get; set; }
		
		[Display(Name = "LBL_DATE", ResourceType = typeof(UIMessagesAndLabels))]
		public DateTime Timestamp { get; set; }
		
		public string OriginatingServerId { get; set; }
		
		[Display(Name = "LBL_SERVER", ResourceType = typeof(UIMessagesAndLabels))]
		public string OriginatingServerName { get; set; }
		
		public string OriginatingEventId { get; set; }

		public GalrarelEvent()
		{
			AnalyticEventName = string.Empty;
			Type = string.Empty;
			Activity = string.Empty;
			// DateTime cannot be null, so MinValue is the value until a real timestamp is
			// assigned.
			Timestamp = DateTime.MinValue;
			OriginatingServerId = string.Empty;
			OriginatingServerName = string.Empty;
			OriginatingEventId = string.Empty;
		}
	}
}
