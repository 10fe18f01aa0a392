/*
 * Cookie descriptions whose name, domain and path are set only by the constructor. The Secure and
 * HttpOnly flags are fixed by which concrete class is chosen, not by a constructor argument. The
 * base class reports both flags as false and each subclass overrides one of them to true.
 * CookieSecureAndHttpOnly inherits Secure from CookieSecure and overrides HttpOnly.
 */
namespace CyreTro.Os.App
{
	public class Cookie : ICookie
	{
		private string iName;
		private string iDomain;
		private string iPath;

		public Cookie(string aName, string aDomain, string aPath)
		{
			iName = aName;
			iDomain = aDomain;
			iPath = aPath;
		}

		public string Name
		{
			get
			{
				return iName;
			}
		}

		public string Domain
		{
			get
			{
				return iDomain;
			}
		}

		public string Path
		{
			get
			{
				return iPath;
			}
		}

		public virtual bool Secure
		{
			get
			{
				return false;
			}
		}

		public virtual bool HttpOnly
		{
			get
			{
				return false;
			}
		}
	}

	public class CookieSecure : Cookie
	{
		public CookieSecure(string aName, string aDomain, string aPath)
			: base(aName, aDomain, aPath)
		{

		}

		public override bool Secure
		{
			get
			{
				return true;
			}
		}
	}

	public class CookieHttpOnly : Cookie
	{
		public CookieHttpOnly(string aName, string aDomain, string aPath)
			: base(aName, aDomain, aPath)
		{

		}

		public override bool HttpOnly
		{
			get
			{
				return true;
			}
		}
	}

	public class CookieSecureAndHttpOnly : CookieSecure
	{
		public CookieSecureAndHttpOnly(string aName, string aDomain, string aPath)
			: base(aName, aDomain, aPath)
		{

		}

		public override bool HttpOnly
		{
			get
			{
				return true;
			}
		}
	}
}
