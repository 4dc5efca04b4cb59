/*
 * Holds a static string cache, a little-endian stream reader and a back-reference unpacker, plus a
 * static constructor that runs once and sets a trust flag and an integer key from the stack frame
 * one level above it. StringCache is an open-addressing table from int keys to strings, sized at
 * construction from constant arithmetic. ResourceReader wraps a Stream for exact-length integer
 * and block reads. BasicUnpack expands a flag-driven compressed byte run into a fixed-size output
 * array.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

static partial class StringDecoder
{
	#region Fields

	/// <summary>
	/// Flags combined with |= in the static constructor; exactly one of its four branches adds one
	/// flag.
	/// </summary>
	static Assemblies trust;
	static short stringLength;
	static byte[] sharedKey;
	static ResourceReader reader;
	/// <summary>
	/// Assigned only in the static constructor, so its starting bucket count is fixed on first use
	/// of the class; it grows later only through Add.
	/// </summary>
	static readonly StringCache stringCache;
	static byte[] tokenBytes;
	/// <summary>
	/// Starts at zero, so the addition at the end of the static constructor leaves it equal to the
	/// computed key.
	/// </summary>
	static int initKey;
	static int efficacy;
	static int auxData;

	#endregion
	#region .ctr

	/// <summary>
	/// NoInlining keeps this constructor as its own frame, so GetFrame(1) below refers to the frame
	/// right above it.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	static StringDecoder()
	{
		int seed = 367909433;
		int mask = -1306231464 ^ seed;

		stringCache = new StringCache(1847866141 - seed + mask);

		int depth = 1;
		// Frame 0 is this constructor. After the decrement depth is 0, so its later uses in two
		// branches do not change key.
		StackTrace trace = new StackTrace();
		StackFrame actual = trace.GetFrame(depth);
		--depth;

		int key = -~~-(-~-~-~~(seed + 768600960 ^ mask)) ^ -~~-(-~~-~-~(1533662450 - seed + mask));

		// With fewer than two frames, method stays null and the declaringType == null branch is
		// taken; the XOR on the next line runs only when the frame exists.
		MethodBase method = (actual == null) ? null : actual.GetMethod();
		if (actual != null)
			key ^= -~~-~-~-~(882802275 + seed ^ mask);

		Type declaringType = (method == null) ? null : method.DeclaringType;

		// Four mutually exclusive cases on the declaring type: RuntimeMethodHandle, none, a type
		// from another assembly, or a type in this assembly. Each XORs its own constant into key
		// and sets one trust flag.
		if (declaringType == typeof(RuntimeMethodHandle))
		{
			trust |= Assemblies.Untrustworthy;
			key ^= 1847866879 - seed + mask + depth;
		}
		else if (declaringType == null)
		{
			key ^= ~-~-(-~-~~-~(1306202640 ^ seed ^ mask));
			trust |= Assemblies.Bad;
		}
		else if (declaringType.Assembly != typeof(StringDecoder).Assembly)
		{
			trust |= Assemblies.Awful;
			key ^= 1836249423 + seed + mask;
		}
		else
		{
			key ^= -~~-(-~-~~(seed ^ 1306255173 ^ mask)) - depth;
			trust |= Assemblies.Important;
		}

		initKey = key + initKey;
	}

	#endregion
	#region Methods

	/// <summary>
	/// Fills output by reading from input at offset. A flag byte comes before every eight items,
	/// and each flag bit, lowest first, selects a literal byte or a two-byte back reference.
	/// </summary>
	static void BasicUnpack(byte[] input, int offset, byte[] output)
	{
		int written = 0;
		int flags = 0;
		// Starting at 0x80 makes the first shift reach 0x100, which forces a flag byte read before
		// the first item.
		int bit = 0x80;
		int length = output.Length;

		while (written < length)
		{
			if ((bit = bit << 1) == 0x100)
			{
				bit = 1;
				flags = input[offset++];
			}
			if ((flags & bit) != 0)
			{
				// The top six bits of the first byte give a run of 3 to 66 bytes. Its low two bits
				// plus the second byte give a 10-bit distance. For example, 0x05,0x10 gives count
				// (5>>2)+3 = 4 and distance 0x510 & 0x3ff = 272.
				int count = (input[offset] >> 2) + 3;
				int distance = ((input[offset] << 8) | input[offset + 1]) & 0x3ff;
				offset += 2;
				int source = written - distance;
				// A distance that reaches before the start of output stops unpacking early and
				// leaves the rest of output untouched.
				if (source < 0)
					return;
				// The copy runs forward byte by byte, so a distance shorter than the count repeats
				// bytes just written; the run is cut off at the end of output.
				while ((--count >= 0) && (written < length))
				{
					output[written++] = output[source++];
				}
			}
			else
			{
				output[written++] = input[offset++];
			}
		}
	}

	#endregion
	#region Classes

	/// <summary>
	/// Uses linear probing over a power-of-two bucket array; a slot counts as empty when its value
	/// is null.
	/// </summary>
	internal sealed class StringCache
	{
		#region Fields

		private InternalStringCacheItem[] buckets;
		private int count;

		#endregion
		#region .ctr

		public StringCache()
		{
			buckets = new InternalStringCacheItem[16];
		}

		public StringCache(int requestedSize)
		{
			int size = 16;

			// Doubles the request, then takes the smallest power of two from 16 that reaches it.
			// For example, 20 becomes 40, which gives 64. If the shift overflows to a negative
			// size, 16 is used.
			requestedSize <<= 1;

			for (; size < requestedSize && size > 0; size <<= 1)
				;
			if (size < 0) size = 16;
			buckets = new InternalStringCacheItem[size];
		}

		#endregion
		#region Methods

		public int GetCount()
		{
			return count;
		}

		/// <summary>
		/// Rehashes every occupied slot into a table twice as large and recounts entries. If
		/// doubling overflows, the table stays as it is.
		/// </summary>
		void GrowTable()
		{
			InternalStringCacheItem[] oldBuckets = buckets;
			int oldLength = oldBuckets.Length;
			int newLength = oldLength * 2;
			if (newLength <= 0) return;

			InternalStringCacheItem[] items = new InternalStringCacheItem[newLength];
			int newCount = 0;

			for (int i = 0; i < oldLength; ++i)
			{
				string value = oldBuckets[i].value;
				if (value == null) continue;
				int key = oldBuckets[i].key;

				// Masking works only because newLength is a power of two; probing wraps around to
				// slot 0.
				int j = key & (newLength - 1);
				while (true)
				{
					if (items[j].value == null)
					{
						items[j].value = value;
						items[j].key = key;

						++newCount;
						break;
					}
					if (++j >= newLength)
						j = 0;
				}
			}

			buckets = items;
			count = newCount;
		}

		/// <summary>
		/// Probes from the key's home slot until it finds the key or an empty slot, and returns
		/// null when the key is absent. The loop relies on Add keeping an empty slot available.
		/// </summary>
		public string TryGet(int key)
		{
			InternalStringCacheItem[] items = this.buckets;
			int length = items.Length;

			// first computed position
			int i = key & (length - 1);
			string str = null;

			while (true)
			{
				if (items[i].key == key)
				{
					str = items[i].value;
					break;
				}
				if (items[i].value == null)
					break;
				if (++i >= length)
					i = 0;
			}
			return str;
		}

		/// <summary>
		/// Overwrites the value if the key is already present; otherwise it claims the first empty
		/// slot in the probe run. The table doubles once more than half the slots are used, so with
		/// 16 slots the ninth new key triggers growth to 32.
		/// </summary>
		public void Add(int key, string value)
		{
			InternalStringCacheItem[] items = this.buckets;
			int length = items.Length;
			int width = length >> 1;
			int num2 = key & (length - 1);

			for(;;)
			{
				int num3 = items[num2].key;
				bool flag = items[num2].value == null;

				if (num3 == key || flag)
				{
					items[num2].value = value;
					if (flag)
					{
						items[num2].key = key;
						++count;

						if (this.count > width)
						{
							GrowTable();
						}
					}
					return;
				}
				if (++num2 >= length)
					num2 = 0;
			}

		}

		#endregion

		#region Struct

		internal struct InternalStringCacheItem
		{
			public int key;

			public string value;
		}
		#endregion
	}

	sealed class ResourceReader
	{
		#region Fields

		Stream _stream;
		byte[] _buffer;

		#endregion
		#region .ctr

		public ResourceReader(Stream stream)
		{
			this._stream = stream;
			this._buffer = new byte[4];
		}

		#endregion
		#region Methods

		public Stream BaseStream()
		{
			return _stream;
		}

		public short ReadInt16()
		{
			Operate(2);
			// Little-endian: bytes 0x34,0x12 give 0x1234.
			return (short)(_buffer[0] | (_buffer[1] << 8));
		}

		public int ReadInt32()
		{
			Operate(4);
			return _buffer[0] | (_buffer[1] << 8) | (_buffer[2] << 16) | (_buffer[3] << 24);
		}

		void Error()
		{
			throw new System.IO.EndOfStreamException();
		}

		/// <summary>
		/// Fills the first num bytes of the 4-byte buffer, so num must not exceed 4. It loops
		/// because Stream.Read may return fewer bytes than asked, and it throws
		/// EndOfStreamException if the stream ends first.
		/// </summary>
		void Operate(int num)
		{
			int curPosition = 0, readLen = 0;

			if (num == 1)
			{
				// The single-byte path relies on ReadByte returning -1 at end of stream.
				readLen = _stream.ReadByte();
				if (readLen == -1)
				{
					Error();
				}
				this._buffer[0] = (byte)readLen;
				return;
			}
			do
			{
				readLen = _stream.Read(_buffer, curPosition, num - curPosition);
				if (readLen == 0)
				{
					Error();
				}
				curPosition += readLen;
			} while (curPosition < num);
		}

		/// <summary>
		/// Afterwards both fields are null, so any further read throws.
		/// </summary>
		public void Close()
		{
			Stream stream = this._stream;
			_stream = null;
			if (stream != null)
				stream.Close();

			this._buffer = null;
		}

		/// <summary>
		/// Returns up to n bytes in an array of exactly the length read; the array is shorter only
		/// if the stream ends first.
		/// </summary>
		public byte[] ReadBytes(int n)
		{
			if (n < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] b = new byte[n];
			int sum = 0;

			do
			{
				// n holds the bytes still missing, so each read fits in the space left after sum.
				int read = _stream.Read(b, sum, n);
				if (read == 0)
				{
					break;
				}
				sum += read;
				n -= read;
			}
			while (n > 0);

			if (sum != b.Length)
			{
				byte[] trimmed = new byte[sum];
				System.Buffer.BlockCopy(b, 0, trimmed, 0, sum);
				b = trimmed;
			}
			return b;
		}
		#endregion
	}
	#endregion
}
