/*
 * Keeps licensing state in static arrays and runs checks in which each helper call returns a uint
 * status, with zero meaning success. Each method stops at the first non-zero status or caught
 * exception and returns false, zero or null. productIds[0] is passed into most helper calls, so
 * productIds must be filled before any check, read or write runs. Most steps call one of two
 * variants of the same helper, picked each time by the same FeatureGate.Shared80K test. Two file
 * routines stream a file through GZipStream and release every stream in nested finally blocks.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Licensing
{
    internal class LicenseStore
    {
        private static uint[] sessionData;
        private static uint[] productIds;
        private static uint[] serialNumber;
        private static uint[] configData;
        /// <summary>
        /// Shared by every method: each step overwrites it, so after a failure it keeps the failing
        /// step's code until the next call.
        /// </summary>
        private static uint status;
        private static readonly int moduleRegisters;
        private static readonly int moduleBlockRegisters;
        /// <summary>
        /// Typed as object and assignable from anywhere in the assembly, so GetInstance's cast is
        /// the only type check.
        /// </summary>
        internal static object Instance;

        /// <summary>
        /// Runs up to four steps in order and returns false at the first non-zero status. Only the
        /// last step's status decides a true result.
        /// </summary>
        private static bool VerifyProduct()
        {
            // The same sessionData step opens TryStoreWord, so both paths fail the same way when
            // it reports an error.
            status = WordArithmetic.T19SlFLSQ(sessionData, WordArithmetic.Shared68C);
            if (status != 0u)
            {
                return false;
            }

            // The extra call on the whole productIds array runs only when productIds[0] holds
            // uint.MaxValue. Any other value goes straight to the later steps, which use
            // productIds[0] as it stands.
            if (productIds[0] == uint.MaxValue)
            {
                if (FeatureGate.T19SlFLSQ(FeatureGate.Shared80K))
                {
                    status = WordArithmetic.T19SlFLSQ(productIds, WordArithmetic.Pw8WVgSAIL);
                }
                else
                {
                    status = WordArithmetic.T19SlFLSQ(productIds, WordArithmetic.Shared68E);
                }
                if (status != 0u)
                {
                    return false;
                }
            }

            if (FeatureGate.T19SlFLSQ(FeatureGate.Shared80K))
            {
                status = SingleWordOps.T19SlFLSQ(productIds[0], SingleWordOps.Secondary);
            }
            else
            {
                status = SingleWordOps.T19SlFLSQ(productIds[0], SingleWordOps.Tertiary);
            }
            if (status != 0u)
            {
                return false;
            }

            if (FeatureGate.T19SlFLSQ(FeatureGate.Shared80K))
            {
                // serialNumber is passed with the product id here, so it has to be set before this
                // method runs.
                status = WordModulus.T19SlFLSQ(productIds[0], serialNumber, WordModulus.Primary);
            }
            else
            {
                status = WordModulus.T19SlFLSQ(productIds[0], serialNumber, WordModulus.Secondary);
            }
            return status == 0u;
        }

        /// <summary>
        /// Two random words are copied into response and expected. response goes to the helper with
        /// productIds[0], and expected is transformed locally with key. Success needs both
        /// resulting words to match.
        /// </summary>
        private static bool VerifyChallenge()
        {
            uint[] challenge = new uint[2];
            uint[] response = new uint[2];
            uint[] expected = new uint[2];
            uint[] key = new uint[4];
            Random random = new Random();
            challenge[0] = (uint)RandomValues.T19SlFLSQ(random, RandomValues.Slot04);
            challenge[1] = (uint)RandomValues.T19SlFLSQ(random, RandomValues.Slot04);
            response[0] = challenge[0];
            response[1] = challenge[1];
            expected[0] = challenge[0];
            expected[1] = challenge[1];

            // An exception from the helper becomes status 1, so it fails the same way as a
            // reported error.
            try
            {
                if (FeatureGate.T19SlFLSQ(FeatureGate.Shared80K))
                {
                    status = WordDivider.T19SlFLSQ(productIds[0], 1u, 0u, 1u, response, WordDivider.Shared32A);
                }
                else
                {
                    status = WordDivider.T19SlFLSQ(productIds[0], 1u, 0u, 1u, response, WordDivider.Shared32B);
                }
            }
            catch
            {
                status = 1u;
            }

            if (status != 0u)
            {
                return false;
            }

            // Placeholder key words; the real values belong to the protection key.
            key[0] = 0x00000000u;
            key[1] = 0x00000000u;
            key[2] = 0x00000000u;
            key[3] = 0x00000000u;
            // expected is passed as both input and output, so the local result replaces the
            // challenge copy in place.
            WordMultiplier.T19SlFLSQ(expected, expected, key, WordMultiplier.Shared33);

            // Word 0 is compared first, and a mismatch there returns false before word 1 is
            // checked.
            if (expected[0] != response[0])
            {
                return false;
            }
            return expected[1] == response[1];
        }

        /// <summary>
        /// Reads eight words into a fresh buffer and returns false on an exception or a non-zero
        /// status.
        /// </summary>
        private static bool ReadConfigData()
        {
            uint[] buffer = new uint[8];
            try
            {
                if (FeatureGate.T19SlFLSQ(FeatureGate.Shared80K))
                {
                    status = WordExponentiator.T19SlFLSQ(productIds[0], 0u, buffer, WordExponentiator.Shared74A);
                }
                else
                {
                    status = WordExponentiator.T19SlFLSQ(productIds[0], 0u, buffer, WordExponentiator.Shared74B);
                }
            }
            catch
            {
                return false;
            }

            if (status != 0u)
            {
                return false;
            }
            // When buffer[0] is 1 the method reports success without storing the buffer, so
            // configData keeps its earlier value, which is null if nothing was stored before.
            if (buffer[0] == 1u)
            {
                return true;
            }
            configData = buffer;
            return true;
        }

        /// <summary>
        /// Both the Shared80L and Shared80N gates must pass, or 0 is returned. A failed read and a
        /// stored zero also both give 0, so callers cannot tell them apart.
        /// </summary>
        internal static uint GetKeyLength()
        {
            if (!FeatureGate.T19SlFLSQ(FeatureGate.Shared80L))
            {
                return 0u;
            }
            if (!FeatureGate.T19SlFLSQ(FeatureGate.Shared80N))
            {
                return 0u;
            }

            // Address 0 is the same word that TryStoreWord writes.
            uint address = 0u;
            uint[] buffer = new uint[1];
            uint count = (uint)buffer.Length;
            try
            {
                if (FeatureGate.T19SlFLSQ(FeatureGate.Shared80K))
                {
                    status = MultiWordOps.T19SlFLSQ(productIds[0], address, count, buffer, MultiWordOps.Slot01);
                }
                else
                {
                    status = MultiWordOps.T19SlFLSQ(productIds[0], address, count, buffer, MultiWordOps.Slot02);
                }
            }
            catch
            {
                return 0u;
            }

            if (status == 0u)
            {
                return buffer[0];
            }
            return 0u;
        }

        /// <summary>
        /// Writes one word to address 0 after the same sessionData step that VerifyProduct runs
        /// first. It returns true only when both steps report zero.
        /// </summary>
        internal static bool TryStoreWord(uint value)
        {
            uint[] buffer = new uint[1];
            uint address = 0u;
            uint count = (uint)buffer.Length;
            buffer[0] = value;

            status = WordArithmetic.T19SlFLSQ(sessionData, WordArithmetic.Shared68C);
            if (status != 0u)
            {
                return false;
            }

            if (FeatureGate.T19SlFLSQ(FeatureGate.Shared80K))
            {
                status = MultiWordOps.T19SlFLSQ(productIds[0], address, count, buffer, MultiWordOps.Slot03);
            }
            else
            {
                status = MultiWordOps.T19SlFLSQ(productIds[0], address, count, buffer, MultiWordOps.Slot04);
            }
            return status == 0u;
        }

        /// <summary>
        /// Uses the same two gates as GetKeyLength. It returns the factory's buffer, or null when
        /// either gate fails, and never reads or sets the serialNumber field.
        /// </summary>
        internal static uint[] ReadSerialNumber()
        {
            if (FeatureGate.T19SlFLSQ(FeatureGate.Shared80L) && FeatureGate.T19SlFLSQ(FeatureGate.Shared80N))
            {
                return ZeroBufferFactory.T19SlFLSQ(ZeroBufferFactory.Shared35C);
            }
            return null;
        }

        /// <summary>
        /// Reads from address 15 into a buffer whose size SizeCalculator gives. It returns null on
        /// an exception or a non-zero status.
        /// </summary>
        private static uint[] ReadMemoryBlock()
        {
            uint address = 15u;
            uint[] buffer = new uint[SizeCalculator.T19SlFLSQ(SizeCalculator.Top)];
            uint count = (uint)buffer.Length;
            try
            {
                if (FeatureGate.T19SlFLSQ(FeatureGate.Shared80K))
                {
                    status = MultiWordOps.T19SlFLSQ(productIds[0], address, count, buffer, MultiWordOps.Slot01);
                }
                else
                {
                    status = MultiWordOps.T19SlFLSQ(productIds[0], address, count, buffer, MultiWordOps.Slot02);
                }
            }
            catch
            {
                return null;
            }

            if (status == 0u)
            {
                return buffer;
            }
            return null;
        }

        /// <summary>
        /// The object cast to uint[] throws InvalidCastException for any other type. The value
        /// defaults to uint.MaxValue when the caller omits it.
        /// </summary>
        internal static void WriteWordAt(object words, uint value = uint.MaxValue)
        {
            WordSetter.T19SlFLSQ((uint[])words, value, WordSetter.Instance);
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that writes into it changes the shared
        /// state.
        /// </summary>
        internal static uint[] UConfigData
        {
            get { return configData; }
        }

        internal static uint[] SerialNumber
        {
            get { return serialNumber; }
        }

        /// <summary>
        /// Compresses only when both conditions hold. The non-short-circuit &amp; evaluates both
        /// sides, so the string comparison runs even for hidden files.
        /// </summary>
        private static void CompressFile(object file)
        {
            FileStream source = FileOpener.T19SlFLSQ(file, FileOpener.Instance);
            try
            {
                if ((FileAttributeReader.T19SlFLSQ(ObjectMemberReader.T19SlFLSQ(file, ObjectMemberReader.Slot18), FileAttributeReader.Shared20) & FileAttributes.Hidden) != FileAttributes.Hidden
                    & StringComparer.T19SlFLSQ(ObjectMemberReader.T19SlFLSQ(file, ObjectMemberReader.Slot19), StringTable.T19SlFLSQ(7348, StringTable.Primary), StringComparer.Primary))
                {
                    // The target path is built from the Slot18 member and string 7348, the same
                    // entry used in the comparison above.
                    FileStream target = hjimoFWenkesZL2PS44.T19SlFLSQ(PathBuilder.T19SlFLSQ(ObjectMemberReader.T19SlFLSQ(file, ObjectMemberReader.Slot18), StringTable.T19SlFLSQ(7348, StringTable.Primary), PathBuilder.ceub1ijYON), hjimoFWenkesZL2PS44.Shared04);
                    try
                    {
                        GZipStream compressor = new GZipStream(target, CompressionMode.Compress);
                        try
                        {
                            StreamCopier.T19SlFLSQ(source, compressor, StreamCopier.Instance);
                            string message = StringTable.T19SlFLSQ(7358, StringTable.Primary);
                            string name = ObjectMemberReader.T19SlFLSQ(file, ObjectMemberReader.Slot20);
                            long length = LengthReader.T19SlFLSQ(file, LengthReader.Primary);
                            string originalLength = Int64Formatter.T19SlFLSQ(ref length, Int64Formatter.Shared30);
                            // length is reused: first it holds the source length, then the target
                            // length, which is read while the compressor is still open.
                            length = LengthReader.T19SlFLSQ(target, LengthReader.Secondary);
                            RecordWriter.T19SlFLSQ(message, name, originalLength, Int64Formatter.T19SlFLSQ(ref length, Int64Formatter.Shared30), RecordWriter.Shared15);
                        }
                        finally
                        {
                            // Release runs innermost first: compressor, then target, then source.
                            // GZipStream writes its remaining data when disposed, so the
                            // compressor has to go before the target.
                            if (compressor != null)
                            {
                                ResourceReleaser.T19SlFLSQ(compressor, ResourceReleaser.Slot06);
                            }
                        }
                    }
                    finally
                    {
                        if (target != null)
                        {
                            ResourceReleaser.T19SlFLSQ(target, ResourceReleaser.Slot06);
                        }
                    }
                }
            }
            finally
            {
                if (source != null)
                {
                    ResourceReleaser.T19SlFLSQ(source, ResourceReleaser.Slot06);
                }
            }
        }

        /// <summary>
        /// Opens the compressed file as the source and writes the decompressed bytes to a path
        /// derived from the file's own path.
        /// </summary>
        private static void DecompressFile(object file)
        {
            FileStream source = FileOpener.T19SlFLSQ(file, FileOpener.Instance);
            try
            {
                string path = ObjectMemberReader.T19SlFLSQ(file, ObjectMemberReader.Slot18);
                // The target path is a cut of path. Its size is the difference between two values
                // the same helper gives for path and for the Slot19 member.
                FileStream target = hjimoFWenkesZL2PS44.T19SlFLSQ(SubstringHelper.T19SlFLSQ(path, RandomValues.T19SlFLSQ(path, RandomValues.Slot03) - RandomValues.T19SlFLSQ(ObjectMemberReader.T19SlFLSQ(file, ObjectMemberReader.Slot19), RandomValues.Slot03), SubstringHelper.Fallback), hjimoFWenkesZL2PS44.Shared04);
                try
                {
                    GZipStream decompressor = new GZipStream(source, CompressionMode.Decompress);
                    try
                    {
                        StreamCopier.T19SlFLSQ(decompressor, target, StreamCopier.Instance);
                        // Logs string 7436 with the Slot20 member only after the copy returns
                        // without an exception.
                        LogSink.T19SlFLSQ(StringTable.T19SlFLSQ(7436, StringTable.Primary), ObjectMemberReader.T19SlFLSQ(file, ObjectMemberReader.Slot20), LogSink.Shared70);
                    }
                    finally
                    {
                        if (decompressor != null)
                        {
                            ResourceReleaser.T19SlFLSQ(decompressor, ResourceReleaser.Slot06);
                        }
                    }
                }
                finally
                {
                    if (target != null)
                    {
                        ResourceReleaser.T19SlFLSQ(target, ResourceReleaser.Slot06);
                    }
                }
            }
            finally
            {
                if (source != null)
                {
                    ResourceReleaser.T19SlFLSQ(source, ResourceReleaser.Slot06);
                }
            }
        }

        internal static int MReg
        {
            get { return moduleRegisters; }
        }

        internal static int MBReg
        {
            get { return moduleBlockRegisters; }
        }

        /// <summary>
        /// Throws if productIds is null or empty. Setting it changes the id that every later helper
        /// call receives.
        /// </summary>
        internal static uint ProductId
        {
            get { return productIds[0]; }
            set { productIds[0] = value; }
        }

        public LicenseStore()
        {
            ClassInitializer.T19SlFLSQ(ClassInitializer.Slot01);
        }

        internal static bool IsInstanceNull()
        {
            return Instance == null;
        }

        /// <summary>
        /// Returns null when Instance is null and throws InvalidCastException when it holds another
        /// type.
        /// </summary>
        internal static LicenseStore GetInstance()
        {
            return (LicenseStore)Instance;
        }
    }
}
