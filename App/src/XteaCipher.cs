/*
 * Runs the TEA block cipher (32 rounds, two-word blocks, four-word keys) and a self-test that
 * checks an external routine against it. RunCipherSelfTest fills c[0..7] with random words and
 * derives a test block from c[0]. It passes the original words, that block and an output buffer to
 * one of two routines chosen by a flag, then restores c. It then uses c[8..11] as a key for later
 * transforms and checks results, returning 0 on success and 6 otherwise.
 */
using System;
using System.Runtime.InteropServices;

internal sealed class XteaCipher
{
	internal static object SharedState;

	public XteaCipher()
	{
		NetworkPool.T19SlFLSQ(NetworkPool.Slot01);
	}

	internal static bool IsStateUnset()
	{
		return SharedState == null;
	}

	internal static XteaCipher GetStateAsCipher()
	{
		return (XteaCipher)SharedState;
	}

	/// <summary>
	/// c must hold at least twelve words. Words 0 to 7 are borrowed and restored, and words 8 to 11
	/// form the key.
	/// </summary>
	internal static uint RunCipherSelfTest([Out] uint[] c)
	{
		Random random = new Random();
		uint[] expected = new uint[2];
		uint[] block = new uint[2];
		uint[] output = new uint[2];
		uint[] saved = new uint[8];
		uint[] key = new uint[4];
		uint status;

		for (uint i = 0u; i < 8u; i++)
		{
			saved[i] = c[i];
			c[i] = (uint)(HeaderPool.T19SlFLSQ(random, HeaderPool.Slot04) << 16 | HeaderPool.T19SlFLSQ(random, HeaderPool.Slot04));
		}

		// The block is seeded from the randomized c[0], so each run tests a different input.
		random = new Random((int)c[0]);
		expected[0] = (uint)HeaderPool.T19SlFLSQ(random, HeaderPool.Slot04);
		expected[1] = (uint)HeaderPool.T19SlFLSQ(random, HeaderPool.Slot04);
		block[0] = expected[0];
		block[1] = expected[1];

		try
		{
			if (InstanceHolder80.T19SlFLSQ(InstanceHolder80.Shared80K))
			{
				status = InstanceHolder65.T19SlFLSQ(saved, block, output, InstanceHolder65.Shared65A);
			}
			else
			{
				status = InstanceHolder65.T19SlFLSQ(saved, block, output, InstanceHolder65.Shared65B);
			}
		}
		catch
		{
			// An exception from the external routine returns before the restore loop, so c keeps
			// its random words.
			return 6u;
		}

		for (uint i = 0u; i < 8u; i++)
		{
			c[i] = saved[i];
		}

		if (status != 0u)
		{
			return 6u;
		}

		for (uint i = 0u; i < 4u; i++)
		{
			key[i] = c[i + 8];
		}

		InstanceHolder33.T19SlFLSQ(expected, expected, key, InstanceHolder33.Shared33);
		// Both words must match the untouched copy in block, or the test fails.
		if (expected[0] != block[0])
		{
			return 6u;
		}
		if (expected[1] != block[1])
		{
			return 6u;
		}

		InstanceHolder33.T19SlFLSQ(output, output, key, InstanceHolder33.Shared33);

		try
		{
			if (InstanceHolder80.T19SlFLSQ(InstanceHolder80.Shared80K))
			{
				status = InstanceHolder68.T19SlFLSQ(output, InstanceHolder68.Shared68A);
			}
			else
			{
				status = InstanceHolder68.T19SlFLSQ(output, InstanceHolder68.Shared68B);
			}
		}
		catch
		{
			return 6u;
		}

		if (status == 0u)
		{
			return 0u;
		}
		return 6u;
	}

	internal static void EncryptBlock([In] uint[] c, [Out] uint[] d, [In] uint[] e)
	{
		uint num = c[0];
		uint num2 = c[1];
		uint num3 = 0u;
		// TEA's delta constant. Because + binds tighter than ^, each line computes ((v<<4)+k) ^
		// (v+sum) ^ ((v>>5)+k').
		uint num4 = 2654435769u;
		uint num6 = e[0];
		uint num7 = e[1];
		uint num8 = e[2];
		uint num9 = e[3];
		uint num5 = 32u;
		while (num5-- > 0u)
		{
			num3 += num4;
			num += (num2 << 4) + num6 ^ num2 + num3 ^ (num2 >> 5) + num7;
			num2 += (num << 4) + num8 ^ num + num3 ^ (num >> 5) + num9;
		}
		d[0] = num;
		d[1] = num2;
	}

	internal static void DecryptBlock([In] uint[] c, [Out] uint[] d, [In] uint[] e)
	{
		uint num = c[0];
		uint num2 = c[1];
		// This is 32 × 2654435769 mod 2^32, the sum left after 32 encryption rounds. The loop
		// undoes the rounds in reverse order.
		uint num4 = 3337565984u;
		uint num5 = 2654435769u;
		uint num6 = e[0];
		uint num3 = e[1];
		uint num8 = e[2];
		uint num9 = e[3];
		uint num7 = 32u;
		while (num7-- > 0u)
		{
			num2 -= (num << 4) + num8 ^ num + num4 ^ (num >> 5) + num9;
			num = num - ((num2 << 4) + num6 ^ num2 + num4 ^ (num2 >> 5) + num3);
			num4 -= num5;
		}
		d[0] = num;
		d[1] = num2;
	}
}
