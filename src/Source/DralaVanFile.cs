/*
 * Reads and writes files under the app's persistent data folder, with optional AES encryption.
 * Instance methods take a mode whose lowest bit turns encryption on. Text goes through UTF-8, and
 * a missing file loads as null. An atomic save writes a .tmp file first and then moves it over the
 * target. Start runs the action at once on a new instance and returns null, which a coroutine can
 * yield to wait one frame.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// ゲームのファイル置き場（Application.persistentDataPath 以下）の読み書き
/// </summary>
public class DralaVanFile
{
	/// <summary>
	/// 読み書きのモード（1ビット目が暗号化）
	/// </summary>
	public enum State : uint
	{
		Plain = 0,
		Crypt = 1,
		/// <summary>
		/// Temp and Billing both include the Crypt bit, so files saved in either mode are
		/// encrypted: Temp is 3 and Billing is 5.
		/// </summary>
		Temp = Crypt | 2,
		Billing = Crypt | 4,
	}

	public static class Rw
	{
		public const uint Temp = (uint)State.Temp;
	}

	/// <summary>
	/// SHA-256 gives 32 bytes, so AES runs with a 256-bit key, and the same key is used for every
	/// file.
	/// </summary>
	private static readonly byte[] cryptKey = SHA256.HashData(Encoding.UTF8.GetBytes("DralaVanPaz"));

	public static void InitBasePath() {
		Directory.CreateDirectory(GetBasePath());
	}

	public static string GetBasePath() {
		return Application.persistentDataPath + "/";
	}

	public static bool Exists(string path) {
		return File.Exists(GetBasePath() + path);
	}

	public static void Delete(string path) {
		File.Delete(GetBasePath() + path);
	}

	/// <summary>
	/// ファイル操作を実行する（yield return で待てる）
	/// </summary>
	public static YieldInstruction Start(Action<DralaVanFile> action) {
		action(new DralaVanFile());
		return null;
	}

	public string LoadText(long mode, string path) {
		byte[] data = LoadBytes(mode, path);
		return data == null ? null : Encoding.UTF8.GetString(data);
	}

	public void SaveText(long mode, string path, string text, bool atomic) {
		SaveBytes(mode, path, Encoding.UTF8.GetBytes(text), atomic);
	}

	public byte[] LoadBytes(long mode, string path) {
		string fullPath = GetBasePath() + path;
		if (!File.Exists(fullPath)) {
			return null;
		}
		byte[] data = File.ReadAllBytes(fullPath);
		Debug.Log("[DralaVanFile] load " + path);
		return IsCrypt(mode) ? Decrypt(data) : data;
	}

	/// <summary>
	/// atomic: 一時ファイルに書いてから置き換える（途中で切れても壊れない）
	/// </summary>
	public void SaveBytes(long mode, string path, byte[] data, bool atomic) {
		string fullPath = GetBasePath() + path;
		// Any missing folders in the path are created first, so nested paths can be saved.
		Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
		Debug.Log("[DralaVanFile] save " + path);
		if (IsCrypt(mode)) {
			data = Encrypt(data);
		}
		if (!atomic) {
			File.WriteAllBytes(fullPath, data);
			return;
		}
		File.WriteAllBytes(fullPath + ".tmp", data);
		// The move overwrites an existing target; if the process stops before this step, the old
		// file stays as it was next to the .tmp file.
		File.Move(fullPath + ".tmp", fullPath, true);
	}

	private static bool IsCrypt(long mode) {
		return (mode & (long)State.Crypt) != 0;
	}

	private static byte[] Encrypt(byte[] data) {
		using (Aes aes = Aes.Create()) {
			aes.Key = cryptKey;
			// Each save gets a new random 16-byte IV, stored as the first 16 bytes of the file so
			// Decrypt can read it back.
			byte[] iv = RandomNumberGenerator.GetBytes(16);
			byte[] body = aes.EncryptCbc(data, iv);
			byte[] result = new byte[iv.Length + body.Length];
			iv.CopyTo(result, 0);
			body.CopyTo(result, iv.Length);
			return result;
		}
	}

	private static byte[] Decrypt(byte[] data) {
		// Data too short to hold an IV returns null, the same result as a missing file.
		if (data.Length < 16) {
			return null;
		}
		using (Aes aes = Aes.Create()) {
			aes.Key = cryptKey;
			// The bytes after the IV are the CBC body, using the method's default PKCS7 padding.
			return aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), new ReadOnlySpan<byte>(data, 0, 16));
		}
	}
}
