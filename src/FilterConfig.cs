/*
 * Registers HandleErrorAttribute for every MVC action so unhandled exceptions can render the error
 * view.
 */
using System.Web.Mvc;

namespace EvriMex
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
