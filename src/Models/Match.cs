/*
 * Defines Match and its two per-player records: Match_Scorer for goals with an optional assisting
 * player, and Match_Defender for a defensive rating. Each record links a player to a match by
 * player_id and match_id and carries navigation properties to both, while Match holds collections
 * of them. Data-annotation attributes bound scores, duration and ratings; they are checked at
 * validation time, not on assignment.
 */
namespace EvriMex.Models
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Spatial;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    public class Match
    {
        /// <summary>
        /// All three collections start empty so a new match can take players and records before it
        /// is saved.
        /// </summary>
        public Match()
        {
            Players = new HashSet<Player>();
            Match_Scorer = new HashSet<Match_Scorer>();
            Match_Defender = new HashSet<Match_Defender>();
        }

        [DisplayName("EvriMex")]
        public int team_one { get; set; }

        [DisplayName("Opponent Team")]
        public int? team_two { get; set; }

        /// <summary>
        /// Range passes null, so a score may be left empty, while a value of -1 fails.
        /// </summary>
        [DisplayName("EvriMex Score")]
        [Range(0, int.MaxValue, ErrorMessage = "Score must be positive.")]
        public int? team_one_score { get; set; }

        [DisplayName("Opponent Team Score")]
        [Range(0, int.MaxValue, ErrorMessage = "Score must be positive.")]
        public int? team_two_score { get; set; }

        [StringLength(50)]
        [DisplayName("Venue")]
        public string venue { get; set; }

        /// <summary>
        /// Bounds are inclusive: 10 and 120 pass, 9 or 121 fail, and null skips the check.
        /// </summary>
        [Range(10, 120, ErrorMessage = "Match duration must be between 10 to 120 minues.")]
        [DisplayName("Match Duration(mins)")]
        public int? duration { get; set; }

        [DisplayName("Match Type")]
        [StringLength(50)]
        public string match_type { get; set; }

        /// <summary>
        /// Required on a nullable DateTime makes a missing date fail validation even though the
        /// type allows null.
        /// </summary>
        [DisplayName("Match Date")]
        [Required]
        public DateTime? match_date { get; set; }

        [DisplayName("Match Id")]
        public int match_id { get; set; }

        [DisplayName("Match Description")]
        public string match_description { get; set; }

        public virtual ICollection<Player> Players { get; set; }
        public virtual ICollection<Match_Scorer> Match_Scorer { get; set; }
        public virtual ICollection<Match_Defender> Match_Defender { get; set; }
    }

    public class Match_Scorer
    {
        public Match_Scorer() { }
        public Match_Scorer(int pid, int mid, int sc, string scd, int? api)
        {
            player_id = pid;
            match_id = mid;
            score = sc;
            score_description = scd;
            assist_player_id = api;
        }

        public int Id { get; set; }
        public int player_id { get; set; }
        public int match_id { get; set; }
        public int score { get; set; }
        public string score_description { get; set; }
        public Nullable<int> assist_player_id { get; set; }

        public virtual Match Match { get; set; }
        public virtual Player Player { get; set; }
    }

    public class Match_Defender
    {
        public Match_Defender() { }
        public Match_Defender(int pid, int mid, int r, string rcd)
        {
            player_id = pid;
            match_id = mid;
            rating = r;
            rate_description = rcd;
        }
        public int Id { get; set; }
        public int player_id { get; set; }
        public int match_id { get; set; }
        /// <summary>
        /// The constructor does not enforce this range; a rating of 11 set there is only rejected
        /// when the object is validated.
        /// </summary>
        [Range(0, 10, ErrorMessage = "The rating must be between 0 to 10.")]
        public int rating { get; set; }
        public string rate_description { get; set; }

        public virtual Match Match { get; set; }
        public virtual Player Player { get; set; }
    }
}
