/*
 * Declares part of the News model class. Its properties carry DataAnnotations attributes that
 * validate input and supply display labels. The Player property sits beside the nullable
 * about_player_id.
 */
using System;
using System.Web;
using System.ComponentModel; // for DisplayName
using System.ComponentModel.DataAnnotations; // for StringLength, Required
using System.ComponentModel.DataAnnotations.Schema;

namespace EvriMex.Models
{
    public partial class News
    {
        [DisplayName("Item Id")]
        public int itemid { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only headlines, and StringLength caps
        /// accepted text at 2000 characters.
        /// </summary>
        [Required]
        [StringLength(2000)]
        [DisplayName("Headline")]
        public string headline { get; set; }

        /// <summary>
        /// The type allows null, but Required makes a null arrival time fail validation, so a valid
        /// item always has one.
        /// </summary>
        [Required]
        [DisplayName("Arrival Datetime")] // Date
        public DateTime? arrival_datetime { get; set; }

        [DisplayName("About Player")]
        public int? about_player_id { get; set; }

        [DisplayName("Version")]
        public int? record_sequence_number { get; set; }

        [DisplayName("Image")]
        public string image_path { get; set; }

        [DisplayName("Posted By")]
        public string posted_by { get; set; }

        [DisplayName("Audio")]
        public string audio_path { get; set; }

        [DisplayName("Video")]
        public string video_path { get; set; }

        [DisplayName("Related Info Link")]
        public string related_info_link { get; set; }

        [DisplayName("News Text Details")]
        public string news_text { get; set; }

        /// <summary>
        /// Being virtual, the Player property can be overridden by a derived type.
        /// </summary>
        public virtual Player Player { get; set; }
    }
}
