/*
 * Key/value setting row stored in the ConfigurationFields table; Key is required, while Value may
 * be null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DorveBex.Common.Models
{
	[Table("ConfigurationFields")]
	public class ConfigurationField
	{
        [Key]
        public int Id { get; set; }

		[Required]
		public string Key { get; set; }

		public string Value { get; set; }
	}
}
