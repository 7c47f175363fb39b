namespace EvriMex.Controllers
{
    using System;

    /// <summary>
    /// Flat holder of one match with both team names, for the home page and the match pages.
    /// </summary>
    public class Match_Details
    {
        /// <summary>
        /// Arguments map in order to team_one, team_two, team_one_score, team_two_score, venue,
        /// duration, match_type, match_date, match_id, match_description, rating and players.
        /// </summary>
        public Match_Details(string t1, string t2, int? t1s, int? t2s, string v, int? d, string mt,
            DateTime? md, int mid, string mdesc, double? r, int pl)
        {
            team_one = t1;
            team_two = t2;
            team_one_score = t1s;
            team_two_score = t2s;
            venue = v;
            duration = d;
            match_type = mt;
            match_date = md;
            match_id = mid;
            match_description = mdesc;
            rating = r;
            players = pl;
        }

        public string team_one { get; set; }

        public string team_two { get; set; }

        public int? team_one_score { get; set; }

        public int? team_two_score { get; set; }

        public string venue { get; set; }

        public int? duration { get; set; }

        public string match_type { get; set; }

        public DateTime? match_date { get; set; }

        public int match_id { get; set; }

        public string match_description { get; set; }

        public double? rating { get; set; }

        public int players { get; set; }
    }
}
