// Stand-in of the platform's own resource ids (Android.Resource) that the app names.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Drawable
        {
            public const int IcDialogInfo = 0x0108009b;
            public const int IcMenuSearch = 0x01080042;
            public const int IcMenuUpload = 0x0108004c;
            public const int StatNotifyError = 0x01080078;
            public const int StatSysWarning = 0x01080081;
        }
    }
}
