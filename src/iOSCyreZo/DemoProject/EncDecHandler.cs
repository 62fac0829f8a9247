using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace CyreZo
{
	#region Encryption Handler
	/// <summary>
	/// Holds the keys of the key file Keys.xml while it is open.
	/// Implementing singleton pattern
	/// </summary>
	public class EncDecHandler
	{
		#region Variable Declarations
		/// <summary>
		/// This file is looked for in the folder that is passed to Open.
		/// </summary>
		private const string STR_KEYS_FILE = "Keys.xml";

		/// <summary>
		/// The instance is created eagerly and is the only one, since the constructor is private.
		/// </summary>
		private static readonly EncDecHandler instance = new EncDecHandler();
		/// <summary>
		/// This is null while the handler is closed, and IsOpen depends on that.
		/// </summary>
		private KeysHandler m_objHandler;
		#endregion	//Variable Declarations

		#region Properties
		public static EncDecHandler Instance
		{
			get{ return instance;}
		}

		public bool IsOpen
		{
			get{ return m_objHandler != null;}
		}

		public KeysHandler Handler
		{
			get{ return m_objHandler;}
		}
		#endregion	//Properties

		private EncDecHandler()
		{
		}

		#region Methods
		/// <summary>
		/// Reads the keys of Keys.xml in strPath; with blnCreate, first writes
		/// one with a new random KeyForLogs when the folder holds none.
		/// </summary>
		public void Open(string strPath, bool blnCreate)
		{
			string strFile = Path.Combine(strPath, STR_KEYS_FILE);
			// An existing key file is never overwritten. Without blnCreate, a missing file makes
			// Load throw.
			if (blnCreate && !File.Exists(strFile))
			{
				// Aes.Create gives a random key and IV. With the default 256-bit key, that is 32
				// bytes (44 Base64 characters) and a 16-byte IV (24 characters).
				using (Aes objAes = Aes.Create())
				{
					File.WriteAllText(strFile, "<Keys><Key Name=\"KeyForLogs\" Key=\"" + Convert.ToBase64String(objAes.Key)
						+ "\" IV=\"" + Convert.ToBase64String(objAes.IV) + "\" /></Keys>");
				}
			}

			XmlDocument objDoc = new XmlDocument();
			objDoc.Load(strFile);
			// The keys are built up locally and assigned only after every one has parsed. A bad
			// Base64 value therefore throws and leaves the previous keys open.
			KeysHandler objHandler = new KeysHandler();
			foreach (XmlElement objElement in objDoc.SelectNodes("/Keys/Key"))
			{
				KeyProperties objKey = new KeyProperties(objElement.GetAttribute("Name"),
					Convert.FromBase64String(objElement.GetAttribute("Key")), Convert.FromBase64String(objElement.GetAttribute("IV")));
				// When a name is repeated, the later element replaces the earlier one without
				// error.
				objHandler.Keys[objKey.Name] = objKey;
			}
			m_objHandler = objHandler;
		}

		public void Close()
		{
			// After this, Handler returns null until Open is called again.
			m_objHandler = null;
		}
		#endregion	//Methods
	}
	#endregion	//Encryption Handler

	#region Keys
	/// <summary>
	/// The keys by name, and the encryption with one of them.
	/// </summary>
	public class KeysHandler
	{
		private Dictionary<string, KeyProperties> m_dicKeys = new Dictionary<string, KeyProperties>();

		public Dictionary<string, KeyProperties> Keys
		{
			get{ return m_dicKeys;}
		}

		/// <summary>
		/// Encrypts the text's bytes in objEncoding with AES (CBC, PKCS7), the key's
		/// own key and a new random IV, and returns the IV followed by the encrypted bytes in Base64.
		/// </summary>
		public string Encrypt(KeyProperties objKey, string strText, Encoding objEncoding)
		{
			byte[] arrBytes = objEncoding.GetBytes(strText);
			using (Aes objAes = Aes.Create())
			using (ICryptoTransform objEncryptor = objAes.CreateEncryptor(objKey.Key, objAes.IV))
			{
				// The layout is the 16-byte IV followed by the ciphertext padded to 16 bytes. For
				// example, 10 text bytes give 16 + 16 = 32 bytes, which is 44 Base64 characters.
				return Convert.ToBase64String(objAes.IV.Concat(objEncryptor.TransformFinalBlock(arrBytes, 0, arrBytes.Length)).ToArray());
			}
		}
	}

	/// <summary>
	/// A key's name, key and IV.
	/// </summary>
	public class KeyProperties
	{
		private string m_strName;
		private byte[] m_arrKey;
		private byte[] m_arrIV;

		public KeyProperties(string strName, byte[] arrKey, byte[] arrIV)
		{
			// The arrays are kept as given, so changing them afterwards changes this key.
			m_strName = strName;
			m_arrKey = arrKey;
			m_arrIV = arrIV;
		}

		public string Name
		{
			get{ return m_strName;}
		}

		public byte[] Key
		{
			get{ return m_arrKey;}
		}

		public byte[] IV
		{
			get{ return m_arrIV;}
		}
	}
	#endregion	//Keys
}
