using System.Collections.Generic;
using DriverCodeBase;

namespace GESRTP2
{
    /// <summary>The data of the PLC's memories: their item type and how replies become tag values.</summary>
    public class GESRTP2Protocol
    {
        /// <summary>UInt16 for the word areas (%R %AI %AQ), IC for bit access, Byte for byte access.</summary>
        public static UFUAModel.DataType DataType(AreaTypes areaType)
        {
            switch (areaType)
            {
                case AreaTypes.RegisterWords_R:
                case AreaTypes.AnalogInputWords_AI:
                case AreaTypes.AnalogOutputWords_AQ:
                    return UFUAModel.DataType.UInt16;
            }
            return areaType >= AreaTypes.DiscreteInputBits_I ? UFUAModel.DataType.IC : UFUAModel.DataType.Byte;
        }

        /// <summary>
        /// Puts a read reply into the job's tags (words little-endian). Bits come packed, the first
        /// at its reference's place in the first byte, as PackBits sends them, and each becomes one
        /// byte. False when the reply is shorter than the job.
        /// </summary>
        public static bool ParseData(byte[] data, ref GESRTP2CommJob job, ref List<object> items)
        {
            byte[] buffer = new byte[job.TotalJobSize];
            if (DataType(job.AreaType) == UFUAModel.DataType.IC)
            {
                int first = (job.StartAddress - 1) % 8;
                if (data.Length * 8 < first + buffer.Length)
                    return false;
                for (int i = 0; i < buffer.Length; i++)
                    buffer[i] = (byte)((data[(first + i) / 8] >> ((first + i) % 8)) & 1);
            }
            else
            {
                if (data.Length < buffer.Length)
                    return false;
                System.Array.Copy(data, buffer, buffer.Length);
            }
            var tags = new List<Tag>();
            job.SetJobData(buffer, ref tags);
            items.AddRange(tags);
            return true;
        }
    }
}
