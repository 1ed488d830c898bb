/*
 * Row in the ItemTypes table that pairs a string Code with a MapGuid; a new instance has an empty
 * code and Guid.Empty.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DorveBex.Common.Models
{
    [Table("ItemTypes")]
    public class ItemType
    {
        [Key]
        public int Id { get; set; }

        public string Code { get; set; }
        public Guid MapGuid { get; set; }

        public ItemType()
        {
            Id = 0;
            Code = string.Empty;
            MapGuid = Guid.Empty;
        }
    }
}
