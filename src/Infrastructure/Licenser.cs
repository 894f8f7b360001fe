using System;
using System.Security.Cryptography;
using System.Text;

namespace SelriVan.Infrastructure
{
	/// <summary>
	/// Application licence. The licence data is a signature of this machine's activation code,
	/// checked against the publisher's public key; only the publisher's private key can make one.
	/// </summary>
	public static class Licenser
	{
		const string PublicKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAwsaZtoYm2CJIvuxvJ8N1+c/B2iKpJQymzNkUBYd8YJpqLYZAKH6cOupnEdnashqOZUklkGyJ0vHveWF2t32BlVatVNYjnxXzdT4QTNBNAb4h12Z+Pm2Z6Lc7g+tiyBz11N2Oh3RmKStKbsZ2emnykmfVfSYn8Mj8x7/8+tXEfng1g3fg25hYyNw0UiF7nvxryFYjKlAToqEsn5e+9BsZjOjyznesXDdEyRjbTSpZ+eHjwgXLoULhLcSZusKM1Ddp0ffkdWlhSw3z68KkpdFh+EnkT9T1KtbJ8tO4ggUFwMtKDbRUlYAo1hNn8GVeP3WJPumnvVGtYPYKAL8KkcBO/QIDAQAB";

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
			if (LicenseData == null || LicenseData.Length == 0)
				return false;
			using (RSA rsa = RSA.Create())
			{
				rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKey), out _);
				return rsa.VerifyData(Encoding.UTF8.GetBytes(GetActivationCode()), LicenseData, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			}
		}

		public static void SetNewLicense(byte[] licenseData)
		{
			LicenseData = licenseData;
		}
	}
}
