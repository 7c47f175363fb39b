/*
 * Names Startup as the OWIN startup class, whose Configuration maps SignalR hubs.
 */
using Microsoft.Owin;
using Owin;

[assembly: OwinStartup(typeof(EvriMex.Startup))]

namespace EvriMex { 
    public class Startup {
        public void Configuration(IAppBuilder app) {
            app.MapSignalR();

        }
    } // end class
} // end namespace
