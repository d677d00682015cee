/*
 * Declares the shared types for talking to a generator device: a bit set of optional functions,
 * indexes for status and startup steps, and three contracts. IGeneratorComm sends whole messages
 * and hands out an IGeneratorIO that reads and writes raw byte arrays. IVxComm exposes one
 * bool-returning request per setting or query.
 */
using System.Windows;
using System.Windows.Markup;

namespace Jalvatec.GS
{
    /// <summary>
    /// Each member is a distinct single bit from 1 to 2^30, so supported functions combine into one
    /// uint with OR and are tested with AND; for example Support2PMode | SupportAEC gives 2 + 4096
    /// = 4098. There is no Flags attribute, so ToString on that value prints "4098" rather than
    /// member names.
    /// </summary>
    public enum GS_FUNCTION : uint
    {
        Support3PMode = 1,
        Support2PMode = 2,
        kvControl = 4,
        mAin2PControl = 8,
        mAin3PControl = 16,
        mAsControl = 32,
        msControl = 64,
        mAinAECControl = 128,
        mAsinAECControl = 256,
        msinAECControl = 512,
        FocusControl = 1024,
        FocusIndirectControl = 2048,
        SupportAEC = 4096,
        SupportAECDensity = 8192,
        SupportAECFilmSpeed = 16384,
        ErrorResetable = 32768,
        ErrorBeep = 65536,
        ErrorResetUI = 131072,
        SupportReceptorMapping = 262144,
        SupportReorderReceptorList = 524288,
        SupportBuckyMapping = 1048576,
        SupportHU = 2097152,
        SupportExposuredDose = 4194304,
        SupportExposureEnable = 8388608,
        SupportReconnectDevice = 16777216,
        SupportDAP = 33554432,
        CanUseSecondMonitor = 67108864,
        mAinAEC3PControl = 134217728,
        mAsinAEC3PControl = 268435456,
        msinAEC3PControl = 536870912,
        /// <summary>
        /// This is the highest defined bit, 2^30; bit 31 of the uint has no member.
        /// </summary>
        UseAPR = 1073741824,
    }

    /// <summary>
    /// Members take implicit values 0 to 6 in declaration order, so inserting or reordering members
    /// changes any stored or compared integer.
    /// </summary>
    public enum GS_STATUS : int
    {
        CONNECTION,
        ERR,
        WARNING,
        INTERLOCK,
        READY,
        FOCUS,
        HU,
    }

    /// <summary>
    /// Values run from 0 for CONNECT to 9 for COMPLETE in declaration order.
    /// </summary>
    public enum GS_STARTUP_STEP : int
    {
        CONNECT,
        UPDATE_BUCKY,
        GET_RKVMATIME,
        UPDATE_RKVMATIME,
        SET_RKV,
        UPDATE_RKVMATIME_FB,
        UPDATE_STATE_HT,
        UPDATE_STATE_SDK,
        UPDATE_STATE_FINAL,
        COMPLETE,
    }

    /// <summary>
    /// SendMessage and Connect report success as a bool, but DisConnect returns nothing, unlike
    /// IGeneratorIO.DisConnect.
    /// </summary>
    public interface IGeneratorComm
    {
        bool SendMessage(byte[] msg);
        bool Connect();
        void DisConnect();
        IGeneratorIO GetIO();
    }

    /// <summary>
    /// Raw byte transport: Read returns a byte array and Write reports success as a bool.
    /// </summary>
    public interface IGeneratorIO
    {
        byte[] Read();
        bool Write(byte[] msg);
        bool Connect();
        bool DisConnect();
    };

    /// <summary>
    /// Every member returns only a bool, so a Get method does not return the value it asks for.
    /// </summary>
    public interface IVxComm
    {
        bool OnSetDensity(double dDensity);
        bool OnGetFocus();
        bool OnSetFocus(byte bFocus);
        bool OnKvUp();
        bool OnKvDown();
        bool OnGetKv();
        bool OnMaUp();
        bool OnMaDown();
        bool OnGetMa();
        bool OnMsUp();
        bool OnMsDown();
        bool OnGetMs();
        bool OnMasUp();
        bool OnMasDown();
        bool OnGetMas();
        bool OnDensityUp();
        bool OnDensityDown();
        bool OnGetDensity();
        bool OnGetDoseTable();
        bool OnGetDoseMode();
        bool OnSetDoseMode(byte bDoseMode);
        bool OnGetQueryFunction();
        bool OnGetAecField();
        bool OnSetAecField(byte bAecType, uint nAecField);
        bool OnGetAecFilm();
        bool OnSetAecFilm(byte bAECValue);
        bool OnGetDapStatus();
        bool OnResetDap();
        bool OnResetError();
        bool OnGetReceptor();
        bool OnGetExposuredDose();
        bool OnSetReceptor(string sReceptor);
        bool OnGetReceptorList();
        bool OnSetDose(int nKV, double dMA, double dMAS, double dMS, byte bFocus);
        bool OnGetHu();
        bool OnGetStatus();
        bool OnGetGuiInfo();
        bool OnSetExposure();
        bool OnReboot();
        bool OnBodySize(byte bBodySize);
        bool OnSetCMSize(uint nCmSize);
        bool OnGetBodysize();
        bool OnGetCMSize();
        /// <summary>
        /// kV and the AEC field are uint here, while OnSetDose takes kV as an int; focus is an int
        /// here but a byte there.
        /// </summary>
        bool OnSetApr(byte bDoseMode, uint nKV, double dMA, double dMS, double dMAS, int nFocus, uint nAecField, double dDensity, byte bfilmSpeed, string sReceptor );
        bool OnSetAlarmActivate(uint nAlarm);
        bool OnSetExposureEnable(int nExposureEnable);
    }
}
