/*
 * Declares part of the Player model class, covering profile, club and login fields.
 * DataAnnotations attributes here validate input ranges and lengths and set labels for display and
 * edit views. Most value-type fields are nullable, so unset values stay null rather than
 * defaulting to zero or false.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel; // for DisplayName
using System.ComponentModel.DataAnnotations; // for StringLength, Required
using System.ComponentModel.DataAnnotations.Schema;

namespace EvriMex.Models
{
    public partial class Player
    {
        [DisplayName("Player Id")]
        public int player_id { get; set; }

        [DisplayName("Address")]
        public string address { get; set; }

        [DisplayName("Position in match")]
        [StringLength(50)]
        public string match_position { get; set; }

        /// <summary>
        /// Range is inclusive, so 15 and 50 both pass while 14 or 51 fail with this message. A null
        /// age is not checked by Range.
        /// </summary>
        [Range(15, 50, ErrorMessage = "Age must be between 15 to 50 years.")]
        [DisplayName("Age")]
        public int? age { get; set; }

        [DisplayName("Is he Fit to play?")]
        public bool? is_fit { get; set; }

        [StringLength(50)]
        [DisplayName("Dominant Foot")]
        public string dominant_foot { get; set; }

        [DisplayName("Club joining date")]
        public DateTime? joining_date { get; set; }

        /// <summary>
        /// This has no display label, so views fall back to the property name.
        /// </summary>
        public DateTime? last_modified_date { get; set; }

        [DisplayName("Is he student?")]
        public bool? is_student { get; set; }

        [StringLength(50)]
        [DisplayName("City")]
        public string city { get; set; }

        [StringLength(50)]
        [DisplayName("Position in club")]
        public string club_position { get; set; }

        [DisplayName("Is he captain?")]
        public bool? is_captain { get; set; }

        [DisplayName("Left club on")] // date
        public DateTime? left_date { get; set; }

        /// <summary>
        /// Required rejects empty or whitespace-only usernames, and StringLength rejects any longer
        /// than 50 characters.
        /// </summary>
        [StringLength(50, ErrorMessage = "Username is not valid.")]
        [DisplayName("Username")]
        [Required]
        public string username { get; set; }

        /// <summary>
        /// StringLength accepts 6 to 50 characters, so a 5-character password fails. In its
        /// message, {0} is filled with the display name and {2} with the minimum length, giving
        /// "The Password must be at least 6 characters long." DataType.Password makes templates
        /// render a masked input.
        /// </summary>
        [Display(Name = "Password")]
        [Required]
        [StringLength(50, ErrorMessage = "The {0} must be at least {2} characters long.", MinimumLength = 6)]
        [DataType(DataType.Password)]
        public string password { get; set; }
        
        /// <summary>
        /// The bounds are inclusive, so 0 through Int32.MaxValue pass and any negative number
        /// fails. A null shirt number skips the check.
        /// </summary>
        [Range(0, Int32.MaxValue, ErrorMessage = "Shirt number must be positive.")]
        [DisplayName("Shirt Number")]
        public int? shirt_number { get; set; }

        [DisplayName("Cell Number")]
        public string cell_number { get; set; }

        public string profile_image { get; set; }

        public Nullable<System.DateTime> created_date { get; set; }

        public Nullable<System.DateTime> last_login_date { get; set; }

        public Nullable<System.DateTime> last_logout_date { get; set; }

        [DisplayName("Favorite Team")]
        public string favorite_team { get; set; }

        [DisplayName("Favorite Player")]
        public string favorite_player { get; set; }

        [DisplayName("About Me")]
        public string about_player { get; set; }

        /// <summary>
        /// Renders the birthday as year-month-day without a time part, and ApplyFormatInEditMode
        /// applies the same format inside edit fields.
        /// </summary>
        [DisplayName("Birthday")]
        [DisplayFormat(ApplyFormatInEditMode = true, DataFormatString = "{0:yyyy-MM-dd}")]
        public DateTime? birthday { get; set; }


    }
}
