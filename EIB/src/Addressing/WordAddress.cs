/*
 * Converts a three-part group address between its "main/middle/sub" text form and a packed 16-bit
 * word, keeping the text, the word and the three parts in step on the instance. The Try methods
 * validate first and only then call the unchecked setters, so rejected input leaves the previous
 * state unchanged.
 */
using System;
using System.Linq;

namespace Addressing
{
	internal class WordAddress
	{
		public void ParseAddress(string t)
		{
			string[] array = t.Split(new char[]
			{
				'/'
			});
			this.mainGroup = byte.Parse(array[0]);
			this.middleGroup = byte.Parse(array[1]);
			this.subGroup = byte.Parse(array[2]);
			ushort num = this.mainGroup;
			// Main goes to bits 11 and up, middle to bits 8–10, sub to the low byte; "3/2/10"
			// gives 6144 + 512 + 10 = 6666.
			num = (ushort)((int)num << 11);
			this.addressValue = num;
			num = this.middleGroup;
			num = (ushort)((int)num << 8);
			this.addressValue += num;
			this.addressValue += this.subGroup;
			this.addressText = t;
		}

		public void SetFromWord(ushort t)
		{
			// Masks take 4, 3 and 8 bits, so 6666 decodes back to "3/2/10".
			this.mainGroup = (byte)(t >> 11 & 15);
			this.middleGroup = (byte)(t >> 8 & 7);
			this.subGroup = (byte)(t & 255);
			this.addressText = string.Format("{0}/{1}/{2}", this.mainGroup, this.middleGroup, this.subGroup);
			this.addressValue = t;
		}

		public static bool IsValidAddressText(string t)
		{
			// The shortest valid text, such as "1/2/3", has five characters.
			if (t.Length < 5)
			{
				return false;
			}
			string[] groups = t.Split(new char[]
			{
				'/'
			});
			if (groups.Count<string>() != 3)
			{
				return false;
			}
			int mainGroup;
			int middleGroup;
			int subGroup;
			if (!int.TryParse(groups[0], out mainGroup) || !int.TryParse(groups[1], out middleGroup) || !int.TryParse(groups[2], out subGroup))
			{
				return false;
			}
			// Ranges match the bit widths used in packing, and 0/0/0 is rejected.
			return mainGroup >= 0 && mainGroup <= 15 && middleGroup >= 0 && middleGroup <= 7 && subGroup >= 0 && subGroup <= 255 && (mainGroup != 0 || middleGroup != 0 || subGroup != 0);
		}

		public static bool IsValidWord(ushort t)
		{
			// 32767 is the largest word with bit 15 clear; zero matches the rejected 0/0/0.
			return t > 0 && t <= 32767;
		}

		public bool TryParseAddress(string t)
		{
			if (!WordAddress.IsValidAddressText(t))
			{
				return false;
			}
			this.ParseAddress(t);
			return true;
		}

		public bool TrySetFromWord(ushort t)
		{
			if (!WordAddress.IsValidWord(t))
			{
				return false;
			}
			this.SetFromWord(t);
			return true;
		}

		public string addressString
		{
			get
			{
				return this.addressText;
			}
		}

		public ushort addressWord
		{
			get
			{
				return this.addressValue;
			}
		}

		public WordAddress()
		{
		}

		private byte mainGroup;

		private byte middleGroup;

		private byte subGroup;

		private string addressText;

		private ushort addressValue;
	}
}
