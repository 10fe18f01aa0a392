// Stand-in of the artwork the simulated house hands out (stubs/Devices/house.json: http://127.0.0.1/art/NAME.png, on
// the default port, as a device serves its own): GET /art/NAME.png answers the blank image data/art/NAME.png.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Servers
{
    public class ArtworkServer : StandInServer
    {
        public ArtworkServer() : base("127.0.0.1") { }

        // The house's address only: the other stand-ins are on 127.0.0.1 too, each on a port of its own.
        public override bool Serves(Uri uri) => base.Serves(uri) && uri.IsDefaultPort;

        protected override Task Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            var file = DataFile(Path.Combine("art", Path.GetFileName(path)));
            if (request.HttpMethod != "GET" || !path.StartsWith("/art/") || !File.Exists(file))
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
