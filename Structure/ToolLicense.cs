/*
 * Parses and checks license keys of six parts joined by one separator: a manufacturer name, four
 * hexadecimal feature words and a hex checksum. GetLicense does the splitting. IsValidLicense and
 * HasLicenseFeature hash the manufacturer plus the four words (as uppercase hex) with SHA-1 and
 * verify the checksum as an RSA PKCS#1 signature against a public key deserialized from a
 * resource. HasLicenseFeature then tests the requested flag in the matching word,
 * GetLicenseLanguages collects flags from the fourth word, and GetLicensee returns the
 * manufacturer only for a valid key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Structure
{
	public static class ToolLicense
	{
		/// <summary>
		/// Separators are tried in this order, and a new array is returned on each call.
		/// </summary>
		public static IEnumerable<string> ValidSeparators
		{
			get { return new string[] { "-", "#", "~", " " }; }
		}

		/// <summary>
		/// Returns "INVALID" when the key cannot be split or its signature check fails; the key is
		/// parsed once here and again inside IsValidLicense.
		/// </summary>
		public static string GetLicensee(string licenseKey)
		{
			var license = GetLicense(licenseKey);

			if (license != null && IsValidLicense(licenseKey))
			{
				return license.Manufacturer;
			}
			else
			{
				return "INVALID";
			}
		}

		public static string GetLicenseeDisplayName(string licenseKey)
		{
			throw new Exception("Not implemented");
		}

		/// <summary>
		/// For each separator, finds five separator positions and requires that no sixth exists.
		/// The first separator that yields six parts whose middle four parse as hex UInt64 wins.
		/// Example: "A-1-2-3-4-FF" gives Manufacturer "A", features 1 to 4 and CheckSum "FF". Any
		/// exception, such as a non-hex part, moves on to the next separator, and null is returned
		/// if none succeeds.
		/// </summary>
		private static License GetLicense(string licenseKey)
		{
			License license = new License();
			string key = licenseKey;
			bool splitSucceeded = false;

			foreach (string separator in ValidSeparators)
			{
				try
				{
					int i = key.IndexOf(separator, 0);
					int j = key.IndexOf(separator, i + 1);
					int l = key.IndexOf(separator, j + 1);
					int m = key.IndexOf(separator, l + 1);
					int n = key.IndexOf(separator, m + 1);
					int k = key.Length;

					//Only carry on if there are exactly 5 substrings
					if (j < 0 || l < 0 || m < 0 || n < 0 || key.IndexOf(separator, n + 1) > 0)
						continue;

					license.Manufacturer = key.Substring(0, i);
					string sFeatures1 = key.Substring(i + 1, j - i - 1);
					string sFeatures2 = key.Substring(j + 1, l - j - 1);
					string sFeatures3 = key.Substring(l + 1, m - l - 1);
					string sFeatures4 = key.Substring(m + 1, n - m - 1);
					license.CheckSum = key.Substring(n + 1, k - n - 1);

					license.Features1 = Convert.ToUInt64(sFeatures1, 16);
					license.Features2 = Convert.ToUInt64(sFeatures2, 16);
					license.Features3 = Convert.ToUInt64(sFeatures3, 16);
					license.Features4 = Convert.ToUInt64(sFeatures4, 16);

					splitSucceeded = true;
					break;
				}
				catch
				{
					splitSucceeded = false;
				}
			}

			if (!splitSucceeded)
				return null;

			return license;
		}

		/// <summary>
		/// Returns true only when the signature verifies and every bit of feature is set in the
		/// word matching its enum type. A feature of any other type returns false.
		/// </summary>
		public static bool HasLicenseFeature(string licenseKey, object feature)
		{
			License license = GetLicense(licenseKey);
			if (license == null)
				return false;

			SHA1 sha1 = new SHA1Managed();
			byte[] msgHash = Encoding.Unicode.GetBytes(license.Manufacturer + license.Features1.ToString("X") +
													   license.Features2.ToString("X") + license.Features3.ToString("X") +
													   license.Features4.ToString("X"));
			byte[] hash = sha1.ComputeHash(msgHash);

			byte[] key = (byte[])Helper.Deserialize(FileResource.PublicKey);
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.ImportCspBlob(key);
			RSAPKCS1SignatureDeformatter formatter = new RSAPKCS1SignatureDeformatter(rsa);
			formatter.SetHashAlgorithm("SHA1");

			// Checksum hex pairs fill the front of a 512-byte buffer, the rest stays zero, and the
			// whole buffer is passed to VerifySignature. An odd-length checksum, or one longer
			// than the buffer, throws here and yields false.
			byte[] signedHash = new byte[512];

			try
			{
				for (int i = 0; i < license.CheckSum.Length; i += 2)
				{
					string sHexNum = license.CheckSum.Substring(i, 2);
					int iByteNrInHash = i / 2;

					signedHash[iByteNrInHash] = Convert.ToByte(sHexNum, 16);
				}
			}
			catch
			{
				return false;
			}

			if (!formatter.VerifySignature(hash, signedHash))
				return false;

			if (feature is LicenseFeatures1)
			{
				LicenseFeatures1 features1 = (LicenseFeatures1)feature;
				if (((ulong)features1 & license.Features1) == (ulong)features1)
					return true;
			}
			if (feature is LicenseFeatures2)
			{
				LicenseFeatures2 features2 = (LicenseFeatures2)feature;
				if (((ulong)features2 & license.Features2) == (ulong)features2)
					return true;
			}
			if (feature is LicenseFeatures3)
			{
				LicenseFeatures3 features3 = (LicenseFeatures3)feature;
				if (((ulong)features3 & license.Features3) == (ulong)features3)
					return true;
			}
			if (feature is LicenseFeatures4)
			{
				LicenseFeatures4 features4 = (LicenseFeatures4)feature;
				if (((ulong)features4 & license.Features4) == (ulong)features4)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Probes each single bit of the fourth feature word, from 1 up to 2^62, since the loop
		/// stops before 2^63. Each granted flag's enum name has its leading 'L' characters stripped
		/// and is parsed as an int. Every probe re-parses and re-verifies the whole key.
		/// </summary>
		public static List<int> GetLicenseLanguages(string licenseKey)
		{
			List<int> res = new List<int>();

			ulong val = 0x1;

			for (val = 1; val < 0x8000000000000000; val *= 2)
				if (HasLicenseFeature(licenseKey, (LicenseFeatures4)val))
					res.Add(Convert.ToInt32(((LicenseFeatures4)val).ToString().TrimStart(new char[] { 'L' })));

			return res;
		}

		/// <summary>
		/// Same hashing and signature steps as HasLicenseFeature but without the flag test; it also
		/// returns false when the deserialized public key is null.
		/// </summary>
		public static bool IsValidLicense(string licenseKey)
		{
			License license = GetLicense(licenseKey);
			if (license == null)
				return false;

			SHA1 sha1 = new SHA1Managed();
			byte[] msgHash = Encoding.Unicode.GetBytes(license.Manufacturer + license.Features1.ToString("X") +
													   license.Features2.ToString("X") + license.Features3.ToString("X") +
													   license.Features4.ToString("X"));
			byte[] hash = sha1.ComputeHash(msgHash);

			byte[] key = (byte[])Helper.Deserialize(FileResource.PublicKey);
			if (key == null)
				return false;
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.ImportCspBlob(key);
			RSAPKCS1SignatureDeformatter formatter = new RSAPKCS1SignatureDeformatter(rsa);
			formatter.SetHashAlgorithm("SHA1");

			byte[] signedHash = new byte[512];

			try
			{
				for (int i = 0; i < license.CheckSum.Length; i+=2)
				{
					string sHexNum = license.CheckSum.Substring(i, 2);
					int iByteNrInHash = i / 2;

					signedHash[iByteNrInHash] = Convert.ToByte(sHexNum, 16);
				}
			}
			catch
			{
				return false;
			}

			return formatter.VerifySignature(hash, signedHash);
		}
	}

	/// <summary>
	/// Parts of a key as filled in by GetLicense: the name, the four feature words parsed from hex,
	/// and the raw checksum text.
	/// </summary>
	public class License
	{
		public string Manufacturer { get; set; }
		public string CheckSum { get; set; }
		public ulong Features1 { get; set; }
		public ulong Features2 { get; set; }
		public ulong Features3 { get; set; }
		public ulong Features4 { get; set; }
	}
}
