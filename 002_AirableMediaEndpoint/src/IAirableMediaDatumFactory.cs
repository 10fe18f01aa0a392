using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

using Airable.V1.Objects;
