/*
 * Static helpers that sort the driver's selectable ASDU types into readable and writable sets, map
 * them to data types, say which extra qualifier fields a type needs and check tag configurations
 * against those rules. ParseData turns a received byte buffer into the job's data and collects the
 * resulting tags. No state is shared: the overloads that take tag settings or a comm job read
 * their ASDUType and apply the same switch as the type-only version. The Invalid* checks are built
 * on the readable and writable sets, so changing either set changes which link types they accept.
 */
using System;
using System.Collections.Generic;
using DriverBaseInterfaces;
using DriverCodeBase.Enumerators;
using IEC60870_5_104.Configuration;
using UFUAModel;

namespace IEC60870_5_104
{
	public class IEC60870_5_104Protocol
	{
        public const int MAX_DATA_BYTES = 1024;
        /// <summary>
        /// 0x00FFFFFF is 16777215, the largest value that fits in three bytes, so addresses span a
        /// 24-bit range starting at MIN_INFORMATION_OBJECT_ADDRESS.
        /// </summary>
        public const int MAX_INFORMATION_OBJECT_ADDRESS = 0x00FFFFFF;
        public const int MIN_INFORMATION_OBJECT_ADDRESS = 0;
        public static bool isASDUTypesWritable(IEC60870_5_104DynTagSettings TagSettings)
		{
			return isASDUTypesWritable(TagSettings.ASDUType);
		}
		/// <summary>
		/// Any type not listed falls to the final comparison, so GeneralInterrogation is writable
		/// and every other unlisted type is not.
		/// </summary>
		public static bool isASDUTypesWritable(ASDUSelectableTypes ASDUType)
		{
			switch(ASDUType)
			{
				case ASDUSelectableTypes.StepPosition:
				case ASDUSelectableTypes.IntegratedTotals:
					return false;

				case ASDUSelectableTypes.SinglePoint:
				case ASDUSelectableTypes.DoublePoint:
				case ASDUSelectableTypes.BitString:
				case ASDUSelectableTypes.NormalizedMeasurand:
				case ASDUSelectableTypes.ScaledMeasurand:
				case ASDUSelectableTypes.FloatingPointMeasurand:
				case ASDUSelectableTypes.RegulatingStep:
				case ASDUSelectableTypes.ClockSynchronization:
				case ASDUSelectableTypes.ParamNormalizedMeasurand:
				case ASDUSelectableTypes.ParamScaledMeasurand:
				case ASDUSelectableTypes.ParamFloatingPointMeasurand:
					return true;

			}
		    return ASDUType == ASDUSelectableTypes.GeneralInterrogation;
		}
		public static bool isASDUTypesReadable(IEC60870_5_104DynTagSettings TagSettings)
		{
			return isASDUTypesReadable(TagSettings.ASDUType);
		}
		/// <summary>
		/// Only these eight types are readable; GeneralInterrogation, RegulatingStep,
		/// ClockSynchronization and the Param* types all return false.
		/// </summary>
		public static bool isASDUTypesReadable(ASDUSelectableTypes ASDUType)
		{
			switch(ASDUType)
			{
				case ASDUSelectableTypes.SinglePoint:
				case ASDUSelectableTypes.DoublePoint:
				case ASDUSelectableTypes.StepPosition:
				case ASDUSelectableTypes.BitString:
				case ASDUSelectableTypes.NormalizedMeasurand:
				case ASDUSelectableTypes.ScaledMeasurand:
				case ASDUSelectableTypes.FloatingPointMeasurand:
				case ASDUSelectableTypes.IntegratedTotals:
					return true;

			}
		    return false;
		}
		/// <summary>
		/// SinglePoint and DoublePoint need the field only when TagLinkType is nonzero,
		/// RegulatingStep always needs it, and all other types never do.
		/// </summary>
		public static bool ASDUTypesRequiresCQ(IEC60870_5_104DynTagSettings TagSettings)
		{
			IEC60870_5_104DynTagSettings cfg = TagSettings;
			switch(cfg.ASDUType)
			{
				case ASDUSelectableTypes.SinglePoint:
			    case ASDUSelectableTypes.DoublePoint:
					return cfg.TagLinkType != 0;

				case ASDUSelectableTypes.RegulatingStep:
					return true;
			}
		    return false;
		}
		/// <summary>
		/// Mirrors the settings overload, with the job's Type taking the place of TagLinkType.
		/// </summary>
		public static bool ASDUTypesRequiresCQ(IEC60870_5_104CommJob job)
		{
			ASDUSelectableTypes type = job.ASDUType;
			switch(type)
			{
			    case ASDUSelectableTypes.SinglePoint:
				case ASDUSelectableTypes.DoublePoint:
					return job.Type != 0;

				case ASDUSelectableTypes.RegulatingStep:
					return true;
			}
		    return false;
		}
		public static bool ASDUTypesRequiresPQ(IEC60870_5_104DynTagSettings TagSettings)
		{
			switch(TagSettings.ASDUType)
			{
				case ASDUSelectableTypes.ParamNormalizedMeasurand:
				case ASDUSelectableTypes.ParamScaledMeasurand:
				case ASDUSelectableTypes.ParamFloatingPointMeasurand:
					return true;
			}
		    return false;
		}
		public static bool ASDUTypesRequiresPQ(IEC60870_5_104CommJob job)
		{
		    ASDUSelectableTypes type = job.ASDUType;
		    switch(type)
			{
				case ASDUSelectableTypes.ParamNormalizedMeasurand:
				case ASDUSelectableTypes.ParamScaledMeasurand:
				case ASDUSelectableTypes.ParamFloatingPointMeasurand:
					return true;
			}
		    return false;
		}
		public static bool ASDUTypesRequiresCA(IEC60870_5_104DynTagSettings TagSettings)
		{
			if(TagSettings.ASDUType != ASDUSelectableTypes.RegulatingStep) return false; else return true;
		}
		public static bool ASDUTypesRequiresCA(IEC60870_5_104CommJob job)
		{
			if(job.ASDUType != ASDUSelectableTypes.RegulatingStep) return false; else return true;
		}
		public static uint GetMaxJobSize()
		{
			return MAX_DATA_BYTES;
		}
		/// <summary>
		/// The fallback String is returned for any type not listed here.
		/// </summary>
		public static UFUAModel.DataType DataType(ASDUSelectableTypes ASDUType)
		{
			switch(ASDUType)
			{
				case ASDUSelectableTypes.SinglePoint:
				case ASDUSelectableTypes.GeneralInterrogation:
				case ASDUSelectableTypes.RegulatingStep:
				case ASDUSelectableTypes.ClockSynchronization:
					return UFUAModel.DataType.Bool;

				case ASDUSelectableTypes.DoublePoint:
				case ASDUSelectableTypes.StepPosition:
					return UFUAModel.DataType.Integer;

				case ASDUSelectableTypes.BitString:
					return UFUAModel.DataType.Bit;

				case ASDUSelectableTypes.NormalizedMeasurand:
				case ASDUSelectableTypes.ScaledMeasurand:
				case ASDUSelectableTypes.ParamNormalizedMeasurand:
				case ASDUSelectableTypes.ParamScaledMeasurand:
					return UFUAModel.DataType.Float;

				case ASDUSelectableTypes.FloatingPointMeasurand:
				case ASDUSelectableTypes.ParamFloatingPointMeasurand:
					return UFUAModel.DataType.Double;

				case ASDUSelectableTypes.IntegratedTotals:
					return UFUAModel.DataType.Counter;
			}
		    return UFUAModel.DataType.String;
		}
		/// <summary>
		/// Groups the types exactly as DataType does, one code per group, and the fallback 5 pairs
		/// with the String fallback there; keep both switches in step when adding a type.
		/// </summary>
		public static uint BuiltInDataType(ASDUSelectableTypes ASDUType)
		{
			switch(ASDUType)
			{
				case ASDUSelectableTypes.SinglePoint:
				case ASDUSelectableTypes.GeneralInterrogation:
				case ASDUSelectableTypes.RegulatingStep:
				case ASDUSelectableTypes.ClockSynchronization:
					return 1u;

				case ASDUSelectableTypes.DoublePoint:
				case ASDUSelectableTypes.StepPosition:
					return 3u;

				case ASDUSelectableTypes.BitString:
					return 7u;

				case ASDUSelectableTypes.NormalizedMeasurand:
				case ASDUSelectableTypes.ScaledMeasurand:
				case ASDUSelectableTypes.ParamNormalizedMeasurand:
				case ASDUSelectableTypes.ParamScaledMeasurand:
					return 4u;

				case ASDUSelectableTypes.FloatingPointMeasurand:
				case ASDUSelectableTypes.ParamFloatingPointMeasurand:
					return 10u;

				case ASDUSelectableTypes.IntegratedTotals:
					return 6u;
			}
		    return 5u;
		}
		/// <summary>
		/// Undefined always passes. IntegratedTotals accepts Counter or Bit, so Bit is allowed even
		/// though DataType maps it to Counter. Every other type must match DataType exactly; for
		/// example, ScaledMeasurand with Double is incompatible because it maps to Float.
		/// </summary>
		public static bool DataTypeIncompatible(ASDUSelectableTypes ASDUType, UFUAModel.DataType VarType)
		{
			if(VarType == UFUAModel.DataType.Undefined) return false;
			if(ASDUType != ASDUSelectableTypes.IntegratedTotals) return VarType != DataType(ASDUType);
			if(VarType == UFUAModel.DataType.Counter) return false;
		    return VarType != UFUAModel.DataType.Bit;
		}
		/// <summary>
		/// Traced cases: StepPosition, which is readable but not writable, is valid with Input but
		/// invalid with Output because it falls to the final return. GeneralInterrogation, which is
		/// writable but not readable, is invalid with Input or Output and valid with any other link
		/// type.
		/// </summary>
		public static bool InvalidAreaTypeLinkType(ASDUSelectableTypes ASDUType, LinkType LinkType)
		{
			if(isASDUTypesWritable(ASDUType) || LinkType == LinkType.Input)
			{
				if(isASDUTypesReadable(ASDUType)) return false;
				if(LinkType == LinkType.Input) return true;
			    return LinkType == LinkType.Output;
			}
		    return true;
		}
		public static bool InvalidAreaTypeInput(ASDUSelectableTypes ASDUType, LinkType LinkType)
		{
			// Writable types always pass; any other type passes only with an Input link.
			if(isASDUTypesWritable(ASDUType)) return false; else return LinkType != LinkType.Input;
		}
		public static bool InvalidAreaTypeOutput(ASDUSelectableTypes ASDUType, LinkType LinkType)
		{
			// Readable types always pass; any other type is rejected only for Input or Output
			// links.
			if(isASDUTypesReadable(ASDUType)) return false; else return LinkType == LinkType.Input || LinkType == LinkType.Output;
		}
		public static bool ParseData(byte[] receivedbuffer, ref IEC60870_5_104CommJob job, ref List<object> items)
		{
			List<DriverCodeBase.Tag> tags = new List<DriverCodeBase.Tag>();
			uint datalength = (uint)receivedbuffer.Length;
			// For bool jobs whose first tag has node DataType 1, or whose ElementNumber is
			// positive, the length is counted in bits. For example, a 3-byte buffer gives 24,
			// which TotalJobSize then caps, say to 10, leaving realdata with 10 zeroed bytes.
			if(job.isProtocolBool() && (job.TagsList[0].TagNode.DataType == (uint)1 || job.ElementNumber > 0)) datalength *= 8;
			if(job.TotalJobSize < datalength) datalength = job.TotalJobSize;

			byte[] realdata = new byte[datalength];
			if(job.isProtocolBool() && (job.TagsList[0].TagNode.DataType == (uint)1 || job.ElementNumber > 0))
			{
				// Only min(datalength, buffer length) bytes are copied, so any bytes past the
				// buffer stay zero.
				System.Array.Copy(receivedbuffer, realdata, Math.Min(datalength, (uint)receivedbuffer.Length));
			}
			else if(!job.isProtocolBool())
			{
				ushort numbits = 0;
				while(numbits < datalength)
				{
					// Each source byte is shifted left by its index mod 8 and added into the slot
					// of the same index mod 8. For example, input {1,1,1} gives realdata[0]=1,
					// [1]=2 and [2]=4.
					realdata[numbits % 8] += (byte)(receivedbuffer[numbits] << (numbits % 8));
					numbits++;
				}
			}

			// For bool jobs this repeats the packing above. For every other job, the copy in the
			// else branch writes the raw received bytes over the start of realdata.
			if(job.isProtocolBool() && job.TagsList[0].TagNode.DataType != (uint)1 && job.ElementNumber == 0)
			{
				ushort numrecbit = 0;
				while(numrecbit < datalength)
				{
					realdata[numrecbit % 8] += (byte)(receivedbuffer[numrecbit] << (numrecbit % 8));
					numrecbit++;
				}
			}
			else
			{
				System.Array.Copy(receivedbuffer, realdata, Math.Min(datalength, (uint)receivedbuffer.Length));
			}
			// SetJobData fills the tags list from realdata, and the caller receives those tags
			// through items; the method returns true on every path.
			job.SetJobData(realdata, ref tags);
		    items.AddRange(tags);
		    return true;
		}
	}
}
