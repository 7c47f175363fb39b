/*
 * Serves the error pages; NotFound sets status 404 before rendering so clients see a not-found
 * response.
 */
using System.Web.Mvc;

namespace EvriMex.Controllers
{
    public class ErrorController : Controller
    {
        public ViewResult Index()
        {
            return View("Error");
        }

        public ViewResult NotFound()
        {
            Response.StatusCode = 404;
            return View("NotFound");
        }
    }
}
