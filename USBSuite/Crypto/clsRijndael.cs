/*
 * Encrypts strings and whole files with Rijndael, deriving key and IV from the key text with a
 * fixed salt. Each public method builds a fresh cipher through CreateRijndael and runs the whole
 * input through it in one call. The same plain text and key text therefore always give the same
 * output, which lets a caller compare stored and freshly computed ciphertexts.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Crypto
{
	/// <summary>
	/// Rijndael encryption of strings and files; the key and the IV are derived from the key text,
	/// so the same text and key always give the same result.
	/// </summary>
	public class clsRijndael
	{
		private static readonly byte[] salt = Encoding.ASCII.GetBytes("USB Suite");

		private RijndaelManaged CreateRijndael(string key)
		{
			// PBKDF2 over the key text with 1000 iterations; successive GetBytes calls continue
			// one output stream, so the IV is the 16 bytes that follow the 32 key bytes, not a
			// repeat of them.
			Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(key, salt, 1000);
			RijndaelManaged rijndael = new RijndaelManaged();
			rijndael.Key = derived.GetBytes(32);
			rijndael.IV = derived.GetBytes(16);
			return rijndael;
		}

		/// <summary>
		/// Returns the Base64 of the UTF-8 bytes after encryption; this class has no matching
		/// string decryption.
		/// </summary>
		public string EncryptString(string plainText, string key)
		{
			using (RijndaelManaged rijndael = CreateRijndael(key))
			using (ICryptoTransform encryptor = rijndael.CreateEncryptor())
			{
				byte[] plain = Encoding.UTF8.GetBytes(plainText);
				return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
			}
		}

		public void EncryptFile(string inputFile, string outputFile, string key)
		{
			using (RijndaelManaged rijndael = CreateRijndael(key))
				Transform(inputFile, outputFile, rijndael.CreateEncryptor());
		}

		public void DecryptFile(string inputFile, string outputFile, string key)
		{
			using (RijndaelManaged rijndael = CreateRijndael(key))
				Transform(inputFile, outputFile, rijndael.CreateDecryptor());
		}

		/// <summary>
		/// Reads the whole input into memory and writes the output only after the transform
		/// finishes, so a failing decryption, such as one with the wrong key, throws before the
		/// output file is created or replaced.
		/// </summary>
		private void Transform(string inputFile, string outputFile, ICryptoTransform transform)
		{
			byte[] input = File.ReadAllBytes(inputFile);
			byte[] output = transform.TransformFinalBlock(input, 0, input.Length);
			File.WriteAllBytes(outputFile, output);
		}
	}
}
