// Stand-in of the Java runtime types bound for .NET (Java.Lang, Java.Util, Java.IO, Java.Security) that the app uses.
using System;
using System.Globalization;
using System.IO;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public static implicit operator Object(int value) => new Integer(value);

        public virtual void Dispose() => Dispose(true);
        /// <summary>
        /// Frees nothing here, unlike the bound Java.Lang.Object, whose disposal releases its Java
        /// peer reference.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    public interface ICharSequence
    {
    }

    public class String : Object, ICharSequence
    {
        private readonly string iValue;
        public String(string aValue) { iValue = aValue; }
        public override string ToString() => iValue;
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action iAction;
        public Runnable(Action handler) { iAction = handler; }
        public void Run() => iAction();
    }

    public class Integer : Object
    {
        private readonly int iValue;
        public Integer(int value) { iValue = value; }
        public int IntValue() => iValue;
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        private readonly CultureInfo iCulture;
        public Locale(string language) { iCulture = new CultureInfo(language); }
        private Locale(CultureInfo aCulture) { iCulture = aCulture; }
        /// <summary>
        /// Comes from .NET's current UI culture here, not Java's default locale as on Android.
        /// </summary>
        public static Locale Default => new Locale(CultureInfo.CurrentUICulture);
        public string Language => iCulture.TwoLetterISOLanguageName;
        public string Country => iCulture.Name.Contains('-') ? iCulture.Name.Substring(iCulture.Name.IndexOf('-') + 1) : string.Empty;
        public string ToLanguageTag() => iCulture.Name;
        public override string ToString() => iCulture.Name.Replace('-', '_');
    }
}

namespace Java.IO
{
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(Stream aStream) { Stream = aStream; }
        internal Stream Stream { get; }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private readonly Stream iStream;
        public FileOutputStream(FileDescriptor fd) { iStream = fd.Stream; }
        public void Write(byte[] buffer) => iStream.Write(buffer, 0, buffer.Length);
        public void Flush() => iStream.Flush();
        public void Close() => iStream.Dispose();
        protected override void Dispose(bool disposing) => iStream.Dispose();
    }
}

namespace Java.Security
{
    public class MessageDigest : Java.Lang.Object
    {
        /// <summary>
        /// Always SHA-256 here; Java's MessageDigest takes its algorithm through getInstance.
        /// </summary>
        private readonly System.Security.Cryptography.IncrementalHash iHash = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);
        public void Update(byte[] input) => iHash.AppendData(input);
        public byte[] Digest() => iHash.GetHashAndReset();
    }
}
