/*
 * Alarm record stored in the GalrarelAlarms table. It links a numeric server id to a string alarm
 * identifier, with a name and an active flag. The constructor sets non-null defaults, so a new
 * record is inactive with empty strings.
 */
using DorveBex.Common.Properties;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DorveBex.Common.Models
{
	[Table("GalrarelAlarms")]
	public class GalrarelAlarm
	{
        [Key]
        public int Id { get; set; }

		public int ServerId { get; set; }

		public string GalrarelId { get; set; }
		public string Name { get; set; }
		public bool Active { get; set; }

		public GalrarelAlarm()
		{
            Id = 0;
			ServerId = 0;
			GalrarelId = string.Empty;
			Name = string.Empty;
			Active = false;
		}

		public enum AlarmState
		{
			ACTIVE,
			ACKNOWLEDGED,
			PURGED
		}
	}
}
