// Stand-in for the product's navigation service, which is a server that isn't here. It serves
// INavigationMapService over code-first gRPC (HTTP/2 without TLS, on the address given with
// --urls) with the modules listed in the JSON file named first on its command line:
//   dotnet NavigationService.dll modules.json --urls http://127.0.0.1:4020

using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using ProtoBuf.Grpc.Server;
using TELTATRA.BusinessCore.Interfaces.Services;
using TELTATRA.BusinessCore.MessageData;

var builder = WebApplication.CreateBuilder(args[1..]);
builder.WebHost.ConfigureKestrel(kestrel =>
    kestrel.ConfigureEndpointDefaults(listen => listen.Protocols = HttpProtocols.Http2));
builder.Services.AddCodeFirstGrpc();
builder.Services.AddSingleton(new NavigationMapService(Path.GetFullPath(args[0])));

var app = builder.Build();
app.MapGrpcService<NavigationMapService>();
app.Run();

/// <summary>
/// Reads the modules file at each call, so it may be changed while the service runs.
/// </summary>
internal class NavigationMapService(string modulesFile) : INavigationMapService
{
    public Task<GenericResult<List<ModuleInformation>>> GetAllModulesInformation()
    {
        var modules = JsonSerializer.Deserialize<List<ModuleInformation>>(File.ReadAllText(modulesFile),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        return Task.FromResult(new GenericResult<List<ModuleInformation>> { Succeeded = true, Result = modules });
    }
}
