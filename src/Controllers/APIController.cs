/*
 * Serves a Web API controller whose Players route reads every player through the database context
 * and returns only their names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Data.Entity;
using EvriMex.Models;
using System.Net.Http.Headers;

namespace EvriMex.Controllers
{
    public class APIController : ApiController
    {
        private EverDBEntities db = new EverDBEntities();
        // GET api/<controller>

        [Route("Items")]
        public IEnumerable<string> Get()
        {
            return new string[] { "value1", "value2" };
        }


        [Route("Players")]
        public IEnumerable<string> GetPlayer()
        {
            // The whole Players table is loaded before copying, so the array is sized exactly by
            // the count. An empty table gives an empty array, and names keep the query's
            // enumeration order.
            List<Player> players = db.Players.ToList();
            string[] names = new string[players.Count];
            int i = 0;
            foreach (Player player in players)
            {
                names[i++] = player.name;
            }
            return names;
        }

        // GET api/<controller>/5
        public string Get(int id)
        {
            return "value";
        }

        // POST api/<controller>
        public void Post([FromBody]string value)
        {
        }

        // PUT api/<controller>/5
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE api/<controller>/5
        public void Delete(int id)
        {
        }
    }
}
