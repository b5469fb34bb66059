/*
 * Declares an empty guard initializer, an attribute whose constructor calls it and which exposes a
 * static instance, plus one-method byte Pack and Expand interfaces.
 */
using System;

namespace IEC60870_5_104.Protection {
	internal class RuntimeGuard {
		static bool access;

		internal static void Initialize() {

		}
	}
}
namespace System.Runtime.CompilerServices {
	public sealed class SuppressIldasmAttribute : Attribute
	{
		internal static SuppressIldasmAttribute instance;

		public SuppressIldasmAttribute()
		{
			IEC60870_5_104.Protection.RuntimeGuard.Initialize();
		}
		internal static bool IsInstanceMissing() {
			return instance == null;
		}
		internal static SuppressIldasmAttribute GetInstance() {
			return instance;
		}
	}
}
namespace IEC60870_5_104.Packing
{
	interface IPackable {
		byte[] Pack();
	}
}
namespace IEC60870_5_104.Expanding
{
	interface IExpandable {
		/// <summary>
		/// Both parameters are ref, so an implementation can replace the array and move the
		/// caller's position forward.
		/// </summary>
		void Expand(ref byte[] data, ref int position);
	}
}
