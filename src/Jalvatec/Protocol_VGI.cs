/*
 * Defines the numeric vocabulary of a message protocol: command codes, notify codes, byte values
 * and bit masks carried in payloads, a header signature, and structs that hold decoded payloads.
 * VGICodeToStr turns a code back into its name for logging and falls back to the decimal number.
 * VGI_HEADER and VGI_NOTIFY_DOSE_TABLE are plain sequential structs, the dose table with
 * fixed-length arrays for marshalling. VGI_DATA_INFO collects current values from commands and
 * notifications into one record. Apart from that lookup and two struct constructors, everything
 * here is data.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvatec
{
    /// <summary>
    /// Static holder: every member is a constant, a static field, a static method or a nested
    /// struct, so the class is never instantiated.
    /// </summary>
    public static class Protocol_VGI
    {
        //COMMAND
        public const UInt16 COMMAND_GET_FOCUS = 1;
        /// <summary>
        /// Radiographic commands 1 to 34 run without gaps; most settings come as a GET code
        /// followed by a SET code, or by SET_UP and SET_DOWN step codes.
        /// </summary>
        public const UInt16 COMMAND_SET_FOCUS = 2;
        public const UInt16 COMMAND_GET_KV = 3;
        public const UInt16 COMMAND_SET_KV_UP = 4;
        public const UInt16 COMMAND_SET_KV_DOWN = 5;
        public const UInt16 COMMAND_GET_MA = 6;
        public const UInt16 COMMAND_SET_MA_UP = 7;
        public const UInt16 COMMAND_SET_MA_DOWN = 8;
        public const UInt16 COMMAND_GET_MS = 9;
        public const UInt16 COMMAND_SET_MS_UP = 10;
        public const UInt16 COMMAND_SET_MS_DOWN = 11;
        public const UInt16 COMMAND_GET_MAS = 12;
        public const UInt16 COMMAND_SET_MAS_UP = 13;
        public const UInt16 COMMAND_SET_MAS_DOWN = 14;
        public const UInt16 COMMAND_GET_DENSITY = 15;
        public const UInt16 COMMAND_SET_DENSITY_UP = 16;
        public const UInt16 COMMAND_SET_DENSITY_DOWN = 17;
        public const UInt16 COMMAND_GET_DOSEMODE = 18;
        public const UInt16 COMMAND_SET_DOSEMODE = 19;
        public const UInt16 COMMAND_GET_AEC_FIELD = 20;
        public const UInt16 COMMAND_SET_AEC_FIELD = 21;
        public const UInt16 COMMAND_GET_AEC_FILM = 22;
        public const UInt16 COMMAND_SET_AEC_FILM = 23;
        public const UInt16 COMMAND_GET_DAP_STATUS = 24;
        public const UInt16 COMMAND_RESET_DAP = 25;
        public const UInt16 COMMAND_QUERY_FUNCTION = 26;
        public const UInt16 COMMAND_RESET_ERROR = 27;
        public const UInt16 COMMAND_GET_RECEPTOR = 28;
        public const UInt16 COMMAND_GET_RECEPTOR_LIST = 29;
        public const UInt16 COMMAND_GET_EXPOSURED_DOSE = 30;
        public const UInt16 COMMAND_SET_DOSE = 31;
        public const UInt16 COMMAND_GET_HU = 32;
        public const UInt16 COMMAND_GET_STATUS = 33;
        public const UInt16 COMMAND_GET_GUI_INFO = 34;
        /// <summary>
        /// From 62 on, command codes resume after the notify block 35 to 61, so commands and
        /// notifications share one numbering; below 0x2000 no value is used by both.
        /// </summary>
        public const UInt16 COMMAND_SET_RAD_PREPARATION_STATE = 62;
        /// <summary>
        /// 0x2000 is 8192, one below NOTIFY_FLU_KV (8193).
        /// </summary>
        public const UInt16 COMMAND_SET_RAD_EXPOSURE_STATE = 0x2000;
        public const UInt16 COMMAND_SET_EXPOSURE = 63;
        public const UInt16 COMMAND_SET_RECEPTOR = 64;
        public const UInt16 COMMAND_SET_REBOOT = 65;
        public const UInt16 COMMAND_SET_EXIT = 66;
        public const UInt16 COMMAND_SET_BODY_SIZE = 67;
        public const UInt16 COMMAND_SET_CM_SIZE = 68;
        public const UInt16 COMMAND_GET_BODY_SIZE = 69;
        public const UInt16 COMMAND_GET_CM_SIZE = 70;
        public const UInt16 COMMAND_SET_APR = 80;
        public const UInt16 COMMAND_GET_DOSE_TABLE = 96;
        public const UInt16 COMMAND_SET_DENSITY = 98;
        public const UInt16 COMMAND_SET_ALARM_ACTIVATE = 99;
        public const UInt16 COMMAND_SET_EXPOSURE_ENABLE = 100;
        public const UInt16 COMMAND_GET_POST_DOSE_VALUE = 101;
        public const UInt16 COMMAND_SET_MASTER_DEVICE = 102;
        //Fluoro Command
        public const UInt16 COMMAND_FLU_KV_UP = 4097;
        /// <summary>
        /// Each fluoro DOWN code is its UP code plus 256 (0x100): 4097 + 256 = 4353 for kV, 4098 to
        /// 4354 for mA, 4101 to 4357 for pps.
        /// </summary>
        public const UInt16 COMMAND_FLU_KV_DOWN = 4353;
        public const UInt16 COMMAND_FLU_MA_UP = 4098;
        public const UInt16 COMMAND_FLU_MA_DOWN = 4354;
        public const UInt16 COMMAND_FLU_INTER_TIMER = 4099;
        public const UInt16 COMMAND_FLU_ACCUM_TIMER = 4100;
        public const UInt16 COMMAND_FLU_PPS_UP = 4101;
        public const UInt16 COMMAND_FLU_PPS_DOWN = 4357;
        public const UInt16 COMMAND_FLU_MODE = 4102;
        public const UInt16 COMMAND_FLU_PREP = 4103;
        public const UInt16 COMMAND_FLU_ABS = 4104;
        public const UInt16 COMMAND_FLU_MAG = 4105;
        /// <summary>
        /// The jump from 4105 to 4112 is 0x1009 to 0x1010 in hex; the fluoro notify block makes the
        /// same step, from 8201 to 8208.
        /// </summary>
        public const UInt16 COMMAND_FLU_DOSE = 4112;
        public const UInt16 COMMAND_FLU_EXPOSURE = 4113;
        public const UInt16 COMMAND_FLU_TIMER_RESET = 4114;
        public const UInt16 COMMAND_FLU_REFRESH = 4115;
        public const UInt16 COMMAND_FLUOROSCOPIC_RAD_CURVE = 4116;
        /// <summary>
        /// 0x2001 and 0x2002 equal NOTIFY_FLU_KV (8193) and NOTIFY_FLU_MA (8194), so a switch on
        /// the code, such as VGICodeToStr, can hold only one constant from each pair as a case
        /// label.
        /// </summary>
        public const UInt16 COMMAND_FLU_PREPARATION_STATE = 0x2001;
        public const UInt16 COMMAND_FLU_EXPOSURE_STATE = 0x2002;

        //NOTIFY
        public const UInt16 NOTIFY_FOCUS = 35;
        /// <summary>
        /// Notification codes 35 to 61 follow the last radiographic command (34) without gaps.
        /// </summary>
        public const UInt16 NOTIFY_KV = 36;
        public const UInt16 NOTIFY_MA = 37;
        public const UInt16 NOTIFY_MS = 38;
        public const UInt16 NOTIFY_MAS = 39;
        public const UInt16 NOTIFY_DENSITY = 40;
        public const UInt16 NOTIFY_DOSEMODE = 41;
        public const UInt16 NOTIFY_AEC_FIELD = 42;
        public const UInt16 NOTIFY_AEC_FILM = 43;
        public const UInt16 NOTIFY_DAP_STATUS = 44;
        public const UInt16 NOTIFY_FUNCTION = 45;
        public const UInt16 NOTIFY_RECEPTOR = 46;
        public const UInt16 NOTIFY_RECEPTOR_LIST = 47;
        public const UInt16 NOTIFY_DOSE_VALUE = 48;
        public const UInt16 NOTIFY_HU_VALUE = 49;
        public const UInt16 NOTIFY_RAD_EXPOSURE_STATUS = 50;
        public const UInt16 NOTIFY_GENERATOR_STATUS = 51;
        public const UInt16 NOTIFY_ERROR = 52;
        public const UInt16 NOTIFY_WARNING = 53;
        public const UInt16 NOTIFY_INTERLOCK = 54;
        public const UInt16 NOTIFY_CLEAR_ERROR = 55;
        public const UInt16 NOTIFY_CLEAR_WARNING = 56;
        public const UInt16 NOTIFY_CLEAR_INTERLOCK = 57;
        public const UInt16 NOTIFY_REQUIRE_POPUP_MESSAGE = 58;
        public const UInt16 NOTIFY_REQUIRE_SHUTDOWN_PC = 59;
        public const UInt16 NOTIFY_GUI_OPTION = 60;
        public const UInt16 NOTIFY_EXPOSURED_DOSE_VALUE = 61;
        public const UInt16 NOTIFY_BODY_SIZE = 71;
        public const UInt16 NOTIFY_CM_SIZE = 72;
        public const UInt16 NOTIFY_LOCK_SOFTWARE = 73;
        public const UInt16 NOTIFY_AEC_BACKUP_MODE = 81;
        public const UInt16 NOTIFY_AEC_FILM_LIST = 82;
        public const UInt16 NOTIFY_DOSE_TABLE = 97;
        public const UInt16 NOTIFY_DAP_VALUE = 112;
        public const UInt16 NOTIFY_EXPOSURE_ENABLE = 257;
        public const UInt16 NOTIFY_DEFAULT_DOSE_VALUE = 258;
        //Fluoro Notify
        public const UInt16 NOTIFY_FLU_KV = 8193;
        /// <summary>
        /// For kV through exposure, each fluoro notify code is the matching fluoro command code
        /// plus 0x1000: 4097 (0x1001) becomes 8193 (0x2001), and 4113 (0x1011) becomes 8209
        /// (0x2011).
        /// </summary>
        public const UInt16 NOTIFY_FLU_MA = 8194;
        public const UInt16 NOTIFY_FLU_INTER_TIMER = 8195;
        public const UInt16 NOTIFY_FLU_ACCUM_TIMER = 8196;
        public const UInt16 NOTIFY_FLU_PPS = 8197;
        public const UInt16 NOTIFY_FLU_MODE = 8198;
        public const UInt16 NOTIFY_FLU_PREP = 8199;
        public const UInt16 NOTIFY_FLU_ABS = 8200;
        public const UInt16 NOTIFY_FLU_MAG = 8201;
        public const UInt16 NOTIFY_FLU_DOSE = 8208;
        public const UInt16 NOTIFY_FLU_EXPOSURE = 8209;
        /// <summary>
        /// These two continue the 0x20xx block as 0x2012 and 0x2013, but unlike the codes above
        /// them neither equals a fluoro command code plus 0x1000.
        /// </summary>
        public const UInt16 NOTIFY_RAD_PREPARATION_STATE = 8210;
        public const UInt16 NOTIFY_FLUOROSCOPIC_RAD_CURVE = 8211;

        //GENERATOR_STATUS
        public const byte GENERATOR_GOOD = 0x00;
        /// <summary>
        /// Generator status values are plain enumerations, not flags; GOOD is zero.
        /// </summary>
        public const byte GENERATOR_ERROR = 0x01;
        public const byte GENERATOR_CONNECT_SUCCESS = 0x02;
        public const byte GENERATOR_CONNECT_FAIL = 0x03;

        //FOCUS 
        public const byte FOCUS_NONE = 0x00;
        public const byte FOCUS_SMALL = 0x01;
        public const byte FOCUS_LARGE = 0x02;

        //AEC_FILM
        public const byte AECFILM_OFF = 0x00;
        public const byte AECFILM_SLOW = 0x01;
        public const byte AECFILM_MEDIUM = 0x02;
        public const byte AECFILM_FAST = 0x03;

        //AEC
        public const byte AEC_NO_CHAMBER = 0x00;
        public const byte AEC_3_CHAMBER = 0x01;
        public const byte AEC_5_CHAMBER = 0x02;

        //AEC 
        public const uint AEC_LEFT_TOP_ENABLE = 0x00000001;
        /// <summary>
        /// Aliases: LEFT_TOP and LEFT share bit 0x1, and RIGHT_TOP and RIGHT share 0x2, so a mask
        /// only has five distinct bits. They combine with OR, for example left, center and right
        /// gives 0x1 | 0x4 | 0x2 = 0x7.
        /// </summary>
        public const uint AEC_LEFT_ENABLE = 0x00000001;
        public const uint AEC_RIGHT_TOP_ENABLE = 0x00000002;
        public const uint AEC_RIGHT_ENABLE = 0x00000002;
        public const uint AEC_CENTER_ENABLE = 0x00000004;
        public const uint AEC_LEFT_BOTTOM_ENABLE = 0x00000008;
        public const uint AEC_RIGHT_BOTTOM_ENABLE = 0x00000010;

        //AEC BACKUP MODE
        public const byte AEC_BACKUP_MODE_NONE = 0x00;
        public const byte AEC_BACKUP_MODE_AUTO = 0x01;
        public const byte AEC_BACKUP_MODE_MAS = 0x02;
        public const byte AEC_BACKUP_MODE_MS = 0x03;

        //DOSE
        public const byte DOSE_KV_VALID = 0x01;
        /// <summary>
        /// One bit each, so they combine with OR: kV plus mAs valid is 0x01 | 0x08 = 0x09, and a
        /// single field is tested with (value &amp; DOSE_MAS_VALID) != 0.
        /// </summary>
        public const byte DOSE_MA_VALID = 0x02;
        public const byte DOSE_MS_VALID = 0x04;
        public const byte DOSE_MAS_VALID = 0x08;
        public const byte DOSE_DENSITY_VALID = 0x10;

        //DOSEMODE
        public const byte DOSE_MODE_0P = 0x00;
        /// <summary>
        /// Dose modes are sequential values 0 to 3, compared for equality rather than masked.
        /// </summary>
        public const byte DOSE_MODE_1P = 0x01;
        public const byte DOSE_MODE_2P = 0x02;
        public const byte DOSE_MODE_3P = 0x03;

        //FUNCTION
        //맨좌측부터 LSB
        public const uint KV_VALID = 0x0001;
        /// <summary>
        /// Unlike the DOSE_* byte flags these are uint masks; the seven bits 0x01 to 0x40 give 0x7F
        /// when every one is set.
        /// </summary>
        public const uint MA_VALID = 0x0002;
        public const uint MS_VALID = 0x0004;
        public const uint MAS_VALID = 0x0008;
        public const uint SIZE_VALID = 0x0010;
        public const uint FOCUS_VALID = 0x0020;
        public const uint RECEPTOR_VALID = 0x0040;

        public const int FUNCTION_LIST_SIZE = 17;

        //EXPOSURE
        public const byte EXPOSURE_NORMAL = 0x00;
        public const byte EXPOSURE_READY = 0x01;
        public const byte EXPOSURE_EXPOSURE = 0x02;

        //BODY SIZE
        public const byte BODY_SIZE_CHILD = 0x01;
        /// <summary>
        /// Body sizes start at 0x01, and no constant here names 0x00.
        /// </summary>
        public const byte BODY_SIZE_SMALL = 0x02;
        public const byte BODY_SIZE_MEDIUM = 0x03;
        public const byte BODY_SIZE_LARGE = 0x04;

        //RECEPTOR
        public const byte RECEPTOR_NO = 0x00;
        /// <summary>
        /// Receptor numbers equal their values, 1 to 8, with 0 meaning none.
        /// </summary>
        public const byte RECEPTOR_1 = 0x01;
        public const byte RECEPTOR_2 = 0x02;
        public const byte RECEPTOR_3 = 0x03;
        public const byte RECEPTOR_4 = 0x04;
        public const byte RECEPTOR_5 = 0x05;
        public const byte RECEPTOR_6 = 0x06;
        public const byte RECEPTOR_7 = 0x07;
        public const byte RECEPTOR_8 = 0x08;

        //POPUP MSG BUTTON
        public const byte POPUP_MB_OK = 0x01;
        public const byte POPUP_MB_CANCEL = 0x02;

        //LOCK SOFTWARE
        public const byte LS_UNLOCK = 0x00;
        public const byte LS_LOCK = 0x01;

        //ERROR TYPE
        public const byte ERROR_NO = 0x00;
        /// <summary>
        /// Types 0 to 3 are sequential; INTER_LOCK stands apart at 0x99, which is 153 in decimal.
        /// </summary>
        public const byte ERROR_RECOVERABLE = 0x01;
        public const byte ERROR_UNRECOVERABLE = 0x02;
        public const byte ERROR_GS_ERROR = 0x03;
        public const byte ERROR_INTER_LOCK = 0x99;

        //WARNING TYPE
        public const byte WARNING_NO = 0x00;
        public const byte WARNING_GENERATOR = 0x01;
        public const byte WARNING_GS = 0x02;

        //VGI HEADER SIGNATURE
        public  const uint VGI_HEADER_SIG = 0x47465056;	//'G', 'F', 'P', 'V'

        //MAX STRING LENGTH 상한 (byte)
        public const int MAX_MSG_STRING = 2560;

        /// <summary>
        /// A static template with Signature set and both nSize and nIDOM zero. Because VGI_HEADER
        /// is a struct, copying this field into a local gives an independent header whose fields
        /// can be filled in. Writing through Protocol_VGI.VGI_HEADER_INIT.nSize instead changes the
        /// shared template, since the field is not readonly.
        /// </summary>
        public static VGI_HEADER VGI_HEADER_INIT = new Protocol_VGI.VGI_HEADER(VGI_HEADER_SIG, 0, 0);

        /// <summary>
        /// Maps a code to its name text with one switch. UInt16 constants work as case labels for
        /// the int parameter because they convert implicitly. Codes without a case come back as
        /// decimal digits: these include 101, 102, the 0x2001 and 0x2002 state commands and
        /// NOTIFY_FLU_KV through NOTIFY_FLU_EXPOSURE. For example, VGICodeToStr(8193) returns
        /// "8193".
        /// </summary>
        public static String VGICodeToStr(int nCode)
        {
            switch (nCode)
            {
                case COMMAND_GET_FOCUS:					return "COMMAND_GET_FOCUS";
                case COMMAND_SET_FOCUS:					return "COMMAND_SET_FOCUS";
                case COMMAND_GET_KV:						return "COMMAND_GET_KV";
                case COMMAND_SET_KV_UP:					return "COMMAND_SET_KV_UP";
                case COMMAND_SET_KV_DOWN:				return "COMMAND_SET_KV_DOWN";
                case COMMAND_GET_MA:						return "COMMAND_GET_MA";
                case COMMAND_SET_MA_UP:					return "COMMAND_SET_MA_UP";
                case COMMAND_SET_MA_DOWN:				return "COMMAND_SET_MA_DOWN";
                case COMMAND_GET_MS:						return "COMMAND_GET_MS";
                case COMMAND_SET_MS_UP:					return "COMMAND_SET_MS_UP";
                case COMMAND_SET_MS_DOWN:				return "COMMAND_SET_MS_DOWN";
                case COMMAND_GET_MAS:					return "COMMAND_GET_MAS";
                case COMMAND_SET_MAS_UP:					return "COMMAND_SET_MAS_UP";
                case COMMAND_SET_MAS_DOWN:				return "COMMAND_SET_MAS_DOWN";
                case COMMAND_GET_DENSITY:				return "COMMAND_GET_DENSITY";
                case COMMAND_SET_DENSITY_UP:				return "COMMAND_SET_DENSITY_UP";
                case COMMAND_SET_DENSITY_DOWN:			return "COMMAND_SET_DENSITY_DOWN";
                case COMMAND_GET_DOSEMODE:				return "COMMAND_GET_DOSEMODE";
                case COMMAND_SET_DOSEMODE:				return "COMMAND_SET_DOSEMODE";
                case COMMAND_GET_AEC_FIELD:				return "COMMAND_GET_AEC_FIELD";
                case COMMAND_SET_AEC_FIELD:				return "COMMAND_SET_AEC_FIELD";
                case COMMAND_GET_AEC_FILM:				return "COMMAND_GET_AEC_FILM";
                case COMMAND_SET_AEC_FILM:				return "COMMAND_SET_AEC_FILM";
                case COMMAND_GET_DAP_STATUS:				return "COMMAND_GET_DAP_STATUS";
                case COMMAND_RESET_DAP:					return "COMMAND_RESET_DAP";
                case COMMAND_QUERY_FUNCTION:				return "COMMAND_QUERY_FUNCTION";
                case COMMAND_RESET_ERROR:				return "COMMAND_RESET_ERROR";
                case COMMAND_GET_RECEPTOR:				return "COMMAND_GET_RECEPTOR";
                case COMMAND_GET_RECEPTOR_LIST:			return "COMMAND_GET_RECEPTOR_LIST";
                case COMMAND_GET_EXPOSURED_DOSE:			return "COMMAND_GET_EXPOSURED_DOSE";
                case COMMAND_SET_DOSE:					return "COMMAND_SET_DOSE";
                case COMMAND_GET_HU:						return "COMMAND_GET_HU";
                case COMMAND_GET_STATUS:					return "COMMAND_GET_STATUS";
                case COMMAND_GET_GUI_INFO:                  return "COMMAND_GET_GUI_INFO";
                // Here the returned text is not the constant's name: code 62 logs as
                // "COMMAND_SET_PREPARATION".
                case COMMAND_SET_RAD_PREPARATION_STATE:     return "COMMAND_SET_PREPARATION";
                case COMMAND_SET_RAD_EXPOSURE_STATE:        return "COMMAND_SET_RAD_EXPOSURE_STATE";
                case COMMAND_SET_EXPOSURE:               return "COMMAND_SET_EXPOSURE";
                case COMMAND_SET_RECEPTOR:               return "COMMAND_SET_RECEPTOR";
                case COMMAND_SET_REBOOT:                 return "COMMAND_SET_REBOOT";
                case COMMAND_SET_EXIT:                   return "COMMAND_SET_EXIT";
                case COMMAND_SET_BODY_SIZE:              return "COMMAND_SET_BODY_SIZE";
                case COMMAND_SET_CM_SIZE:                return "COMMAND_SET_CM_SIZE";
                case COMMAND_GET_BODY_SIZE:              return "COMMAND_GET_BODY_SIZE";
                case COMMAND_GET_CM_SIZE:                return "COMMAND_GET_CM_SIZE";
                case COMMAND_SET_APR:                    return "COMMAND_SET_APR";
                case COMMAND_GET_DOSE_TABLE:             return "COMMAND_GET_DOSE_TABLE";
                case COMMAND_SET_DENSITY:                return "COMMAND_SET_DENSITY";
                case COMMAND_SET_ALARM_ACTIVATE:         return "COMMAND_SET_ALARM_ACTIVATE";
                case COMMAND_SET_EXPOSURE_ENABLE:        return "COMMAND_SET_EXPOSURE_ENABLE";
                //Fluoro Command
                case COMMAND_FLU_KV_UP:             return "COMMAND_FLU_KV_UP";
                case COMMAND_FLU_KV_DOWN:           return "COMMAND_FLU_KV_DOWN";
                case COMMAND_FLU_MA_UP:             return "COMMAND_FLU_MA_UP";
                case COMMAND_FLU_MA_DOWN:           return "COMMAND_FLU_MA_DOWN";
                case COMMAND_FLU_INTER_TIMER:       return "COMMAND_FLU_INTER_TIMER";
                case COMMAND_FLU_ACCUM_TIMER:       return "COMMAND_FLU_ACCUM_TIMER";
                case COMMAND_FLU_PPS_UP:            return "COMMAND_FLU_PPS_UP";
                case COMMAND_FLU_PPS_DOWN:          return "COMMAND_FLU_PPS_DOWN";
                case COMMAND_FLU_MODE:              return "COMMAND_FLU_MODE";
                case COMMAND_FLU_PREP:              return "COMMAND_FLU_PREP";            
                case COMMAND_FLU_ABS:               return "COMMAND_FLU_ABS";             
                case COMMAND_FLU_MAG:               return "COMMAND_FLU_MAG";             
                case COMMAND_FLU_DOSE:              return "COMMAND_FLU_DOSE";            
                case COMMAND_FLU_EXPOSURE:          return "COMMAND_FLU_EXPOSURE";        
                case COMMAND_FLU_TIMER_RESET:       return "COMMAND_FLU_TIMER_RESET";     
                case COMMAND_FLU_REFRESH:           return "COMMAND_FLU_REFRESH";         
                case COMMAND_FLUOROSCOPIC_RAD_CURVE:        return "COMMAND_FLUOROSCOPIC_RAD_CURVE";
                
                //NOTIFY
                case NOTIFY_FOCUS:                 return "NOTIFY_FOCUS";
                case NOTIFY_KV:                    return "NOTIFY_KV";
                case NOTIFY_MA:                    return "NOTIFY_MA";
                case NOTIFY_MS:                    return "NOTIFY_MS";
                case NOTIFY_MAS:                   return "NOTIFY_MAS";
                case NOTIFY_DENSITY:               return "NOTIFY_DENSITY";
                case NOTIFY_DOSEMODE:              return "NOTIFY_DOSEMODE";
                case NOTIFY_AEC_FIELD:             return "NOTIFY_AEC_FIELD";
                case NOTIFY_AEC_FILM:              return "NOTIFY_AEC_FILM";
                case NOTIFY_DAP_STATUS:            return "NOTIFY_DAP_STATUS";
                case NOTIFY_FUNCTION:              return "NOTIFY_FUNCTION";
                case NOTIFY_RECEPTOR:              return "NOTIFY_RECEPTOR";
                case NOTIFY_RECEPTOR_LIST:         return "NOTIFY_RECEPTOR_LIST";
                case NOTIFY_DOSE_VALUE:            return "NOTIFY_DOSE_VALUE";
                case NOTIFY_HU_VALUE:              return "NOTIFY_HU_VALUE";
                // Code 50 logs as "NOTIFY_EXPOSURE_STATUS", without the RAD_ part of the
                // constant's name.
                case NOTIFY_RAD_EXPOSURE_STATUS:   return "NOTIFY_EXPOSURE_STATUS";
                case NOTIFY_GENERATOR_STATUS:      return "NOTIFY_GENERATOR_STATUS";
                case NOTIFY_ERROR:                 return "NOTIFY_ERROR";
                case NOTIFY_WARNING:               return "NOTIFY_WARNING";
                case NOTIFY_INTERLOCK:             return "NOTIFY_INTERLOCK";
                case NOTIFY_CLEAR_ERROR:           return "NOTIFY_CLEAR_ERROR";
                case NOTIFY_CLEAR_WARNING:         return "NOTIFY_CLEAR_WARNING";
                case NOTIFY_CLEAR_INTERLOCK:       return "NOTIFY_CLEAR_INTERLOCK";
                case NOTIFY_REQUIRE_POPUP_MESSAGE: return "NOTIFY_REQUIRE_POPUP_MESSAGE";
                case NOTIFY_REQUIRE_SHUTDOWN_PC:   return "NOTIFY_REQUIRE_SHUTDOWN_PC";
                case NOTIFY_GUI_OPTION:            return "NOTIFY_GUI_OPTION";
                case NOTIFY_EXPOSURED_DOSE_VALUE:  return "NOTIFY_EXPOSURED_DOSE_VALUE";
                case NOTIFY_BODY_SIZE:             return "NOTIFY_BODY_SIZE";
                case NOTIFY_CM_SIZE:               return "NOTIFY_CM_SIZE";
                case NOTIFY_LOCK_SOFTWARE:         return "NOTIFY_LOCK_SOFTWARE";
                case NOTIFY_AEC_BACKUP_MODE:       return "NOTIFY_AEC_BACKUP_MODE";
                case NOTIFY_AEC_FILM_LIST:         return "NOTIFY_AEC_FILM_LIST";
                case NOTIFY_DOSE_TABLE:            return "NOTIFY_DOSE_TABLE";
                case NOTIFY_DAP_VALUE:             return "NOTIFY_DAP_VALUE";
                case NOTIFY_EXPOSURE_ENABLE:       return "NOTIFY_EXPOSURE_ENABLE";
                case NOTIFY_DEFAULT_DOSE_VALUE:    return "NOTIFY_DEFAULT_DOSE_VALUE";
                //Fluoro Notify
                case NOTIFY_RAD_PREPARATION_STATE:          return "NOTIFY_RAD_PREPARATION_STATE";
                case NOTIFY_FLUOROSCOPIC_RAD_CURVE:         return "NOTIFY_FLUOROSCOPIC_RAD_CURVE";
                // Convert.ToString(int) gives plain decimal text, so any unmatched value,
                // including a negative one such as -1, still produces a readable string.
                default:                               return Convert.ToString(nCode);
            }
        }
            
        
        //HEADER 구조체
        public struct VGI_HEADER
        {
            /// <summary>
            /// Three 32-bit unsigned fields; a C# struct uses sequential layout by default, so when
            /// marshalled they take 12 bytes in declaration order with no padding.
            /// </summary>
            public UInt32 Signature;
            public UInt32 nSize;
            public UInt32 nIDOM;
            public VGI_HEADER(UInt32 sig, UInt32 nsize, UInt32 nIDOM)
            {
                this.Signature = sig;
                this.nSize = nsize;
                this.nIDOM = nIDOM;
            }
        }

        //DOSE TABLE
        public struct VGI_NOTIFY_DOSE_TABLE
        {
            /// <summary>
            /// When marshalled sequentially this struct takes 792 bytes: six UInt32 fields (24
            /// bytes) plus 32 + 64 + 64 + 32 = 192 floats (768 bytes).
            /// </summary>
            public UInt32 nKvMin;           //단위 - kV                 단위정보
            public UInt32 nKvMax;           //단위 - kV                 단위정보
            public UInt32 nMATableSize;     //갯수                      -> Default(0)
            /// <summary>
            /// SizeConst fixes how many elements each array takes inline in the marshalled form,
            /// whatever the count field beside it says.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public float[] arrMATable;     //단위 - mA                 표시용(7K)                666.0mA 반환    -> nMATableSize 만큼 Valid   
            public UInt32 nmAsTableSize;    //갯수                      -> Default(0)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public float[] arrmAsTable;    //단위 - mAs                표시용                    630.0mAs 반환   -> nmAsTableSize 만큼 Valid
            public UInt32 nmsTableSize;     //갯수                      -> Default(0)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public float[] arrMSTable;     //단위 - mS                 표시용                    630.0MS 반환    -> nMSTableSize 만큼 Valid
            public UInt32 nDensityTableSize;//갯수                      -> Default(0)     Real Data 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public float[] arrDenTable;     //단위 - Density            Real Data                 -30 ~ +99 데이터    -> nDensityTableSize 만큼 Valid

            /// <summary>
            /// A parameterless new VGI_NOTIFY_DOSE_TABLE() or default value leaves the four arrays
            /// null. This overload allocates them at 32, 64, 64 and 32 elements, which must stay
            /// equal to the SizeConst values above, and zeroes every count.
            /// </summary>
            public VGI_NOTIFY_DOSE_TABLE(bool binit)
            {
                this.nKvMin = 0;
                this.nKvMax = 0;
                this.nMATableSize = 0;
                this.nmAsTableSize = 0;
                this.nmsTableSize = 0;
                this.nDensityTableSize = 0;

                arrMATable = new float[32];
                arrmAsTable = new float[64];
                arrMSTable = new float[64];
                arrDenTable = new float[32];
            }

        }

        /************************************************
        * 인버터의 동작을 위한 정보 입니다.
        * NOTIFY에서 Setting 되거나, Command에서 Setting된 이후 Notify에서 Setting되는 정보의 집합
        * 단, mAs, BodySize는 필요에 의해서 Setting
        ************************************************/
        public struct VGI_DATA_INFO
        {

            /// <summary>
            /// This is a value type, so assigning or passing it copies every field; a method that
            /// takes it by value and sets fields changes only its own copy.
            /// </summary>
            public byte nFOCUS;             //inverter    Focus Large / Small
            public int nHU;                //inverter
            /// <summary>
            /// The nIndex* fields are stored apart from dMA, dMS, dMAS and dDensity, and setting
            /// one does not update the other.
            /// </summary>
            public int nIndexMS;
            public int nIndexMA;
            public int nIndexMAS;
            public int nIndexDensity;         
            public byte nKV;                //Dosemode 0        inverter
            public Double dMA;                //Dosemode 0,1,2    inverter
            public Double dMS;                //Dosemode 0,1      inverter
            public Double dMAS;               //Dosemode 0,1,2        inverter
            public Double dDensity;           //                      4.0 : -30 ~ +99
            public byte nLKV;

            public Double dLMA;               //limit mA
            public Double dLMS;               //Limit mS
            public Double dLMAS;              //Limit mAs
            public byte nDefaultKV;           //아래 4개에 대한 기본정보
            public Double dDefaultMS;
            public Double dDefaultMA;
            public Double dDefaultMAS;
            public Double dDefaultDensity;    //4.0 : -30 ~ +99 default는 -5.0
            public Double dDefaultBackupAEC;

            public Double dFBKV;
            public Double dFBMA;
            public Double dFBMS;
            public Double dFBMAS;
           
            public int nCMSize;             //단위 - cm
            public byte nBODYSize;

            public byte nReceptor;            //int Receptor( 디폴트 0번 )

            public string szReceptor;         //string Receptor
            public string szRECEPTORList;
         
            public byte nAECFilm;

            public byte nAECBackupMode;       //AECbackupMode( 0, 1, 2,3)

            /// <summary>
            /// A bool despite the n prefix used for numeric fields.
            /// </summary>
            public bool nAECOn;             //inverter
            public byte nAECType;             //inverter
            public UInt32 nAECValue;            //inverter

            public byte nDAPStatus;           //DAP_STATUS
            public byte nEXPOSUREStatus;      //EXPOSURE_STATUS ( NORMAL, EXPOSURE, READY) - (READY로 바뀌면 kV +, mA -로 무조건 바뀜)
            public byte nGENERATORStatus;     //GENERATOR_STATUS current something is wrong, current status is good
            public byte nErrorType;           //오류상태 ( Unrecoverable, Recoverable - 0, 1)
            public string szERRORCode;        //오류상태 - Code
            public string szERRORMsg;         //오류상태 - Msg
            public byte nWARNINGType;         //전압, USB등 에러 2 가지 경우
            public string szWARNINGCode;      //경고상태 - Code
            public string szWARNINGMsg;       //경고상태 - Msg
            public string szINTERLOCKCode;
            public string szINTERLOCKMsg;
            public byte nPOPUPType;           //팝업창 메세지 타입(OK, CANCEL - 1, 2)
            public string szPOPUPTitle;       //팝업창 Title 
            public string szPOPUPMsg;         //팝업창 bodymessage
            public int nExpCount;
            public double dFocusSmallMax;
            public byte nGUIType;     
            public ushort nGS_TXPort;
            public ushort nGS_RXPort;
            public bool bFocusCheck;
            /// <summary>
            /// Unsigned 32-bit, while VGI_NOTIFY_FUNCTION.nFunction is a signed int, so copying
            /// between them needs an explicit cast.
            /// </summary>
            public UInt32 nFunction;
            public byte nInterLock;
            public byte nLockSoftWare;
            public byte nShutdownTime;
            public byte nDOSEMode;

        }

        /// <summary>
        /// Each one-field notify struct wraps a single payload value; its field type (byte, sbyte,
        /// int or double) sets the range it can hold.
        /// </summary>
        public struct VGI_NOTIFY_AEC_BACKUP_MODE { public byte nAecBackupMode; }
        public struct VGI_NOTIFY_AEC_FIELD { public byte nType; public Int32 nAEC; }
        public struct VGI_NOTIFY_AEC_FILM { public byte nAecFilm; }
        public struct VGI_NOTIFY_AEC_FILM_LIST { public byte nAecFilmList; }
        public struct VGI_NOTIFY_BODY_SIZE { public byte nBody; }
        public struct VGI_NOTIFY_CM_SIZE { public int nCM; }
        public struct VGI_NOTIFY_DAP_STATUS { public byte nStatus; }
        public struct VGI_NOTIFY_DAP_VALUE { public double dDAP; }
        public struct VGI_NOTIFY_DEFAULT_DOSE_VALUE
        {
            /// <summary>
            /// An int here, while VGI_DATA_INFO.nDefaultKV is a byte. Storing it there needs an
            /// explicit cast, which keeps only the low 8 bits in an unchecked context, so 300
            /// becomes 44.
            /// </summary>
            public int nKV;
            public double dMA;
            public double dMAS;
            public double dMS;
            public double dDensity;
            public double dBackupAEC;
            public int nDefaultAECValue;
        }
        /// <summary>
        /// sbyte holds -128 to 127, which covers the -30 to +99 density range noted in
        /// VGI_DATA_INFO.
        /// </summary>
        public struct VGI_NOTIFY_DENSITY { public sbyte nDensity; }
        public struct VGI_NOTIFY_DOSEMODE { public byte nMode; }
        /// <summary>
        /// The one-byte nValidate can hold all five DOSE_*_VALID bits at once (0x1F).
        /// </summary>
        public struct VGI_NOTIFY_DOSE_VALUE { public byte nValidate; public int nKV; public double dMA; public double dMAS; public double dMS; }
        public struct VGI_NOTIFY_ERROR
        {
            public byte nType;
            /// <summary>
            /// The size fields are stored apart from the strings; nothing in the struct keeps
            /// nCodeSize equal to szCode.Length or nMsgSize equal to szMessage.Length.
            /// </summary>
            public int nCodeSize;
            public int nMsgSize;
            public string szCode;
            public string szMessage;
        }

        //EXPOSURED_DOSE_VALUE ( kV, mA, mS, mAs )
        public struct VGI_NOTIFY_EXPOSURED_DOSE_VALUE
        {
            /// <summary>
            /// Same kV, mA, mAs and ms fields as VGI_NOTIFY_DOSE_VALUE, but with no validity byte.
            /// </summary>
            public int nKV;
            public double dMA;
            public double dMAS;
            public double dMS;
        }

        //EXPOSURE STATUS => Ready가 되면 Exposure는 Zero가 되어버림
        public struct VGI_NOTIFY_EXPOSURE_STATUS { public byte nStatus; }

        //FOCUS
        public struct VGI_NOTIFY_FOCUS { public byte nFocus; }

        //FUNCTION
        public struct VGI_NOTIFY_FUNCTION { public int nFunction; }

        //GENERATOR STATUS
        public struct VGI_NOTIFY_GENERATOR_STATUS { public byte nStatus; }

        //GUI OPTION
        public struct VGI_NOTIFY_GUI_OPTION
        {
            public byte nType;
            public int nTop;
            public int nLeft;
            public int nWidth;
            public int nHeight;
        }

        //HU
        public struct VGI_NOTIFY_HU_VALUE { public byte nHU; }

        //INTERLOCK
        public struct VGI_NOTIFY_INTERLOCK
        {
            /// <summary>
            /// Unlike VGI_NOTIFY_ERROR, this struct has no type byte, only sizes and strings.
            /// </summary>
            public int nCodeSize;
            public int nMsgSize;
            public string szCode;
            public string szMessage;
        }

        //KV
        public struct VGI_NOTIFY_KV { public byte nKV; }

        //LOCK_SOFTWARE
        public struct VGI_NOTIFY_LOCK_SOFTWARE { public byte nLOCK; }

        //MA
        public struct VGI_NOTIFY_MA { public double dMA; }
        //MAS
        public struct VGI_NOTIFY_MAS { public double dMAS; }
        //MS
        public struct VGI_NOTIFY_MS { public double dMS; }

        //RECEPTOR
        public struct VGI_NOTIFY_RECEPTOR { public string szReceptor; }
        /// <summary>
        /// Same layout as VGI_NOTIFY_RECEPTOR; the two are distinct types with one string field
        /// each.
        /// </summary>
        public struct VGI_NOTIFY_RECEPTOR_LIST { public string szReceptor; }

        //POPUP REQUIRE
        public struct VGI_NOTIFY_REQUIRE_POPUP_MESSAGE
        {
            /// <summary>
            /// nType is a byte of the same width as the POPUP_MB_* values; the title size sits
            /// beside szCode and szMessage.
            /// </summary>
            public byte nType;
            public int nTitleSize;
            public int nMsgSize;
            public string szCode;
            public string szMessage;
        }

        //SHUTDOWN_PC
        public struct VGI_NOTIFY_REQUIRE_SHUTDOWN_PC { public byte nTime; }

        //WARNING
        public struct VGI_NOTIFY_WARNING
        {
            /// <summary>
            /// Same layout as VGI_NOTIFY_INTERLOCK: two sizes and two strings, with no type byte.
            /// </summary>
            public int nCodeSize;
            public int nMsgSize;
            public string szCode;
            public string szMessage;
        }
    }
}
