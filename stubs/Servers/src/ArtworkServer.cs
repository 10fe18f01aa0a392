// Stand-in of the artwork the simulated house and the stand-ins' catalogues hand out: the house's (stubs/Devices/house.json:
// http://127.0.0.1/art/NAME.png, on the default port, as a device serves its own), where GET /art/NAME.png answers the blank
// image data/art/NAME.png, and the services' image hosts, where any GET answers the blank image data/art/blank.png.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Servers
{
    public class ArtworkServer : StandInServer
    {
        public ArtworkServer() : base("127.0.0.1", "static.qobuz.example", "resources.tidal.example", "cdn.deezer.example", "cdn.airable.example",
            "cdn.tunein.example", "arts.calmradio.com", "images.vendor.example", "artwork.example") { }

        // The house's address on the default port only: the other stand-ins are on 127.0.0.1 too, each on a port of its own.
        public override bool Serves(Uri uri) => base.Serves(uri) && (uri.Host != "127.0.0.1" || uri.IsDefaultPort);

        protected override Task Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            var file = DataFile(Path.Combine("art", path.StartsWith("/art/") ? Path.GetFileName(path) : "blank.png"));
            if (request.HttpMethod != "GET" || !File.Exists(file))
            {
                Reply(response, 404, null);
                return Task.CompletedTask;
            }
            var image = File.ReadAllBytes(file);
            response.ContentType = "image/png";
            response.ContentLength64 = image.Length;
            response.OutputStream.Write(image, 0, image.Length);
            return Task.CompletedTask;
        }
    }
}
