/*
 * Player entity holding identity, contact, club and permit details, a hashed password with a reset
 * flag, and a role, plus collections linking the player to matches, scorer and defender records,
 * funds and news.
 */
namespace EvriMex.Models
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using Microsoft.Owin;
    using System.ComponentModel.DataAnnotations;
    public partial class Player
    {
        /// <summary>
        /// Every navigation collection starts as an empty set so a new player can be linked before
        /// saving.
        /// </summary>
        public Player()
        {
            Matches = new HashSet<Match>();
            Match_Scorer = new HashSet<Match_Scorer>();
            Funds = new HashSet<Fund>();
            News = new HashSet<News>();
            Match_Defender = new HashSet<Match_Defender>();
        }
        [DisplayName("Player Id")]
        public int playerId { get; set; }

        public string name { get; set; }

        [DisplayName("Date Of Birth")]
        public Nullable<System.DateTime> dob { get; set; }

        /// <summary>
        /// ScaffoldColumn(false) keeps this column out of scaffolded views and editors.
        /// </summary>
        [ScaffoldColumn(false)]
        public string hashed_password { get; set; }

        /// <summary>
        /// The message fills {0} with the display name, {1} with 20 and {2} with 10, so a
        /// 9-character number reports that Phone Number must be between 10 - 20 characters long;
        /// null skips the check.
        /// </summary>
        [DisplayName("Phone Number")]
        [StringLength(20, ErrorMessage = "The {0} must be between {2} -  {1} characters long.", MinimumLength = 10)]
        public string phone { get; set; }

        [DisplayName("EvriMex Regiment Number")]
        public Nullable<int> regiment_number { get; set; }

        /// <summary>
        /// Only the length is limited; the address format is not checked here.
        /// </summary>
        [DisplayName("Email")]
        [StringLength(100)]
        public string email { get; set; }

        [DisplayName("Status")]
        [Required]
        public int status { get; set; }

        /// <summary>
        /// At most 2 characters, and optional.
        /// </summary>
        [DisplayName("Position")]
        [StringLength(2)]
        public string position { get; set; }

        [DisplayName("Role")]
        [Required]
        [StringLength(20)]
        public string role { get; set; }

        [DisplayName("Password Reset")]
        public bool password_reset { get; set; }

        [DisplayName("EvriMex Since")]
        public Nullable<int> evrimex_since { get; set; }

        [DisplayName("FA Permit ID")]
        public Nullable<int> fa_permitId { get; set; }

        public virtual ICollection<Match> Matches { get; set; }
        public virtual ICollection<Match_Scorer> Match_Scorer { get; set; }
        public virtual ICollection<Fund> Funds { get; set; }
        public virtual ICollection<News> News { get; set; }
        public virtual ICollection<Match_Defender> Match_Defender { get; set; }
    }
}
