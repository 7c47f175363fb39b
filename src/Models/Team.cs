/*
 * Defines a Team record with contact and location details. Only name is required, and the
 * DisplayName attributes give views their labels.
 */
using System.Web;
using System.ComponentModel; // for DisplayName
using System.ComponentModel.DataAnnotations; // for StringLength, Required
using System.ComponentModel.DataAnnotations.Schema;

namespace EvriMex.Models
{
    public class Team
    {
        [DisplayName("Team Id")]
        public int team_id { get; set; }

        /// <summary>
        /// Required makes validation reject a null, empty or whitespace-only team name.
        /// </summary>
        [Required]
        [DisplayName("Name")]
        public string name { get; set; }

        [DisplayName("City")]
        public string city { get; set; }

        [DisplayName("Address")]
        public string address { get; set; }

        [DisplayName("Google Map Url")]
        public string google_map { get; set; }

        [DisplayName("Team has ground? ")]
        public bool? has_ground { get; set; }

        [DisplayName("Contact Person")]
        public string contact_person { get; set; }

        [DisplayName("Contact Number")]
        public string contact_number { get; set; }
    }
}
