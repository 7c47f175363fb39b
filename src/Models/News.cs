/*
 * News item entity with a title, body, posting and optional expiry dates, audit timestamps and
 * authorship, and an integer status; news_id is the key.
 */
namespace EvriMex.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;
    using System.ComponentModel;
    public partial class News
    {
        [Key]
        [ForeignKey("News")]
        [DisplayName("News Id")]
        public int news_id { get; set; }

        /// <summary>
        /// Required rejects null, empty or whitespace-only titles, and a 51-character title fails
        /// the 50-character limit.
        /// </summary>
        [Required]
        [DisplayName("Title")]
        [StringLength(50)]
        public string title { get; set; }

        [Required]
        [DisplayName("Create Datetime")]
        public System.DateTime create_datetime { get; set; }

        [Required]
        [DisplayName("Last Modified Datetime")]
        public System.DateTime last_modified_datetime { get; set; }

        [Required]
        [DisplayName("Posted Date")]
        public System.DateTime posted_datetime { get; set; }

        /// <summary>
        /// Only expiring_datetime is nullable among the dates; the other three DateTime fields
        /// always hold a value.
        /// </summary>
        [DisplayName("Expiring Date")]
        public Nullable<System.DateTime> expiring_datetime  { get; set; }

        [DisplayName("Content")]
        public string content { get; set; }

        [DisplayName("Created By")]
        public string created_by { get; set; }

        [DisplayName("Last Modified By")]
        public Nullable<int> last_modified_by { get; set; }

        [DisplayName("Status")]
        [Required]
        public int status { get; set; }
    }
}
