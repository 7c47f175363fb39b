/*
 * Fund entity holding an amount tied to a month and year, with audit fields for who created and
 * last changed it and when, and a collection of linked players.
 */
namespace EvriMex.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    public class Fund
    {
        /// <summary>
        /// Players starts as an empty set so callers can add players to a new fund without a null
        /// check.
        /// </summary>
        public Fund()
        {
            Players = new HashSet<Player>();
        }
        [DisplayName("Fund Id")]
        public int fund_id { get; set; }

        /// <summary>
        /// Range rejects zero and negative amounts, so 0 or -5 fails validation while 1 passes.
        /// </summary>
        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "Amount must be greater than 0.")]
        [DisplayName("Amount")]
        public int amount { get; set; }

        [DisplayName("Month")]
        public int month { get; set; }

        [DisplayName("Year")]
        public int year { get; set; }

        [DisplayName("Created Datetime")]
        public System.DateTime created_datetime { get; set; }

        [DisplayName("Last Modified Datetime")]
        public System.DateTime last_modified_datetime { get; set; }

        [DisplayName("Created By")]
        public string created_by { get; set; }

        [DisplayName("Last Modified By")]
        public string last_modified_by { get; set; }

        [DisplayName("Description")]
        public string description { get; set; }

        [DisplayName("Status")]
        public int status { get; set;}

        public virtual ICollection<Player> Players { get; set; }
    }
}
