using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Reflection;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MegaDownloaderAdvanced.Protection
{
	internal class StringDecryptor
	{
		static byte[] decryptedData;
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		static StringDecryptor()
		{
			decryptedData = new byte[] {
				
			};
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Initialize()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Marker(typeof(MarkerAttribute.MarkerTarget<object>[]))]
		internal static string GetString(int offset)
		{
			if (decryptedData.Length == 0)
			{
				BinaryReader reader = new BinaryReader(typeof(StringDecryptor).Assembly.GetManifestResourceStream("4bnQGJB95tn43Q639N.ZmV2yUCbpmkUI3ihwb"));
				reader.BaseStream.Position = 0L;
				RSACryptoServiceProvider.UseMachineKeyStore = true;
				byte[] input = reader.ReadBytes((int)reader.BaseStream.Length);

				byte[] key = Encoding.ASCII.GetBytes("RESOURCE_KEY_PLACEHOLDER_32BYTES");
				byte[] iv = Encoding.ASCII.GetBytes("RESOURCE_IV_16B_");
				Array.Reverse(iv);

				RijndaelManaged rm = new RijndaelManaged();
				rm.Mode = CipherMode.CBC;
				ICryptoTransform decryptor = rm.CreateDecryptor(key, iv);

				MemoryStream mst = new MemoryStream();
				CryptoStream cs = new CryptoStream(mst, decryptor, CryptoStreamMode.Write);
				cs.Write(input, 0, input.Length);
				cs.FlushFinalBlock();
				decryptedData = mst.ToArray();

				mst.Close();
				cs.Close();
				reader.Close();
			}

			int len = BitConverter.ToInt32(decryptedData, offset);
			string result;
			try {
				result = Encoding.Unicode.GetString(decryptedData, offset + 4, len);
			} catch {
				return "";
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Marker(typeof(MarkerAttribute.MarkerTarget<object>[]))]
		internal static string DecodeBase64(string Key)
		{
			
			"{11111-22222-50001-00000}".Trim();
			byte[] tmp = Convert.FromBase64String(Key);
			return Encoding.Unicode.GetString(tmp, 0, tmp.Length);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Marker(typeof(MarkerAttribute.MarkerTarget<object>[]))]
		private static byte[] DecryptBytes(byte[] temp)
		{
			MemoryStream mst = new MemoryStream();
			Rijndael rm = Rijndael.Create();

			rm.Key = Encoding.ASCII.GetBytes("DECRYPT_KEY_PLACEHOLDER_32_BYTES");
			rm.IV = Encoding.ASCII.GetBytes("DECRYPT_IV_16BY_");

			CryptoStream cs = new CryptoStream(mst, rm.CreateDecryptor(),
			    CryptoStreamMode.Write);

			cs.Write(temp, 0, temp.Length);
			cs.Close();

			byte[] outData = mst.ToArray();
			return outData;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private byte[] GetPrimaryData()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private byte[] GetSecondaryData()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal byte[] GetProductMarkerA() {
			
			string Product = "{11111-22222-50001-00001}";
			if (Product.Length > 0) {
				return new byte[] { 0x01, 0x02 };
			} else {
				return new byte[] { 0x01, 0x02 };
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal byte[] GetProductMarkerB() {
			
			string Product = "{11111-22222-50001-00002}";
			if (Product.Length > 0) {
				return new byte[] { 0x01, 0x02 };
			} else {
				return new byte[] { 0x01, 0x02 };
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public StringDecryptor()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AlwaysTrue()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AlwaysFalse()
		{
			return false;
		}

		internal class MarkerAttribute: Attribute
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			[Marker(typeof(MarkerAttribute.MarkerTarget<object>[]))]
			public MarkerAttribute(object val)
			{
				
			}
			
			internal class MarkerTarget<T>
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				public MarkerTarget()
				{
				}
			}
			
		}
		
		internal class IntegrityCheck
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			[Marker(typeof(MarkerAttribute.MarkerTarget<object>[]))]
			internal static void Verify()
			{
				if (EncryptWithPassword(System.Convert.ToBase64String(typeof(StringDecryptor).Assembly.GetName().GetPublicKeyToken()), StringDecryptor.GetString(580)) != StringDecryptor.GetString(14044))
				{
					while (true)
					{
						Verify();
					}
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			[Marker(typeof(MarkerAttribute.MarkerTarget<object>[]))]
			internal static string EncryptWithPassword(string s1, string s2)
			{
				byte[] plainBytes = Encoding.Unicode.GetBytes(s1);

				byte[] saltBytes = Encoding.ASCII.GetBytes("INTEGRITY_KEY_PLACEHOLDER_32BYTE");
				MD5 md5 = new MD5CryptoServiceProvider();
				byte[] keyBytes = md5.ComputeHash(Encoding.Unicode.GetBytes(s2));

				MemoryStream ms = new MemoryStream();
				Rijndael RM = Rijndael.Create();

				RM.Key = saltBytes;
				RM.IV = keyBytes;

				CryptoStream cs = new CryptoStream(ms, RM.CreateEncryptor(), CryptoStreamMode.Write);
				cs.Write(plainBytes, 0, plainBytes.Length);
				cs.Close();

				return Convert.ToBase64String(ms.ToArray());
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public IntegrityCheck()
			{
			}
		}
	}
}
