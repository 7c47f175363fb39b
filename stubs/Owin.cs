// STAND-IN for OWIN (packages Owin, Microsoft.Owin, Microsoft.Owin.Host.SystemWeb) and for
// SignalR's MapSignalR (Microsoft.AspNet.SignalR.SystemWeb), which are not served here.
// Only what StartUp.cs calls: at launch the host part finds the [assembly: OwinStartup] class
// and calls its Configuration; MapSignalR maps /signalr, where a request gets a plain answer
// from this stand-in. No SignalR protocol, no hubs.
using System;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using System.Web.Routing;

[assembly: PreApplicationStartMethod(typeof(Microsoft.Owin.Host.SystemWeb.OwinHost), "Start")]

namespace Owin
{
    public interface IAppBuilder
    {
    }

    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            var handler = new Microsoft.Owin.Host.SystemWeb.StandInHandler();
            RouteTable.Routes.Add(new Route("signalr/{*path}", null, new RouteValueDictionary { { "path", handler } }, handler));
            return app;
        }
    }
}

namespace Microsoft.Owin
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; private set; }
    }
}

namespace Microsoft.Owin.Host.SystemWeb
{
    public static class OwinHost
    {
        private class AppBuilder : global::Owin.IAppBuilder
        {
        }

        /// <summary>
        /// Runs before Application_Start: calls Configuration on every OwinStartup class.
        /// </summary>
        public static void Start()
        {
            foreach (Assembly assembly in BuildManager.GetReferencedAssemblies())
            {
                foreach (OwinStartupAttribute startup in assembly.GetCustomAttributes(typeof(OwinStartupAttribute), false))
                {
                    startup.StartupType.GetMethod("Configuration")
                        .Invoke(Activator.CreateInstance(startup.StartupType), new object[] { new AppBuilder() });
                }
            }
        }
    }

    public class StandInHandler : IRouteHandler, IHttpHandler, IRouteConstraint
    {
        /// <summary>
        /// The path answers requests only: no link the site builds is sent here.
        /// </summary>
        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            return routeDirection == RouteDirection.IncomingRequest;
        }

        public bool IsReusable { get { return true; } }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return this;
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.Write("SignalR stand-in: /signalr is mapped; no hubs are served.");
        }
    }
}
