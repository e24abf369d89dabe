// A stand-in for the game portal's web API (IPrimalCms) and download server (IPrimalDownloads): it serves their
// routes on 127.0.0.1 from the files in data/, builds the .7z archives it serves with 7-Zip at start, and listens
// on the game port of the online server (the one whose proxies are at 127.0.0.1) so the status check finds it.
// Settings (command line or environment): Port (HTTP, default 5080), GamePort (default 0: a free port),
// GameClientDir (default: stubs/GameClient, the stand-in game client).
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder( args );
builder.WebHost.UseUrls( $"http://127.0.0.1:{builder.Configuration[ "Port" ] ?? "5080"}" );
var app = builder.Build();

var stubs = typeof( Program ).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First( a => a.Key == "StubsDir" ).Value!;
var data = Path.Combine( stubs, "PortalServer", "data" );

var game = new TcpListener( IPAddress.Loopback, int.Parse( builder.Configuration[ "GamePort" ] ?? "0" ) );
game.Start();
var gamePort = ( (IPEndPoint)game.LocalEndpoint ).Port;
_ = Task.Run( async () => { while ( true ) ( await game.AcceptTcpClientAsync() ).Dispose(); } );
Console.WriteLine( $"Game port: {gamePort}" );
var work = Directory.CreateTempSubdirectory( "portalserver-" ).FullName;
var sevenZip = new[] { "7z", "7zz", "7za" }.FirstOrDefault( n => ( Environment.GetEnvironmentVariable( "PATH" ) ?? "" )
                   .Split( ':' ).Any( d => File.Exists( Path.Combine( d, n ) ) ) );

app.MapGet( "/items/servers", ( HttpRequest r ) =>
{
  var json = Read( "servers.json", r );
  foreach ( var server in json[ "data" ]![ "server_collection" ]!.AsArray() )
    if ( server![ "proxies" ]?.AsArray().Any( p => (string?)p![ "address" ] == "127.0.0.1" ) == true )
      server[ "port" ] = gamePort;
  return Results.Text( json.ToJsonString(), "application/json" );
} );
app.MapGet( "/items/news", ( HttpRequest r, string? sort, int? limit ) =>
{
  var items = Read( "news.json", r )[ "data" ]!.AsArray().Select( n => n!.DeepClone() );
  foreach ( var (key, field) in new[] { ( "filter[status]", "status" ), ( "filter[type]", "type" ) } )
    if ( r.Query[ key ].ToString() is { Length: > 0 } value )
      items = items.Where( n => (string?)n[ field ] == value );
  if ( !string.IsNullOrEmpty( sort ) )
    items = sort.StartsWith( '-' )
        ? items.OrderByDescending( n => n[ sort[ 1.. ] ]?.ToString(), StringComparer.Ordinal )
        : items.OrderBy( n => n[ sort ]?.ToString(), StringComparer.Ordinal );
  if ( limit >= 0 )
    items = items.Take( limit.Value );
  return Results.Text( new JsonObject { [ "data" ] = new JsonArray( items.ToArray() ) }.ToJsonString(), "application/json" );
} );
app.MapGet( "/items/server_events", () => Results.File( Path.Combine( data, "server_events.json" ), "application/json" ) );
app.MapGet( "/items/categories", () => Results.File( Path.Combine( data, "categories.json" ), "application/json" ) );
app.MapGet( "/assets/{name}.png", ( string name ) => Results.File( Convert.FromBase64String(
    "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGNwcHAAAAGEAMGDX2mUAAAAAElFTkSuQmCC" ), "image/png" ) );

app.MapGet( "/softinfo.txt", () => Results.File( Path.Combine( data, "softinfo.txt" ), "text/plain" ) );
app.MapGet( "/{gametype}/client/{clientFileName}", ( string gametype, string clientFileName ) => Archive( "client", clientFileName ) );
app.MapGet( "/{gametype}/patches/{patchId}", ( string gametype, string patchId ) => Archive( "patches", patchId ) );
app.MapGet( "/patches/", () => Index( "patches" ) );
app.MapGet( "/launcher/", () => Index( "launcher" ) );
app.MapGet( "/launcher/{launcherFileName}", ( string launcherFileName ) => Archive( "launcher", launcherFileName ) );

// The client archive from the stand-in game client, a patch NNNN.7z from each folder data/patches/NNNN, the
// launcher archive TalroRio_<version>.7z from data/launcher, named by its version.txt.
try
{
  Pack( builder.Configuration[ "GameClientDir" ] ?? Path.Combine( stubs, "GameClient" ), "client/GameClient.7z" );
  foreach ( var patch in Directory.GetDirectories( Path.Combine( data, "patches" ) ) )
    Pack( patch, $"patches/{Path.GetFileName( patch )}.7z" );
  Pack( Path.Combine( data, "launcher" ), $"launcher/TalroRio_{File.ReadAllText( Path.Combine( data, "launcher", "version.txt" ) ).Trim()}.7z" );
  app.Run();
}
finally
{
  game.Stop();
  Directory.Delete( work, true );
}

JsonNode Read( string file, HttpRequest r )
  => JsonNode.Parse( File.ReadAllText( Path.Combine( data, file ) ).Replace( "{base}", $"{r.Scheme}://{r.Host}" ) )!;

// Range "bytes=N-" gives 206 with Content-Range, or 416 when N is at or past the end.
IResult Archive( string folder, string name )
  => File.Exists( Path.Combine( work, folder, name ) )
      ? Results.File( Path.Combine( work, folder, name ), "application/x-7z-compressed", enableRangeProcessing: true )
      : Results.NotFound();

// An Apache-style index: <a href="name">name</a>  dd-MMM-yyyy HH:mm  size
IResult Index( string folder )
  => Results.Content( $"<html><head><title>Index of /{folder}/</title></head><body><h1>Index of /{folder}/</h1><pre><a href=\"../\">../</a>\n"
      + string.Concat( new DirectoryInfo( Path.Combine( work, folder ) ).GetFiles( "*.7z" ).OrderBy( f => f.Name ).Select( f =>
          $"<a href=\"{f.Name}\">{f.Name}</a>{new string( ' ', Math.Max( 1, 40 - f.Name.Length ) )}"
          + $"{f.LastWriteTimeUtc.ToString( "dd-MMM-yyyy HH:mm", CultureInfo.InvariantCulture )}  {f.Length,10}\n" ) )
      + "</pre><hr></body></html>", "text/html" );

void Pack( string folder, string archive )
{
  Directory.CreateDirectory( Path.GetDirectoryName( Path.Combine( work, archive ) )! );
  using var zip = Process.Start( new ProcessStartInfo( sevenZip ?? throw new InvalidOperationException( "No 7-Zip command (7z, 7zz, 7za): apt-get install 7zip" ), [ "a", "-bd", "-bso0", Path.Combine( work, archive ), "." ] ) { WorkingDirectory = folder } )!;
  zip.WaitForExit();
  if ( zip.ExitCode != 0 )
    throw new InvalidOperationException( $"7-Zip could not pack {folder}" );
}
