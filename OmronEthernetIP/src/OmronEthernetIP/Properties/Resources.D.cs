using Crypto.Helpers;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace OmronEthernetIP.Properties
{
    [DebuggerNonUserCode]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("OmronEthernetIP.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string AddressInfo => ResourceManager.GetString(CryptoHelper.LoadResourceString(2380), resourceCulture);

        internal static string CPUSlotOutOfRange => ResourceManager.GetString(CryptoHelper.LoadResourceString(2406), resourceCulture);

        internal static string DeviceOpenUsedParameters => ResourceManager.GetString(CryptoHelper.LoadResourceString(2444), resourceCulture);

        internal static string ErrorAddressInvalid => ResourceManager.GetString(CryptoHelper.LoadResourceString(2496), resourceCulture);

        internal static string ErrorAddStsInfo => ResourceManager.GetString(CryptoHelper.LoadResourceString(2538), resourceCulture);

        internal static string ErrorAnalyzeReplyHeader => ResourceManager.GetString(CryptoHelper.LoadResourceString(2572), resourceCulture);

        internal static string ErrorBufferIsShort => ResourceManager.GetString(CryptoHelper.LoadResourceString(2622), resourceCulture);

        internal static string ErrorCipAddStatus102 => ResourceManager.GetString(CryptoHelper.LoadResourceString(2662), resourceCulture);

        internal static string ErrorCipAddStatus104 => ResourceManager.GetString(CryptoHelper.LoadResourceString(2706), resourceCulture);

        internal static string ErrorCipAddStatus1103 => ResourceManager.GetString(CryptoHelper.LoadResourceString(2750), resourceCulture);

        internal static string ErrorCipAddStatus2103 => ResourceManager.GetString(CryptoHelper.LoadResourceString(2796), resourceCulture);

        internal static string ErrorCipAddStatus2104 => ResourceManager.GetString(CryptoHelper.LoadResourceString(2842), resourceCulture);

        internal static string ErrorCipAddStatus8001 => ResourceManager.GetString(CryptoHelper.LoadResourceString(2888), resourceCulture);

        internal static string ErrorCipAddStatus8007 => ResourceManager.GetString(CryptoHelper.LoadResourceString(2934), resourceCulture);

        internal static string ErrorCipAddStatus8009 => ResourceManager.GetString(CryptoHelper.LoadResourceString(2980), resourceCulture);

        internal static string ErrorCipAddStatus800F => ResourceManager.GetString(CryptoHelper.LoadResourceString(3026), resourceCulture);

        internal static string ErrorCipAddStatus8010 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3072), resourceCulture);

        internal static string ErrorCipAddStatus8011 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3118), resourceCulture);

        internal static string ErrorCipAddStatus8017 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3164), resourceCulture);

        internal static string ErrorCipAddStatus8018 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3210), resourceCulture);

        internal static string ErrorCipAddStatus8021 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3256), resourceCulture);

        internal static string ErrorCipAddStatus8022 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3302), resourceCulture);

        internal static string ErrorCipAddStatus8023 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3348), resourceCulture);

        internal static string ErrorCipAddStatus8024 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3394), resourceCulture);

        internal static string ErrorCipAddStatus8025 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3440), resourceCulture);

        internal static string ErrorCipAddStatus8027 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3486), resourceCulture);

        internal static string ErrorCipAddStatus8028 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3532), resourceCulture);

        internal static string ErrorCipAddStatus8029 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3578), resourceCulture);

        internal static string ErrorCipAddStatus8031 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3624), resourceCulture);

        internal static string ErrorCipStatus => ResourceManager.GetString(CryptoHelper.LoadResourceString(3670), resourceCulture);

        internal static string ErrorCipStatus02 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3702), resourceCulture);

        internal static string ErrorCipStatus04 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3738), resourceCulture);

        internal static string ErrorCipStatus05 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3774), resourceCulture);

        internal static string ErrorCipStatus0C => ResourceManager.GetString(CryptoHelper.LoadResourceString(3810), resourceCulture);

        internal static string ErrorCipStatus11 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3846), resourceCulture);

        internal static string ErrorCipStatus13 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3882), resourceCulture);

        internal static string ErrorCipStatus15 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3918), resourceCulture);

        internal static string ErrorCipStatus1F => ResourceManager.GetString(CryptoHelper.LoadResourceString(3954), resourceCulture);

        internal static string ErrorCipStatus20 => ResourceManager.GetString(CryptoHelper.LoadResourceString(3990), resourceCulture);

        internal static string ErrorConnectionFailed => ResourceManager.GetString(CryptoHelper.LoadResourceString(4026), resourceCulture);

        internal static string ErrorDeviceWriteKo => ResourceManager.GetString(CryptoHelper.LoadResourceString(4072), resourceCulture);

        internal static string ErrorEncapStatus1 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4112), resourceCulture);

        internal static string ErrorEncapStatus2 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4150), resourceCulture);

        internal static string ErrorEncapStatus3 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4188), resourceCulture);

        internal static string ErrorEncapStatus64 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4226), resourceCulture);

        internal static string ErrorEncapStatus65 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4266), resourceCulture);

        internal static string ErrorEncapStatus69 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4306), resourceCulture);

        internal static string ErrorEXTSTS01 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4346), resourceCulture);

        internal static string ErrorEXTSTS02 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4376), resourceCulture);

        internal static string ErrorEXTSTS03 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4406), resourceCulture);

        internal static string ErrorEXTSTS04 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4436), resourceCulture);

        internal static string ErrorEXTSTS05 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4466), resourceCulture);

        internal static string ErrorEXTSTS06 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4496), resourceCulture);

        internal static string ErrorEXTSTS07 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4526), resourceCulture);

        internal static string ErrorEXTSTS08 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4556), resourceCulture);

        internal static string ErrorEXTSTS09 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4586), resourceCulture);

        internal static string ErrorEXTSTS0A => ResourceManager.GetString(CryptoHelper.LoadResourceString(4616), resourceCulture);

        internal static string ErrorEXTSTS0B => ResourceManager.GetString(CryptoHelper.LoadResourceString(4646), resourceCulture);

        internal static string ErrorEXTSTS0C => ResourceManager.GetString(CryptoHelper.LoadResourceString(4676), resourceCulture);

        internal static string ErrorEXTSTS0D => ResourceManager.GetString(CryptoHelper.LoadResourceString(4706), resourceCulture);

        internal static string ErrorEXTSTS0E => ResourceManager.GetString(CryptoHelper.LoadResourceString(4736), resourceCulture);

        internal static string ErrorEXTSTS0F => ResourceManager.GetString(CryptoHelper.LoadResourceString(4766), resourceCulture);

        internal static string ErrorEXTSTS10 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4796), resourceCulture);

        internal static string ErrorEXTSTS11 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4826), resourceCulture);

        internal static string ErrorEXTSTS12 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4856), resourceCulture);

        internal static string ErrorEXTSTS13 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4886), resourceCulture);

        internal static string ErrorEXTSTS14 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4916), resourceCulture);

        internal static string ErrorEXTSTS15 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4946), resourceCulture);

        internal static string ErrorEXTSTS16 => ResourceManager.GetString(CryptoHelper.LoadResourceString(4976), resourceCulture);

        internal static string ErrorEXTSTS17 => ResourceManager.GetString(CryptoHelper.LoadResourceString(5006), resourceCulture);

        internal static string ErrorEXTSTS18 => ResourceManager.GetString(CryptoHelper.LoadResourceString(5036), resourceCulture);

        internal static string ErrorEXTSTS19 => ResourceManager.GetString(CryptoHelper.LoadResourceString(5066), resourceCulture);

        internal static string ErrorEXTSTS1A => ResourceManager.GetString(CryptoHelper.LoadResourceString(5096), resourceCulture);

        internal static string ErrorEXTSTS1B => ResourceManager.GetString(CryptoHelper.LoadResourceString(5126), resourceCulture);

        internal static string ErrorEXTSTS1C => ResourceManager.GetString(CryptoHelper.LoadResourceString(5156), resourceCulture);

        internal static string ErrorEXTSTS1D => ResourceManager.GetString(CryptoHelper.LoadResourceString(5186), resourceCulture);

        internal static string ErrorEXTSTS1E => ResourceManager.GetString(CryptoHelper.LoadResourceString(5216), resourceCulture);

        internal static string ErrorEXTSTS1F => ResourceManager.GetString(CryptoHelper.LoadResourceString(5246), resourceCulture);

        internal static string ErrorEXTSTS20 => ResourceManager.GetString(CryptoHelper.LoadResourceString(5276), resourceCulture);

        internal static string ErrorEXTSTS21 => ResourceManager.GetString(CryptoHelper.LoadResourceString(5306), resourceCulture);

        internal static string ErrorEXTSTS22 => ResourceManager.GetString(CryptoHelper.LoadResourceString(5336), resourceCulture);

        internal static string ErrorEXTSTS23 => ResourceManager.GetString(CryptoHelper.LoadResourceString(5366), resourceCulture);

        internal static string ErrorEXTSTS24 => ResourceManager.GetString(CryptoHelper.LoadResourceString(5396), resourceCulture);

        internal static string ErrorEXTSTSCodeExt => ResourceManager.GetString(CryptoHelper.LoadResourceString(5426), resourceCulture);

        internal static string ErrorForwardLOpen_CodeExtended => ResourceManager.GetString(CryptoHelper.LoadResourceString(5466), resourceCulture);

        internal static string ErrorForwardOpen => ResourceManager.GetString(CryptoHelper.LoadResourceString(5530), resourceCulture);

        internal static string ErrorForwardOpen_Code => ResourceManager.GetString(CryptoHelper.LoadResourceString(5566), resourceCulture);

        internal static string ErrorInvalidStructureStringLengths => ResourceManager.GetString(CryptoHelper.LoadResourceString(5612), resourceCulture);

        internal static string ErrorLoadingDriverSettings => ResourceManager.GetString(CryptoHelper.LoadResourceString(5684), resourceCulture);

        internal static string ErrorMRStatus => ResourceManager.GetString(CryptoHelper.LoadResourceString(5740), resourceCulture);

        internal static string ErrorNoRep => ResourceManager.GetString(CryptoHelper.LoadResourceString(5770), resourceCulture);

        internal static string ErrorOutOfSync => ResourceManager.GetString(CryptoHelper.LoadResourceString(5794), resourceCulture);

        internal static string ErrorOverRun => ResourceManager.GetString(CryptoHelper.LoadResourceString(5826), resourceCulture);

        internal static string ErrorPathSegmentError => ResourceManager.GetString(CryptoHelper.LoadResourceString(5854), resourceCulture);

        internal static string ErrorRegisterSession => ResourceManager.GetString(CryptoHelper.LoadResourceString(5900), resourceCulture);

        internal static string ErrorRepDataType => ResourceManager.GetString(CryptoHelper.LoadResourceString(5944), resourceCulture);

        internal static string ErrorRepSerCode => ResourceManager.GetString(CryptoHelper.LoadResourceString(5980), resourceCulture);

        internal static string ErrorRepSerNum => ResourceManager.GetString(CryptoHelper.LoadResourceString(6014), resourceCulture);

        internal static string ErrorRepStatus => ResourceManager.GetString(CryptoHelper.LoadResourceString(6046), resourceCulture);

        internal static string ErrorRepTagSize => ResourceManager.GetString(CryptoHelper.LoadResourceString(6078), resourceCulture);

        internal static string ErrorRepTooLong => ResourceManager.GetString(CryptoHelper.LoadResourceString(6112), resourceCulture);

        internal static string ErrorRepTooShort => ResourceManager.GetString(CryptoHelper.LoadResourceString(6146), resourceCulture);

        internal static string ErrorSessionRegisterKo => ResourceManager.GetString(CryptoHelper.LoadResourceString(6182), resourceCulture);

        internal static string ErrorStatusNotZero => ResourceManager.GetString(CryptoHelper.LoadResourceString(6230), resourceCulture);

        internal static string ErrorStringLengthOutOfRange => ResourceManager.GetString(CryptoHelper.LoadResourceString(6270), resourceCulture);

        internal static string ErrorStringLengthRequired => ResourceManager.GetString(CryptoHelper.LoadResourceString(6328), resourceCulture);

        internal static string ErrorSTSCode01 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6382), resourceCulture);

        internal static string ErrorSTSCode02 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6414), resourceCulture);

        internal static string ErrorSTSCode03 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6446), resourceCulture);

        internal static string ErrorSTSCode04 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6478), resourceCulture);

        internal static string ErrorSTSCode05 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6510), resourceCulture);

        internal static string ErrorSTSCode06 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6542), resourceCulture);

        internal static string ErrorSTSCode07 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6574), resourceCulture);

        internal static string ErrorSTSCode08 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6606), resourceCulture);

        internal static string ErrorSTSCode09Spare => ResourceManager.GetString(CryptoHelper.LoadResourceString(6638), resourceCulture);

        internal static string ErrorSTSCode10 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6680), resourceCulture);

        internal static string ErrorSTSCode20 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6712), resourceCulture);

        internal static string ErrorSTSCode30 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6744), resourceCulture);

        internal static string ErrorSTSCode40 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6776), resourceCulture);

        internal static string ErrorSTSCode50 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6808), resourceCulture);

        internal static string ErrorSTSCode60 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6840), resourceCulture);

        internal static string ErrorSTSCode70 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6872), resourceCulture);

        internal static string ErrorSTSCode80 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6904), resourceCulture);

        internal static string ErrorSTSCode90 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6936), resourceCulture);

        internal static string ErrorSTSCodeA0 => ResourceManager.GetString(CryptoHelper.LoadResourceString(6968), resourceCulture);

        internal static string ErrorSTSCodeB0 => ResourceManager.GetString(CryptoHelper.LoadResourceString(7000), resourceCulture);

        internal static string ErrorSTSCodeC0 => ResourceManager.GetString(CryptoHelper.LoadResourceString(7032), resourceCulture);

        internal static string ErrorSTSCodeD0 => ResourceManager.GetString(CryptoHelper.LoadResourceString(7064), resourceCulture);

        internal static string ErrorSTSCodeE0 => ResourceManager.GetString(CryptoHelper.LoadResourceString(7096), resourceCulture);

        internal static string ErrorUnexpectedReply => ResourceManager.GetString(CryptoHelper.LoadResourceString(7128), resourceCulture);

        internal static string ErrorUnknEncapStatus => ResourceManager.GetString(CryptoHelper.LoadResourceString(7172), resourceCulture);

        internal static string ErrorUnknSTSCode => ResourceManager.GetString(CryptoHelper.LoadResourceString(7216), resourceCulture);

        internal static string ErrorUnknSTSEXTCode => ResourceManager.GetString(CryptoHelper.LoadResourceString(7252), resourceCulture);

        internal static string ErrorWrongMRServiceReplyCode => ResourceManager.GetString(CryptoHelper.LoadResourceString(7294), resourceCulture);

        internal static string ErrorWrongPCCCRespCode => ResourceManager.GetString(CryptoHelper.LoadResourceString(7354), resourceCulture);

        internal static string ErrorWrongTransaction => ResourceManager.GetString(CryptoHelper.LoadResourceString(7402), resourceCulture);

        internal static string ParseAddressOk => ResourceManager.GetString(CryptoHelper.LoadResourceString(7448), resourceCulture);

        internal static string ParseKo => ResourceManager.GetString(CryptoHelper.LoadResourceString(7480), resourceCulture);

        internal static string PLCStatusPollingTimeOutOfRange => ResourceManager.GetString(CryptoHelper.LoadResourceString(7498), resourceCulture);

        internal static string StationErrorDuplicatedStation => ResourceManager.GetString(CryptoHelper.LoadResourceString(7562), resourceCulture);

        // Called by the driver and missing here; looked up by its own name, in the resources that
        // the assembly does not hold either.
        internal static string WrongDriverSettingsType => ResourceManager.GetString("WrongDriverSettingsType", resourceCulture);
    }
}
