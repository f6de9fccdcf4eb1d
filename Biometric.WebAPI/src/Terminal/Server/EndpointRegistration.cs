/*
 * Maps every device and mobile route group onto one route builder; KestrelServer calls it inside
 * its UseEndpoints step.
 */
using Biometric.WebAPI.Terminal.Server.Endpoints;
using Microsoft.AspNetCore.Routing;

namespace Biometric.WebAPI.Terminal.Server;
public static class EndpointRegistration 
{
    public static IEndpointRouteBuilder MapAllEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapHikvisonEndpoints();
        app.MapIronLogicEndpoints();
        app.MapMobileEndpoints();
        app.MapTerminalEndpoints();
        return app;
    }

}
