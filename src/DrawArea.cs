namespace ChartDirector
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Text;
	using ChartDirector.Internal;

	public class DrawArea
	{
		private const string ErrImageSize = "Cannot determine image size - probably corrupted image";

		private const string ErrImageTooLarge = "Image size too large - over 125M pixels - can be caused by a corrupted image";

		private const string ErrFileTooLarge = "Image file too large - over 200MB";

		private const string ErrUnknownType = "Unknown image type";

		private const string ErrUnexpectedType = "Unexpected image type - expecting ";

		private const int MaxImagePixels = 125000000;

		private const int MaxImageFileSize = 200000000;

		internal DrawRecorder chartCanvas;

		private bool enableExceptions;

		internal PixelCanvas canvas;

		private int renderedLayer;

		private static readonly byte[] LicenseHashSalt = Encoding.ASCII.GetBytes("LICENSE_HASH_SALT");

		private const string KeyAlphabet = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

		private const long SignatureModulus = 686792328091L;

		private const long SignatureConstW = 3L;

		private const long SignatureConstX = 296270158861L;

		private const long SignatureConstY = 35283875113L;

		private const long SignatureBase = 171302839484L;

		private const long SignatureExponent = 882771195833L;

		private const int FlagAllPlatforms = 256;

		private const int FlagRedistribute = 512;

		private const int FlagUpgrade = 1024;

		private const int FlagSiteLicense = 2048;

		private const int ErrChecksum = 2013265921;

		private const int ErrPlatform = 2013265922;

		private const int ErrVersion = 2013265924;

		private const int ErrTooOld = 2013267200;

		private const int ErrSignature = 2013265926;

		private const int ErrUpgradeOnly = 2013265927;

		private const int ErrUpgradeMismatch = 2013267968;

		private const int ErrSiteLicense = 2013265929;

		private const int ErrDuplicate = 2013265930;

		private static string licenseFilePath;

		private static bool licensed;

		private static DateTime lastLicenseCheck = DateTime.MinValue;

		private static Dictionary<string, string> licenseConfig = new Dictionary<string, string>();

		private static readonly byte[] SignatureSalt = Encoding.ASCII.GetBytes("SIGNATURE_SALT");

		private static readonly byte[] DeveloperKeyHash = new byte[16]
		{
			8,
			238,
			72,
			181,
			241,
			28,
			124,
			136,
			206,
			194,
			236,
			98,
			218,
			232,
			175,
			207
		};

		private static readonly byte[] RedistributeKeyHash = new byte[16]
		{
			146,
			61,
			6,
			90,
			139,
			70,
			121,
			216,
			95,
			10,
			182,
			0,
			40,
			61,
			72,
			144
		};

		private static readonly byte[] SpecialKeyHash = new byte[16]
		{
			38,
			168,
			75,
			25,
			121,
			156,
			109,
			189,
			161,
			129,
			14,
			194,
			37,
			153,
			96,
			153
		};

		private static string licenseLog = "";

		private static int defaultTextAntiAlias = -1;

		private static readonly int[] RaisedAlphaSteps = new int[4]
		{
			184,
			216,
			240,
			250
		};

		private static readonly int[] FlatAlphaSteps = new int[1]
		{
			96
		};

		internal static readonly int[] gradientStops = new int[6]
		{
			0,
			2048,
			128,
			1024,
			256,
			768
		};

		internal const int ColorMask = 4095;

		internal const int FlagScaled = 4096;

		internal const int FlagRadialLinear = 8192;

		internal const int AlphaShift = 16;

		internal const int FlagNoFillEdge = 1048576;

		internal const int FlagCornerB = 2097152;

		internal const int FlagCornerA = 4194304;

		internal const int FlagCornerC = 8388608;

		private int layerColorCount;

		private int layerCacheCount;

		private List<DrawArea.NamedArea> namedAreas;

		private List<DrawLayer> registeredShapes;

		private Dictionary<string, object> resources;

		internal int width;

		internal int height;

		private int marginLeft;

		private int marginTop;

		private int marginRight;

		private int marginBottom;

		private int clipLeft;

		private int clipTop;

		private int clipRight;

		private int clipBottom;

		private bool interlace;

		private int transparentColor;

		private int antiAliasText;

		private bool antiAliasShapes;

		private int paletteMode;

		private int ditherMethod;

		private int colorTableCount;

		private int dynamicColorCount;

		private int[] colorTable = new int[128];

		private int reusedBrush = -1;

		private Dictionary<long, int> colorCache = new Dictionary<long, int>();

		private string searchPath;

		private string[] fontTable;

		private int fontTableCount;

		private int dynamicLayer = -1;

		private class NamedArea
		{
			internal string Name;

			internal DrawArea Area;

			internal NamedArea(string name, DrawArea area)
			{
				Name = name;
				Area = area;
			}
		}

		private class ShapeBuilder
		{
			private DrawRecorder recorder;

			internal ShapeBuilder(DrawArea area)
			{
				recorder = area.chartCanvas;
				recorder.shapeEmitter.Reset();
			}

			internal void AddLine(double x1, double y1, double x2, double y2, int color, bool connected)
			{
				recorder.shapeEmitter.AddLine(x1, y1, x2, y2, color, connected);
			}

			internal void AddEllipse(int cx, int cy, int rx, int ry, double startX, double startY, double endX, double endY, int color)
			{
				recorder.shapeEmitter.AddArc((double)cx, (double)cy, rx, ry, startX, startY, endX, endY, color);
			}

			internal void AddArc(int cx, int cy, int rx, int ry, double a1, double a2, double startX, double startY, double endX, double endY, int color, bool connected)
			{
				recorder.shapeEmitter.AddArc2((double)cx, (double)cy, rx, ry, a1, a2, startX, startY, endX, endY, color, connected);
			}

			internal void Fill(int color, bool evenOdd, bool keepPath)
			{
				recorder.shapeEmitter.EmitShape(recorder, color, evenOdd, keepPath);
			}
		}

		private static int HexDigitValue(char ch)
		{
			if (ch >= 'a')
			{
				if (ch == 'l')
				{
					return 1;
				}
				if (ch == 'o')
				{
					return 0;
				}
				return ch - 97 + 10;
			}
			if (ch >= 'A')
			{
				if (ch == 'I')
				{
					return 1;
				}
				if (ch == 'O')
				{
					return 0;
				}
				return ch - 65 + 10;
			}
			return ch - 48;
		}

		private static int ClampByte(double value)
		{
			return MathUtil.Clamp(0, (int)MathUtil.Round(value), 255);
		}

		private static int ClampCoordinate(double value)
		{
			return (int)MathUtil.Clamp(-1073741823.0, value, 1073741823.0);
		}

		internal static int AlignOffsetX(int size, int alignment)
		{
			switch (alignment)
			{
			case 2:
			case 5:
			case 8:
				return size / 2;
			case 3:
			case 6:
			case 9:
				return size - 1;
			default:
				return 0;
			}
		}

		internal static int AlignOffsetY(int size, int alignment)
		{
			switch (alignment)
			{
			case 1:
			case 2:
			case 3:
				return size - 1;
			case 4:
			case 5:
			case 6:
				return size / 2;
			default:
				return 0;
			}
		}

		private static bool InitLicensePath()
		{
			if (licenseFilePath != null)
			{
				return false;
			}
			string baseDir = "";
			try
			{
				baseDir = AppDomain.CurrentDomain.BaseDirectory;
			}
			catch
			{
			}
			try
			{
				baseDir = ResolveBaseDirectory(baseDir);
			}
			catch
			{
			}
			licenseFilePath = baseDir + "chartdir.lic";
			try
			{
				licenseFilePath = licenseFilePath + ";" + Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "/chartdir.lic";
			}
			catch
			{
			}
			try
			{
				licenseFilePath = licenseFilePath + ";" + Environment.SystemDirectory + "/chartdir.lic";
			}
			catch
			{
			}
			StringBuilder log = new StringBuilder();
			LoadLicenseFiles(licenseFilePath, log);
			AppendLicenseLog(log.ToString());
			return true;
		}

		private static string ResolveBaseDirectory(string path)
		{
			return path;
		}

		private static int CheckShortKey(byte[] key, int length)
		{
			if (key[4] != 48 && key[4] != 49)
			{
				return 2013265924;
			}
			bool allPlatforms = key[4] == 49;
			int serial = HexDigitValue((char)key[8]) << 12 | HexDigitValue((char)key[9]) << 8 | HexDigitValue((char)key[10]) << 4 | HexDigitValue((char)key[11]);
			MathUtil.HashBuilder hash = new MathUtil.HashBuilder();
			hash.a(key, 0, 4);
			hash.a(key, 5, 1);
			hash.a(key, 5, 3);
			byte[] digest = hash.a();
			if (MathUtil.a(digest, DeveloperKeyHash))
			{
				return (!allPlatforms) ? ((!MathUtil.IsBetween(3341, serial, 8192) && !MathUtil.IsBetween(2097, serial, 2336) && !MathUtil.IsBetween(3043, serial, 3136)) ? 2 : 3) : ((!MathUtil.IsBetween(1013, serial, 1360) && !MathUtil.IsBetween(1100, serial, 1136) && !MathUtil.IsBetween(1700, serial, 1732)) ? 258 : 259);
			}
			if (MathUtil.a(digest, RedistributeKeyHash))
			{
				return (!allPlatforms) ? ((!MathUtil.IsBetween(1156, serial, 1680) && !MathUtil.IsBetween(2005, serial, 2064) && !MathUtil.IsBetween(3009, serial, 3040)) ? 514 : 515) : ((!MathUtil.IsBetween(1002, serial, 1064) && !MathUtil.IsBetween(1100, serial, 1114) && !MathUtil.IsBetween(1200, serial, 1216)) ? 770 : 771);
			}
			if (MathUtil.a(digest, SpecialKeyHash))
			{
				string tail = MathUtil.a(key, length - 8, 8).ToLower();
				if (!allPlatforms && (tail.Equals("82ec1ae9") || tail.Equals("7c6768b5")))
				{
					return 2051;
				}
			}
			return 2013265924;
		}

		private static int DecodeKeyGroup(byte[] key, int offset)
		{
			int d3 = KeyAlphabet.IndexOf((char)key[offset + 3]);
			int d2 = KeyAlphabet.IndexOf((char)key[offset + 2]);
			int d1 = KeyAlphabet.IndexOf((char)key[offset + 1]);
			return (KeyAlphabet.IndexOf((char)key[offset]) << 15) | (d1 << 10) | (d2 << 5) | d3;
		}

		private static long MulMod(long a, long b, long modulus)
		{
			long result = 0L;
			while (b > 0)
			{
				if ((b & 1) != 0)
				{
					result = (result + a) % modulus;
				}
				b >>= 1;
				a = (a + a) % modulus;
			}
			return result;
		}

		private static long PowMod(long value, long exponent, long modulus)
		{
			long result = 1L;
			while (exponent > 0)
			{
				if ((exponent & 1) != 0)
				{
					result = MulMod(result, value, modulus);
				}
				exponent >>= 1;
				value = MulMod(value, value, modulus);
			}
			return result;
		}

		private static long ComputeSignature(long first, long second)
		{
			return MulMod(PowMod(first, SignatureExponent, SignatureModulus), PowMod(SignatureBase, second, SignatureModulus), SignatureModulus);
		}

		private static int CheckSignedKey(byte[] key, int length)
		{
			MathUtil.HashBuilder hash = new MathUtil.HashBuilder();
			hash.a(SignatureSalt);
			hash.a(key, 0, 8);
			hash.a(SignatureSalt);
			byte[] digest = hash.a();
			long expected = 0L;
			for (int i = 0; i < 5; i++)
			{
				expected = ((expected << 8) | (uint)(digest[i] & 0xFF));
			}
			expected &= 549755813887L;
			long signature = (long)DecodeKeyGroup(key, 8) << 20 | (uint)DecodeKeyGroup(key, 12);
			signature = ComputeSignature((long)DecodeKeyGroup(key, 4) << 20 | (uint)DecodeKeyGroup(key, 0), signature);
			if (signature != expected)
			{
				return 2013265926;
			}
			int flags = 0;
			if ((key[4] & 1) != 0)
			{
				flags |= 256;
			}
			int serial = DecodeKeyGroup(key, 4) & 0x7FFF;
			switch (key[0])
			{
			case 68:
				if (key[1] != 69 || key[2] != 86 || key[3] != 80)
				{
					return 2013265924;
				}
				if ((flags & 0x100) == 0)
				{
					if (serial < 7000)
					{
						return 2013265924;
					}
					if ((serial <= 15148 || MathUtil.IsBetween(15500, serial, 15502)) && !MathUtil.IsBetween(14043, serial, 14049) && !MathUtil.IsBetween(13234, serial, 13339) && !MathUtil.IsBetween(14494, serial, 14999))
					{
						return 4 | flags;
					}
					return 5 | flags;
				}
				if (serial < 1100)
				{
					return 2013265924;
				}
				if (serial < 4000 && !MathUtil.IsBetween(2833, serial, 2999) && !MathUtil.IsBetween(3071, serial, 3499) && !MathUtil.IsBetween(3513, serial, 3523) && !MathUtil.IsBetween(2596, serial, 2599) && !MathUtil.IsBetween(2780, serial, 2829))
				{
					return 4 | flags;
				}
				return 5 | flags;
			case 82:
				if (key[1] != 68 || key[2] != 83 || key[3] != 84)
				{
					return 2013265924;
				}
				if ((flags & 0x100) == 0)
				{
					if (serial < 2000)
					{
						return 2013265924;
					}
					if (serial < 3500 && !MathUtil.IsBetween(2671, serial, 2699) && !MathUtil.IsBetween(3299, serial, 3313) && !MathUtil.IsBetween(2581, serial, 2599))
					{
						return 4 | flags | 0x200;
					}
					return 5 | flags | 0x200;
				}
				if (serial < 2000)
				{
					return 2013265924;
				}
				if (serial <= 2763 && !MathUtil.IsBetween(2685, serial, 2699) && !MathUtil.IsBetween(2337, serial, 2341) && !MathUtil.IsBetween(2522, serial, 2599))
				{
					return 4 | flags | 0x200;
				}
				return 5 | flags | 0x200;
			case 83:
				return 4 | flags | 0x800;
			case 85:
				flags |= 1024;
				if (key[1] == 82)
				{
					flags |= 0x200;
				}
				if ((flags & 0x100) != 0)
				{
					if ((flags & 0x200) == 0 && MathUtil.IsBetween(1004, serial, 1008))
					{
						return 2 | flags;
					}
				}
				else if ((flags & 0x200) == 0)
				{
					if (MathUtil.IsBetween(1171, serial, 1192))
					{
						return 2 | flags;
					}
				}
				else if (MathUtil.IsBetween(1031, serial, 1036))
				{
					return 2 | flags;
				}
				return 1 | flags;
			default:
				return 2013265924;
			}
		}

		private static long ParseLicenseKey(string text)
		{
			MathUtil.HashBuilder hash = new MathUtil.HashBuilder();
			hash.a(LicenseHashSalt);
			byte[] keyLine = null;
			int keyLength = 0;
			while (text != null && text.Length != 0)
			{
				int newline = text.IndexOf('\n');
				byte[] line;
				if (-1 == newline)
				{
					line = MathUtil.a(text);
					text = null;
				}
				else
				{
					line = MathUtil.a(text.Substring(0, newline));
					text = text.Substring(newline + 1);
				}
				int count = 0;
				for (int i = 0; i < line.Length; i++)
				{
					byte ch = line[i];
					switch (ch)
					{
					case 9:
					case 32:
					case 45:
						continue;
					case 10:
					case 13:
						continue;
					}
					if (ch < 128)
					{
						line[count++] = ch;
					}
				}
				if (count != 0)
				{
					if (line[0] == 64 || line[0] == 36)
					{
						string entry = MathUtil.a(line, 0, count);
						int eq = entry.IndexOf('=');
						if (-1 != eq)
						{
							licenseConfig[entry.Substring(0, eq)] = entry.Substring(eq + 1);
						}
					}
					if (line[0] != 64)
					{
						if (keyLine != null)
						{
							hash.a(keyLine, 0, keyLength);
						}
						keyLine = line;
						keyLength = count;
					}
				}
			}
			if (keyLength < 8)
			{
				return 2013265921L;
			}
			int checksumOffset = keyLength - 8;
			hash.a(keyLine, 0, keyLength - 8);
			hash.a(LicenseHashSalt);
			byte[] digest = hash.a();
			for (int i = 0; i < 4; i++)
			{
				if ((digest[i] & 255) != (HexDigitValue((char)keyLine[checksumOffset + i * 2]) << 4 | HexDigitValue((char)keyLine[checksumOffset + i * 2 + 1])))
				{
					return 2013265921L;
				}
			}
			if (keyLength < 20)
			{
				return 2013265924L;
			}
			int keyId = (digest[0] & 255) << 24 | (digest[1] & 255) << 16 | (digest[2] & 255) << 8 | (digest[3] & 255);
			if (keyLength != 20)
			{
				return (long)keyId << 32 | (long)CheckSignedKey(keyLine, keyLength) & (long)uint.MaxValue;
			}
			return (long)keyId << 32 | (long)CheckShortKey(keyLine, keyLength) & (long)uint.MaxValue;
		}

		private static int EvaluateLicenseText(string text)
		{
			int version = Chart.getVersion() >> 24 & 0xFF;
			bool first = true;
			int total = 0;
			bool baseAllPlatforms = false;
			bool baseRedistribute = false;
			int[] seenIds = new int[4];
			int seenCount = 0;
			while (!MathUtil.IsNullOrEmpty(text))
			{
				int split = -1;
				if (text.Length >= 44)
				{
					split = text.IndexOf("UDEV", 1);
					int redistSplit = text.IndexOf("URDT", 1);
					if (-1 == split || (redistSplit != -1 && redistSplit < split))
					{
						split = redistSplit;
					}
				}
				string keyText;
				if (-1 != split)
				{
					keyText = text.Substring(0, split);
					text = text.Substring(split);
				}
				else
				{
					keyText = text;
					text = "";
				}
				long parsed = ParseLicenseKey(keyText);
				int keyId = (int)(parsed >> 32);
				int result = (int)(parsed & 0xFFFFFFFFu);
				if ((result & -65536) != 0)
				{
					return result;
				}
				total += (result & 0xFF);
				bool isAllPlatforms = (result & 0x100) != 0;
				bool isRedistribute = (result & 0x200) != 0;
				if (first)
				{
					first = false;
					baseAllPlatforms = isAllPlatforms;
					baseRedistribute = isRedistribute;
					if ((result & 0x400) != 0)
					{
						return 2013265927;
					}
					if ((result & 0x800) != 0 && total + 1 < version)
					{
						return 2013265929;
					}
				}
				else
				{
					for (int i = 0; i < seenCount; i++)
					{
						if (keyId == seenIds[i])
						{
							return 2013265930;
						}
					}
					seenCount %= seenIds.Length;
					seenIds[seenCount++] = keyId;
					int combination = ((baseRedistribute ? 8 : 0) | (baseAllPlatforms ? 4 : 0) | (isRedistribute ? 2 : 0) | (isAllPlatforms ? 1 : 0));
					if (baseRedistribute)
					{
						if (baseAllPlatforms)
						{
							if (!isRedistribute || !isAllPlatforms)
							{
								return 2013267968 + combination;
							}
						}
						else if (!isRedistribute)
						{
							return 2013267968 + combination;
						}
					}
					else if (baseAllPlatforms && !isAllPlatforms && !isRedistribute)
					{
						return 2013267968 + combination;
					}
				}
				if (total + 1 >= version)
				{
					licensed = true;
					return 0;
				}
			}
			if (total == 0)
			{
				return 2013265924;
			}
			return 2013267200 + total;
		}

		private static bool CheckLicense(StringBuilder log)
		{
			lock (typeof(DrawArea))
			{
				if (licensed)
				{
					return true;
				}
				if (InitLicensePath())
				{
					return licensed;
				}
				if (log == null && Math.Abs(DateTime.Now.Subtract(lastLicenseCheck).TotalSeconds) < 10)
				{
					return false;
				}
				if (log == null)
				{
					log = new StringBuilder();
				}
				if (LoadLicenseFiles(null, log))
				{
					AppendLicenseLog(log.ToString());
				}
				return licensed;
			}
		}

		internal static bool IsLicensed()
		{
			return CheckLicense(null);
		}

		internal static string GetConfigValue(string key)
		{
			IsLicensed();
			lock (typeof(DrawArea))
			{
				if (key == null)
				{
					return null;
				}
				return MathUtil.lookupValue(licenseConfig, key, (string)null);
			}
		}

		private static bool LoadLicenseFiles(string paths, StringBuilder log)
		{
			lock (typeof(DrawArea))
			{
				lastLicenseCheck = DateTime.Now;
				if (paths == null || paths.Length == 0)
				{
					if (licenseFilePath == null || licenseFilePath.Length == 0)
					{
						paths = (licenseFilePath = "chartdir.lic");
					}
					else
					{
						paths = licenseFilePath;
					}
				}
				else
				{
					licenseFilePath = paths;
				}
				MathUtil.TokenReader reader = new MathUtil.TokenReader(paths);
				while (true)
				{
					string path = reader.a(';');
					if (path == null)
					{
						break;
					}
					try
					{
						if (!File.Exists(path))
						{
							if (log != null)
							{
								if (log.Length > 0)
								{
									log.Append('\n');
								}
								log.Append("Cannot load license file " + path + " - file not found");
							}
							continue;
						}
						FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read);
						byte[] buffer = new byte[2048];
						int count = file.Read(buffer, 0, buffer.Length);
						file.Close();
						int status = 0;
						if (count > 0)
						{
							status = EvaluateLicenseText(MathUtil.a(buffer, 0, count));
						}
						if (log != null)
						{
							if (log.Length > 0)
							{
								log.Append('\n');
							}
							if (count <= 0)
							{
								log.Append("License file " + path + " is empty");
							}
							else
							{
								log.Append("License file " + path + ": " + LicenseErrorMessage(status));
							}
						}
						if (status == 0)
						{
							return true;
						}
					}
					catch (Exception ex)
					{
						if (log != null)
						{
							if (log.Length > 0)
							{
								log.Append('\n');
							}
							log.Append("Cannot load license file " + path + " - " + MathUtil.a(ex));
						}
					}
				}
				return false;
			}
		}

		internal static bool ValidateLicenseKey(string key, StringBuilder message)
		{
			if (key != null && key.StartsWith("TestLic:"))
			{
				message.Append(EvaluateLicenseText(key.Substring(8)));
				return false;
			}
			lock (typeof(DrawArea))
			{
				int status = EvaluateLicenseText(key);
				if (message != null)
				{
					message.Append(LicenseErrorMessage(status));
				}
				return status == 0;
			}
		}

		internal static string LicenseErrorMessage(int code)
		{
			if ((code & -65536) == 0)
			{
				return "License key successfully activated";
			}
			if ((code & -256) == 2013267200)
			{
				int keyVersion = code & 0xFF;
				int currentVersion = Chart.getVersion() >> 24 & 0xFF;
				return "License key is too old - The current license key can only be used up to ChartDirector version " + (keyVersion + 1).ToString() + ", but this ChartDirector is of version " + currentVersion.ToString() + ". Please upgrade.";
			}
			if ((code & -256) == 2013267968)
			{
				int current = (code & 0xC) >> 2;
				int upgrade = code & 3;
				string[] licenseNames = new string[4]
				{
					"ChartDirector Developer License for Windows/Linux/FreeBSD",
					"ChartDirector Developer License for All Platforms",
					"ChartDirector Redistribute License for Windows/Linux/FreeBSD",
					"ChartDirector Redistribute License for All Platforms"
				};
				return "Upgrade key mismatch - The current license key is for '" + licenseNames[current] + "', but the upgrade key is for '" + licenseNames[upgrade] + "'.";
			}
			switch (code)
			{
			case 2013265921:
				return "License key checksum invalid";
			case 2013265922:
				return "License key is for Windows/Linux/FreeBSD only, but current platform is " + Environment.OSVersion.ToString();
			case 2013265924:
				return "License key version not recognized";
			case 2013265926:
				return "License key signature invalid";
			case 2013265927:
				return "License key is for upgrade only, but old license key is not found";
			case 2013265929:
				return "License key is too old - You are using a special site license key. Please contact support@chartvendor.example for upgrade information.";
			case 2013265930:
				return "License key duplicated error - The same license key is used twice.";
			default:
				return "Unexpected error processing license key [error code = " + code.ToString() + "]";
			}
		}

		internal static string GetLicenseLog()
		{
			lock (typeof(DrawArea))
			{
				StringBuilder log = new StringBuilder();
				bool ok = CheckLicense(log);
				string result = licenseLog;
				NumberFormatter formatter = new NumberFormatter();
				if (!ok && log.Length > 0)
				{
					result = result + "Updated license check at " + formatter.Format("yyyy-mm-dd hh:nn:ss", Chart.CTime(DateTime.Now)) + "> " + log.ToString() + "\n";
				}
				return result;
			}
		}

		internal static void AppendLicenseLog(string message)
		{
			lock (typeof(DrawArea))
			{
				if (message != null && message.Length != 0)
				{
					if (licenseLog.Length + message.Length <= 2016)
					{
						NumberFormatter formatter = new NumberFormatter();
						licenseLog = licenseLog + formatter.Format("yyyy-mm-dd hh:nn:ss", Chart.CTime(DateTime.Now)) + "> " + message + "\n";
					}
				}
			}
		}

		public DrawArea()
		{
			chartCanvas = new DrawRecorder(this, null);
			enableExceptions = false;
			canvas = null;
			renderedLayer = 0;
			interlace = false;
			transparentColor = -16777216;
			antiAliasText = 2;
			antiAliasShapes = true;
			ditherMethod = 0;
			paletteMode = 0;
			fontTable = new string[16];
			fontTableCount = 4;
			fontTable[0] = "Arial";
			fontTable[1] = "Arial Bold";
			fontTable[2] = "Arial Italic";
			fontTable[3] = "Arial Bold Italic";
			width = 1;
			height = 1;
			marginLeft = (marginTop = (marginRight = (marginBottom = 0)));
		}

		public virtual void enableVectorOutput()
		{
		}

		internal virtual PixelCanvas makeCanvas()
		{
			if (canvas == null)
			{
				canvas = new PixelCanvas(chartCanvas, null);
			}
			return canvas;
		}

		internal PixelCanvas PrepareCanvas()
		{
			makeCanvas();
			canvas.a(antiAliasShapes, antiAliasText);
			canvas.b(interlace);
			canvas.h(transparentColor);
			canvas.g(ditherMethod);
			canvas.f(paletteMode);
			renderedLayer = chartCanvas.RenderToBitmap(canvas, renderedLayer);
			return canvas;
		}

		public virtual void setSize(int newWidth, int newHeight, int bgColor)
		{
			if (newWidth <= 0)
			{
				newWidth = 1;
			}
			if (newHeight <= 0)
			{
				newHeight = 1;
			}
			chartCanvas.SetSize2(newWidth, newHeight, bgColor);
			SetDimensions(newWidth, newHeight);
		}

		public virtual void setSize(int newWidth, int newHeight)
		{
			setSize(newWidth, newHeight, 16777215);
		}

		private void SetDimensions(int newWidth, int newHeight)
		{
			width = newWidth;
			height = newHeight;
			setClipRect(0, 0, newWidth - 1, newHeight - 1);
		}

		public virtual void resize(int newWidth, int newHeight, int f, double blur)
		{
			newWidth = Math.Max(1, newWidth);
			newHeight = Math.Max(1, newHeight);
			chartCanvas.Resize2(newWidth, newHeight);
			SetDimensions(newWidth, newHeight);
		}

		public virtual void resize(int newWidth, int newHeight, int f)
		{
			resize(newWidth, newHeight, f, 1.0);
		}

		public virtual void resize(int newWidth, int newHeight)
		{
			resize(newWidth, newHeight, 1, 1.0);
		}

		public virtual int getWidth()
		{
			return width;
		}

		public virtual int getHeight()
		{
			return height;
		}

		public virtual void setClipRect(int left, int top, int right, int bottom)
		{
			clipLeft = Math.Max(0, left);
			clipTop = Math.Max(0, top);
			clipRight = Math.Min(width - 1, right);
			clipBottom = Math.Min(height - 1, bottom);
			chartCanvas.SetClipRect2(clipLeft, clipTop, clipRight, clipBottom);
		}

		internal int[] GetClipRect()
		{
			return new int[4]
			{
				clipLeft,
				clipTop,
				clipRight,
				clipBottom
			};
		}

		public virtual void setBgColor(int c)
		{
			chartCanvas.SetBgColor2(c);
		}

		public virtual void move(double xOffset, double yOffset, int bgColor, int ft, double blur)
		{
			chartCanvas.AffineTransform2(1.0, 0.0, xOffset, 0.0, 1.0, yOffset, bgColor, ft, blur);
		}

		public virtual void move(double xOffset, double yOffset, int bgColor, int ft)
		{
			move(xOffset, yOffset, bgColor, ft, 1.0);
		}

		public virtual void move(double xOffset, double yOffset, int bgColor)
		{
			move(xOffset, yOffset, bgColor, 1, 1.0);
		}

		public virtual void move(double xOffset, double yOffset)
		{
			move(xOffset, yOffset, 16777215, 1, 1.0);
		}

		public virtual void rotate(double angle, int bgColor, double cx, double cy, int ft, double blur)
		{
			if (cx == -1.0)
			{
				cx = (double)(width - 1) / 2.0;
			}
			if (cy == -1.0)
			{
				cy = (double)(height - 1) / 2.0;
			}
			double cosA = MathUtil.CosDeg(angle);
			double sinA = MathUtil.SinDeg(angle);
			double m11 = cosA;
			double m12 = sinA;
			double m13 = cx - cx * cosA - cy * sinA;
			double m21 = 0.0 - sinA;
			double m22 = cosA;
			double m23 = cy - cy * cosA + cx * sinA;
			chartCanvas.AffineTransform2(m11, m12, m13, m21, m22, m23, bgColor, ft, blur);
		}

		public virtual void rotate(double angle, int bgColor, double cx, double cy, int ft)
		{
			rotate(angle, bgColor, cx, cy, ft, 1.0);
		}

		public virtual void rotate(double angle, int bgColor, double cx, double cy)
		{
			rotate(angle, bgColor, cx, cy, 1, 1.0);
		}

		public virtual void rotate(double angle, int bgColor, double cx)
		{
			rotate(angle, bgColor, cx, -1.0, 1, 1.0);
		}

		public virtual void rotate(double angle, int bgColor)
		{
			rotate(angle, bgColor, -1.0, -1.0, 1, 1.0);
		}

		public virtual void rotate(double angle)
		{
			rotate(angle, 16777215, -1.0, -1.0, 1, 1.0);
		}

		public virtual void hFlip()
		{
			chartCanvas.AffineTransform2(-1.0, 0.0, (double)(width - 1), 0.0, 1.0, 0.0, -16777216, 1, 1.0);
		}

		public virtual void vFlip()
		{
			chartCanvas.AffineTransform2(1.0, 0.0, 0.0, 0.0, -1.0, (double)(height - 1), -16777216, 1, 1.0);
		}

		public virtual void clone(DrawArea d, int x, int y, int align, int newWidth, int newHeight, int ft, double blur)
		{
			if (newWidth == -1)
			{
				newWidth = width;
			}
			if (newHeight == -1)
			{
				newHeight = height;
			}
			if (newWidth <= 0)
			{
				newWidth = 1;
			}
			if (newHeight <= 0)
			{
				newHeight = 1;
			}
			x -= AlignOffsetX(newWidth, align);
			y -= AlignOffsetY(newHeight, align);
			d.chartCanvas.MergeWithScaling2(chartCanvas, x, y, newWidth, newHeight, 0);
		}

		public virtual void clone(DrawArea d, int x, int y, int align, int newWidth, int newHeight, int ft)
		{
			clone(d, x, y, align, newWidth, newHeight, ft, 1.0);
		}

		public virtual void clone(DrawArea d, int x, int y, int align, int newWidth, int newHeight)
		{
			clone(d, x, y, align, newWidth, newHeight, 1, 1.0);
		}

		public virtual void clone(DrawArea d, int x, int y, int align, int newWidth)
		{
			clone(d, x, y, align, newWidth, -1, 1, 1.0);
		}

		public virtual void clone(DrawArea d, int x, int y, int align)
		{
			clone(d, x, y, align, -1, -1, 1, 1.0);
		}

		public virtual void pixel(int x, int y, int c)
		{
			PrepareCanvas().h(x, y, getARGBColor(c));
		}

		public virtual int getPixel(int x, int y)
		{
			return PrepareCanvas().i(x, y);
		}

		internal void ResetCanvas()
		{
			chartCanvas.CommitPixels();
		}

		internal static int GetTextAntiAliasMode()
		{
			if (defaultTextAntiAlias == -1)
			{
				string setting = GetConfigValue("@TextAA");
				lock (typeof(DrawArea))
				{
					if (defaultTextAntiAlias != -1)
					{
						return defaultTextAntiAlias;
					}
					defaultTextAntiAlias = Chart.ClearTypeColor();
					if (setting != null)
					{
						setting = setting.Trim();
					}
					double gamma = 0.0;
					if (!MathUtil.IsNullOrEmpty(setting))
					{
						int comma = setting.IndexOf(",");
						if (comma >= 0)
						{
							gamma = MathUtil.ParseLeadingDouble(setting.Substring(comma + 1));
							setting = setting.Substring(0, comma).Trim();
						}
					}
					if (!MathUtil.IsNullOrEmpty(setting))
					{
						string mode = setting.ToLower();
						switch (mode)
						{
						case "noantialias":
							defaultTextAntiAlias = 0;
							break;
						case "antialias":
							defaultTextAntiAlias = 1;
							break;
						case "autoantialias":
						case "compatantialias":
							defaultTextAntiAlias = 2;
							break;
						case "cleartype":
							defaultTextAntiAlias = 3;
							break;
						case "cleartypemono":
							defaultTextAntiAlias = Chart.ClearTypeMono(gamma);
							break;
						case "cleartypecolor":
							defaultTextAntiAlias = Chart.ClearTypeColor(gamma);
							break;
						}
					}
				}
			}
			return defaultTextAntiAlias;
		}

		private int EffectiveTextAntiAlias()
		{
			int mode = antiAliasText;
			if (mode == 6)
			{
				mode = 2;
			}
			else if (mode == 2)
			{
				mode = GetTextAntiAliasMode();
			}
			return Chart.NormalizeAntiAlias(mode);
		}

		public virtual void hline(int x1, int x2, int y, int c)
		{
			c = getARGBColor(c);
			if (y >= clipTop && y <= clipBottom && c != -16777216)
			{
				if (x1 > x2)
				{
					int tmp = x1;
					x1 = x2;
					x2 = tmp;
				}
				x1 = Math.Max(x1, clipLeft);
				x2 = Math.Min(x2, clipRight);
				if (x1 <= x2)
				{
					chartCanvas.DrawLine(x1, y, x2, y, c, 1);
				}
			}
		}

		public virtual void vline(int y1, int y2, int x, int c)
		{
			c = getARGBColor(c);
			if (x >= clipLeft && x <= clipRight && c != -16777216)
			{
				if (y1 > y2)
				{
					int tmp = y1;
					y1 = y2;
					y2 = tmp;
				}
				y1 = Math.Max(y1, clipTop);
				y2 = Math.Min(y2, clipBottom);
				if (y1 <= y2)
				{
					chartCanvas.DrawLine(x, y1, x, y2, c, 1);
				}
			}
		}

		internal void FlushCanvas()
		{
			chartCanvas.FlushPolyline();
		}

		internal void DrawLineRaw(double x1, double y1, double x2, double y2, int color)
		{
			chartCanvas.AddPolylinePoint(x1, y1, x2, y2, color);
		}

		internal void DrawLineWidth(double x1, double y1, double x2, double y2, int color, int lineWidth)
		{
			color = getARGBColor(color);
			if (color != -16777216 && lineWidth > 0)
			{
				chartCanvas.AddColoredPolylinePoint(x1, y1, x2, y2, color, lineWidth);
			}
		}

		public virtual void line(double x1, double y1, double x2, double y2, int c, int lineWidth)
		{
			c = getARGBColor(c);
			if (c != -16777216 && lineWidth > 0)
			{
				lineWidth = Math.Min(lineWidth, Math.Max(width, height));
				if (!(x1 < 0.0 && x2 < 0.0) && !((double)(width - 1) < x1 && (double)(width - 1) < x2) && !(y1 < 0.0 && y2 < 0.0) && !((double)(height - 1) < y1 && (double)(height - 1) < y2))
				{
					chartCanvas.DrawLine(x1, y1, x2, y2, c, lineWidth);
				}
			}
		}

		public virtual void line(double x1, double y1, double x2, double y2, int c)
		{
			line(x1, y1, x2, y2, c, 1);
		}

		public virtual void arc(int cx, int cy, int rx, int ry, double a1, double a2, int c)
		{
			c = getARGBColor(c);
			if (rx > 0 && ry > 0 && cx + rx >= 0 && cy + ry >= 0 && cx - rx < width && cy - ry < height && c != -16777216)
			{
				a1 = MathUtil.Mod(a1, 360.0);
				a2 = MathUtil.Mod(a2, 360.0);
				double rad1 = MathUtil.toRadians(a1);
				double rad2 = MathUtil.toRadians(a2);
				double startX = (double)rx * Math.Sin(rad1);
				double startY = (double)ry * Math.Cos(rad1);
				double endX = (double)rx * Math.Sin(rad2);
				double endY = (double)ry * Math.Cos(rad2);
				startX = ((Math.Abs(startX) < 0.01) ? 0.0 : startX);
				startY = ((Math.Abs(startY) < 0.01) ? 0.0 : startY);
				endX = ((Math.Abs(endX) < 0.01) ? 0.0 : endX);
				endY = ((Math.Abs(endY) < 0.01) ? 0.0 : endY);
				ShapeBuilder builder = new ShapeBuilder(this);
				builder.AddArc(cx, cy, rx, ry, a1, a2, (double)cx + startX, (double)cy - startY, (double)cx + endX, (double)cy - endY, c, false);
				builder.Fill(-16777216, false, false);
			}
		}

		public virtual void rect(int x1, int y1, int x2, int y2, int edgeColor, int fillColor, int raisedEffect)
		{
			DrawRoundRect(x1, y1, x2, y2, 0, 0, 0, 0, edgeColor, fillColor, raisedEffect);
		}

		public virtual void rect(int x1, int y1, int x2, int y2, int edgeColor, int fillColor)
		{
			rect(x1, y1, x2, y2, edgeColor, fillColor, 0);
		}

		internal void DrawRoundRect(int x1, int y1, int x2, int y2, int rTopLeft, int rTopRight, int rBottomRight, int rBottomLeft, int edgeColor, int fillColor, int effect)
		{
			if (x1 > x2)
			{
				int tmpX = x1;
				x1 = x2;
				x2 = tmpX;
			}
			if (y1 > y2)
			{
				int tmpY = y1;
				y1 = y2;
				y2 = tmpY;
			}
			if (x1 > clipRight || x2 < clipLeft || y1 > clipBottom || y2 < clipTop)
			{
				return;
			}
			int w = x2 - x1;
			int h = y2 - y1;
			rTopLeft = MathUtil.Clamp(0, rTopLeft, Math.Min((rBottomLeft <= 0) ? h : (h / 2), (rTopRight <= 0) ? w : (w / 2)));
			rTopRight = MathUtil.Clamp(0, rTopRight, Math.Min((rBottomRight <= 0) ? h : (h / 2), (rTopLeft <= 0) ? w : (w / 2)));
			rBottomRight = MathUtil.Clamp(0, rBottomRight, Math.Min((rTopRight <= 0) ? h : (h / 2), (rBottomLeft <= 0) ? w : (w / 2)));
			rBottomLeft = MathUtil.Clamp(0, rBottomLeft, Math.Min((rTopLeft <= 0) ? h : (h / 2), (rBottomRight <= 0) ? w : (w / 2)));
			edgeColor = getARGBColor(edgeColor);
			fillColor = getARGBColor(fillColor);
			if (Chart.IsCylinderEffectCode(effect))
			{
				DrawLitRoundRect(x1, y1, x2, y2, rTopLeft, rTopRight, rBottomRight, rBottomLeft, edgeColor, fillColor, effect);
				return;
			}
			bool inverted = effect < 0;
			effect = Math.Abs(effect);
			int highBits = effect >> 16;
			int glassType = highBits & 3;
			int glassDir = (highBits >> 2) & 3;
			int depth = effect & 0xFFF;
			bool softEdge = Chart.isFlatLighting(effect);
			if (softEdge && depth == 0)
			{
				edgeColor = -16777216;
			}
			bool thickEdge = depth > 1 & softEdge && edgeColor != -16777216;
			if (edgeColor != -16777216 || fillColor != -16777216)
			{
				int fill = fillColor;
				if (fill != -16777216 && glassType != 0)
				{
					switch (glassDir)
					{
					case 1:
						fill = ResolveGradientColor(gradientStops, null, fillColor, 270.0, (double)(x2 - x1 + 1) / 256.0, x2, 0);
						break;
					case 2:
						fill = ResolveGradientColor(gradientStops, null, fillColor, 0.0, (double)(y2 - y1 + 1) / 256.0, 0, y1);
						break;
					case 3:
						fill = ResolveGradientColor(gradientStops, null, fillColor, 90.0, (double)(x2 - x1 + 1) / 256.0, x1, 0);
						break;
					default:
						fill = ResolveGradientColor(gradientStops, null, fillColor, 180.0, (double)(y2 - y1 + 1) / 256.0, 0, y2);
						break;
					}
				}
				if (!thickEdge)
				{
					FillRoundRect(x1, y1, x2, y2, rTopLeft, rTopRight, rBottomRight, rBottomLeft, edgeColor, fill);
				}
				else
				{
					int inset = inverted ? (-depth) : depth;
					inset -= MathUtil.Sign((double)inset);
					int ix1 = x1 + inset;
					int iy1 = y1 + inset;
					int ix2 = x2 - inset;
					int iy2 = y2 - inset;
					bool collapsed = ix1 >= ix2 || iy1 >= iy2;
					if (inset < 0)
					{
						FillRoundRect(x1, y1, x2, y2, rTopLeft, rTopRight, rBottomRight, rBottomLeft, fill, fill);
					}
					else if (!IsTransparentColor(edgeColor))
					{
						FillRoundRect(x1, y1, x2, y2, rTopLeft, rTopRight, rBottomRight, rBottomLeft, -16777216, fill);
					}
					else if (!collapsed)
					{
						FillRoundRect(ix1, iy1, ix2, iy2, rTopLeft - inset, rTopRight - inset, rBottomRight - inset, rBottomLeft - inset, fill, fill);
					}
					if (edgeColor != -16777216)
					{
						if (collapsed)
						{
							FillRoundRect(x1, y1, x2, y2, rTopLeft, rTopRight, rBottomRight, rBottomLeft, edgeColor, edgeColor);
						}
						else
						{
							ShapeBuilder builder = new ShapeBuilder(this);
							AddRoundRectPath(builder, x1, y1, x2, y2, rTopLeft, rTopRight, rBottomRight, rBottomLeft, edgeColor);
							AddRoundRectPath(builder, ix1, iy1, ix2, iy2, rTopLeft - ((rTopLeft == 0 && inset < 0) ? 0 : inset), rTopRight - ((rTopRight == 0 && inset < 0) ? 0 : inset), rBottomRight - ((rBottomRight == 0 && inset < 0) ? 0 : inset), rBottomLeft - ((rBottomLeft == 0 && inset < 0) ? 0 : inset), edgeColor);
							builder.Fill(edgeColor, true, false);
						}
					}
				}
			}
			if (effect != 0)
			{
				if (glassType != 0 && glassType != 1)
				{
					int alpha = 96;
					if ((fillColor & -65536) != -131072)
					{
						int luminance = ((((fillColor >> 16) & 0xFF) * 5 + ((fillColor >> 8) & 0xFF) * 9 + (fillColor & 0xFF) * 2) >> 4);
						if (luminance >= 204)
						{
							alpha = 32;
						}
						else if (luminance >= 187)
						{
							alpha = 64;
						}
					}
					int direction;
					int cornerA;
					int cornerB;
					switch (glassDir)
					{
					case 1:
						direction = 4;
						cornerA = rBottomLeft;
						cornerB = rTopLeft;
						break;
					case 2:
						direction = 2;
						cornerA = rBottomRight;
						cornerB = rBottomLeft;
						break;
					case 3:
						direction = 6;
						cornerA = rTopRight;
						cornerB = rBottomRight;
						break;
					default:
						direction = 8;
						cornerA = rTopLeft;
						cornerB = rTopRight;
						break;
					}
					DrawGlassHighlight(x1, y1, x2, y2, cornerA, cornerB, edgeColor != -16777216, alpha, (glassType == 2) ? 35 : 48, direction);
				}
				if ((effect & 0x1000) != 0)
				{
					if (depth <= 50)
					{
						depth = Math.Max(0, (Math.Min(x2 - x1, y2 - y1) * depth + 50) / 100);
					}
					else
					{
						depth -= 50;
					}
				}
				if (!softEdge)
				{
					int light = inverted ? 0 : 16777215;
					int dark = inverted ? 16777215 : 0;
					int fillShade = ((effect & 0x100000) == 0) ? light : (-16777216);
					int topShade = ((effect & 0x800000) == 0) ? light : dark;
					int rightShade = ((effect & 0x400000) != 0) ? light : dark;
					int bottomShade = ((effect & 0x200000) != 0) ? light : dark;
					int[] steps = ((effect & 0x2000) != 0) ? RaisedAlphaSteps : FlatAlphaSteps;
					for (int i = 0; i < depth; i++)
					{
						x1++;
						y1++;
						x2--;
						y2--;
						rTopLeft--;
						rTopRight--;
						rBottomRight--;
						rBottomLeft--;
						if (x1 >= x2 || y1 >= y2)
						{
							break;
						}
						int stepAlpha = steps[0];
						if (depth > 1 && steps.Length > 1)
						{
							double pos = (double)i * (double)(steps.Length - 1) / (double)(depth - 1);
							int idx = (int)pos;
							stepAlpha = ((idx < steps.Length - 1) ? ((int)Math.Round((double)steps[idx] * (1.0 + (double)idx - pos) + (double)steps[idx + 1] * (pos - (double)idx))) : steps[steps.Length - 1]);
						}
						stepAlpha <<= 24;
						FillRoundRectEdges(x1, y1, x2, y2, rTopLeft, rTopRight, rBottomRight, rBottomLeft, topShade | stepAlpha, fillShade | stepAlpha, bottomShade | stepAlpha, rightShade | stepAlpha, -16777216);
					}
				}
			}
		}

		internal void DrawRoundRectEdges(int x1, int y1, int x2, int y2, int rTopLeft, int rTopRight, int rBottomRight, int rBottomLeft, int edgeWidth, int color, int outerColor, int innerColor)
		{
			color = getARGBColor(color);
			outerColor = getARGBColor(outerColor);
			innerColor = getARGBColor(innerColor);
			if (edgeWidth <= 0)
			{
				return;
			}
			edgeWidth--;
			int ix1 = x1 + edgeWidth;
			int iy1 = y1 + edgeWidth;
			int ix2 = x2 - edgeWidth;
			int iy2 = y2 - edgeWidth;
			if (color != -16777216)
			{
				int outline = (outerColor == -16777216) ? color : (-16777216);
				int inner = (innerColor == -16777216) ? color : innerColor;
				if (ix1 >= ix2 || iy1 >= iy2)
				{
					FillRoundRect(x1, y1, x2, y2, 0, 0, 0, 0, outline, color);
				}
				else
				{
					ShapeBuilder builder = new ShapeBuilder(this);
					AddRoundRectPath(builder, x1, y1, x2, y2, 0, 0, 0, 0, outline);
					AddRoundRectPath(builder, ix1, iy1, ix2, iy2, rTopLeft - edgeWidth, rTopRight - edgeWidth, rBottomRight - edgeWidth, rBottomLeft - edgeWidth, inner);
					builder.Fill(color, true, false);
				}
			}
			if (outerColor != -16777216)
			{
				FillRoundRect(x1, y1, x2, y2, rTopLeft, rTopRight, rBottomRight, rBottomLeft, outerColor, -16777216);
			}
		}

		private void AddRoundRectPath(ShapeBuilder builder, int x1, int y1, int x2, int y2, int rTopLeft, int rTopRight, int rBottomRight, int rBottomLeft, int color)
		{
			rTopLeft = Math.Max(0, rTopLeft);
			rTopRight = Math.Max(0, rTopRight);
			rBottomRight = Math.Max(0, rBottomRight);
			rBottomLeft = Math.Max(0, rBottomLeft);
			builder.AddLine(x1, y2 - rBottomLeft, x1, y1 + rTopLeft, color, true);
			if (rTopLeft > 0)
			{
				builder.AddEllipse(x1 + rTopLeft, y1 + rTopLeft, rTopLeft, rTopLeft, x1, y1 + rTopLeft, x1 + rTopLeft, y1, color);
			}
			builder.AddLine(x1 + rTopLeft, y1, x2 - rTopRight, y1, color, true);
			if (rTopRight > 0)
			{
				builder.AddEllipse(x2 - rTopRight, y1 + rTopRight, rTopRight, rTopRight, x2 - rTopRight, y1, x2, y1 + rTopRight, color);
			}
			builder.AddLine(x2, y1 + rTopRight, x2, y2 - rBottomRight, color, true);
			if (rBottomRight > 0)
			{
				builder.AddEllipse(x2 - rBottomRight, y2 - rBottomRight, rBottomRight, rBottomRight, x2, y2 - rBottomRight, x2 - rBottomRight, y2, color);
			}
			builder.AddLine(x2 - rBottomRight, y2, x1 + rBottomLeft, y2, color, true);
			if (rBottomLeft > 0)
			{
				builder.AddEllipse(x1 + rBottomLeft, y2 - rBottomLeft, rBottomLeft, rBottomLeft, x1 + rBottomLeft, y2, x1, y2 - rBottomLeft, color);
			}
		}

		private void DrawLitRoundRect(int x1, int y1, int x2, int y2, int rTopLeft, int rTopRight, int rBottomRight, int rBottomLeft, int edgeColor, int fillColor, int effect)
		{
			if (edgeColor != -16777216 || fillColor != -16777216)
			{
				if (fillColor != -16777216)
				{
					int direction = Chart.CylinderDirectionCode(effect);
					switch (direction)
					{
					default:
						direction = ((x2 - x1 >= y2 - y1) ? 4 : 8);
						break;
					case 4:
					case 8:
						break;
					}
					if (direction == 4)
					{
						int[] lighting = Chart.BuildPhongLightingTable(effect, (y2 - y1) / 2 + 1, 0);
						fillColor = linearLightingColor(lighting, null, fillColor, 0, y1, 0, y2);
					}
					else
					{
						int[] lighting = Chart.BuildPhongLightingTable(effect, (x2 - x1) / 2 + 1, 0);
						fillColor = linearLightingColor(lighting, null, fillColor, x1, 0, x2, 0);
					}
				}
				FillRoundRect(x1, y1, x2, y2, rTopLeft, rTopRight, rBottomRight, rBottomLeft, edgeColor, fillColor);
			}
		}

		private void DrawGlassHighlight(int x1, int y1, int x2, int y2, int radiusA, int radiusB, bool hasEdge, int alpha, int percent, int direction)
		{
			int length = y2 - y1;
			int breadth = x2 - x1;
			if (direction == 4 || direction == 6)
			{
				int tmp = length;
				length = breadth;
				breadth = tmp;
			}
			int minSide = Math.Min(length, breadth);
			int margin = MathUtil.Clamp(hasEdge ? 1 : 2, (minSide <= 40) ? ((minSide + 5) / 10) : (minSide / 20 + 2), Math.Min(radiusA, radiusB) / 5 + 2);
			int thickness = Math.Max(2, length * percent / 100 - margin);
			int insetA = ComputeHighlightInset(margin, thickness, breadth, radiusA, out int cornerA1, out int cornerA2);
			int insetB = ComputeHighlightInset(margin, thickness, breadth, radiusB, out int cornerB1, out int cornerB2);
			if (breadth >= insetA + insetB)
			{
				int[] stops = new int[4]
				{
					0,
					(alpha << 24) | 0xFFFFFF,
					256,
					(Math.Max(128, alpha + 64) << 24) | 0xFFFFFF
				};
				switch (direction)
				{
				case 4:
				{
					int leftColor = gradientColor(stops, 270.0, (double)thickness / 255.0, x1 + margin, 0);
					FillRoundRect(x1 + margin, y1 + insetB, x1 + margin + thickness, y2 - insetA, cornerB1, cornerB2, cornerA2, cornerA1, leftColor, leftColor);
					break;
				}
				case 2:
				{
					int bottomColor = gradientColor(stops, 180.0, (double)thickness / 255.0, 0, y2 - margin);
					FillRoundRect(x1 + insetB, y2 - margin - thickness, x2 - insetA, y2 - margin, cornerB2, cornerA2, cornerA1, cornerB1, bottomColor, bottomColor);
					break;
				}
				case 6:
				{
					int rightColor = gradientColor(stops, 90.0, (double)thickness / 255.0, x2 - margin, 0);
					FillRoundRect(x2 - margin - thickness, y1 + insetA, x2 - margin, y2 - insetB, cornerA2, cornerA1, cornerB1, cornerB2, rightColor, rightColor);
					break;
				}
				default:
				{
					int topColor = gradientColor(stops, 0.0, (double)thickness / 255.0, 0, y1 + margin);
					FillRoundRect(x1 + insetA, y1 + margin, x2 - insetB, y1 + margin + thickness, cornerA1, cornerB1, cornerA2, cornerB2, topColor, topColor);
					break;
				}
				}
			}
		}

		private int ComputeHighlightInset(int margin, int thickness, int breadth, int radius, out int cornerMain, out int cornerSide)
		{
			int inset = margin + ((radius > 3) ? 1 : 0);
			int limit = Math.Max(0, Math.Min((breadth - inset * 2) / 2, thickness));
			int minRadius = Math.Min(3, radius);
			int main = Math.Min(limit, Math.Max(minRadius, radius - margin));
			int side = Math.Min(Math.Max(0, thickness - main), Math.Max(minRadius, main / 2));
			int budget = inset - margin + 1;
			while (side < 3 && main > 3)
			{
				side++;
				if (--main >= 5 && --budget >= 0)
				{
					continue;
				}
				inset++;
			}
			cornerMain = main;
			cornerSide = side;
			return inset;
		}

		private void FillRoundRect(int x1, int y1, int x2, int y2, int rTopLeft, int rTopRight, int rBottomRight, int rBottomLeft, int edgeColor, int fillColor)
		{
			FillRoundRectEdges(x1, y1, x2, y2, rTopLeft, rTopRight, rBottomRight, rBottomLeft, edgeColor, edgeColor, edgeColor, edgeColor, fillColor);
		}

		private void FillRoundRectEdges(int x1, int y1, int x2, int y2, int rTopLeft, int rTopRight, int rBottomRight, int rBottomLeft, int topColor, int leftColor, int bottomColor, int rightColor, int fillColor)
		{
			rTopLeft = Math.Max(rTopLeft, 0);
			rTopRight = Math.Max(rTopRight, 0);
			rBottomRight = Math.Max(rBottomRight, 0);
			rBottomLeft = Math.Max(rBottomLeft, 0);
			chartCanvas.DrawRoundedRect(x1, y1, x2, y2, rTopLeft, rTopRight, rBottomRight, rBottomLeft, topColor, leftColor, bottomColor, rightColor, fillColor);
		}

		internal void SetShadow(int left, int top, int right, int bottom, int color)
		{
			color = getARGBColor(color);
			marginLeft = (left = Math.Max(0, left));
			marginTop = (top = Math.Max(0, top));
			marginRight = (right = Math.Max(0, right));
			marginBottom = (bottom = Math.Max(0, bottom));
			if (left != 0 || top != 0 || right != 0 || bottom != 0)
			{
				chartCanvas.SetRoundedClip(left, top, right, bottom, color);
			}
		}

		internal void SetMargins(int color, int offsetX, int offsetY, int blur, int extra)
		{
			chartCanvas.SetDropShadow(color, offsetX, offsetY, blur, extra);
			int currentWidth = getWidth();
			int currentHeight = getHeight();
			int left = Math.Max(0, blur - offsetX);
			int top = Math.Max(0, blur - offsetY);
			int right = Math.Max(0, blur + offsetX);
			int bottom = Math.Max(0, blur + offsetY);
			SetDimensions(currentWidth + left + right, currentHeight + top + bottom);
		}

		public virtual void polygon(object[] points, int edgeColor, int fillColor)
		{
			if (points == null)
			{
				return;
			}
			int count = points.Length;
			if (count == 0)
			{
				return;
			}
			int[] xs = new int[count];
			int[] ys = new int[count];
			for (int i = 0; i < count; i++)
			{
				int[] point = (int[])points[i];
				xs[i] = point[0];
				ys[i] = point[1];
			}
			polygon(xs, ys, edgeColor, fillColor);
		}

		public virtual void polygon(double[] x, double[] y, int edgeColor, int fillColor)
		{
			if (x != null && y != null)
			{
				edgeColor = getARGBColor(edgeColor);
				fillColor = getARGBColor(fillColor);
				int count = Math.Min(x.Length, y.Length);
				if (count >= 3 && (edgeColor != -16777216 || fillColor != -16777216))
				{
					ShapeBuilder builder = new ShapeBuilder(this);
					double prevX = x[count - 1];
					double prevY = y[count - 1];
					for (int i = 0; i < count; i++)
					{
						builder.AddLine(prevX, prevY, x[i], y[i], edgeColor, false);
						prevX = x[i];
						prevY = y[i];
					}
					builder.Fill(fillColor, false, false);
				}
			}
		}

		public virtual void polygon(int[] x, int[] y, int edgeColor, int fillColor)
		{
			if (x == null || y == null)
			{
				return;
			}
			double[] xs = new double[x.Length];
			for (int i = 0; i < x.Length; i++)
			{
				xs[i] = x[i];
			}
			double[] ys = new double[y.Length];
			for (int j = 0; j < y.Length; j++)
			{
				ys[j] = y[j];
			}
			polygon(xs, ys, edgeColor, fillColor);
		}

		internal void DrawPolygonList(List<double> points, int edgeColor, int fillColor)
		{
			if (points != null && 0 < points.Count)
			{
				double[] xs = new double[points.Count / 2];
				double[] ys = new double[xs.Length];
				for (int i = 0; i < xs.Length; i++)
				{
					xs[i] = points[i * 2];
					ys[i] = points[i * 2 + 1];
				}
				polygon(xs, ys, edgeColor, fillColor);
			}
		}

		public void polyShape(int[] xy, int edgeColor, int fillColor)
		{
			DrawPolyShape(xy, 0.0, 0.0, 0.0, 1.0, 1.0, edgeColor, fillColor);
		}

		internal void DrawPolyShape(int[] xy, double originX, double originY, double angle, double scaleX, double scaleY, int edgeColor, int fillColor)
		{
			edgeColor = getARGBColor(edgeColor);
			fillColor = getARGBColor(fillColor);
			if (xy == null || (edgeColor == -16777216 && fillColor == -16777216))
			{
				return;
			}
			double cosA = MathUtil.CosDeg(angle);
			double sinA = MathUtil.SinDeg(angle);
			ShapeBuilder builder = new ShapeBuilder(this);
			int start = 0;
			int end = 0;
			while (start < xy.Length)
			{
				for (end = start; end < xy.Length && xy[end] > -1073741823; end++)
				{
				}
				int count = end - start;
				if (count >= 6)
				{
					double px = (double)xy[end - 2 - count % 2] * scaleX;
					double py = (double)xy[end - 1 - count % 2] * scaleY;
					double prevX = MathUtil.normalized(originX + cosA * px + sinA * py, 0.1);
					double prevY = MathUtil.normalized(originY + sinA * px - cosA * py, 0.1);
					for (int i = start + 1; i < end; i += 2)
					{
						px = (double)xy[i - 1] * scaleX;
						py = (double)xy[i] * scaleY;
						double nextX = MathUtil.normalized(originX + cosA * px + sinA * py, 0.1);
						double nextY = MathUtil.normalized(originY + sinA * px - cosA * py, 0.1);
						builder.AddLine(prevX, prevY, nextX, nextY, edgeColor, false);
						prevX = nextX;
						prevY = nextY;
					}
				}
				else if (count >= 3)
				{
					int ex = MathUtil.RoundToInt(originX + (double)xy[start] * scaleX);
					int ey = MathUtil.RoundToInt(originY - (double)xy[start + 1] * scaleY);
					int erx = (int)((double)xy[start + 2] * scaleX);
					int ery = (count == 4) ? ((int)((double)xy[start + 3] * scaleY)) : erx;
					builder.AddEllipse(ex, ey, erx, ery, ex, ey - ery, ex, ey + ery, edgeColor);
					builder.AddEllipse(ex, ey, erx, ery, ex, ey + ery, ex, ey - ery, edgeColor);
				}
				start = end + 1;
			}
			builder.Fill(fillColor, false, false);
		}

		internal void SmoothCurve(List<double> output, List<double> points)
		{
			for (int i = 0; i < points.Count - 7; i += 2)
			{
				AddCurveSegment(output, points[i], points[i + 1], points[i + 2], points[i + 3], points[i + 4], points[i + 5], points[i + 6], points[i + 7]);
			}
			if (points.Count > 7 && output.Count > 1 && (points[points.Count - 4] != output[output.Count - 2] || points[points.Count - 3] != output[output.Count - 1]))
			{
				output.Add(points[points.Count - 4]);
				output.Add(points[points.Count - 3]);
			}
		}

		private void AddCurveSegment(List<double> output, double x0, double y0, double x1, double y1, double x2, double y2, double x3, double y3)
		{
			double midDx = x2 - x1;
			double midDy = y2 - y1;
			double midLength = Math.Sqrt(midDx * midDx + midDy * midDy);
			if (midLength != 0.0)
			{
				double inDx = x1 - x0;
				double inDy = y1 - y0;
				double outDx = x3 - x2;
				double outDy = y3 - y2;
				double inLength = Math.Sqrt(inDx * inDx + inDy * inDy);
				double outLength = Math.Sqrt(outDx * outDx + outDy * outDy);
				double startTx = (inDx * midLength + midDx * inLength) / (inLength + midLength);
				double startTy = (inDy * midLength + midDy * inLength) / (inLength + midLength);
				double endTx = (outDx * midLength + midDx * outLength) / (midLength + outLength);
				double endTy = (outDy * midLength + midDy * outLength) / (midLength + outLength);
				SubdivideCurve(output, x1, y1, startTx, startTy, x2, y2, endTx, endTy, 10);
			}
		}

		private void SubdivideCurve(List<double> output, double x1, double y1, double tx1, double ty1, double x2, double y2, double tx2, double ty2, int depth)
		{
			if (depth > 0)
			{
				double dx = x2 - x1;
				double devX1 = dx - tx1;
				double devX2 = dx - tx2;
				double dy = y2 - y1;
				double devY1 = dy - ty1;
				double devY2 = dy - ty2;
				if (depth <= 0 || (Math.Max(devX1 * devX1, devX2 * devX2) + Math.Max(devY1 * devY1, devY2 * devY2)) <= 2.0)
				{
					output.Add(x1);
					output.Add(y1);
					return;
				}
				double midX = (tx1 - tx2 + 4.0 * (x2 + x1)) / 8.0;
				double midTx = (0.0 - tx1 - tx2 + 6.0 * (x2 - x1)) / 4.0;
				double midY = (ty1 - ty2 + 4.0 * (y2 + y1)) / 8.0;
				double midTy = (0.0 - ty1 - ty2 + 6.0 * (y2 - y1)) / 4.0;
				SubdivideCurve(output, x1, y1, tx1 / 2.0, ty1 / 2.0, midX, midY, midTx / 2.0, midTy / 2.0, depth - 1);
				SubdivideCurve(output, midX, midY, midTx / 2.0, midTy / 2.0, x2, y2, tx2 / 2.0, ty2 / 2.0, depth - 1);
			}
		}

		internal void DrawPolygonRaw(double[] x, double[] y, int color)
		{
			color = getARGBColor(color);
			if (color != -16777216)
			{
				chartCanvas.DrawExactPolygon(x, y, color);
			}
		}

		internal void DrawPolygonPoint(double x1, double y1, double v1, double x2, double y2, double v2, double x3, double y3, double v3, int color)
		{
			color = getARGBColor(color);
			if (color != -16777216)
			{
				chartCanvas.DrawGouraudTriangle(x1, y1, v1, x2, y2, v2, x3, y3, v3, color);
			}
		}

		public virtual void surface(double x1, double y1, double x2, double y2, int depthX, int depthY, int edgeColor, int fillColor)
		{
			DrawSurfaceSlab(x1, y1, x2, y2, depthX, depthY, edgeColor, fillColor, false);
		}

		internal void DrawSurfaceSlab(double x1, double y1, double x2, double y2, int depthX, int depthY, int edgeColor, int fillColor, bool skew)
		{
			double[] xs = new double[4];
			double[] ys = new double[4];
			xs[0] = x1;
			ys[0] = y1;
			xs[1] = x1 + (double)depthX;
			ys[1] = y1 - (double)depthY;
			xs[2] = x2 + (double)depthX;
			ys[2] = y2 - (double)depthY;
			xs[3] = x2;
			ys[3] = y2;
			edgeColor = getARGBColor(edgeColor);
			fillColor = getARGBColor(fillColor);
			int edge;
			int fill;
			if (Math.Abs(y1 - y2) > Math.Abs(x1 - x2))
			{
				int shear = (skew && depthX != 0) ? (depthY * 4096 / depthX) : 4096;
				edge = DynamicColorFromShape(edgeColor, 4096.0, 0.0, 0.0, shear, 4096.0, -(int)((double)shear * x1));
				fill = ((edgeColor == fillColor) ? edge : DynamicColorFromShape(fillColor, 4096.0, 0.0, 0.0, shear, 4096.0, -(int)((double)shear * x1)));
			}
			else
			{
				int shear = (skew && depthY != 0) ? (depthX * 4096 / depthY) : 4096;
				edge = DynamicColorFromShape(edgeColor, 4096.0, shear, -(int)((double)shear * y1), 0.0, 4096.0, 0.0);
				fill = ((edgeColor == fillColor) ? edge : DynamicColorFromShape(fillColor, 4096.0, shear, -(int)((double)shear * y1), 0.0, 4096.0, 0.0));
			}
			polygon(xs, ys, edge, fill);
			if (fill != fillColor && fill != edge)
			{
				freeColor(fill);
			}
			if (edge != edgeColor)
			{
				freeColor(edge);
			}
		}

		public virtual void sector(int cx, int cy, int rx, int ry, double a1, double a2, int edgeColor, int fillColor)
		{
			DrawSectorRaw(cx, cy, rx, ry, 0, 0, a1, a2, edgeColor, fillColor);
		}

		public virtual void cylinder(int cx, int cy, int rx, int ry, double a1, double a2, int depthX, int depthY, int edgeColor, int fillColor)
		{
			edgeColor = getARGBColor(edgeColor);
			fillColor = getARGBColor(fillColor);
			if (cx + rx >= 0 && cy + ry >= 0 && cx - rx < width && cy - ry < height && (edgeColor != -16777216 || fillColor != -16777216))
			{
				a1 = MathUtil.Mod(a1, 360.0);
				a2 = MathUtil.Mod(a2, 360.0);
				double rad1 = MathUtil.toRadians(a1);
				double rad2 = MathUtil.toRadians(a2);
				double startX = (double)rx * Math.Sin(rad1);
				double startY = (double)ry * Math.Cos(rad1);
				double endX = (double)rx * Math.Sin(rad2);
				double endY = (double)ry * Math.Cos(rad2);
				startX = ((Math.Abs(startX) < 0.01) ? 0.0 : startX);
				startY = ((Math.Abs(startY) < 0.01) ? 0.0 : startY);
				endX = ((Math.Abs(endX) < 0.01) ? 0.0 : endX);
				endY = ((Math.Abs(endY) < 0.01) ? 0.0 : endY);
				ShapeBuilder builder = new ShapeBuilder(this);
				int backX = cx + depthX;
				int backY = cy + depthY;
				builder.AddArc(cx, cy, rx, ry, a1, a2, (double)cx + startX, (double)cy - startY, (double)cx + endX, (double)cy - endY, edgeColor, false);
				builder.AddLine(cx + endX, cy - endY, backX + endX, backY - endY, edgeColor, true);
				builder.AddArc(backX, backY, rx, ry, a1, a2, (double)backX + startX, (double)backY - startY, (double)backX + endX, (double)backY - endY, edgeColor, true);
				builder.AddLine((double)backX + startX, (double)backY - startY, (double)cx + startX, (double)cy - startY, edgeColor, true);
				builder.Fill(fillColor, false, false);
			}
		}

		internal void DrawSectorRaw(int cx, int cy, int rx, int ry, int innerRx, int innerRy, double a1, double a2, int edgeColor, int fillColor)
		{
			DrawSectorFull(cx, cy, rx, ry, innerRx, innerRy, a1, a2, edgeColor, edgeColor, edgeColor, edgeColor, 1, fillColor);
		}

		internal void DrawSectorFull(int cx, int cy, int rx, int ry, int innerRx, int innerRy, double a1, double a2, int startEdge, int endEdge, int outerEdge, int innerEdge, int edgeWidth, int fillColor)
		{
			a1 = MathUtil.Mod(a1, 360.0);
			a2 = MathUtil.Mod(a2, 360.0);
			startEdge = ((edgeWidth < 1) ? fillColor : getARGBColor(startEdge));
			endEdge = ((edgeWidth < 1) ? fillColor : getARGBColor(endEdge));
			outerEdge = ((edgeWidth < 1) ? fillColor : getARGBColor(outerEdge));
			innerEdge = ((edgeWidth < 1) ? fillColor : getARGBColor(innerEdge));
			fillColor = getARGBColor(fillColor);
			if (rx < innerRx)
			{
				MathUtil.Swap<int>(ref rx, ref innerRx);
			}
			if (ry < innerRy)
			{
				MathUtil.Swap<int>(ref ry, ref innerRy);
			}
			if (((cx + rx < 0 || cy + ry < 0 || cx - rx >= width || cy - ry >= height) && (cx + innerRx < 0 || cy + innerRy < 0 || cx - innerRx >= width || cy - innerRy >= height)) || (startEdge == -16777216 && endEdge == -16777216 && outerEdge == -16777216 && innerEdge == -16777216 && fillColor == -16777216))
			{
				return;
			}
			if (edgeWidth <= 1)
			{
				ShapeBuilder builder = new ShapeBuilder(this);
				AddSectorPath(builder, cx, cy, rx, ry, innerRx, innerRy, a1, a2, startEdge, endEdge, outerEdge, innerEdge);
				builder.Fill(fillColor, false, false);
				return;
			}
			int edge = outerEdge;
			if (!IsTransparentColor(edge))
			{
				DrawSectorRaw(cx, cy, rx, ry, innerRx, innerRy, a1, a2, fillColor, fillColor);
			}
			ShapeBuilder edgeBuilder = new ShapeBuilder(this);
			double startRad = MathUtil.toRadians(a1);
			double endRad = MathUtil.toRadians(a2);
			double sinStart = Math.Sin(startRad);
			double cosStart = Math.Cos(startRad);
			double sinEnd = Math.Sin(endRad);
			double cosEnd = Math.Cos(endRad);
			double span = MathUtil.Mod(a2 - a1, 360.0);
			double midRad = ImageMapUtil.MiddleAngle(startRad, endRad);
			double tipDistance = (startRad == endRad) ? rx : ((double)edgeWidth / Math.Sin(midRad - startRad));
			if (rx - innerRx <= edgeWidth * 2 || (span <= 180.0 && tipDistance + (double)edgeWidth >= (double)rx))
			{
				AddSectorPath(edgeBuilder, cx, cy, rx, ry, innerRx, innerRy, a1, a2, edge, edge, edge, edge);
				edgeBuilder.Fill(edge, false, false);
				return;
			}
			int bandRy = Math.Max(0, ry - (edgeWidth * ry + rx / 2) / rx);
			int bandRx = rx - edgeWidth;
			double ratio = (double)bandRy / (double)bandRx;
			double reach = Math.Sqrt(bandRx * bandRx - edgeWidth * edgeWidth);
			double startX = reach * sinStart + (double)edgeWidth * cosStart;
			double startY = (reach * cosStart - (double)edgeWidth * sinStart) * ratio;
			double endX = reach * sinEnd - (double)edgeWidth * cosEnd;
			double endY = (reach * cosEnd + (double)edgeWidth * sinEnd) * ratio;
			edgeBuilder.AddArc(cx, cy, bandRx, bandRy, MathUtil.DirectionAngle(startX, startY), MathUtil.DirectionAngle(endX, endY), (double)cx + startX, (double)cy - startY, (double)cx + endX, (double)cy - endY, edge, false);
			if ((innerRx > 0 && span < 180.0 && tipDistance >= (double)(innerRx + edgeWidth)) || (innerRx == 0 && span <= 300.0 && tipDistance < (double)rx))
			{
				double tipX = tipDistance * Math.Sin(midRad);
				double tipY = tipDistance * ratio * Math.Cos(midRad);
				edgeBuilder.AddLine((double)cx + endX, (double)cy - endY, (double)cx + tipX, (double)cy - tipY, edge, true);
				edgeBuilder.AddLine((double)cx + tipX, (double)cy - tipY, (double)cx + startX, (double)cy - startY, edge, true);
			}
			else
			{
				int holeRy = innerRy + (int)MathUtil.Round((double)edgeWidth * ((innerRx == 0) ? ratio : ((double)innerRy / (double)innerRx)));
				int holeRx = innerRx + edgeWidth;
				double holeRatio = (double)holeRy / (double)holeRx;
				double holeReach = Math.Sqrt(holeRx * holeRx - edgeWidth * edgeWidth);
				double holeStartX = holeReach * sinStart + (double)edgeWidth * cosStart;
				double holeStartY = (holeReach * cosStart - (double)edgeWidth * sinStart) * holeRatio;
				double holeEndX = holeReach * sinEnd - (double)edgeWidth * cosEnd;
				double holeEndY = (holeReach * cosEnd + (double)edgeWidth * sinEnd) * holeRatio;
				edgeBuilder.AddLine((double)cx + endX, (double)cy - endY, (double)cx + holeEndX, (double)cy - holeEndY, edge, true);
				edgeBuilder.AddArc(cx, cy, holeRx, holeRy, MathUtil.DirectionAngle(holeStartX, holeStartY), MathUtil.DirectionAngle(holeEndX, holeEndY), (double)cx + holeStartX, (double)cy - holeStartY, (double)cx + holeEndX, (double)cy - holeEndY, edge, true);
				edgeBuilder.AddLine((double)cx + holeStartX, (double)cy - holeStartY, (double)cx + startX, (double)cy - startY, edge, true);
			}
			if (IsTransparentColor(edge))
			{
				edgeBuilder.Fill(fillColor, false, true);
			}
			AddSectorPath(edgeBuilder, cx, cy, rx, ry, innerRx, innerRy, a1, a2, edge, edge, edge, edge);
			edgeBuilder.Fill(edge, false, false);
		}

		private void AddSectorPath(ShapeBuilder builder, int cx, int cy, int rx, int ry, int innerRx, int innerRy, double a1, double a2, int startEdge, int endEdge, int outerEdge, int innerEdge)
		{
			double rad1 = MathUtil.toRadians(a1);
			double rad2 = MathUtil.toRadians(a2);
			double sin1 = Math.Sin(rad1);
			double cos1 = Math.Cos(rad1);
			double sin2 = Math.Sin(rad2);
			double cos2 = Math.Cos(rad2);
			double outerStartX = (double)rx * sin1;
			double outerStartY = (double)ry * cos1;
			double outerEndX = (double)rx * sin2;
			double outerEndY = (double)ry * cos2;
			double innerStartX = (double)innerRx * sin1;
			double innerStartY = (double)innerRy * cos1;
			double innerEndX = (double)innerRx * sin2;
			double innerEndY = (double)innerRy * cos2;
			outerStartX = ((Math.Abs(outerStartX) < 0.01) ? 0.0 : outerStartX);
			outerStartY = ((Math.Abs(outerStartY) < 0.01) ? 0.0 : outerStartY);
			outerEndX = ((Math.Abs(outerEndX) < 0.01) ? 0.0 : outerEndX);
			outerEndY = ((Math.Abs(outerEndY) < 0.01) ? 0.0 : outerEndY);
			innerStartX = ((Math.Abs(innerStartX) < 0.01) ? 0.0 : innerStartX);
			innerStartY = ((Math.Abs(innerStartY) < 0.01) ? 0.0 : innerStartY);
			innerEndX = ((Math.Abs(innerEndX) < 0.01) ? 0.0 : innerEndX);
			innerEndY = ((Math.Abs(innerEndY) < 0.01) ? 0.0 : innerEndY);
			builder.AddArc(cx, cy, rx, ry, a1, a2, (double)cx + outerStartX, (double)cy - outerStartY, (double)cx + outerEndX, (double)cy - outerEndY, outerEdge, false);
			builder.AddLine((double)cx + outerEndX, (double)cy - outerEndY, (double)cx + innerEndX, (double)cy - innerEndY, endEdge, true);
			if (innerRx != 0 || innerRy != 0)
			{
				builder.AddArc(cx, cy, innerRx, innerRy, a1, a2, (double)cx + innerStartX, (double)cy - innerStartY, (double)cx + innerEndX, (double)cy - innerEndY, innerEdge, true);
			}
			builder.AddLine((double)cx + innerStartX, (double)cy - innerStartY, (double)cx + outerStartX, (double)cy - outerStartY, startEdge, true);
		}

		public virtual void circleSegment(int cx, int cy, int r, double a1, double a2, int fillColor, int edgeColor, int edgeWidth)
		{
			edgeWidth = -edgeWidth;
			edgeColor = getARGBColor(edgeColor);
			fillColor = getARGBColor(fillColor);
			if (((edgeColor != -16777216 && edgeWidth != 0) || fillColor != -16777216) && r >= 0)
			{
				if (edgeColor == -16777216)
				{
					edgeWidth = 0;
				}
				int outer = r + Math.Max(0, edgeWidth);
				if (outer > 0 && cx + outer >= 0 && cy + outer >= 0 && cx - outer < width && cy - outer < height)
				{
					double span = a2 - a1;
					a1 = MathUtil.Mod(a1, 360.0);
					a2 = MathUtil.Mod(a2, 360.0);
					if ((a1 == a2 && 0.0 != span) || (MathUtil.Mod(a2 - a1, 360.0) > 359.99))
					{
						if (edgeWidth == 0)
						{
							circle(cx, cy, outer, outer, fillColor, fillColor);
						}
						else if (edgeWidth > 0)
						{
							outer--;
							DrawShapeFillFull(cx, cy, outer, outer, 0, 0, edgeColor, edgeColor, Math.Abs(edgeWidth), fillColor, false, true);
						}
						else
						{
							DrawShapeFillFull(cx, cy, outer, outer, 0, 0, edgeColor, edgeColor, Math.Abs(edgeWidth), fillColor, false, true);
						}
					}
					else
					{
						if (edgeWidth >= -1 || !IsTransparentColor(edgeColor))
						{
							int ringEdge = (edgeWidth == 0) ? fillColor : ((Math.Abs(edgeWidth) > 1) ? (-16777216) : edgeColor);
							DrawRingSegment(cx, cy, r, a1, a2, 0, 0.0, 0.0, fillColor, ringEdge);
						}
						if (Math.Abs(edgeWidth) > 1)
						{
							edgeWidth -= MathUtil.Sign((double)edgeWidth);
							int innerR = r + edgeWidth;
							if (innerR <= 0)
							{
								DrawRingSegment(cx, cy, r, a1, a2, 0, 0.0, 0.0, edgeColor, edgeColor);
								return;
							}
							double sweep = (a2 - a1 + 360.0) % 360.0;
							double cosHalf = ((double)r * MathUtil.CosDeg(sweep / 2.0) - (double)edgeWidth) / (double)innerR;
							if (Math.Abs(cosHalf) >= 1.0)
							{
								if (edgeWidth < 0)
								{
									DrawRingSegment(cx, cy, r, a1, a2, 0, 0.0, 0.0, edgeColor, edgeColor);
									return;
								}
								cosHalf = MathUtil.Sign(cosHalf) * 0.999999;
							}
							double halfAngle = MathUtil.ToDegrees(Math.Acos(cosHalf));
							double innerA1 = a1 + sweep / 2.0 - halfAngle;
							double innerA2 = a2 - sweep / 2.0 + halfAngle;
							innerA1 = MathUtil.Mod(innerA1, 360.0);
							innerA2 = MathUtil.Mod(innerA2, 360.0);
							if (edgeWidth < 0 && IsTransparentColor(edgeColor))
							{
								DrawRingSegment(cx, cy, innerR, innerA1, innerA2, 0, 0.0, 0.0, fillColor, -16777216);
							}
							DrawRingSegment(cx, cy, r, a1, a2, innerR, innerA1, innerA2, edgeColor, edgeColor);
						}
					}
				}
			}
		}

		private void DrawRingSegment(int cx, int cy, int r, double a1, double a2, int innerR, double innerA1, double innerA2, int fillColor, int edgeColor)
		{
			ShapeBuilder builder = new ShapeBuilder(this);
			AddCircleSegmentPath(builder, cx, cy, r, a1, a2, edgeColor);
			AddCircleSegmentPath(builder, cx, cy, innerR, innerA1, innerA2, edgeColor);
			builder.Fill(fillColor, false, false);
		}

		private void AddCircleSegmentPath(ShapeBuilder builder, int cx, int cy, int r, double a1, double a2, int color)
		{
			if (r > 0)
			{
				double sin1 = MathUtil.SinDeg(a1);
				double cos1 = MathUtil.CosDeg(a1);
				double sin2 = MathUtil.SinDeg(a2);
				double cos2 = MathUtil.CosDeg(a2);
				double startX = (double)r * sin1;
				double startY = (double)r * cos1;
				double endX = (double)r * sin2;
				double endY = (double)r * cos2;
				startX = ((Math.Abs(startX) < 0.01) ? 0.0 : startX);
				startY = ((Math.Abs(startY) < 0.01) ? 0.0 : startY);
				endX = ((Math.Abs(endX) < 0.01) ? 0.0 : endX);
				endY = ((Math.Abs(endY) < 0.01) ? 0.0 : endY);
				if (Math.Abs(startY - endY) < 0.001)
				{
					endY = startY;
				}
				builder.AddArc(cx, cy, r, r, a1, a2, (double)cx + startX, (double)cy - startY, (double)cx + endX, (double)cy - endY, color, false);
				builder.AddLine((double)cx + endX, (double)cy - endY, (double)cx + startX, (double)cy - startY, color, true);
			}
		}

		public virtual void circle(int cx, int cy, int rx, int ry, int edgeColor, int fillColor)
		{
			DrawBandRing(cx, cy, rx, ry, 0, 0, edgeColor, fillColor);
		}

		internal void DrawBandRing(int cx, int cy, int rx, int ry, int innerRx, int innerRy, int edgeColor, int fillColor)
		{
			DrawShapeFillFull(cx, cy, rx, ry, innerRx, innerRy, edgeColor, edgeColor, 1, fillColor, false, false);
		}

		internal void DrawBandRingFill(int cx, int cy, int rx, int ry, int innerRx, int innerRy, int edgeColor, int innerEdgeColor, int edgeWidth, int fillColor, bool evenOdd)
		{
			DrawShapeFillFull(cx, cy, rx, ry, innerRx, innerRy, edgeColor, innerEdgeColor, edgeWidth, fillColor, evenOdd, false);
		}

		internal void DrawShapeFillFull(int cx, int cy, int rx, int ry, int innerRx, int innerRy, int edgeColor, int innerEdgeColor, int edgeWidth, int fillColor, bool evenOdd, bool insideEdge)
		{
			fillColor = getARGBColor(fillColor);
			if (edgeWidth < 1)
			{
				edgeColor = fillColor;
			}
			else
			{
				edgeColor = getARGBColor(edgeColor);
			}
			if (edgeWidth < 1)
			{
				innerEdgeColor = fillColor;
			}
			else
			{
				innerEdgeColor = getARGBColor(innerEdgeColor);
			}
			if (rx < innerRx)
			{
				MathUtil.Swap<int>(ref rx, ref innerRx);
			}
			if (ry < innerRy)
			{
				MathUtil.Swap<int>(ref ry, ref innerRy);
			}
			if (cx + rx >= 0 && cy + ry >= 0 && cx - rx < width && cy - ry < height)
			{
				if (edgeWidth <= 1)
				{
					FillEllipseRing(cx, cy, rx, ry, innerRx, innerRy, edgeColor, innerEdgeColor, fillColor, evenOdd);
				}
				else
				{
					if (insideEdge)
					{
						edgeWidth--;
					}
					int edge = edgeColor;
					if (!IsTransparentColor(edge))
					{
						if (insideEdge && IsDynamicColor(edge))
						{
							FillEllipseRing(cx, cy, rx, ry, innerRx, innerRy, -16777216, fillColor, fillColor, false);
						}
						else
						{
							DrawBandRing(cx, cy, rx, ry, innerRx, innerRy, fillColor, fillColor);
						}
					}
					bool hasHole = innerRx > 0 || innerRy > 0;
					if (!hasHole || rx - innerRx > edgeWidth * 2)
					{
						if (hasHole || !(rx <= edgeWidth))
						{
							int bandRy = Math.Max(0, ry - (edgeWidth * ry + rx / 2) / rx);
							int bandRx = rx - edgeWidth;
							int holeRy = 0;
							int holeRx = 0;
							if (hasHole)
							{
								holeRy = innerRy + (int)MathUtil.Round((double)edgeWidth * ((innerRx == 0) ? ((double)bandRy / (double)bandRx) : ((double)innerRy / (double)innerRx)));
								holeRx = innerRx + edgeWidth;
							}
							if (IsTransparentColor(edge))
							{
								FillEllipseRing(cx, cy, bandRx, bandRy, holeRx, holeRy, -16777216, -16777216, fillColor, false);
							}
							FillEllipseRing(cx, cy, rx, ry, bandRx, bandRy, edge, edge, edge, false);
							if (holeRx > 0 || holeRy > 0)
							{
								FillEllipseRing(cx, cy, holeRx, holeRy, innerRx, innerRy, edge, edge, edge, false);
							}
						}
						else
						{
							FillEllipseRing(cx, cy, rx, ry, innerRx, innerRy, edgeColor, edgeColor, edgeColor, false);
						}
					}
					else
					{
						FillEllipseRing(cx, cy, rx, ry, innerRx, innerRy, edge, edge, edge, false);
					}
				}
			}
		}

		private void FillEllipseRing(int cx, int cy, int rx, int ry, int innerRx, int innerRy, int outerEdge, int innerEdge, int fillColor, bool evenOdd)
		{
			if (outerEdge != -16777216 || innerEdge != -16777216 || fillColor != -16777216)
			{
				ShapeBuilder builder = new ShapeBuilder(this);
				builder.AddEllipse(cx, cy, rx, ry, cx, cy - ry, cx, cy + ry, outerEdge);
				builder.AddEllipse(cx, cy, rx, ry, cx, cy + ry, cx, cy - ry, outerEdge);
				if (innerRx > 0 || innerRy > 0)
				{
					builder.AddEllipse(cx, cy, innerRx, innerRy, cx, cy - innerRy, cx, cy + innerRy, innerEdge);
					builder.AddEllipse(cx, cy, innerRx, innerRy, cx, cy + innerRy, cx, cy - innerRy, innerEdge);
				}
				builder.Fill(fillColor, evenOdd, false);
			}
		}

		public virtual void fill(int x, int y, int color, int borderColor)
		{
			PrepareCanvas().h(x, y, getARGBColor(color), getARGBColor(borderColor));
		}

		public virtual void fill2(int x, int y, int color, int borderColor)
		{
			fill(x, y, color, borderColor);
		}

		public virtual void fill(int x, int y, int color)
		{
			PrepareCanvas().l(x, y, getARGBColor(color));
		}

		internal TTFText TextLayout(string str, string font, int fontIndex, double fontHeight, double fontWidth, double angle, bool vertical, int maxWidth, int maxHeight)
		{
			return TTFText.CreateLayout(this, str, font, fontIndex, fontHeight, fontWidth, angle, vertical, EffectiveTextAntiAlias(), maxWidth, maxHeight);
		}

		public virtual void text(string str, string font, int fontIndex, double fontHeight, double fontWidth, double angle, bool vertical, int x, int y, int color, int alignment)
		{
			if ((color = getARGBColor(color)) != -16777216)
			{
				text(str, font, fontIndex, fontHeight, fontWidth, angle, vertical).draw(x, y, color, alignment);
			}
		}

		public virtual void text(string str, string font, int fontIndex, double fontHeight, double fontWidth, double angle, bool vertical, int x, int y, int color)
		{
			text(str, font, fontIndex, fontHeight, fontWidth, angle, vertical, x, y, color, 7);
		}

		public virtual void text2(string str, string font, int fontIndex, double fontHeight, double fontWidth, double angle, bool vertical, int x, int y, int color, int alignment)
		{
			text(str, font, fontIndex, fontHeight, fontWidth, angle, vertical, x, y, color, alignment);
		}

		public virtual void text2(string str, string font, int fontIndex, double fontHeight, double fontWidth, double angle, bool vertical, int x, int y, int color)
		{
			text(str, font, fontIndex, fontHeight, fontWidth, angle, vertical, x, y, color);
		}

		public virtual void text(string str, string font, double fontSize, int x, int y, int color)
		{
			text(str, font, 0, fontSize, fontSize, 0.0, vertical: false, x, y, color, 7);
		}

		public virtual TTFText text(string str, string font, int fontIndex, double fontHeight, double fontWidth, double angle, bool vertical)
		{
			return TextLayout(str, font, fontIndex, fontHeight, fontWidth, angle, vertical, 0, int.MaxValue);
		}

		public virtual TTFText text4(string str, string font, int fontIndex, double fontHeight, double fontWidth, double angle, bool vertical)
		{
			return text(str, font, fontIndex, fontHeight, fontWidth, angle, vertical);
		}

		public virtual TTFText text(string str, string font, double fontSize)
		{
			return text(str, font, 0, fontSize, fontSize, 0.0, vertical: false);
		}

		public virtual TTFText text3(string str, string font, double fontSize)
		{
			return text(str, font, fontSize);
		}

		internal void RemapTextRunColors(List<TextRun> runs, int color1, int color2, int color3, int color4, int color5)
		{
			chartCanvas.RemapTextColors(runs, color1, color2, color3, color4, color5);
		}

		public virtual void merge(DrawArea d, int x, int y, int align, int transparency)
		{
			if (d != null && transparency < 255)
			{
				x -= AlignOffsetX(d.getWidth(), align);
				y -= AlignOffsetY(d.getHeight(), align);
				chartCanvas.MergeWithScaling2(d.chartCanvas, x, y, d.getWidth(), d.getHeight(), transparency);
			}
		}

		public virtual void tile(DrawArea d, int transparency)
		{
			if (d != null && d.getWidth() >= 1 && d.getHeight() >= 1)
			{
				for (int y = 0; y < height; y += d.getHeight())
				{
					for (int x = 0; x < width; x += d.getWidth())
					{
						merge(d, x, y, 7, transparency);
					}
				}
			}
		}

		internal void DrawPixelRows(int[] pixels, int rowWidth, int x, int y)
		{
			if (pixels != null && rowWidth > 0)
			{
				int total = pixels.Length;
				int rows = total / rowWidth;
				if (rows > 0)
				{
					chartCanvas.MergeBitMap2(pixels, rowWidth, x, y);
				}
			}
		}

		public virtual void setSearchPath(string path)
		{
			searchPath = path;
		}

		private bool LoadImageFile(string filename, int imageType)
		{
			try
			{
				Stream stream = loadResource(filename);
				if (stream == null)
				{
					return false;
				}
				LoadImageStream(stream, imageType);
				stream.Close();
				return true;
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return false;
				}
				throw;
			}
		}

		private void LoadImageStream(Stream stream, int imageType)
		{
			if (stream.Length > 200000000)
			{
				throw new IOException("Image file too large - over 200MB");
			}
			byte[] data = new byte[stream.Length];
			stream.Read(data, 0, (int)stream.Length);
			int detected = DetectImageType(data);
			if (imageType == -1)
			{
				imageType = detected;
			}
			if (imageType == -1)
			{
				throw new IOException("Unknown image type");
			}
			if (imageType != detected)
			{
				throw new IOException("Unexpected image type - expecting  (" + FreeBrushIndex(imageType) + ")");
			}
			long size = ReadImageSize(data);
			int imageWidth = (int)(size >> 32);
			int imageHeight = (int)size;
			if (size < 0 || imageWidth <= 0 || imageHeight <= 0)
			{
				throw new IOException("Cannot determine image size - probably corrupted image");
			}
			if ((long)imageWidth * imageHeight > 125000000)
			{
				throw new IOException("Image size too large - over 125M pixels - can be caused by a corrupted image");
			}
			chartCanvas.LoadStream2(data, imageType, imageWidth, imageHeight);
			SetDimensions(imageWidth, imageHeight);
		}

		internal static int DetectImageType(byte[] data)
		{
			if (MathUtil.ArrayLength(data) < 3)
			{
				return -1;
			}
			if (data[0] == 137 && data[1] == 80 && data[2] == 78)
			{
				return 0;
			}
			if (data[0] == 71 && data[1] == 73 && data[2] == 70)
			{
				return 1;
			}
			if (data[0] == 66 && data[1] == 77)
			{
				return 4;
			}
			if (data[0] == 255 && data[1] == 216 && data[2] == 255)
			{
				return 2;
			}
			return -1;
		}

		internal static string FreeBrushIndex(int imageType)
		{
			switch (imageType)
			{
			case 0:
				return "image/png";
			case 1:
				return "image/gif";
			case 4:
				return "image/bmp";
			case 2:
				return "image/jpeg";
			default:
				return "image/unknown";
			}
		}

		internal static long ReadImageSize(byte[] data)
		{
			if (MathUtil.ArrayLength(data) < 3)
			{
				return 0L;
			}
			if (data[0] == 137 && data[1] == 80 && data[2] == 78)
			{
				if (data.Length < 24)
				{
					return 0L;
				}
				long pngWidth = data[19] | (data[18] << 8) | (data[17] << 16) | (data[16] << 24);
				long pngHeight = data[23] | (data[22] << 8) | (data[21] << 16) | (data[20] << 24);
				return (pngWidth << 32) | pngHeight;
			}
			if (data[0] == 71 && data[1] == 73 && data[2] == 70)
			{
				if (data.Length < 10)
				{
					return 0L;
				}
				long gifWidth = data[6] | (data[7] << 8);
				long gifHeight = data[8] | (data[9] << 8);
				return (gifWidth << 32) | gifHeight;
			}
			if (data[0] == 66 && data[1] == 77)
			{
				if (data.Length < 24)
				{
					return 0L;
				}
				long bmpWidth = data[18] | (data[19] << 8) | (data[20] << 16) | (data[21] << 24);
				long bmpHeight = data[22] | (data[23] << 8) | (data[24] << 16) | (data[25] << 24);
				return (bmpWidth << 32) | bmpHeight;
			}
			if (data[0] == 255 && data[1] == 216 && data[2] == 255)
			{
				int pos = 3;
				while (true)
				{
					int marker = 0;
					while (pos < data.Length && data[pos] != 255)
					{
						pos++;
					}
					if (pos >= data.Length)
					{
						return 0L;
					}
					while (pos < data.Length && (marker = data[pos]) == 255)
					{
						pos++;
					}
					if (pos >= data.Length || marker == 218 || marker == 217)
					{
						return 0L;
					}
					if ((marker >= 192 && marker <= 195) || (marker >= 197 && marker <= 199) || (marker >= 201 && marker <= 203) || (marker >= 205 && marker <= 207))
					{
						if (pos + 7 >= data.Length)
						{
							return 0L;
						}
						long jpegHeight = data[pos + 5] | (data[pos + 4] << 8);
						return (long)(data[pos + 7] | (data[pos + 6] << 8)) << 32 | jpegHeight;
					}
					if (pos + 2 >= data.Length)
					{
						return 0L;
					}
					int segmentLength = (data[pos + 1] << 8) | data[pos + 2];
					if (segmentLength < 2)
					{
						return 0L;
					}
					pos += segmentLength + 1;
				}
			}
			return 0L;
		}

		public virtual bool loadGIF(string filename)
		{
			return LoadImageFile(filename, 1);
		}

		public virtual void loadGIF(Stream f)
		{
			LoadImageStream(f, 1);
		}

		public virtual bool loadPNG(string filename)
		{
			return LoadImageFile(filename, 0);
		}

		public virtual void loadPNG(Stream f)
		{
			LoadImageStream(f, 0);
		}

		public virtual bool loadJPG(string filename)
		{
			return LoadImageFile(filename, 2);
		}

		public virtual void loadJPG(Stream f)
		{
			LoadImageStream(f, 2);
		}

		public virtual bool loadBMP(string filename)
		{
			return LoadImageFile(filename, 4);
		}

		public virtual void loadBMP(Stream f)
		{
			LoadImageStream(f, 4);
		}

		public virtual bool loadWMP(string filename)
		{
			return false;
		}

		public virtual void loadWMP(Stream f)
		{
		}

		public virtual bool load(Bitmap img)
		{
			int imageWidth = img.Width;
			int imageHeight = img.Height;
			if (!MathUtil.IsBetween(0, imageWidth * imageHeight, 125000000))
			{
				if (!enableExceptions)
				{
					return false;
				}
				throw new IOException("Image size too large - over 125M pixels - can be caused by a corrupted image");
			}
			byte[] data = BitmapToBytes(img);
			chartCanvas.LoadStream2(data, 4, imageWidth, imageHeight);
			SetDimensions(imageWidth, imageHeight);
			return true;
		}

		private byte[] BitmapToBytes(Bitmap bitmap)
		{
			MemoryStream stream = new MemoryStream(bitmap.Width * 4 * bitmap.Height + 108 + 14);
			ImageCodecInfo encoder = FindEncoder("image/bmp");
			if (encoder == null)
			{
				bitmap.Save(stream, ImageFormat.Bmp);
			}
			else
			{
				EncoderParameters parameters = new EncoderParameters(1);
				parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, (byte)32);
				bitmap.Save(stream, encoder, parameters);
			}
			return stream.GetBuffer();
		}

		public virtual bool load(string filename)
		{
			if (MathUtil.IsNullOrEmpty(filename))
			{
				return false;
			}
			return LoadImageFile(filename, -1);
		}

		public virtual bool load(byte[] img, int imgType)
		{
			try
			{
				load(new MemoryStream(img), imgType);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public virtual void load(Stream f, int imgType)
		{
			LoadImageStream(f, imgType);
		}

		public virtual void rAffineTransform(double a, double b, double c, double d, double e, double f, int bgColor, int ft, double blur)
		{
			double det = a * e - b * d;
			if (det != 0.0)
			{
				chartCanvas.AffineTransform2(e / det, (0.0 - b) / det, (f * b - c * e) / det, (0.0 - d) / det, a / det, (c * d - f * a) / det, getARGBColor(bgColor), ft, blur);
			}
		}

		public virtual void rAffineTransform(double a, double b, double c, double d, double e, double f, int bgColor, int ft)
		{
			rAffineTransform(a, b, c, d, e, f, bgColor, ft, 1.0);
		}

		public virtual void rAffineTransform(double a, double b, double c, double d, double e, double f, int bgColor)
		{
			rAffineTransform(a, b, c, d, e, f, bgColor, 1, 1.0);
		}

		public virtual void rAffineTransform(double a, double b, double c, double d, double e, double f)
		{
			rAffineTransform(a, b, c, d, e, f, 16777215, 1, 1.0);
		}

		public virtual void affineTransform(double a, double b, double c, double d, double e, double f, int bgColor, int ft, double blur)
		{
			if (a * e - b * d != 0.0)
			{
				chartCanvas.AffineTransform2(a, b, c, d, e, f, getARGBColor(bgColor), ft, blur);
			}
		}

		public virtual void affineTransform(double a, double b, double c, double d, double e, double f, int bgColor, int ft)
		{
			affineTransform(a, b, c, d, e, f, bgColor, ft, 1.0);
		}

		public virtual void affineTransform(double a, double b, double c, double d, double e, double f, int bgColor)
		{
			affineTransform(a, b, c, d, e, f, bgColor, 1, 1.0);
		}

		public virtual void affineTransform(double a, double b, double c, double d, double e, double f)
		{
			affineTransform(a, b, c, d, e, f, 16777215, 1, 1.0);
		}

		public virtual void sphereTransform(int xDiameter, int yDiameter, int bgColor, int ft, double blur)
		{
			PrepareCanvas().a(xDiameter, yDiameter, getARGBColor(bgColor), ft, blur);
		}

		public virtual void sphereTransform(int xDiameter, int yDiameter, int bgColor, int ft)
		{
			sphereTransform(xDiameter, yDiameter, bgColor, ft, 1.0);
		}

		public virtual void sphereTransform(int xDiameter, int yDiameter, int bgColor)
		{
			sphereTransform(xDiameter, yDiameter, bgColor, 1, 1.0);
		}

		public virtual void sphereTransform(int xDiameter, int yDiameter)
		{
			sphereTransform(xDiameter, yDiameter, 16777215, 1, 1.0);
		}

		public virtual void hCylinderTransform(int yDiameter, int bgColor, int ft, double blur)
		{
			PrepareCanvas().e(yDiameter, getARGBColor(bgColor), ft, blur);
		}

		public virtual void hCylinderTransform(int yDiameter, int bgColor, int ft)
		{
			hCylinderTransform(yDiameter, bgColor, ft, 1.0);
		}

		public virtual void hCylinderTransform(int yDiameter, int bgColor)
		{
			hCylinderTransform(yDiameter, bgColor, 1, 1.0);
		}

		public virtual void hCylinderTransform(int yDiameter)
		{
			hCylinderTransform(yDiameter, 16777215, 1, 1.0);
		}

		public virtual void vCylinderTransform(int xDiameter, int bgColor, int ft, double blur)
		{
			PrepareCanvas().b(xDiameter, getARGBColor(bgColor), ft, blur);
		}

		public virtual void vCylinderTransform(int xDiameter, int bgColor, int ft)
		{
			vCylinderTransform(xDiameter, bgColor, ft, 1.0);
		}

		public virtual void vCylinderTransform(int xDiameter, int bgColor)
		{
			vCylinderTransform(xDiameter, bgColor, 1, 1.0);
		}

		public virtual void vCylinderTransform(int xDiameter)
		{
			vCylinderTransform(xDiameter, 16777215, 1, 1.0);
		}

		public virtual void vTriangleTransform(int tHeight, int bgColor, int ft, double blur)
		{
			if (tHeight == -1)
			{
				tHeight = height;
			}
			PrepareCanvas().d(tHeight, getARGBColor(bgColor), ft, blur);
		}

		public virtual void vTriangleTransform(int tHeight, int bgColor, int ft)
		{
			vTriangleTransform(tHeight, bgColor, ft, 1.0);
		}

		public virtual void vTriangleTransform(int tHeight, int bgColor)
		{
			vTriangleTransform(tHeight, bgColor, 1, 1.0);
		}

		public virtual void vTriangleTransform(int tHeight)
		{
			vTriangleTransform(tHeight, 16777215, 1, 1.0);
		}

		public virtual void vTriangleTransform()
		{
			vTriangleTransform(-1, 16777215, 1, 1.0);
		}

		public virtual void hTriangleTransform(int tWidth, int bgColor, int ft, double blur)
		{
			if (tWidth == -1)
			{
				tWidth = width;
			}
			PrepareCanvas().c(tWidth, getARGBColor(bgColor), ft, blur);
		}

		public virtual void hTriangleTransform(int tWidth, int bgColor, int ft)
		{
			hTriangleTransform(tWidth, bgColor, ft, 1.0);
		}

		public virtual void hTriangleTransform(int tWidth, int bgColor)
		{
			hTriangleTransform(tWidth, bgColor, 1, 1.0);
		}

		public virtual void hTriangleTransform(int tWidth)
		{
			hTriangleTransform(tWidth, 16777215, 1, 1.0);
		}

		public virtual void hTriangleTransform()
		{
			hTriangleTransform(-1, 16777215, 1, 1.0);
		}

		public virtual void shearTransform(double xShear, double yShear, int bgColor, int ft, double blur)
		{
			rAffineTransform(1.0 + xShear * yShear, 0.0 - xShear, 0.0, 0.0 - yShear, 1.0, 0.0, bgColor, ft, blur);
		}

		public virtual void shearTransform(double xShear, double yShear, int bgColor, int ft)
		{
			shearTransform(xShear, yShear, bgColor, ft, 1.0);
		}

		public virtual void shearTransform(double xShear, double yShear, int bgColor)
		{
			shearTransform(xShear, yShear, bgColor, 1, 1.0);
		}

		public virtual void shearTransform(double xShear, double yShear)
		{
			shearTransform(xShear, yShear, 16777215, 1, 1.0);
		}

		public virtual void shearTransform(double xShear)
		{
			shearTransform(xShear, 0.0, 16777215, 1, 1.0);
		}

		public virtual void waveTransform(int period, double amplitude, double direction, double startAngle, bool longitudinal, int bgColor, int ft, double blur)
		{
			PrepareCanvas().a(period, amplitude, direction, startAngle, longitudinal, getARGBColor(bgColor), ft, blur);
		}

		public virtual void waveTransform(int period, double amplitude, double direction, double startAngle, bool longitudinal, int bgColor, int ft)
		{
			waveTransform(period, amplitude, direction, startAngle, longitudinal, bgColor, ft, 1.0);
		}

		public virtual void waveTransform(int period, double amplitude, double direction, double startAngle, bool longitudinal, int bgColor)
		{
			waveTransform(period, amplitude, direction, startAngle, longitudinal, bgColor, 1, 1.0);
		}

		public virtual void waveTransform(int period, double amplitude, double direction, double startAngle, bool longitudinal)
		{
			waveTransform(period, amplitude, direction, startAngle, longitudinal, 16777215, 1, 1.0);
		}

		public virtual void waveTransform(int period, double amplitude, double direction, double startAngle)
		{
			waveTransform(period, amplitude, direction, startAngle, longitudinal: false, 16777215, 1, 1.0);
		}

		public virtual void waveTransform(int period, double amplitude, double direction)
		{
			waveTransform(period, amplitude, direction, 0.0, longitudinal: false, 16777215, 1, 1.0);
		}

		public virtual void waveTransform(int period, double amplitude)
		{
			waveTransform(period, amplitude, 0.0, 0.0, longitudinal: false, 16777215, 1, 1.0);
		}

		public virtual bool outImage(string filename)
		{
			if (HasExtension(filename, ".gif"))
			{
				return outGIF(filename);
			}
			if (HasExtension(filename, ".jpg") || HasExtension(filename, ".jpeg"))
			{
				return outJPG(filename, 80);
			}
			if (HasExtension(filename, ".png"))
			{
				return outPNG(filename);
			}
			if (HasExtension(filename, ".wbmp") || HasExtension(filename, ".wmp"))
			{
				return outWMP(filename);
			}
			if (HasExtension(filename, ".bmp"))
			{
				return outBMP(filename);
			}
			if (HasExtension(filename, ".svg"))
			{
				return outSVG(filename);
			}
			if (HasExtension(filename, ".svgz"))
			{
				return outSVG(filename, "compress");
			}
			if (HasExtension(filename, ".agf"))
			{
				return outAGF(filename);
			}
			if (HasExtension(filename, ".pdf"))
			{
				return outPDF(filename);
			}
			return outPNG(filename);
		}

		public virtual bool outGIF(string filename)
		{
			try
			{
				Stream stream = new FileStream(filename, FileMode.Create);
				outGIF(stream);
				stream.Close();
				return true;
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return false;
				}
				throw;
			}
		}

		public virtual bool outPNG(string filename)
		{
			try
			{
				Stream stream = new FileStream(filename, FileMode.Create);
				outPNG(stream);
				stream.Close();
				return true;
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return false;
				}
				throw;
			}
		}

		public virtual bool outJPG(string filename, int quality)
		{
			try
			{
				Stream stream = new FileStream(filename, FileMode.Create);
				outJPG(stream, quality);
				stream.Close();
				return true;
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return false;
				}
				throw;
			}
		}

		public virtual bool outJPG(string filename)
		{
			return outJPG(filename, 80);
		}

		public virtual bool outWMP(string filename)
		{
			try
			{
				Stream stream = new FileStream(filename, FileMode.Create);
				outWMP(stream);
				stream.Close();
				return true;
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return false;
				}
				throw;
			}
		}

		public virtual bool outBMP(string filename)
		{
			try
			{
				Stream stream = new FileStream(filename, FileMode.Create);
				outBMP(stream);
				stream.Close();
				return true;
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return false;
				}
				throw;
			}
		}

		public virtual bool outSVG(string filename, string options)
		{
			setOutputOptions(options);
			return outSVG(filename);
		}

		public virtual bool outSVG(string filename)
		{
			try
			{
				Stream stream = new FileStream(filename, FileMode.Create);
				outSVG(stream);
				stream.Close();
				return true;
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return false;
				}
				throw;
			}
		}

		public virtual bool outAGF(string filename)
		{
			try
			{
				Stream stream = new FileStream(filename, FileMode.Create);
				outAGF(stream);
				stream.Close();
				return true;
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return false;
				}
				throw;
			}
		}

		public virtual bool outPDF(string filename)
		{
			try
			{
				Stream stream = new FileStream(filename, FileMode.Create);
				outPDF(stream);
				stream.Close();
				return true;
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return false;
				}
				throw;
			}
		}

		public virtual byte[] outGIF()
		{
			try
			{
				MemoryStream stream = new MemoryStream(32768);
				outGIF(stream);
				stream.Close();
				return stream.ToArray();
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return null;
				}
				throw;
			}
		}

		public virtual byte[] outGIF2()
		{
			return outGIF();
		}

		public virtual byte[] outPNG()
		{
			try
			{
				MemoryStream stream = new MemoryStream(32768);
				outPNG(stream);
				stream.Close();
				return stream.ToArray();
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return null;
				}
				throw;
			}
		}

		public virtual byte[] outPNG2()
		{
			return outPNG();
		}

		public virtual byte[] outJPG(int quality)
		{
			try
			{
				MemoryStream stream = new MemoryStream(32768);
				outJPG(stream, quality);
				stream.Close();
				return stream.ToArray();
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return null;
				}
				throw;
			}
		}

		public virtual byte[] outJPG()
		{
			return outJPG(80);
		}

		public virtual byte[] outJPG2(int quality)
		{
			return outJPG(quality);
		}

		public virtual byte[] outJPG2()
		{
			return outJPG();
		}

		public virtual byte[] outWMP()
		{
			try
			{
				MemoryStream stream = new MemoryStream(32768);
				outWMP(stream);
				stream.Close();
				return stream.ToArray();
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return null;
				}
				throw;
			}
		}

		public virtual byte[] outWMP2()
		{
			return outWMP();
		}

		public virtual byte[] outBMP()
		{
			try
			{
				MemoryStream stream = new MemoryStream(width * height * 4 + 32768);
				outBMP(stream);
				stream.Close();
				return stream.ToArray();
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return null;
				}
				throw;
			}
		}

		public virtual byte[] outBMP2()
		{
			return outBMP();
		}

		public virtual byte[] outSVG2(string options)
		{
			setOutputOptions(options);
			return outSVG2();
		}

		public virtual byte[] outSVG2()
		{
			try
			{
				MemoryStream stream = new MemoryStream(65536);
				outSVG(stream);
				stream.Close();
				return stream.ToArray();
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return null;
				}
				throw;
			}
		}

		public virtual byte[] outAGF()
		{
			try
			{
				MemoryStream stream = new MemoryStream(65536);
				outAGF(stream);
				stream.Close();
				return stream.ToArray();
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return null;
				}
				throw;
			}
		}

		public virtual byte[] outAGF2()
		{
			return outAGF();
		}

		public virtual byte[] outPDF()
		{
			try
			{
				MemoryStream stream = new MemoryStream(65536);
				outPDF(stream);
				stream.Close();
				return stream.ToArray();
			}
			catch (Exception)
			{
				if (!enableExceptions)
				{
					return null;
				}
				throw;
			}
		}

		public virtual byte[] outPDF2()
		{
			return outPDF();
		}

		public virtual Bitmap outImage()
		{
			DrawWatermark();
			return PrepareCanvas().c(true);
		}

		public virtual void setEnableExceptions(bool b)
		{
			enableExceptions = b;
		}

		public virtual void setPaletteMode(int p)
		{
			paletteMode = p;
		}

		public virtual void setDitherMethod(int m)
		{
			ditherMethod = m;
		}

		public virtual void setTransparentColor(int c)
		{
			transparentColor = ((c == -1) ? (-1) : getARGBColor(c));
		}

		public virtual void setAntiAliasText(int a)
		{
			antiAliasText = a;
		}

		public virtual void setAntiAlias(bool shapeAntiAlias, int textAntiAlias)
		{
			antiAliasShapes = shapeAntiAlias;
			antiAliasText = textAntiAlias;
		}

		public virtual void setAntiAlias(bool shapeAntiAlias)
		{
			setAntiAlias(shapeAntiAlias, 2);
		}

		public virtual void setAntiAlias()
		{
			setAntiAlias(shapeAntiAlias: true, 2);
		}

		public virtual void setInterlace(bool i)
		{
			interlace = i;
		}

		public virtual void setColorTable(int[] colors, int offset)
		{
			offset = (offset & 0xFFFF);
			if (colors != null && colors.Length != 0 && offset < 32768)
			{
				int count = colors.Length;
				if (count + offset >= 32768)
				{
					count = 32768 - offset;
				}
				if (colorTable.Length < count + offset)
				{
					int[] grown = new int[count + offset];
					MathUtil.Fill<int>(grown, -16777216);
					Array.Copy(colorTable, 0, grown, 0, colorTableCount);
					colorTable = grown;
				}
				for (int i = 0; i < count; i++)
				{
					colorTable[i + offset] = getARGBColor(colors[i]);
				}
				colorTableCount = Math.Max(colorTableCount, count + offset);
			}
		}

		internal void SetColorTableEntry(int color, int index)
		{
			if ((index = (index & 0xFFFF)) < 32768)
			{
				if (colorTable.Length <= index)
				{
					int[] grown = new int[1 + index];
					MathUtil.Fill<int>(grown, -16777216);
					Array.Copy(colorTable, 0, grown, 0, colorTableCount);
					colorTable = grown;
				}
				colorTable[index] = getARGBColor(color);
				colorTableCount = Math.Max(colorTableCount, 1 + index);
			}
		}

		public virtual int getARGBColor(int c)
		{
			if ((c & -1048576) == -8388608)
			{
				long key = (uint)c;
				int cached = MathUtil.lookupValue(colorCache, key, -1);
				if (cached != -1)
				{
					return cached;
				}
				c = Chart.FillBrushedMetal(this, c);
				colorCache[key] = c;
				return c;
			}
			if ((c & -65536) != -65536)
			{
				return c;
			}
			c &= 0xFFFF;
			if (c == 65535)
			{
				return -16777216;
			}
			if ((c & 0x8000) != 0)
			{
				return c;
			}
			if (c < colorTableCount)
			{
				return colorTable[c];
			}
			if (colorTableCount == 0)
			{
				return c;
			}
			if (colorTableCount > 8)
			{
				return colorTable[(c - 8) % (colorTableCount - 8) + 8];
			}
			return colorTable[c % colorTableCount];
		}

		public virtual int getARGBColor(int c, int x, int y)
		{
			return PrepareCanvas().k(c, x, y);
		}

		public virtual int getARGBColor2(int c, int x, int y)
		{
			return getARGBColor(c, x, y);
		}

		public virtual int halfColor(int c)
		{
			return adjustBrightness(c, 0.5);
		}

		public virtual int adjustBrightness(int c, double brightness)
		{
			int factor = (int)MathUtil.Round(brightness * 1024.0);
			if (factor == 1024)
			{
				return c;
			}
			if (DynamicColorSlot(c) < 0)
			{
				c = getARGBColor(c);
				if ((c & 4294901760L) != 4294836224L)
				{
					return ScaleColorBrightness(c, factor);
				}
				if ((c & 0xFFFF) >= dynamicColorCount)
				{
					return -16777216;
				}
			}
			long key = 1152921504606846976L | ((long)factor << 32) | (uint)c;
			int cached = MathUtil.lookupValue(colorCache, key, -1);
			if (cached != -1)
			{
				return cached;
			}
			int brush = dynamicColor();
			chartCanvas.SetBrightnessEffect(brush, c, brightness);
			colorCache[key] = brush;
			return brush;
		}

		internal static int ScaleColorBrightness(int color, int factor)
		{
			int alpha = color & -16777216;
			if (alpha == -16777216)
			{
				return -16777216;
			}
			if (factor < 0)
			{
				factor = 0;
			}
			if (factor <= 1024)
			{
				int red = (color >> 16) & 0xFF;
				int green = (color >> 8) & 0xFF;
				int blue = color & 0xFF;
				return alpha | ((red * factor >> 10) << 16) | ((green * factor >> 10) << 8) | (blue * factor >> 10);
			}
			factor = (262144 + (factor >> 1)) / factor;
			int redBlue = color & 0xFF00FF;
			int greenPart = color & 0xFF00;
			return alpha | (16711935 - (((16711935 - redBlue) * factor >> 8) & 0xFF00FF)) | ((65280 - ((65280 - greenPart) * factor >> 8)) & 0xFF00);
		}

		internal bool IsTransparentColor(int color)
		{
			return (getARGBColor(color) & -16777216) == 0;
		}

		internal bool IsDynamicColor(int color)
		{
			return color != -16777216 && (color & -16777216) == -16777216;
		}

		internal int DynamicColorSlot(int color)
		{
			if ((color & -65536) != -65536)
			{
				return -1;
			}
			color = (color & 0xFFFF) - 4;
			if (color < 0 || color >= 4)
			{
				return -1;
			}
			return color;
		}

		internal int DynamicColorIndex(int color)
		{
			if ((color & 4294901760L) == 4294836224L)
			{
				int index = color & 0xFFFF;
				if (index < dynamicColorCount)
				{
					return index;
				}
			}
			return -1;
		}

		internal virtual int dynamicColor()
		{
			int index = reusedBrush;
			if (index < 0)
			{
				index = dynamicColorCount++;
			}
			reusedBrush = -1;
			return -131072 | index;
		}

		internal virtual void freeColor(int c)
		{
			if ((c & 4294901760L) == 4294836224L && (c & 0xFFFF) == dynamicColorCount - 1)
			{
				dynamicColorCount--;
			}
		}

		internal virtual void reuseBrush(int c)
		{
			int index = DynamicColorIndex(c);
			reusedBrush = index;
		}

		public virtual int dashLineColor(int color, int dashPattern)
		{
			if (dashPattern == 0)
			{
				return color;
			}
			if (DynamicColorSlot(color) < 0)
			{
				color = getARGBColor(color);
			}
			if (color == -16777216)
			{
				return color;
			}
			int brush = dynamicColor();
			chartCanvas.SetDashLineEffect(brush, color, dashPattern);
			return brush;
		}

		public virtual int dashLineColor(int color)
		{
			return dashLineColor(color, 1285);
		}

		public virtual int patternColor(int[] c, int h, int startX, int startY)
		{
			if (c != null && c.Length != 0 && h > 0)
			{
				int patternWidth = c.Length / h;
				if (patternWidth <= 0)
				{
					patternWidth = 1;
					h = c.Length;
				}
				int brush = dynamicColor();
				chartCanvas.SetPatternColor(brush, c, patternWidth, h, startX, startY);
				return brush;
			}
			return -16777216;
		}

		public virtual int patternColor(int[] c, int h, int startX)
		{
			return patternColor(c, h, startX, 0);
		}

		public virtual int patternColor(int[] c, int h)
		{
			return patternColor(c, h, 0, 0);
		}

		public virtual int patternColor(string filename, int startX, int startY)
		{
			int brush = dynamicColor();
			chartCanvas.SetPatternTextureColor(brush, filename, startX, startY);
			return brush;
		}

		public virtual int patternColor(string filename)
		{
			return patternColor(filename, 0, 0);
		}

		public virtual int patternColor(DrawArea d, int startX, int startY)
		{
			return patternColor(d.GetLayerPixels(), d.getHeight(), startX, startY);
		}

		public virtual int patternColor(DrawArea d)
		{
			return patternColor(d, 0, 0);
		}

		public virtual int patternColor2(string filename, int startX, int startY)
		{
			return patternColor(filename, startX, startY);
		}

		public virtual int patternColor2(string filename)
		{
			return patternColor(filename);
		}

		public virtual int patternColor3(DrawArea d, int startX, int startY)
		{
			return patternColor(d, startX, startY);
		}

		public virtual int patternColor3(DrawArea d)
		{
			return patternColor(d);
		}

		private int AngleGradient(int[] stops, double angle, double scale, int startX, int startY, bool periodic)
		{
			if (stops == null || stops.Length < 4)
			{
				return -16777216;
			}
			if (scale <= 0)
			{
				scale = 1.0;
			}
			return LinearGradient(startX, startY, (double)startX + scale * 255.0 * MathUtil.SinDeg(0.0 - angle), (double)startY + scale * 255.0 * MathUtil.CosDeg(0.0 - angle), stops, periodic);
		}

		public virtual int gradientColor(int[] c, double angle, double scale, int startX, int startY)
		{
			return AngleGradient(c, angle, scale, startX, startY, true);
		}

		public virtual int gradientColor(int[] c, double angle, double scale)
		{
			return gradientColor(c, angle, scale, 0, 0);
		}

		public virtual int gradientColor(int[] c, double angle)
		{
			return gradientColor(c, angle, 1.0, 0, 0);
		}

		public virtual int gradientColor(int[] c)
		{
			return gradientColor(c, 90.0, 1.0, 0, 0);
		}

		public virtual int gradientColor2(int[] c, double angle, double scale, int startX, int startY)
		{
			return gradientColor(c, angle, scale, startX, startY);
		}

		public virtual int gradientColor2(int[] c, double angle, double scale)
		{
			return gradientColor(c, angle, scale);
		}

		public virtual int gradientColor2(int[] c, double angle)
		{
			return gradientColor(c, angle);
		}

		public virtual int gradientColor2(int[] c)
		{
			return gradientColor(c);
		}

		public virtual int gradientColor(int startX, int startY, int endX, int endY, int startColor, int endColor)
		{
			startColor = getARGBColor(startColor);
			endColor = getARGBColor(endColor);
			if (startColor == endColor)
			{
				return startColor;
			}
			int brush = dynamicColor();
			chartCanvas.SetLinearGradient(brush, startX, startY, endX, endY, new int[4]
			{
				0,
				startColor,
				256,
				endColor
			}, false);
			return brush;
		}

		private int RotatedGradient(int[] stops, double angle, double scale, double offset)
		{
			if (stops == null || stops.Length < 4)
			{
				return -16777216;
			}
			if (scale <= 0)
			{
				scale = 1.0;
			}
			int brush = dynamicColor();
			chartCanvas.SetRotatedFillEffect(brush, stops, angle, scale, offset);
			return brush;
		}

		public virtual int linearGradientColor(int startX, int startY, int endX, int endY, int startColor, int endColor, bool periodic)
		{
			startColor = getARGBColor(startColor);
			endColor = getARGBColor(endColor);
			if (startColor != endColor)
			{
				return linearGradientColor(startX, startY, endX, endY, new int[4]
				{
					0,
					startColor,
					256,
					endColor
				}, periodic);
			}
			return startColor;
		}

		public virtual int linearGradientColor(int startX, int startY, int endX, int endY, int startColor, int endColor)
		{
			return linearGradientColor(startX, startY, endX, endY, startColor, endColor, periodic: false);
		}

		public virtual int linearGradientColor(int startX, int startY, int endX, int endY, int[] c, bool periodic)
		{
			return LinearGradient(startX, startY, endX, endY, c, periodic);
		}

		public virtual int linearGradientColor(int startX, int startY, int endX, int endY, int[] c)
		{
			return linearGradientColor(startX, startY, endX, endY, c, periodic: false);
		}

		public virtual int linearGradientColor2(int startX, int startY, int endX, int endY, int[] c, bool periodic)
		{
			return linearGradientColor(startX, startY, endX, endY, c, periodic);
		}

		public virtual int linearGradientColor2(int startX, int startY, int endX, int endY, int[] c)
		{
			return linearGradientColor(startX, startY, endX, endY, c);
		}

		internal int LinearGradient(double startX, double startY, double endX, double endY, int[] stops, bool periodic)
		{
			if (stops == null || stops.Length < 4)
			{
				return -16777216;
			}
			int brush = dynamicColor();
			chartCanvas.SetLinearGradient(brush, startX, startY, endX, endY, stops, periodic);
			return brush;
		}

		public virtual int radialGradientColor(int cx, int cy, int rx, int ry, int startColor, int endColor, bool periodic)
		{
			startColor = getARGBColor(startColor);
			endColor = getARGBColor(endColor);
			if (startColor != endColor)
			{
				return radialGradientColor(cx, cy, rx, ry, new int[4]
				{
					0,
					startColor,
					256,
					endColor
				}, periodic);
			}
			return startColor;
		}

		public virtual int radialGradientColor(int cx, int cy, int rx, int ry, int startColor, int endColor)
		{
			return radialGradientColor(cx, cy, rx, ry, startColor, endColor, periodic: false);
		}

		public virtual int radialGradientColor(int cx, int cy, int rx, int ry, int[] c, bool periodic)
		{
			if (c != null)
			{
				if (c.Length == 2)
				{
					return c[1];
				}
				if (c.Length > 2 && c[0] != 0)
				{
					int[] padded = new int[c.Length + 2];
					padded[0] = 0;
					padded[1] = c[1];
					Array.Copy(c, 0, padded, 2, c.Length);
					c = padded;
				}
			}
			if (c == null || c.Length < 4 || rx <= 0)
			{
				return -16777216;
			}
			ry = ((ry > 0) ? ry : rx);
			int brush = dynamicColor();
			chartCanvas.SetRadialGradient(brush, cx, cy, rx, ry, c, periodic);
			return brush;
		}

		public virtual int radialGradientColor(int cx, int cy, int rx, int ry, int[] c)
		{
			return radialGradientColor(cx, cy, rx, ry, c, periodic: false);
		}

		public virtual int radialGradientColor2(int cx, int cy, int rx, int ry, int[] c, bool periodic)
		{
			return radialGradientColor(cx, cy, rx, ry, c, periodic);
		}

		public virtual int radialGradientColor2(int cx, int cy, int rx, int ry, int[] c)
		{
			return radialGradientColor(cx, cy, rx, ry, c);
		}

		public virtual int angleGradientColor(double cx, double cy, double a1, double a2, double r1, double r2, int[] c)
		{
			if (c == null || c.Length < 4)
			{
				return -16777216;
			}
			if (a1 == a2)
			{
				return c[1];
			}
			int brush = dynamicColor();
			chartCanvas.SetAngleGradient(brush, cx, cy, a1, a2, r1, r2, c);
			return brush;
		}

		internal int ResolveGradientColor(int[] stops, int[] specular, int color, double angle, double scale, int startX, int startY)
		{
			color = getARGBColor(color);
			if (color == -16777216 || stops == null || stops.Length < 4)
			{
				return color;
			}
			if ((color & -65536) == -131072)
			{
				if (scale <= 0)
				{
					scale = 1.0;
				}
				if (startX == -2147483647)
				{
					double offset = (double)startY / 1024.0;
					int shaded = dynamicColor();
					chartCanvas.SetShadedPatternEffect(shaded, stops, color, angle, scale, offset);
					return shaded;
				}
				int lit = dynamicColor();
				chartCanvas.SetLightingColor(lit, stops, color, angle, scale, startX, startY, false);
				return lit;
			}
			int[] scaled = ScaleGradientColors(stops, specular, color);
			if (startX == -2147483647)
			{
				return RotatedGradient(scaled, 0.0 - angle, scale, (double)startY / 1024.0);
			}
			return AngleGradient(scaled, 0.0 - angle, scale, startX, startY, false);
		}

		internal int ResolveGradientColorScaled(int[] stops, int[] specular, int color, double angle, double scale, double offset)
		{
			return ResolveGradientColor(stops, specular, color, angle, scale, -2147483647, (int)(offset * 1024.0));
		}

		public int linearLightingColor(int[] diffuseLighting, int[] specularLighting, int c, int startX, int startY, int endX, int endY)
		{
			c = getARGBColor(c);
			if (c == -16777216 || diffuseLighting == null || diffuseLighting.Length < 4)
			{
				return c;
			}
			if ((c & -65536) == -131072)
			{
				int brush = dynamicColor();
				chartCanvas.SetLinearLightingColor(brush, diffuseLighting, c, startX, startY, endX, endY, false);
				return brush;
			}
			return linearGradientColor(startX, startY, endX, endY, ScaleGradientColors(diffuseLighting, specularLighting, c));
		}

		internal int LightingRadial(int[] diffuseLighting, int[] specularLighting, int color, int cx, int cy, int rx, int ry)
		{
			color = getARGBColor(color);
			if (color == -16777216 || diffuseLighting == null || diffuseLighting.Length < 4)
			{
				return color;
			}
			if ((color & -65536) == -131072)
			{
				int brush = dynamicColor();
				chartCanvas.SetRadialLighting(brush, diffuseLighting, color, cx, cy, rx, ry);
				return brush;
			}
			return radialGradientColor(cx, cy, rx, ry, ScaleGradientColors(diffuseLighting, specularLighting, color));
		}

		private int[] ScaleGradientColors(int[] stops, int[] specular, int color)
		{
			int[] result = MathUtil.CloneArray<int>(stops);
			for (int i = 1; i < result.Length; i += 2)
			{
				result[i] = ScaleColorBrightness(color, stops[i]);
			}
			return result;
		}

		internal int BrushedColor(int color, int texture)
		{
			if (texture <= 0)
			{
				return color;
			}
			int brush = dynamicColor();
			chartCanvas.SetBrushedTexture(brush, color, texture);
			return brush;
		}

		public virtual int reduceColors(int colorCount, bool blackAndWhite)
		{
			return PrepareCanvas().a(colorCount, blackAndWhite);
		}

		public virtual int reduceColors(int colorCount)
		{
			return reduceColors(colorCount, blackAndWhite: false);
		}

		public virtual void setDefaultFonts(string normal, string bold, string italic, string boldItalic)
		{
			if (normal != null && normal.Length != 0)
			{
				fontTable[0] = normal;
			}
			if (bold != null && bold.Length != 0)
			{
				fontTable[1] = bold;
			}
			if (italic != null && italic.Length != 0)
			{
				fontTable[2] = italic;
			}
			if (boldItalic != null && boldItalic.Length != 0)
			{
				fontTable[3] = boldItalic;
			}
		}

		public virtual void setDefaultFonts(string normal, string bold, string italic)
		{
			setDefaultFonts(normal, bold, italic, null);
		}

		public virtual void setDefaultFonts(string normal, string bold)
		{
			setDefaultFonts(normal, bold, null, null);
		}

		public virtual void setDefaultFonts(string normal)
		{
			setDefaultFonts(normal, null, null, null);
		}

		public virtual void setFontTable(int index, string font)
		{
			if (index < 256)
			{
				if (fontTable.Length <= index)
				{
					string[] grown = new string[index + 10];
					MathUtil.Fill<string>(grown, (string)null);
					Array.Copy(fontTable, 0, grown, 0, fontTableCount);
					fontTable = grown;
				}
				fontTable[index] = font;
				fontTableCount = Math.Max(fontTableCount, index + 1);
			}
		}

		internal DrawArea CreateRotatedArea(int x, int y)
		{
			return new RotatedDrawArea(this, x, y);
		}

		public virtual void initDynamicLayer()
		{
			if (dynamicLayer >= 0)
			{
				removeDynamicLayer();
			}
			dynamicLayer = chartCanvas.BeginLayer();
			layerColorCount = dynamicColorCount;
			layerCacheCount = ((colorCache != null) ? colorCache.Count : 0);
			setClipRect(0, 0, width - 1, height - 1);
		}

		public virtual void removeDynamicLayer()
		{
			if (dynamicLayer >= 0)
			{
				renderedLayer = Math.Min(renderedLayer, chartCanvas.EndLayer(canvas));
				dynamicColorCount = Math.Min(dynamicColorCount, layerColorCount);
				if (colorCache != null && colorCache.Count > layerCacheCount)
				{
					List<long> staleKeys = new List<long>();
					foreach (KeyValuePair<long, int> entry in colorCache)
					{
						int value = entry.Value;
						if ((value & 4294901760L) == 4294836224L && (value & 0xFFFF) >= dynamicColorCount)
						{
							staleKeys.Add(entry.Key);
						}
					}
					foreach (long key in staleKeys)
					{
						colorCache.Remove(key);
					}
				}
				dynamicLayer = -1;
			}
		}

		internal DrawArea FindNamedArea(string name)
		{
			for (int i = 0; namedAreas != null && i < namedAreas.Count; i++)
			{
				NamedArea entry = namedAreas[i];
				if (entry.Name == name || (name != null && entry.Name != null && name.Equals(entry.Name)))
				{
					return entry.Area;
				}
			}
			return null;
		}

		internal void RegisterNamedArea(string name, DrawArea area)
		{
			if (namedAreas == null)
			{
				namedAreas = new List<NamedArea>();
			}
			if (namedAreas.Count >= 10)
			{
				namedAreas.RemoveAt(0);
			}
			namedAreas.Add(new NamedArea(name, area));
		}

		internal virtual DrawLayer getRegisteredShape(int key)
		{
			if (registeredShapes == null || key < 0 || key >= registeredShapes.Count)
			{
				return null;
			}
			return registeredShapes[key];
		}

		internal int AddRegisteredShape(DrawLayer shape)
		{
			if (registeredShapes == null)
			{
				registeredShapes = new List<DrawLayer>();
			}
			registeredShapes.Add(shape);
			return registeredShapes.Count - 1;
		}

		internal static string ExtractResourceId(string path)
		{
			if (path == null || !path.StartsWith("@/"))
			{
				return null;
			}
			return path.Substring(2);
		}

		public virtual void setResource(string id, DrawArea d)
		{
			SetResourceEntry(id, d);
		}

		public virtual void setResource(string id, byte[] b)
		{
			SetResourceEntry(id, b);
		}

		private void SetResourceEntry(string id, object value)
		{
			if (resources == null)
			{
				resources = new Dictionary<string, object>();
			}
			if (!string.IsNullOrEmpty(id))
			{
				if (value == null)
				{
					resources.Remove(id);
				}
				else
				{
					resources[id] = value;
				}
			}
		}

		internal virtual object getResource(string id, bool nativeResource)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			object value = (resources == null) ? null : MathUtil.lookupValue(resources, id, (object)null);
			if (value != null)
			{
				return value;
			}
			return Chart.FindResource(id, nativeResource);
		}

		internal virtual void mergeParent(int x, int y, double angle)
		{
		}

		private bool DrawWatermark()
		{
			if (IsLicensed())
			{
				return true;
			}
			rect(0, height - 9, width - 1, height - 1, 16776960, 16776960);
			if (width >= 234)
			{
				text("ChartDirector (unregistered) from www.chartvendor.example", null, 0, 6.5, 6.5, 0.0, vertical: false, width / 2, height - 1, 0, 2);
			}
			else
			{
				if (width >= 120)
				{
					text("ChartDirector (unregistered)", null, 0, 6.5, 6.5, 0.0, vertical: false, width / 2, height - 1, 0, 2);
				}
				else if (width >= 60)
				{
					text("ChartDirector", null, 0, 6.5, 6.5, 0.0, vertical: false, width / 2, height - 1, 0, 2);
				}
			}
			return false;
		}

		private string GetFontByIndex(int index)
		{
			if (index >= 0 && index < fontTableCount)
			{
				return fontTable[index];
			}
			return fontTable[0];
		}

		internal string ResolveFontName(string font)
		{
			if (font == null || font.Length == 0)
			{
				return GetFontByIndex(0);
			}
			if (font.IndexOf('.') != -1)
			{
				return font;
			}
			if (font.Equals("normal"))
			{
				return GetFontByIndex(0);
			}
			if (font.Equals("bold"))
			{
				font = GetFontByIndex(1);
			}
			if (font.Equals("italic"))
			{
				font = GetFontByIndex(2);
			}
			if (font.Equals("boldItalic"))
			{
				font = GetFontByIndex(3);
			}
			int index = ImageMapUtil.a(font, "font");
			if (index >= 0)
			{
				return GetFontByIndex(index);
			}
			return font;
		}

		internal void DrawLayerLine(bool fillBetween, LineObj line1, LineObj line2, int color1, int color2, int color3, int color4, int color5, int color6, int lineWidth, int extra)
		{
			if (lineWidth >= 1)
			{
				chartCanvas.DrawBetweenLines(fillBetween, line1, line2, color1, color2, color3, color4, color5, color6, lineWidth, extra);
			}
		}

		internal int DynamicColorFromShape(int color, double m11, double m12, double m13, double m21, double m22, double m23)
		{
			if ((color & -65536) != -131072)
			{
				return color;
			}
			if ((color & 0xFFFF) >= dynamicColorCount)
			{
				return -16777216;
			}
			int brush = dynamicColor();
			chartCanvas.SetTransformedColor(brush, color, m11, m12, m13, m21, m22, m23);
			return brush;
		}

		internal int DynamicColorFromPattern(int color, double m11, double m12, double m13, double m21, double m22, double m23)
		{
			if ((color & -65536) != -131072)
			{
				return color;
			}
			if ((color & 0xFFFF) >= dynamicColorCount)
			{
				return -16777216;
			}
			int brush = dynamicColor();
			chartCanvas.SetPreciseTransformColor(brush, color, m11, m12, m13, m21, m22, m23);
			return brush;
		}

		private static ImageCodecInfo FindEncoder(string mimeType)
		{
			ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
			for (int i = 0; i < encoders.Length; i++)
			{
				if (encoders[i].MimeType == mimeType)
				{
					return encoders[i];
				}
			}
			return null;
		}

		public virtual void outGIF(Stream f)
		{
			DrawWatermark();
			PrepareCanvas().d(f);
		}

		public virtual void outPNG(Stream f)
		{
			DrawWatermark();
			PrepareCanvas().b(f);
		}

		public virtual void outJPG(Stream f, int quality)
		{
			DrawWatermark();
			PrepareCanvas().b(f, quality);
		}

		public virtual void outJPG(Stream f)
		{
			outJPG(f, 80);
		}

		public virtual void outWMP(Stream f)
		{
			DrawWatermark();
			PrepareCanvas().a(f);
		}

		public virtual void outBMP(Stream f)
		{
			DrawWatermark();
			PrepareCanvas().c(f);
		}

		internal int[] GetLayerPixels()
		{
			return PrepareCanvas().m();
		}

		public virtual void setOutputOptions(string options)
		{
			chartCanvas.ParseOptions(options);
		}

		public virtual void outSVG(Stream f, string options)
		{
			setOutputOptions(options);
			outSVG(f);
		}

		public virtual void outSVG(Stream f)
		{
			DrawWatermark();
			bool compress = chartCanvas.FindOption("compress") != null;
			if (compress)
			{
				f = new ZlibWriter(f);
			}
			if (chartCanvas.FindOption("bitmap") != null)
			{
				CreateBitmapRecorder().RenderToStream(f);
			}
			else
			{
				chartCanvas.RenderToStream(f);
			}
			setOutputOptions(null);
			if (compress && f.CanWrite)
			{
				f.Close();
			}
		}

		public virtual void outAGF(Stream f)
		{
			DrawWatermark();
			chartCanvas.DumpToStream(f);
			setOutputOptions(null);
		}

		public virtual void outPDF(Stream f)
		{
			DrawWatermark();
			if (chartCanvas.FindOption("bitmap") != null)
			{
				CreateBitmapRecorder().SerializeTo(f);
			}
			else
			{
				chartCanvas.SerializeTo(f);
			}
			setOutputOptions(null);
		}

		private DrawRecorder CreateBitmapRecorder()
		{
			PixelCanvas pixels = PrepareCanvas();
			DrawRecorder recorder = new DrawRecorder(this, null);
			recorder.SetSize2(pixels.j(), pixels.i(), -16777216);
			recorder.MergeBitMap2(pixels.m(), pixels.j(), 0, 0);
			recorder.CopyOptionsFrom(chartCanvas);
			return recorder;
		}

		private static bool HasExtension(string filename, string extension)
		{
			if (filename.Length < extension.Length)
			{
				return false;
			}
			return string.Compare(filename, filename.Length - extension.Length, extension, 0, extension.Length, ignoreCase: true) == 0;
		}

		internal virtual Stream loadResource(string filename)
		{
			if (filename == null)
			{
				return null;
			}
			filename = filename.Trim();
			if (filename.Length == 0)
			{
				return null;
			}
			if (string.IsNullOrEmpty(ExtractResourceId(filename)) && !IsDirectorySeparator(filename[0]) && searchPath != null && searchPath.Length != 0)
			{
				MathUtil.TokenReader reader = new MathUtil.TokenReader(searchPath);
				string dir;
				while ((dir = reader.a(Path.PathSeparator)) != null)
				{
					if (!IsDirectorySeparator(dir[dir.Length - 1]))
					{
						dir += Path.DirectorySeparatorChar;
					}
					Stream stream = OpenResourceStream(dir + filename);
					if (stream != null)
					{
						return stream;
					}
				}
			}
			return OpenResourceStream(filename);
		}

		private static string ResolveLocalPath(string path)
		{
			return null;
		}

		private Stream OpenResourceStream(string path)
		{
			string resourceId = ExtractResourceId(path);
			if (!string.IsNullOrEmpty(resourceId))
			{
				object resource = getResource(resourceId, nativeResource: true);
				Stream result;
				if (resource as Stream != null)
				{
					result = (Stream)resource;
				}
				else
				{
					byte[] array = resource as byte[];
					if (array == null)
					{
						DrawArea drawArea = resource as DrawArea;
						if (drawArea != null)
						{
							array = drawArea.outPNG();
						}
					}
					if (array == null)
					{
						result = null;
					}
					else
					{
						result = new MemoryStream(array, writable: false);
					}
				}
				return result;
			}
			string localPath = null;
			try
			{
				localPath = ResolveLocalPath(path);
			}
			catch
			{
			}
			if (localPath != null)
			{
				if (path != localPath)
				{
					try
					{
						if (File.Exists(localPath))
						{
							return new FileStream(localPath, FileMode.Open, FileAccess.Read);
						}
					}
					catch
					{
					}
				}
			}
			else if (!IsDirectorySeparator(path[0]))
			{
				try
				{
					string basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
					if (File.Exists(basePath))
					{
						return new FileStream(basePath, FileMode.Open, FileAccess.Read);
					}
				}
				catch
				{
				}
			}
			try
			{
				if (File.Exists(path))
				{
					return new FileStream(path, FileMode.Open, FileAccess.Read);
				}
			}
			catch
			{
			}
			return null;
		}

		private static bool IsDirectorySeparator(char ch)
		{
			if (ch != Path.DirectorySeparatorChar)
			{
				return ch == Path.AltDirectorySeparatorChar;
			}
			return true;
		}

		internal int[] CopyColors(int[] colors)
		{
			int[] result = new int[colors.Length];
			for (int i = 0; i < colors.Length; i++)
			{
				result[i] = getARGBColor(colors[i]);
			}
			return result;
		}

		internal int[] ResolveOddColors(int[] stops)
		{
			int[] result = new int[stops.Length];
			for (int i = 0; i < stops.Length; i++)
			{
				result[i] = ((i & 1) == 0) ? stops[i] : getARGBColor(stops[i]);
			}
			return result;
		}

		private int[] DecodePng(Stream stream, out int imageWidth)
		{
			PngDecoder decoder = new PngDecoder(stream);
			decoder.Decode();
			imageWidth = decoder.GetWidth();
			return decoder.GetPixels();
		}

		private int[] DecodeGif(Stream stream, out int imageWidth)
		{
			GifDecoder decoder = new GifDecoder(stream);
			decoder.DecodeFrame(1);
			imageWidth = decoder.GetWidth();
			return decoder.GetPixels();
		}

		private int[] DecodeWbmp(Stream stream, out int imageWidth)
		{
			WbmpDecoder decoder = new WbmpDecoder();
			int[] pixels = decoder.Decode(stream);
			imageWidth = decoder.Width();
			return pixels;
		}

		private int[] DecodeBmp(byte[] data, out int imageWidth)
		{
			BmpDecoder decoder = new BmpDecoder();
			if (!decoder.LoadBitmap(data, true))
			{
				imageWidth = 0;
				return null;
			}
			imageWidth = decoder.Width();
			return decoder.Pixels();
		}

		internal int[] ReadImagePixels(string path, out int imageWidth)
		{
			imageWidth = 0;
			DrawArea area = getResource(ExtractResourceId(path), nativeResource: false) as DrawArea;
			if (area != null)
			{
				imageWidth = area.getWidth();
				return area.GetLayerPixels();
			}
			try
			{
				if (HasExtension(path, ".gif"))
				{
					return DecodeGif(loadResource(path), out imageWidth);
				}
				if (HasExtension(path, ".png"))
				{
					return DecodePng(loadResource(path), out imageWidth);
				}
				if (HasExtension(path, ".wbmp") || HasExtension(path, ".wmp"))
				{
					return DecodeWbmp(loadResource(path), out imageWidth);
				}
				return DecodeBitmap(new Bitmap(loadResource(path)), out imageWidth);
			}
			catch (Exception)
			{
				return null;
			}
		}

		internal int[] DecodeImagePixels(byte[] data, int imageType, out int imageWidth)
		{
			try
			{
				switch (imageType)
				{
				case 0:
					return DecodePng(new MemoryStream(data), out imageWidth);
				case 1:
					return DecodeGif(new MemoryStream(data), out imageWidth);
				case 4:
					return DecodeBmp(data, out imageWidth);
				case 3:
					return DecodeWbmp(new MemoryStream(data), out imageWidth);
				default:
					return DecodeBitmap(new Bitmap(new MemoryStream(data)), out imageWidth);
				}
			}
			catch (Exception)
			{
				imageWidth = 0;
				return null;
			}
		}

		private int[] DecodeBitmap(Bitmap bitmap, out int imageWidth)
		{
			if (bitmap.Width * bitmap.Height <= 0)
			{
				imageWidth = 0;
				return null;
			}
			return DecodeBmp(BitmapToBytes(bitmap), out imageWidth);
		}
	}
}
