/*
 * Builds a random alphanumeric string of the requested length, 20 by default, from cryptographic
 * random bytes. Each byte is mapped onto the 62 characters by modulo.
 */
using System.Security.Cryptography;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common
{
	public class ProxmoxScsiSerialId
	{
		public static string GenerateRandomId(int length = 20)
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			var data = new byte[length];

			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(data);
			}

			var result = new char[length];
			for (int i = 0; i < length; i++)
			{
				// For example, a byte of 70 gives 70 % 62 = 8, which selects 'I'.
				result[i] = chars[data[i] % chars.Length];
			}

			return new string(result);
		}
	}
}
