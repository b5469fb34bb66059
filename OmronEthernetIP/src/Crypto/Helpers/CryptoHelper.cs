namespace Crypto.Helpers {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;

    internal class CryptoHelper {
        private static bool fipsEnabled;
        private byte[] keyBytes;

        // Sine-derived constants of the MD5 algorithm.
        static readonly uint[] md5SineConstants = { 0xd76aa478, 0xe8c7b756, 0x242070db, 0xc1bdceee, 0xf57c0faf, 0x4787c62a, 0xa8304613, 0xfd469501, 0x698098d8, 0x8b44f7af, 0xffff5bb1, 0x895cd7be, 0x6b901122, 0xfd987193, 0xa679438e, 0x49b40821, 0xf61e2562, 0xc040b340, 0x265e5a51, 0xe9b6c7aa, 0xd62f105d, 0x02441453, 0xd8a1e681, 0xe7d3fbc8, 0x21e1cde6, 0xc33707d6, 0xf4d50d87, 0x455a14ed, 0xa9e3e905, 0xfcefa3f8, 0x676f02d9, 0x8d2a4c8a, 0xfffa3942, 0x8771f681, 0x6d9d6122, 0xfde5380c, 0xa4beea44, 0x4bdecfa9, 0xf6bb4b60, 0xbebfbc70, 0x289b7ec6, 0xeaa127fa, 0xd4ef3085, 0x04881d05, 0xd9d4d039, 0xe6db99e5, 0x1fa27cf8, 0xc4ac5665, 0xf4292244, 0x432aff97, 0xab9423a7, 0xfc93a039, 0x655b59c3, 0x8f0ccc92, 0xffeff47d, 0x85845dd1, 0x6fa87e4f, 0xfe2ce6e0, 0xa3014314, 0x4e0811a1, 0xf7537e82, 0xbd3af235, 0x2ad7d2bb, 0xeb86d391 };
        byte[] ivBytes;
        static bool fipsChecked = false;
        private static byte[] resourceData = new byte[0];

        static CryptoHelper() {
            try {
                // Setting this property can throw on some platforms, so the failure is ignored and
                // the type still initializes.
                RSACryptoServiceProvider.UseMachineKeyStore = true;
            } catch {
            }
        }

        internal CryptoHelper() {
        }

        private CryptoHelper(byte[] key, byte[] iv) {
            keyBytes = key;
            ivBytes = iv;
        }

        // Managed MD5, used when only FIPS validated algorithms are allowed.
        internal static byte[] ComputeMd5(byte[] input) {
            uint[] x = new uint[16];
            byte[] m;
            // Setup the variables we'll need.
            uint aa, bb, cc, dd,
            q = (uint)((448 - ((input.Length * 8) % 512) + 512) % 512);
            ulong length;
            // Padding must always add at least the 0x80 marker byte. When the input is already 448
            // mod 512 bits, a full 512-bit block is added instead. For a 56-byte input: s = 56 +
            // 64 + 8 = 128 bytes.
            if (q == 0)
                q = 512;
            long nsp = input.Length;
            // Total padded size in bytes is the input, the padding and 8 length bytes. For 3
            // bytes: 3 + 53 + 8 = 64, which is one block.
            uint s = (uint)(input.Length + q / 8 + 8);
            length = (ulong)input.Length * 8;
            m = new byte[s];
            for (long u = 0; u < nsp; u++)
                m[u] = input[(int)u];
            // The input length is whole bytes, so q is at least 8 bits. The byte right after the
            // data is therefore always padding and can take the 0x80 marker.
            m[input.Length] |= 0x80;
            // Writes the bit length little-endian into the last 8 bytes. index 8 puts the low byte
            // at m[s - 8], and index 1 puts the high byte at m[s - 1].
            for (long index = 8; index > 0; --index)
                m[s - index] = (byte)((length >> ((int)(8 - index) * 8)) & 255);
            // s is reused as the word count, so s / 16 is the number of 64-byte blocks.
            s = ((uint)m.Length * (uint)8) / (uint)32;
            // Setup initial default values.
            aa = 0x67452301;
            bb = 0xefcdab89;
            cc = 0x98badcfe;
            dd = 0x10325476;
            uint index2, g;
            for (index2 = 0; index2 < s / (uint)16; index2++) {
                // Byte offset of the current 64-byte block.
                g = index2 << 6;
                // u runs 0, 4, ..., 60 and loads 16 little-endian words from the block.
                for (long u = 0x0; u < 61; u += 0x4)
                    x[u >> 2] = (((uint)m[g + (u + 3)]) << 24) | (((uint)m[g + (u + 2)]) << 16) | (((uint)m[g + (u + 1)]) << 8) | ((uint)m[g + (u)]);
                // Saves the chaining values so they can be added back after the 64 steps.
                uint t = aa;
                uint y = bb;
                uint z = cc;
                uint ab = dd;
                // ++++ Round 1 ++++
                Md5F(ref aa, bb, cc, dd, 0, 7, 1, x);
                Md5F(ref dd, aa, bb, cc, 1, 12, 2, x);
                Md5F(ref cc, dd, aa, bb, 2, 17, 3, x);
                Md5F(ref bb, cc, dd, aa, 3, 22, 4, x);
                Md5F(ref aa, bb, cc, dd, 4, 7, 5, x);
                Md5F(ref dd, aa, bb, cc, 5, 12, 6, x);
                Md5F(ref cc, dd, aa, bb, 6, 17, 7, x);
                Md5F(ref bb, cc, dd, aa, 7, 22, 8, x);
                Md5F(ref aa, bb, cc, dd, 8, 7, 9, x);
                Md5F(ref dd, aa, bb, cc, 9, 12, 10, x);
                Md5F(ref cc, dd, aa, bb, 10, 17, 11, x);
                Md5F(ref bb, cc, dd, aa, 11, 22, 12, x);
                Md5F(ref aa, bb, cc, dd, 12, 7, 13, x);
                Md5F(ref dd, aa, bb, cc, 13, 12, 14, x);
                Md5F(ref cc, dd, aa, bb, 14, 17, 15, x);
                Md5F(ref bb, cc, dd, aa, 15, 22, 16, x);
                // ++++ Round 2 ++++
                Md5G(ref aa, bb, cc, dd, 1, 5, 17, x);
                Md5G(ref dd, aa, bb, cc, 6, 9, 18, x);
                Md5G(ref cc, dd, aa, bb, 11, 14, 19, x);
                Md5G(ref bb, cc, dd, aa, 0, 20, 20, x);
                Md5G(ref aa, bb, cc, dd, 5, 5, 21, x);
                Md5G(ref dd, aa, bb, cc, 10, 9, 22, x);
                Md5G(ref cc, dd, aa, bb, 15, 14, 23, x);
                Md5G(ref bb, cc, dd, aa, 4, 20, 24, x);
                Md5G(ref aa, bb, cc, dd, 9, 5, 25, x);
                Md5G(ref dd, aa, bb, cc, 14, 9, 26, x);
                Md5G(ref cc, dd, aa, bb, 3, 14, 27, x);
                Md5G(ref bb, cc, dd, aa, 8, 20, 28, x);
                Md5G(ref aa, bb, cc, dd, 13, 5, 29, x);
                Md5G(ref dd, aa, bb, cc, 2, 9, 30, x);
                Md5G(ref cc, dd, aa, bb, 7, 14, 31, x);
                Md5G(ref bb, cc, dd, aa, 12, 20, 32, x);
                // ++++ Round 3 ++++
                Md5H(ref aa, bb, cc, dd, 5, 4, 33, x);
                Md5H(ref dd, aa, bb, cc, 8, 11, 34, x);
                Md5H(ref cc, dd, aa, bb, 11, 16, 35, x);
                Md5H(ref bb, cc, dd, aa, 14, 23, 36, x);
                Md5H(ref aa, bb, cc, dd, 1, 4, 37, x);
                Md5H(ref dd, aa, bb, cc, 4, 11, 38, x);
                Md5H(ref cc, dd, aa, bb, 7, 16, 39, x);
                Md5H(ref bb, cc, dd, aa, 10, 23, 40, x);
                Md5H(ref aa, bb, cc, dd, 13, 4, 41, x);
                Md5H(ref dd, aa, bb, cc, 0, 11, 42, x);
                Md5H(ref cc, dd, aa, bb, 3, 16, 43, x);
                Md5H(ref bb, cc, dd, aa, 6, 23, 44, x);
                Md5H(ref aa, bb, cc, dd, 9, 4, 45, x);
                Md5H(ref dd, aa, bb, cc, 12, 11, 46, x);
                Md5H(ref cc, dd, aa, bb, 15, 16, 47, x);
                Md5H(ref bb, cc, dd, aa, 2, 23, 48, x);
                // ++++ Round 4 ++++
                Md5I(ref aa, bb, cc, dd, 0, 6, 49, x);
                Md5I(ref dd, aa, bb, cc, 7, 10, 50, x);
                Md5I(ref cc, dd, aa, bb, 14, 15, 51, x);
                Md5I(ref bb, cc, dd, aa, 5, 21, 52, x);
                Md5I(ref aa, bb, cc, dd, 12, 6, 53, x);
                Md5I(ref dd, aa, bb, cc, 3, 10, 54, x);
                Md5I(ref cc, dd, aa, bb, 10, 15, 55, x);
                Md5I(ref bb, cc, dd, aa, 1, 21, 56, x);
                Md5I(ref aa, bb, cc, dd, 8, 6, 57, x);
                Md5I(ref dd, aa, bb, cc, 15, 10, 58, x);
                Md5I(ref cc, dd, aa, bb, 6, 15, 59, x);
                Md5I(ref bb, cc, dd, aa, 13, 21, 60, x);
                Md5I(ref aa, bb, cc, dd, 4, 6, 61, x);
                Md5I(ref dd, aa, bb, cc, 11, 10, 62, x);
                Md5I(ref cc, dd, aa, bb, 2, 15, 63, x);
                Md5I(ref bb, cc, dd, aa, 9, 21, 64, x);
                // Adding the saved values back is what chains one block's result into the next.
                aa += t;
                bb += y;
                cc += z;
                dd += ab;
            }
            // Write the digest out little-endian.
            byte[] arrTemp = new byte[16];
            Array.Copy(BitConverter.GetBytes(aa), 0, arrTemp, 0, 4);
            Array.Copy(BitConverter.GetBytes(bb), 0, arrTemp, 4, 4);
            Array.Copy(BitConverter.GetBytes(cc), 0, arrTemp, 8, 4);
            Array.Copy(BitConverter.GetBytes(dd), 0, arrTemp, 12, 4);
            return arrTemp;
        }

        /// <summary>
        /// ac is a 1-based step number, so the constant for step ac is at ac - 1.
        /// </summary>
        private static void Md5F(ref uint a, uint b, uint c, uint d, uint data, ushort shift, uint ac, uint[] x) {
            a = b + RotateLeft(a + ((b & c) | (~b & d)) + x[data] + md5SineConstants[ac - 1], shift);
        }

        private static void Md5G(ref uint a, uint b, uint c, uint d, uint data, ushort shift, uint ac, uint[] x) {
            a = b + RotateLeft(a + ((b & d) | (c & ~d)) + x[data] + md5SineConstants[ac - 1], shift);
        }

        private static void Md5H(ref uint a, uint b, uint c, uint d, uint data, ushort shift, uint ac, uint[] x) {
            a = b + RotateLeft(a + (b ^ c ^ d) + x[data] + md5SineConstants[ac - 1], shift);
        }

        private static void Md5I(ref uint a, uint b, uint c, uint d, uint data, ushort shift, uint ac, uint[] x) {
            a = b + RotateLeft(a + (c ^ (b | ~d)) + x[data] + md5SineConstants[ac - 1], shift);
        }

        private static uint RotateLeft(uint x, ushort n) {
            // Every call passes a shift between 4 and 23, so neither shift here reaches 32.
            return ((x >> (32 - n)) | (x << n));
        }

        internal static byte[] HashBytes(byte[] arrBuffer) {
            // When only FIPS algorithms are allowed, the platform MD5 provider may refuse to run.
            // The managed routine above gives the same digest in that case.
            if (!IsFipsEnabled()) {
                return new MD5CryptoServiceProvider().ComputeHash(arrBuffer);
            }

            return ComputeMd5(arrBuffer);
        }

        internal static bool IsFipsEnabled() {
            // The setting is read once and cached. If two threads both load it, they store the
            // same value, so that is harmless.
            if (!fipsChecked) {
                LoadFipsSetting();
                fipsChecked = true;
            }
            return fipsEnabled;
        }

        internal byte[] GetFixtureBytesA() {
            _ = "{11111-22222-50001-00001}".Length;
            return new byte[] { 1, 2 };
        }

        internal byte[] GetFixtureBytesB() {
            _ = "{11111-22222-50001-00002}".Length;
            return new byte[] { 1, 2 };
        }

        internal static void ThrowIfDebuggerAttached() {
            // Checks only at the moment of the call. A debugger attached later is not detected.
            if (Debugger.IsAttached)
                throw new Exception("Debugger Detected");
        }

        internal static void LoadFipsSetting() {
            try {
                // If the property throws, fipsEnabled keeps its default of false, and the platform
                // providers are used.
                fipsEnabled = CryptoConfig.AllowOnlyFipsAlgorithms;
            } catch {
            }
        }

        internal static SymmetricAlgorithm CreateSymmetricAlgorithm() {
            SymmetricAlgorithm symmetricAlgorithm = null;

            // Under FIPS the AES provider is used. Otherwise RijndaelManaged is tried first, and
            // AES is used if its constructor throws. Both give a 128-bit block cipher with default
            // settings here.
            if (IsFipsEnabled()) {
                symmetricAlgorithm = new AesCryptoServiceProvider();
            } else {
                try {
                    symmetricAlgorithm = new RijndaelManaged();
                } catch {
                    symmetricAlgorithm = new AesCryptoServiceProvider();
                }
            }

            return symmetricAlgorithm;
        }

        internal static void HashStreamBlocks(HashAlgorithm hashAlgorithm, Stream stream, uint count, byte[] buffer) {
            // Hashes exactly count bytes in chunks no larger than the buffer. With a 4096-byte
            // buffer and count 10000, the chunks are 4096, 4096 and 1808.
            while (count > 0L) {
                int num = (int)((count > (uint)buffer.Length) ? (uint)buffer.Length : count);
                stream.Read(buffer, 0, num);

                HashBlock(hashAlgorithm, buffer, 0, num);

                count -= (uint)num;
            }
        }

        internal static void HashBlock(HashAlgorithm hashAlgorithm, byte[] buffer, int offset, int count) {
            // The output goes back into the same buffer region. Only the hash state is wanted, so
            // this only makes sense while the caller treats the buffer contents as scratch.
            hashAlgorithm.TransformBlock(buffer, offset, count, buffer, offset);
        }

        // Maps an RVA to a file offset using the PE section table.
        internal static uint RvaToFileOffset(uint rva, int directiveCount, long posRoot, BinaryReader metadataReader) {
            for (int i = 0; i < directiveCount; i++) {
                // Section headers are 40 bytes each. From offset 8 they hold the virtual size, the
                // virtual address, the raw data size (skipped) and the raw data pointer. posRoot
                // must point at the first header.
                metadataReader.BaseStream.Position = posRoot + (long)((i * 40) + 8);
                uint Directives_key = metadataReader.ReadUInt32();
                uint Directives_value1 = metadataReader.ReadUInt32();
                metadataReader.ReadUInt32();
                uint Directives_value2 = metadataReader.ReadUInt32();

                // The RVA falls in a section when address <= rva < address + virtual size. For a
                // section at 0x2000 with raw pointer 0x400, RVA 0x2010 maps to file offset 0x410.
                if (Directives_value1 <= rva &&
                    Directives_key + Directives_value1 > rva)
                    return Directives_value2 + rva - Directives_value1;
            }

            // 0 means that no section contains the RVA.
            return 0;
        }

        internal static object GetAssemblyLocation(object assembly) {
            try {
                if (File.Exists(((Assembly)assembly).Location))
                    return ((Assembly)assembly).Location;
            } catch {
            }
            try {
                if (File.Exists(((Assembly)assembly).GetName().CodeBase.ToString().Replace("file:///", "")))
                    return ((Assembly)assembly).GetName().CodeBase.ToString().Replace("file:///", "");
            }
            catch {
            }
            try {
                if (File.Exists(
                    assembly
                    .GetType()
                    .GetProperty("Location")
                    .GetValue(assembly, new object[] { }).ToString()))
                    return
                                    assembly
                                    .GetType()
                                    .GetProperty("Location")
                                    .GetValue(assembly, new object[] { }).ToString();
            }
            catch {
            }
            return "";
        }

        internal byte[] GetFixtureBytesC() {
            _ = "{11111-22222-30001-00001}".Length;
            return new byte[] { 1, 2 };
        }

        internal byte[] GetFixtureBytesD() {
            _ = "{11111-22222-30001-00002}".Length;
            return new byte[] { 1, 2 };
        }

        // Reads a length-prefixed Unicode string from the decrypted resource table.
        [CryptoHelper.ProviderAttribute(typeof(CryptoHelper.ProviderAttribute.TypeCache<object>[]))]
        internal static string LoadResourceString(int offset) {
            // The table is decrypted on first use and cached. An empty array means it has not been
            // loaded yet.
            if (resourceData.Length == 0) {
                BinaryReader input = new BinaryReader(typeof(CryptoHelper).GetTypeInfo().Assembly.GetManifestResourceStream("evmQdZX2std6qpYdp5.5fQ7wPMUX8SJUV4nHY"));
                try {
                    input.BaseStream.Position = 0;
                    byte[] bin = input.ReadBytes((int)input.BaseStream.Length);

                    byte[] key = new byte[32];
                    byte[] iv = new byte[16];

                    resourceData = new CryptoHelper(key, iv).Decrypt(bin);
                } finally {
                    if (input != null) {
                        input.Dispose();
                    }
                }
            }

            // Each entry is an Int32 byte count followed by that many UTF-16LE bytes, so offset
            // must point at the count. The text "AB" is stored as 4 followed by 4 bytes. If the
            // count runs past the table, Array.Copy throws and the empty string is returned.
            int num = BitConverter.ToInt32(resourceData, offset);
            try {
                byte[] array = new byte[num];

                Array.Copy(resourceData, offset + 4, array, 0, num);
                return Encoding.Unicode.GetString(array, 0, array.Length);
            } catch {
            }

            return "";
        }

        private byte[] Decrypt(byte[] data) {
            // Empty input gives empty output without reading the key.
            if (data.Length == 0)
                return new byte[0];

            int remainder = data.Length % 4;
            int blockCount = data.Length / 4;
            byte[] result = new byte[data.Length];
            // The key is used as 32-bit little-endian words, cycled by block index. A 32-byte key
            // gives 8 words.
            int keyWords = keyBytes.Length / 4;
            // state carries over from block to block, so every block depends on all earlier key
            // words. Blocks must be processed in order from the start.
            uint state = 0;
            uint keyWord = 0;
            uint dataWord = 0;
            // A trailing 1 to 3 bytes still count as one extra block.
            if (remainder > 0)
                blockCount++;

            for (int i = 0; i < blockCount; i++) {
                int keyOffset = (i % keyWords) * 4;
                int dataOffset = i * 4;
                keyWord = (uint)keyBytes[keyOffset + 3] << 24 | (uint)keyBytes[keyOffset + 2] << 16 | (uint)keyBytes[keyOffset + 1] << 8 | keyBytes[keyOffset];

                if (i == blockCount - 1 && remainder > 0) {
                    dataWord = 0;
                    uint mask = 255;
                    int shift = 0;
                    // Builds the tail word with its bytes in little-endian order. For a 2-byte
                    // tail this is data[n-1] << 8 | data[n-2], which matches how full words are
                    // read.
                    for (int j = 0; j < remainder; j++) {
                        if (j > 0)
                            dataWord <<= 8;
                        dataWord |= data[data.Length - (1 + j)];
                    }
                    state += keyWord;
                    state += MixKey(state);
                    uint mixed = state ^ dataWord;
                    // Writes back only the tail's bytes, taking byte j of the mixed word at
                    // position j.
                    for (int j = 0; j < remainder; j++) {
                        if (j > 0) {
                            mask <<= 8;
                            shift += 8;
                        }
                        result[dataOffset + j] = (byte)((mixed & mask) >> shift);
                    }
                } else {
                    // A full block is read and written little-endian, the same way as the key
                    // words.
                    dataWord = (uint)data[dataOffset + 3] << 24 | (uint)data[dataOffset + 2] << 16 | (uint)data[dataOffset + 1] << 8 | data[dataOffset];
                    state += keyWord;
                    state += MixKey(state);
                    uint mixed = state ^ dataWord;
                    result[dataOffset] = (byte)(mixed & 255u);
                    result[dataOffset + 1] = (byte)((mixed & 65280u) >> 8);
                    result[dataOffset + 2] = (byte)((mixed & 16711680u) >> 16);
                    result[dataOffset + 3] = (byte)((mixed & 4278190080u) >> 24);
                }
            }

            return result;
        }

        /// <summary>
        /// The result depends only on value. All other inputs are fixed constants, so the same
        /// state always gives the same keystream word.
        /// </summary>
        private uint MixKey(uint value) {
            uint result = value;
            uint s = 1582787682u;
            uint x = 1577548636u;
            uint y = 332884210u;
            ulong modulus1 = x * 1313243236u;
            modulus1 |= 1ul;
            s = (uint)(s * s % modulus1);
            uint m = (uint)(18446744073207225482ul - s);
            ulong modulus2 = s * 183835789u;
            modulus2 |= 1ul;
            x = (uint)(x * x % modulus2);
            uint rotated = (y >> 6 | y << 26) ^ s;
            uint low = rotated & 252645135u;
            y = (rotated & 4042322160u) >> 4 | low << 4;
            result ^= result << 3;
            result += m;
            result ^= result << 11;
            result += x;
            result ^= result >> 27;
            result += y;
            result = (((m << 11) - s) ^ x) - result;
            return result;
        }

        [CryptoHelper.ProviderAttribute(typeof(CryptoHelper.ProviderAttribute.TypeCache<object>[]))]
        internal static string DecodeBase64String(string value) {
            "{11111-22222-50001-00000}".Trim();
            // The input must be Base64 of UTF-16LE bytes. Text that is not valid Base64 throws a
            // FormatException here.
            byte[] bytes = Convert.FromBase64String(value);
            return Encoding.Unicode.GetString(bytes, 0, bytes.Length);
        }

        internal static bool AlwaysTrue() {
            return null == null;
        }

        internal static object AlwaysNull() {
            return null;
        }

        internal class StreamReaderAdapter {
            private BinaryReader reader;

            public StreamReaderAdapter(Stream inputStream) {
                reader = new BinaryReader(inputStream);
            }

            internal Stream GetBaseStream() {
                return reader.BaseStream;
            }

            internal byte[] ReadBytes(int count) {
                return reader.ReadBytes(count);
            }

            internal int Read(byte[] buffer, int offset, int count) {
                return reader.Read(buffer, offset, count);
            }

            internal int ReadInt32() {
                return reader.ReadInt32();
            }

            internal void Close() {
                reader.Close();
            }
        }

        internal class StringEncryptor {
            /// <summary>
            /// Encrypts a string with AES.
            /// </summary>
            /// <param name="text">The text to encrypt.</param>
            /// <param name="password">The password from which the IV is derived.</param>
            /// <returns>The encrypted text as Base64.</returns>
            internal static string EncryptString(string text, string password) {
                byte[] plainBytes = Encoding.Unicode.GetBytes(text);

                byte[] key = new byte[32];

                // The IV is the MD5 of the UTF-16LE password. MD5 gives 16 bytes, which matches
                // the 128-bit block size that setting the IV requires.
                byte[] iv = CryptoHelper.HashBytes(Encoding.Unicode.GetBytes(password));

                MemoryStream memoryStream = new MemoryStream();
                SymmetricAlgorithm symmetricAlgorithm = CryptoHelper.CreateSymmetricAlgorithm();
                symmetricAlgorithm.Key = key;
                symmetricAlgorithm.IV = iv;
                CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateEncryptor(), CryptoStreamMode.Write);
                cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                // Closing the CryptoStream writes the final padded block. The MemoryStream can
                // still give its bytes through ToArray after it is closed.
                cryptoStream.Close();
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        internal class ProviderAttribute : Attribute {
            [CryptoHelper.ProviderAttribute(typeof(CryptoHelper.ProviderAttribute.TypeCache<object>[]))]
            public ProviderAttribute(object @object) {
            }

            internal class TypeCache<T> {
                static object cachedValue;

                /// <summary>
                /// This runs once for each closed TypeCache type, on first use. If it throws, every
                /// later use of that type throws TypeInitializationException.
                /// </summary>
                static TypeCache() {
                    ThrowIfDebuggerAttached();
                    global::Internal.Bootstrap.StartupHelper.Initialize();
                }

                internal static bool IsUninitialized() {
                    return TypeCache<T>.cachedValue == null;
                }

                internal static object GetValue2() {
                    return TypeCache<T>.cachedValue;
                }
            }
        }
    }
}
