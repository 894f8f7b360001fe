using System;
using System.Security.Cryptography;
using System.Text;

namespace SelriVan.Infrastructure
{
	/// <summary>
	/// Stand-in for the publisher's licence check, which is not part of this source: it keeps the
	/// activation code and the licence data the program hands it, and always refuses the licence.
	/// </summary>
	public static class Licenser
	{
		public static byte[] LicenseData { get; set; }

		/// <summary>
		/// The code the user sends to get a licence: a hash of the machine and user names, in
		/// groups of four hexadecimal digits.
		/// </summary>
		public static string GetActivationCode()
		{
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName));
			string hex = Convert.ToHexString(hash, 0, 10);
			StringBuilder code = new StringBuilder();
			for (int i = 0; i < hex.Length; i += 4)
			{
				if (code.Length > 0)
					code.Append('-');
				code.Append(hex, i, 4);
			}
			return code.ToString();
		}

		public static bool IsLicensed()
		{
			return false;
		}

		public static void SetNewLicense(byte[] licenseData)
		{
			LicenseData = licenseData;
		}
	}
}
