/*
 * Holds one defender's rating for display: player id, name, rating, its description and match
 * position, set property by property or all at once through the five-argument constructor.
 */
namespace EvriMex.Controllers
{
    public class Match_Defender_Details
    {
        public Match_Defender_Details()
        {

        }
        
        public Match_Defender_Details(int pid, string name, int r, string rcd, string mp)
        {
            player_id = pid;
            this.name = name;
            rating = r;
            rate_description = rcd;
            match_position = mp;
        }

        public int player_id { get; set; }

        public string name { get; set; }

        public int rating { get; set; }

        public string rate_description { get; set; }

        public string match_position { get; set; }
    }
}
