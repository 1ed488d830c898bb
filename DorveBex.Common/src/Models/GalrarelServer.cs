/*
 * Connection settings for one server, stored in the GalrarelServers table: host (IP address or
 * domain), port and credentials. Field labels come from resource keys in UIMessagesAndLabels.
 */
using DorveBex.Common.Properties;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DorveBex.Common.Models
{
    [Table("GalrarelServers")]
    public class GalrarelServer
    {
        [Key]
        public int Id { get; set; }

        [Display(Name = "LBL_IP_OR_DOMAIN", ResourceType = typeof(UIMessagesAndLabels))]
        public string IP { get; set; }
        
        [Display(Name = "LBL_PORT", ResourceType = typeof(UIMessagesAndLabels))]
        public int Port { get; set; }
        
        [Display(Name = "LBL_USER", ResourceType = typeof(UIMessagesAndLabels))]
        public string User { get; set; }
        
        [Display(Name = "LBL_PASSWORD", ResourceType = typeof(UIMessagesAndLabels))]
        public string Password { get; set; }

        /// <summary>
        /// User and Password are not set here, so they stay null until assigned, unlike IP, which
        /// starts empty.
        /// </summary>
        public GalrarelServer()
        {
            Id = 0;
            IP = string.Empty;
            Port = 0;
        }
    }
}
