/*
 * Runs a binary message protocol over a named pipe. Every outgoing message is a
 * Protocol_VGI.VGI_HEADER, whose nIDOM names the message and whose nSize counts the payload bytes,
 * followed by the payload; both are packed into a MemoryStream and sent with PipeAsyncWrite.
 * Callers must run InitializeVxComm first: it creates the pipe server, registers OnReceiveData as
 * its receive callback, waits for the pipe to report ready, calls the subclass's OnConnect and
 * then announces good or error status. Incoming bytes reach OnReceiveData, which reads the header,
 * dispatches on nIDOM and, for commands with a payload, uses a set* parser that checks the length
 * with hasPayload before reading fields at fixed offsets past the header. Parsed values go to
 * virtual On* handlers; most only log and return true, while a few answer straight from the shared
 * VxGenerator through the Notify* senders. Every sender writes through the namedPipe field, so
 * calling one before initialization dereferences a null pipe.
 */
using System;
using System.Collections.Generic;
using GS;

namespace Jalvatec.GS
{
    /// <summary>
    /// Interprocess communication for GIF GS-Manager Interface.
    /// Interface into gs-manager.
    /// </summary>
    internal abstract class VxComm : IVxComm
    {
        #region Definition

        /// <summary>
        /// Tracing
        /// </summary>
        private const string className = "VxComm";
        /// <summary>
        /// Named pipe name
        /// </summary>
        const string GS_PIPE_NAME = "Jalvatec_Generator_GS";
        /// <summary>
        /// Interprocess communication class
        /// </summary>
        protected CNamedPipeServer namedPipe;
        /// <summary>
        /// Source of the current and default dose settings that the query handlers below report
        /// back. It may be null: each handler that reads it checks for that first, except
        /// InitReceptorList, which relies on the check made by its caller.
        /// </summary>
        VxGenerator VxGenerator;
        /// <summary>
        /// Set only after initVxComm reports success and cleared again by StopVxComm. A failed
        /// initialization leaves it false, so a later InitializeVxComm call tries the whole setup
        /// again with a new pipe server.
        /// </summary>
        private bool isInit = false;

        #endregion Definition

        /// <summary>
        /// Has the same parameter list as OnReceiveData, the method handed to StartNamedPipeServer
        /// as the receive callback: a notify type, a text message and the raw bytes of the message.
        /// </summary>
        public delegate void MethodInvokerReceiveCallback(TYPE_PIPE_NOTIFY enType, string strMessage, byte[] pData);

        /// <summary>
        /// initialized Mode
        /// </summary>
        /// <returns></returns>
        public abstract bool OnConnect();

        /// <summary>
        /// Stops the communication.
        /// </summary>
        /// <returns></returns>
        public abstract bool OnStop();

        /// <summary>
        /// Only stores the generator. No pipe exists until InitializeVxComm runs, which is why
        /// StopVxComm and the finalizer use a null-conditional call on namedPipe.
        /// </summary>
        public VxComm(VxGenerator vxGen)
        {
            VxGenerator = vxGen;
        }

        /// <summary>
        /// Initializes the Vx communication.
        /// </summary>
        public void InitializeVxComm()
        {
            // Makes repeated calls harmless once setup has succeeded: they log and return without
            // creating a second pipe server or sending a second status message.
            if(isInit)
            {
                Logger.Log.d(className, "VxComm was already initialized.");
                return;
            }

            // On failure isInit stays false and nothing is thrown. The caller only learns of the
            // failure through the log and through the error status already sent by initVxComm.
            if (this.initVxComm() == false)
            {
                Logger.Log.d(className, "Initialization of VxComm is failed.");
                return;
            }

            // Reached only when the pipe became ready, OnConnect succeeded and the good-status
            // message was written.
            isInit = true;

            Logger.Log.d(className, "Initialized VxComm");
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~VxComm()
        {
            // A finalizer runs on the garbage collector's finalizer thread at an unpredictable
            // time, so the pipe is stopped here only if nothing called StopVxComm earlier.
            Logger.Log.d(className, "~VxComm()");
            // Safe to reach even when initialization never ran, because StopVxComm skips the stop
            // call while namedPipe is still null.
            StopVxComm();
        }

        /// <summary>
        /// Initializes the VX communication.
        /// </summary>
        /// <returns>true : success / false : failed</returns>
        private bool initVxComm()
        {
            // Returns true only if three steps all succeed in order: the pipe reports ready within
            // the polling window, OnConnect returns true, and the good-status notification is
            // written.
            Logger.Log.d(className, "initVxComm");

            // Sets the polling budget: 5 checks, with a 200 ms sleep after each failed one, so the
            // calling thread waits at most about one second before treating the pipe as not ready.
            int nWaitLoop = 5;
            bool bInitStatus = false;

            Logger.Log.d(className, "CNamedPipeServer");
            // Each attempt builds a new server on the fixed pipe name and replaces any earlier
            // instance held in namedPipe.
            namedPipe = new CNamedPipeServer(GS_PIPE_NAME);
            Logger.Log.d(className, "CNamedPipeServer");
            // define a delegate
            namedPipe.StartNamedPipeServer(OnReceiveData);

            // Stops at the first poll where getStatus reports true; if all five polls fail,
            // bInitStatus stays false and the loop ends with nWaitLoop at 0.
            while (nWaitLoop > 0)
            {
                if (namedPipe.getStatus())
                {
                    bInitStatus = true;
                    break;
                }
                // Blocks the calling thread between polls; there is no sleep before the first
                // check, so a pipe that is ready at once costs no delay.
                System.Threading.Thread.Sleep(200);
                nWaitLoop--;
            }

            // OnConnect is called even when the pipe never became ready. A false result from it
            // overrides a successful poll, so both conditions must hold.
            if (OnConnect() == false) bInitStatus = false;

            // On success the overall result becomes the result of the status write itself, so a
            // pipe that is ready but whose write fails still makes initialization report failure.
            if (bInitStatus)
                bInitStatus = this.NotifyGeneratorStatus(Protocol_VGI.GENERATOR_GOOD);
            else
            {
                // The error status is sent on a best-effort basis and its result is ignored. The
                // method then forces false and calls the subclass's OnStop so that it can undo
                // whatever OnConnect set up.
                this.NotifyGeneratorStatus(Protocol_VGI.GENERATOR_ERROR);
                bInitStatus = false;
                this.OnStop();
            }
            return bInitStatus;
        }

        #region Control functions


        /// <summary>
        /// Stops the Vx communication.
        /// </summary>
        public void StopVxComm()
        {
            // Clearing isInit after stopping lets InitializeVxComm build a new pipe server later;
            // calling this method twice is harmless apart from the second stop call on the same
            // server.
            namedPipe?.StopNamedPipeServer();
            isInit = false;
        }


        #endregion Control functions

        #region SEND

        /// <summary>
        /// Notifies the focus.
        /// </summary>
        /// <param name="nFocus">The n focus.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyFocus(byte nFocus)
        {
            Logger.Log.d(className, "NotifyFocus nFocus : {0}", nFocus);
            // Every fixed-size sender below follows the same steps. It starts from
            // VGI_HEADER_INIT, sets nIDOM and nSize, writes the header bytes and then the payload
            // into a MemoryStream, and passes the stream's buffer together with the header length
            // plus nSize.
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            // 20 is only the starting capacity; MemoryStream grows when more is written, so the
            // capacity never limits the size of a message.
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_FOCUS;
            // nSize must equal the payload bytes written below, because it is both sent to the
            // receiver and used to work out how many buffer bytes go out.
            vgiHeader.nSize = sizeof(byte);
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.WriteByte(nFocus);

            // For example, with an H-byte header this sends H + 1 bytes. GetBuffer returns the
            // whole underlying array, which can be longer than the data written, so this length is
            // what trims the send.
            int length = headerByte.Length + (int)vgiHeader.nSize;

            // Returns whatever PipeAsyncWrite reports. The stream is not reused after this call
            // and goes out of scope when the method returns.
            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the kV.
        /// </summary>
        /// <param name="nVKV">The nk V.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyKV(int nVKV)
        {
            Logger.Log.d(className, "NotifyKV nVKV : {0}", nVKV);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_KV;
            // Four bytes for an int. BitConverter uses the machine's byte order, which on usual
            // x86/x64 hosts is little-endian.
            vgiHeader.nSize = 4;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            // Writes exactly the 4 bytes declared in nSize; a different count here would make the
            // header disagree with the payload.
            stream.Write(BitConverter.GetBytes(nVKV), 0, 4);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the m a.
        /// </summary>
        /// <param name="dMA">The d MA.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyMA(double dMA)
        {
            Logger.Log.d(className, "NotifyMA dMA : {0}", dMA);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_MA;
            // 8 bytes, the size of a double, because the mA value is sent as a full IEEE 754
            // double, not as a float.
            vgiHeader.nSize = 8;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            // The raw 8-byte double follows the header directly, with no type or length byte in
            // between.
            stream.Write(BitConverter.GetBytes(dMA), 0, 8);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the M s.
        /// </summary>
        /// <param name="fMS">The f MS.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyMS(double fMS)
        {
            Logger.Log.d(className, "NotifyMS fMS :{0}", fMS);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            // Same layout as NotifyMA: a header whose nSize is 8, then one double; only the
            // message id differs.
            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_MS;
            vgiHeader.nSize = 8;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.Write(BitConverter.GetBytes(fMS), 0, 8);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the m as.
        /// </summary>
        /// <param name="dMAS">The d mas.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyMAS(double dMAS)
        {
            Logger.Log.d(className, "NotifyMAS dMAS :{0}", dMAS);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            // Same 8-byte double payload as NotifyMA and NotifyMS, under the NOTIFY_MAS id.
            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_MAS;
            vgiHeader.nSize = 8;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.Write(BitConverter.GetBytes(dMAS), 0, 8);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the receptor.
        /// </summary>
        /// <param name="sReceptor">The s receptor.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyReceptor(string sReceptor)
        {
            Logger.Log.d(className, "NotifyReceptor sReceptor : {0}", sReceptor);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(100);
            string sReceptorTemp;

            // Limits the text to 254 characters before encoding. A null sReceptor throws at the
            // Length read, before anything is logged past the first line or sent.
            if (sReceptor.Length > 254)
                sReceptorTemp = sReceptor.Substring(0, 254);
            else
                sReceptorTemp = sReceptor.Substring(0, sReceptor.Length);

            // The payload is whatever Utils.StringToNullByte returns for the truncated text; nSize
            // below is taken from that array, not from the character count.
            byte[] ReceptorByte = Utils.StringToNullByte(sReceptorTemp);
            
            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_RECEPTOR;
            // Because nSize is the encoded byte count, a text whose encoding is longer than its
            // character count still gets a header that matches the bytes written.
            vgiHeader.nSize = (uint)ReceptorByte.Length;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.Write(ReceptorByte, 0, ReceptorByte.Length);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the AEC speed field for DL 2.0.
        /// </summary>
        /// <param name="nType">The n type.</param>
        /// <param name="nValue">The n value.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyAECField(byte nType, int nValue)
        {
            Logger.Log.d(className, "NotifyAECField nType :{0} nValue : {1}", nType, nValue);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_AEC_FIELD;
            // 1 + 4 = 5 payload bytes: a type byte followed by a 4-byte int.
            vgiHeader.nSize = sizeof(byte) + sizeof(int);
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            // The order matters to the receiver: the type byte comes first, at payload offset 0,
            // and the value follows at offset 1.
            stream.WriteByte(nType);
            stream.Write(BitConverter.GetBytes(nValue), 0, 4);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the AEC film list for DL 2.0.
        /// </summary>
        /// <param name="szFilmList">The sz film list.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyAECFilmList(string szFilmList)
        {
            Logger.Log.d(className, "NotifyAECFilmList :{0}", szFilmList);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(260);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_AEC_FILM_LIST;
            // Temporary zero: the real payload size is only known after the loop, and the header
            // is rewritten once it is summed.
            vgiHeader.nSize = 0;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);

            // Entries are separated by backslashes. String.Split returns one empty element for an
            // empty string, so even an empty list produces one entry; for "A\BC", the entries are
            // "A" and "BC".
            foreach (String film in szFilmList.Split('\\'))
            {
                byte[] FilmByte = Utils.StringToNullByte(film);

                // Each entry is prefixed with one byte holding its encoded length. The byte cast
                // keeps only the low 8 bits, so an encoding longer than 255 bytes yields a prefix
                // that does not match its data.
                stream.WriteByte((byte)FilmByte.Length);
                stream.Write(FilmByte, 0, FilmByte.Length);
                // Adds the entry plus its prefix byte. For example, if "A" encodes to 2 bytes and
                // "BC" to 3, nSize ends up as 3 + 4 = 7.
                vgiHeader.nSize += (uint)(FilmByte.Length + 1);
            }

            // The header is serialized again with the final nSize.
            headerByte = Utils.StructToByte(vgiHeader);
            // Seeking back to offset 0 and writing over the first header length bytes replaces the
            // placeholder header without moving the payload that follows it.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            stream.Write(headerByte, 0, headerByte.Length);

            // The stream's length was already past the payload end before the seek, so the buffer
            // still holds all header plus nSize bytes counted here.
            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the AEC film for DL 2.0.
        /// </summary>
        /// <param name="nFilm">The n film.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyAECFILM(byte nFilm)
        {
            Logger.Log.d(className, "NotifyAECFILM nFilm :{0}", nFilm);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);
            
            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_AEC_FILM;
            // A single-byte payload carrying the film selection as given, with no range check in
            // this method.
            vgiHeader.nSize = 1;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.WriteByte(nFilm);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the density.
        /// </summary>
        /// <param name="dDensity">The d density.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyDensity(double dDensity)
        {
            Logger.Log.d(className, "NotifyDensity dDensity :{0}", dDensity);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_DENSITY;
            // Uses sizeof(double), which is 8, the same as the literal 8 in the write below.
            vgiHeader.nSize = sizeof(double);
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.Write(BitConverter.GetBytes(dDensity), 0, 8);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);

        }

        
        //6.10. Notify DOSE Mode N -> Auto
        /// <summary>
        /// Notifies the DOSE mode.
        /// </summary>
        /// <param name="nDOSEMode">The n DOSE mode.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyDOSEMode(byte nDOSEMode)
        {
            Logger.Log.d(className, "NotifyDOSEMode nDOSEMode : {0}", nDOSEMode);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_DOSEMODE;
            // One byte: the dose mode value is passed through as given by the caller.
            vgiHeader.nSize = 1;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.WriteByte(nDOSEMode);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        ///  6.33. Notify DOSE Valve (Manual, Auto, APR mode)
        /// </summary>
        /// <param name="nKV">The nk V.</param>
        /// <param name="dMA">The d MA.</param>
        /// <param name="dMAS">The d mas.</param>
        /// <param name="dMS">The d MS.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyDOSEValue(int nKV, double dMA, double dMAS, double dMS)
        {
            Logger.Log.d(className, "NotifyDOSEValue nKV :{0}, dMA:{1}, dMAS :{2}, dMS:{3}", nKV, dMA, dMAS, dMS);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(40);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_DOSE_VALUE;
            // 1 + 4 + 3 × 8 = 29 payload bytes: a leading parameter byte, kV as an int, then mA,
            // mAs and ms as doubles.
            vgiHeader.nSize = sizeof(byte) + sizeof(int) + (sizeof(double) * 3);
            // The first payload byte is always 0x01 for this message; callers cannot set it.
            byte byteParam = 0x01;
            byte[] bytesHeader = Utils.StructToByte(vgiHeader);
            stream.Write(bytesHeader, 0, bytesHeader.Length);

            stream.WriteByte(byteParam);
            stream.Write(BitConverter.GetBytes(nKV), 0, 4);
            stream.Write(BitConverter.GetBytes(dMA), 0, 8);
            stream.Write(BitConverter.GetBytes(dMAS), 0, 8);
            stream.Write(BitConverter.GetBytes(dMS), 0, 8);
            // For example, with an H-byte header this sends H + 29 bytes; the 40-byte initial
            // capacity simply grows if H + 29 exceeds it.
            int length = bytesHeader.Length + (int)vgiHeader.nSize; 

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the value of the hu.
        /// </summary>
        /// <param name="nVHU">The value of the n v hu.</param>
        /// <returns></returns>
        public bool NotifyHUValue(int nVHU)
        {
            Logger.Log.d(className, "NotifyHUValue nVHU :{0}", nVHU);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM =   Protocol_VGI.NOTIFY_HU_VALUE;
            // Declares a single byte even though the parameter is an int, so only values that fit
            // in a byte can be sent.
            vgiHeader.nSize =   sizeof(byte);

            // Convert.ToByte throws OverflowException for values outside 0 to 255, so for example
            // 300 raises an exception here and nothing is sent.
            byte byteParam = Convert.ToByte(nVHU);

            byte[] bytesHeader = Utils.StructToByte(vgiHeader);
            stream.Write(bytesHeader, 0, bytesHeader.Length);

            stream.WriteByte(byteParam);
            int length = bytesHeader.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// 6.19. Notify Backup or Normal AEC se
        /// </summary>
        /// <param name="bMode">0:backup , 1:normal</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyAECBackupMode(byte bMode)
        {
            Logger.Log.d(className, "NotifyAECBackupMode bMode:{0}", bMode);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_AEC_BACKUP_MODE;
            // One byte carrying the mode exactly as the caller passes it; by the parameter
            // comment, 0 means backup and 1 normal.
            vgiHeader.nSize = 1;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.WriteByte(bMode);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);

        }

        /// <summary>
        /// 6.22. Notify exposure status
        /// </summary>
        /// <param name="bStatus">The b status.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyExposureStatus(byte bStatus)
        {
            Logger.Log.d(className, "NotifyExposureStatus bStatus:{0}", bStatus);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);
            
            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_RAD_EXPOSURE_STATUS;
            // One status byte, passed through as given.
            vgiHeader.nSize = sizeof(byte);
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.WriteByte(bStatus);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }
        /// <summary>
        /// Notifies the exposured DOSE value.
        /// </summary>
        /// <param name="nKV">The n kv.</param>
        /// <param name="dMA">The d ma.</param>
        /// <param name="dMAS">The d mas.</param>
        /// <param name="dMS">The d ms.</param>
        /// <returns></returns>
        public bool NotifyExposuredDOSEValue(int nKV, double dMA, double dMAS, double dMS)
        {
            Logger.Log.d(className, "NotifyExposuredDOSEValue nKV:{0}, nMA:{1}, dMAS:{2}, dMS:{3}", nKV, dMA, dMAS, dMS);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(40);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_EXPOSURED_DOSE_VALUE;
            // 4 + 3 × 8 = 28 bytes. Unlike NotifyDOSEValue there is no leading parameter byte, so
            // kV sits at payload offset 0.
            vgiHeader.nSize = sizeof(int) + (sizeof(double) * 3);

            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);

            stream.Write(BitConverter.GetBytes(nKV), 0, 4);
            stream.Write(BitConverter.GetBytes(dMA), 0, 8);
            stream.Write(BitConverter.GetBytes(dMAS), 0, 8);
            stream.Write(BitConverter.GetBytes(dMS), 0, 8);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }
        /// <summary>
        /// Notifies the size of the body.
        /// </summary>
        /// <param name="nBody">body size</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyBodySize(byte nBody)
        {
            Logger.Log.d(className, "NotifyBodySize nBody: {0}", nBody);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_BODY_SIZE;
            // One byte: the body size value as given.
            vgiHeader.nSize = sizeof(byte);
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.WriteByte(nBody);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the dose table.
        /// </summary>
        /// <param name="nMinofkV">The minimum of k v.</param>
        /// <param name="nMaxofkV">The maximum of k v.</param>
        /// <param name="ldmA">The ld m a.</param>
        /// <param name="ldmAs">The DMA.</param>
        /// <param name="ldms">The DMS.</param>
        /// <param name="liDen">The li den.</param>
        /// <returns></returns>
        public bool NotifyDoseTable(uint nMinofkV, uint nMaxofkV, List<double> ldmA, List<double> ldmAs, List<double> ldms, List<double> liDen)
        {
            Logger.Log.d(className, "NotifyDoseTable");
            // The struct is built with its true-argument constructor; the loops below rely on its
            // four table arrays being allocated, since they read arrMATable.Length and the others.
            Protocol_VGI.VGI_NOTIFY_DOSE_TABLE vgiDoseTable = new Protocol_VGI.VGI_NOTIFY_DOSE_TABLE(true);

            vgiDoseTable.nKvMin = nMinofkV;
            vgiDoseTable.nKvMax = nMaxofkV;

            // The size field records the list's full count, while the copy below stops at the
            // array length, so a list longer than the array keeps only its first entries in the
            // array. A null list throws here.
            vgiDoseTable.nMATableSize = (uint)ldmA.Count;
            // Pads unused slots with 0, so a list of 3 values in an array of N slots gives three
            // values followed by N - 3 zeros; values are narrowed from double to float.
            for (int i = 0; i < vgiDoseTable.arrMATable.Length; i++)
            {
                if (i < ldmA.Count)
                    vgiDoseTable.arrMATable[i] = (float)ldmA[i];
                else
                    vgiDoseTable.arrMATable[i] = 0;
            }

            vgiDoseTable.nmAsTableSize = (uint)ldmAs.Count;
            for (int i = 0; i < vgiDoseTable.arrmAsTable.Length; i++)
            {
                if (i < ldmAs.Count)
                    vgiDoseTable.arrmAsTable[i] = (float)ldmAs[i];
                else
                    vgiDoseTable.arrmAsTable[i] = 0;
            }

            // The ms table gets the same count and padding rules as the mA table above.
            vgiDoseTable.nmsTableSize = (uint)ldms.Count;
            for (int i = 0; i < vgiDoseTable.arrMSTable.Length; i++)
            {
                // Each ms entry is multiplied by 1000 as it is copied, so 0.1 becomes 100 and
                // 0.025 becomes 25; the other three tables are copied unscaled.
                if (i < ldms.Count)
                    vgiDoseTable.arrMSTable[i] = (float)ldms[i] * 1000;
                else
                    vgiDoseTable.arrMSTable[i] = 0;
            }

            vgiDoseTable.nDensityTableSize = (uint)liDen.Count;
            for (int i = 0; i < vgiDoseTable.arrDenTable.Length; i++)
            {
                if (i < liDen.Count)
                    vgiDoseTable.arrDenTable[i] = (float)liDen[i];
                else
                    vgiDoseTable.arrDenTable[i] = 0;
            }

            // The whole struct, including padding slots, becomes the payload, so its size does not
            // depend on how many values the lists held.
            byte[] BuffDoseTable = Utils.StructToByte(vgiDoseTable);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_DOSE_TABLE;
            // nSize is the serialized struct length, so it stays right even if the struct layout
            // changes.
            vgiHeader.nSize = (uint)BuffDoseTable.Length;
            byte[] headerByte = Utils.StructToByte(vgiHeader);

            // Capacity is set to exactly header plus table, so the buffer needs no growth while
            // these two writes run.
            System.IO.MemoryStream memStream = new System.IO.MemoryStream(BuffDoseTable.Length + headerByte.Length);

            memStream.Write(headerByte, 0, headerByte.Length);
            memStream.Write(BuffDoseTable, 0, BuffDoseTable.Length);

            // Header length plus the table length computed above; memStream.GetBuffer has exactly
            // that capacity here.
            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(memStream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the dap value.
        /// </summary>
        /// <param name="dDAPValue">The dDAP value.</param>
        /// <returns></returns>
        public bool NotifyDAPValue(double dDAPValue)
        {
            Logger.Log.d(className, "NotifyDAPValue dDAPValue :{0}", dDAPValue);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_DAP_VALUE;
            // 8 bytes for the DAP value as a double.
            vgiHeader.nSize = sizeof(double);
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.Write(BitConverter.GetBytes(dDAPValue), 0, 8);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the dap status.
        /// </summary>
        /// <param name="bStatus">The status.</param>
        /// <returns></returns>
        public bool NotifyDapStatus(byte bStatus)
        {
            Logger.Log.d(className, "NotifyDapStatus bStatus: {0}", bStatus);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_DAP_STATUS;
            // One byte with the DAP status as given.
            vgiHeader.nSize = 1;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.WriteByte(bStatus);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the generator status.
        /// </summary>
        /// <param name="nGeneratorStatus">The generator status.</param>
        /// <returns></returns>
        public bool NotifyGeneratorStatus(byte nGeneratorStatus)
        {
            Logger.Log.d(className, "NotifyGeneratorStatus nGeneratorStatus: {0}", nGeneratorStatus);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_GENERATOR_STATUS;
            // One status byte. initVxComm uses this sender to announce GENERATOR_GOOD or
            // GENERATOR_ERROR when setup ends.
            vgiHeader.nSize = 1;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.WriteByte(nGeneratorStatus);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the CM size.
        /// </summary>
        /// <param name="nCM">The n cm.</param>
        /// <returns></returns>
        public bool NotifyCMSize(int nCM)
        {
            Logger.Log.d(className, "NotifyBodySize nCM:" + nCM.ToString());
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_CM_SIZE;
            // A 4-byte int payload, written with BitConverter in machine byte order.
            vgiHeader.nSize = sizeof(int);
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.Write(BitConverter.GetBytes(nCM), 0, 4);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the exposure enable  0x0101
        /// </summary>
        /// <param name="bEnable">The b enable.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyExposureEnable(int bEnable)
        {
            Logger.Log.d(className, "NotifyExposureEnable bEnable:{0}", bEnable);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_EXPOSURE_ENABLE;
            // The enable flag travels as a full 4-byte int, not as a single byte, despite the b
            // prefix on its name.
            vgiHeader.nSize = sizeof(int);
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.Write(BitConverter.GetBytes(bEnable), 0, 4);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the default DOSE value.
        /// </summary>
        /// <param name="nKV">The n kV.</param>
        /// <param name="dMA">The d ma.</param>
        /// <param name="dMAS">The d mas.</param>
        /// <param name="dMS">The d ms.</param>
        /// <param name="dDensity">The d density.</param>
        /// <param name="dBackupAEC">The d backup AEC.</param>
        /// <param name="nDefaultAECValue">Default value of the n AEC.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyDefaultDOSEValue(int nKV, double dMA, double dMAS, double dMS, double dDensity, double dBackupAEC, int nDefaultAECValue)
        {
            Logger.Log.d(className, "NotifyDefaultDOSEValue : Kv :{0}, Ma:{1}, mAs:{2}, ms:{3}, density:{4}, backup AEC:{5}", nKV, dMA, dMAS, dMS, dDensity, dBackupAEC);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(50);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_DEFAULT_DOSE_VALUE;
            // 4 + 5 × 8 + 4 = 48 payload bytes: kV, five doubles, then the default AEC value as an
            // int.
            vgiHeader.nSize = sizeof(int) + (sizeof(double) * 5) + sizeof(int);

            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);

            stream.Write(BitConverter.GetBytes(nKV), 0, 4);
            stream.Write(BitConverter.GetBytes(dMA), 0, 8);
            stream.Write(BitConverter.GetBytes(dMAS), 0, 8);
            stream.Write(BitConverter.GetBytes(dMS), 0, 8);
            stream.Write(BitConverter.GetBytes(dDensity), 0, 8);
            stream.Write(BitConverter.GetBytes(dBackupAEC), 0, 8);
            // The final int goes last, after the backup AEC double; the 50-byte initial capacity
            // grows to hold the header plus 48.
            stream.Write(BitConverter.GetBytes(nDefaultAECValue), 0, 4);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the lock software.
        /// </summary>
        /// <param name="bSW">The b sw.</param>
        /// <returns></returns>
        public bool NotifyLockSoftware(byte bSW)
        {
            return true;
        }

        //--------------------Error Value-------------------------------------
        /// <summary>
        /// Notifies the error.
        /// </summary>
        /// <param name="bRecoverable">The b recoverable.</param>
        /// <param name="sCode">The s code.</param>
        /// <param name="sMsg">The s MSG.</param>
        /// <returns></returns>
        public bool NotifyError(byte bRecoverable, string sCode, string sMsg)
        {
            Logger.Log.d(className, "NotifyError bRecoverable : {0}, sCode: {1}, sMsg: {2}", bRecoverable, sCode, sMsg);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            string sCodeTemp;
            string sMessageTemp;
            byte bCodeLength;
            byte bMsgLength;

            // Starting capacity only; the stream grows past 562 if the header and both strings
            // need more room.
            System.IO.MemoryStream stream = new System.IO.MemoryStream(562);

            // Code and message are each limited to 254 characters, which keeps the length bytes
            // computed below at 255 or less.
            if (sCode.Length > 254)
                sCodeTemp = sCode.Substring(0, 254);
            else
                sCodeTemp = sCode.Substring(0, sCode.Length);

            if (sMsg.Length > 254)
                sMessageTemp = sMsg.Substring(0, 254);
            else
                sMessageTemp = sMsg.Substring(0, sMsg.Length);

            byte[] codeByte = Utils.StringToNullByte(sCodeTemp);
            byte[] msgByte = Utils.StringToNullByte(sMessageTemp);

            // The length byte is the character count plus one: a 254-character code gives 255, the
            // largest value a byte holds. It counts characters, not encoded bytes.
            bCodeLength = (byte)(sCodeTemp.Length + 1);
            bMsgLength = (byte)(sMessageTemp.Length + 1);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_ERROR;
            // Payload = code bytes + message bytes + 3, the 3 being the recoverable flag and the
            // two length bytes.
            vgiHeader.nSize = (uint)(codeByte.Length + msgByte.Length + 3);
            byte[] headerByte = Utils.StructToByte(vgiHeader);

            stream.Write(headerByte, 0, headerByte.Length);
            // Layout: recoverable flag, code length, code bytes, message length, message bytes, in
            // this order.
            stream.WriteByte(bRecoverable);
            stream.WriteByte(bCodeLength);
            stream.Write(codeByte, 0, codeByte.Length);
            stream.WriteByte(bMsgLength);
            stream.Write(msgByte, 0, msgByte.Length);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);

        }

        /// <summary>
        /// Notifies the warning.
        /// </summary>
        /// <param name="sCode">The s code.</param>
        /// <param name="sMsg">The s MSG.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyWarning(string sCode, string sMsg)
        {
            Logger.Log.d(className, "NotifyWarning sCode :" + sCode + ", sMsg:" + sMsg);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(100);
            string sCodeTemp;
            string sMessageTemp;
            byte bCodeLength;
            byte bMsgLength;

            if (sCode.Length > 254)
                sCodeTemp = sCode.Substring(0, 254);
            else
                sCodeTemp = sCode.Substring(0, sCode.Length);

            if (sMsg.Length > 254)
                sMessageTemp = sMsg.Substring(0, 254);
            else
                sMessageTemp = sMsg.Substring(0, sMsg.Length);

            byte[] codeByte = Utils.StringToNullByte(sCodeTemp);
            byte[] msgByte = Utils.StringToNullByte(sMessageTemp);

            bCodeLength = (byte)(sCodeTemp.Length + 1);
            bMsgLength = (byte)(sMessageTemp.Length + 1);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_WARNING;
            vgiHeader.nSize = (uint)(codeByte.Length + msgByte.Length + 3);
            byte[] headerByte = Utils.StructToByte(vgiHeader);

            stream.Write(headerByte, 0, headerByte.Length);
            // Same layout as NotifyError, except that the first payload byte is always
            // WARNING_GENERATOR, not a caller-supplied flag.
            stream.WriteByte(Protocol_VGI.WARNING_GENERATOR);
            stream.WriteByte(bCodeLength);
            stream.Write(codeByte, 0, codeByte.Length);
            stream.WriteByte(bMsgLength);
            stream.Write(msgByte, 0, msgByte.Length);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the inter lock.
        /// </summary>
        /// <param name="sCode">The s code.</param>
        /// <param name="sMsg">The s MSG.</param>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyInterLock(string sCode, string sMsg)
        {
            Logger.Log.d(className, "NotifyInterLock sCode :{0}, sMsg :{1}", sCode, sMsg);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(100);
            string sCodeTemp;
            string sMessageTemp;
            byte bCodeLength;
            byte bMsgLength;

            if (sCode.Length > 254)
                sCodeTemp = sCode.Substring(0, 254);
            else
                sCodeTemp = sCode.Substring(0, sCode.Length);

            if (sMsg.Length > 254)
                sMessageTemp = sMsg.Substring(0, 254);
            else
                sMessageTemp = sMsg.Substring(0, sMsg.Length);

            byte[] codeByte = Utils.StringToNullByte(sCodeTemp);
            byte[] msgByte = Utils.StringToNullByte(sMessageTemp);

            bCodeLength = (byte)(sCodeTemp.Length + 1);
            bMsgLength = (byte)(sMessageTemp.Length + 1);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_INTERLOCK;
            // Only + 2 here: interlock messages have no leading flag byte, just the two length
            // bytes in front of their strings.
            vgiHeader.nSize = (uint)(codeByte.Length + msgByte.Length + 2);
            byte[] headerByte = Utils.StructToByte(vgiHeader);

            stream.Write(headerByte, 0, headerByte.Length);
            stream.WriteByte(bCodeLength);
            stream.Write(codeByte, 0, codeByte.Length);
            stream.WriteByte(bMsgLength);
            stream.Write(msgByte, 0, msgByte.Length);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }


        /// <summary>
        /// Notifies the clear error.
        /// </summary>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyClearError()
        {
            Logger.Log.d(className, "NotifyClearError");
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_CLEAR_ERROR;
            // A header-only message: nSize is 0, so exactly the header bytes are sent.
            vgiHeader.nSize = 0;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the clear warning.
        /// </summary>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyClearWarning()
        {
            Logger.Log.d(className, "NotifyClearWarning");
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_CLEAR_WARNING;
            // Header only, like NotifyClearError, with its own message id.
            vgiHeader.nSize = 0;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the clear inter lock.
        /// </summary>
        /// <returns>true : success / false : failed</returns>
        public bool NotifyClearInterLock()
        {
            Logger.Log.d(className, "NotifyClearInterLock");
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);
            
            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_CLEAR_INTERLOCK;
            // Header only; OnResetError does not send this one, so an interlock clear needs a
            // separate call.
            vgiHeader.nSize = 0;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the require popup message.
        /// </summary>
        /// <param name="nType">The n type.</param>
        /// <param name="sTitle">The s title.</param>
        /// <param name="sMsg">The s MSG.</param>
        /// <returns></returns>
        public bool NotifyRequirePopupMessage(int nType, string sTitle, string sMsg)
        {
            Logger.Log.d(className, "NotifyRequirePopupMessage");
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(100);
            string sTitleTemp;
            string sMessageTemp;
            byte bTitleLength;
            byte bMsgLength;

            if (sTitle.Length > 254)
                sTitleTemp = sTitle.Substring(0, 254);
            else
                sTitleTemp = sTitle.Substring(0, sTitle.Length);

            if (sMsg.Length > 254)
                sMessageTemp = sMsg.Substring(0, 254);
            else
                sMessageTemp = sMsg.Substring(0, sMsg.Length);

            byte[] codeByte = Utils.StringToNullByte(sTitleTemp);
            byte[] msgByte = Utils.StringToNullByte(sMessageTemp);

            bTitleLength = (byte)(sTitleTemp.Length + 1);
            bMsgLength = (byte)(sMessageTemp.Length + 1);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_REQUIRE_POPUP_MESSAGE;
            // + 3 covers the one type byte written below and the two length bytes.
            vgiHeader.nSize = (uint)(codeByte.Length + msgByte.Length + 3);
            byte[] headerByte = Utils.StructToByte(vgiHeader);

            stream.Write(headerByte, 0, headerByte.Length);
            // Writes only the first of the four bytes that BitConverter returns for nType; on a
            // little-endian host that is the lowest byte, so 258 is sent as 2.
            stream.Write(BitConverter.GetBytes(nType), 0, 1);
            stream.WriteByte(bTitleLength);
            stream.Write(codeByte, 0, codeByte.Length);
            stream.WriteByte(bMsgLength);
            stream.Write(msgByte, 0, msgByte.Length);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the require shut down pc.
        /// </summary>
        /// <param name="nMinutes">The n minutes.</param>
        /// <returns></returns>
        public bool NotifyRequireShutDownPC(int nMinutes)
        {
            Logger.Log.d(className, "NotifyRequireShutDownPC");
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_REQUIRE_SHUTDOWN_PC;
            vgiHeader.nSize = sizeof(int);
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            // The minute count is sent as a 4-byte int exactly as given.
            stream.Write(BitConverter.GetBytes(nMinutes), 0, 4);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the GUI option.
        /// </summary>
        /// <param name="nGUI">The n GUI.</param>
        /// <param name="nTop">The n top.</param>
        /// <param name="nLeft">The n left.</param>
        /// <param name="nWidth">The n width.</param>
        /// <param name="nHeight">The n height.</param>
        /// <returns></returns>
        public bool NotifyGuiOption(byte nGUI, int nTop, int nLeft, int nWidth, int nHeight)
        {
            Logger.Log.d(className, "NotifyGuiOption");
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_GUI_OPTION;
            // 1 + 4 × 4 = 17 bytes: the GUI byte, then top, left, width and height as ints in that
            // order.
            vgiHeader.nSize = sizeof(byte) + (sizeof(int) * 4);

            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.WriteByte(nGUI);
            stream.Write(BitConverter.GetBytes(nTop), 0, 4);
            stream.Write(BitConverter.GetBytes(nLeft), 0, 4);
            stream.Write(BitConverter.GetBytes(nWidth), 0, 4);
            stream.Write(BitConverter.GetBytes(nHeight), 0, 4);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the require shutdown.
        /// </summary>
        /// <param name="bTime">The b time.</param>
        /// <remarks></remarks>
        public bool NotifyRequireShutdown(byte bTime)
        {
            //Note!! Not using.
            return true;
        }

        /// <summary>
        /// Notifies the query function.
        /// </summary>
        /// <param name="nFunction">The n function.</param>
        /// <returns></returns>
        public bool NotifyQueryFunction(uint nFunction)
        {
            Logger.Log.d(className, "NotifyQueryFunction nFunction : {0}", nFunction);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(20);
            
            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_FUNCTION;
            // sizeof(int) matches the 4 bytes BitConverter.GetBytes returns for the uint argument.
            vgiHeader.nSize = sizeof(int);
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);
            stream.Write(BitConverter.GetBytes(nFunction), 0, 4);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        /// <summary>
        /// Notifies the receptor list.
        /// </summary>
        /// <param name="szReceptor">The szReceptor.</param>
        /// <returns></returns>
        public bool NotifyReceptorList(string szReceptor)
        {
            Logger.Log.d(className, "NotifyReceptorList szReceptor :" + szReceptor);
            Protocol_VGI.VGI_HEADER vgiHeader = Protocol_VGI.VGI_HEADER_INIT;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(200);

            vgiHeader.nIDOM = Protocol_VGI.NOTIFY_RECEPTOR_LIST;
            // Placeholder size, rewritten after the entries are counted, exactly as in
            // NotifyAECFilmList.
            vgiHeader.nSize = 0;
            byte[] headerByte = Utils.StructToByte(vgiHeader);
            stream.Write(headerByte, 0, headerByte.Length);

            // Each backslash-separated name becomes a length byte followed by its encoded bytes;
            // an empty input still yields one empty entry.
            foreach (String Receptor in szReceptor.Split('\\'))
            {
                byte[] Byte = Utils.StringToNullByte(Receptor);

                stream.WriteByte((byte)Byte.Length);
                stream.Write(Byte, 0, Byte.Length);
                vgiHeader.nSize += (uint)(Byte.Length + 1);
            }

            headerByte = Utils.StructToByte(vgiHeader);
            // Seeking to 0 and writing the header again swaps the placeholder for the final nSize
            // without disturbing the payload already written.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            stream.Write(headerByte, 0, headerByte.Length);

            int length = headerByte.Length + (int)vgiHeader.nSize;

            return namedPipe.PipeAsyncWrite(stream.GetBuffer(), length);
        }

        #endregion


        #region Receive / Notify

        /// <summary>
        /// Called when [receive data].
        /// </summary>
        /// <param name="eType">Type of the e.</param>
        /// <param name="_strMessage">The _string message.</param>
        /// <param name="pData">The p data.</param>
        protected virtual void OnReceiveData(TYPE_PIPE_NOTIFY eType, string _strMessage, byte[] pData)
        {
            Logger.Log.d(className, "OnReceiveData");

            // A null payload is dropped silently, with no reply sent.
            if (pData == null)
                return;

            // The header size comes from the header struct itself, and every set* parser below
            // starts reading its payload at this offset.
            int headerStructSize = Utils.ObjectSizeOf(Protocol_VGI.VGI_HEADER_INIT);
            // Messages shorter than one header are dropped before any struct is read, so
            // ByteToStruct never reads past the end of the array.
            if (pData.Length < headerStructSize)
                return;

            // Only the header is decoded here; each payload is read by the matching set* method
            // using the header size as its start offset.
            Protocol_VGI.VGI_HEADER vgiHeader = Utils.ByteToStruct<Protocol_VGI.VGI_HEADER>(pData);

            // Commands without a payload call their On* handler directly; those with a payload go
            // through a set* parser. Every handler result is ignored, so nothing is sent back
            // unless the handler itself sends it.
            switch (vgiHeader.nIDOM)
            {
                case Protocol_VGI.COMMAND_SET_DENSITY:
                    Logger.Log.d(className, "COMMAND_SET_DENSITY");
                    setDensity(pData, headerStructSize);
                    break;
                case Protocol_VGI.COMMAND_GET_FOCUS:
                    Logger.Log.d(className, "COMMAND_GET_FOCUS");
                    this.OnGetFocus();
                    break;
                case Protocol_VGI.COMMAND_SET_FOCUS:
                    Logger.Log.d(className, "COMMAND_SET_FOCUS");
                    setFocus(pData, headerStructSize);
                    break;
                case Protocol_VGI.COMMAND_SET_KV_UP:
                    Logger.Log.d(className, "COMMAND_SET_KV_UP");
                    this.OnKvUp();
                    break;
                case Protocol_VGI.COMMAND_SET_KV_DOWN:
                    Logger.Log.d(className, "COMMAND_SET_KV_DOWN");
                    this.OnKvDown();
                    break;
                case Protocol_VGI.COMMAND_GET_KV:
                    Logger.Log.d(className, "COMMAND_GET_KV");
                    this.OnGetKv();
                    break;
                case Protocol_VGI.COMMAND_SET_MA_UP:
                    Logger.Log.d(className, "COMMAND_SET_MA_UP");
                    this.OnMaUp();
                    break;
                case Protocol_VGI.COMMAND_SET_MA_DOWN:
                    Logger.Log.d(className, "COMMAND_SET_MA_DOWN");
                    this.OnMaDown();
                    break;
                case Protocol_VGI.COMMAND_GET_MA:
                    Logger.Log.d(className, "COMMAND_GET_MA");
                    this.OnGetMa();
                    break;
                case Protocol_VGI.COMMAND_SET_MS_UP:
                    Logger.Log.d(className, "COMMAND_SET_MS_UP");
                    this.OnMsUp();
                    break;
                case Protocol_VGI.COMMAND_SET_MS_DOWN:
                    Logger.Log.d(className, "COMMAND_SET_MS_DOWN");
                    this.OnMsDown();
                    break;
                case Protocol_VGI.COMMAND_GET_MS:
                    Logger.Log.d(className, "COMMAND_GET_MS");
                    this.OnGetMs();
                    break;
                case Protocol_VGI.COMMAND_SET_MAS_UP:
                    Logger.Log.d(className, "COMMAND_SET_MAS_UP");
                    this.OnMasUp();
                    break;
                case Protocol_VGI.COMMAND_SET_MAS_DOWN:
                    Logger.Log.d(className, "COMMAND_SET_MAS_DOWN");
                    this.OnMasDown();
                    break;
                case Protocol_VGI.COMMAND_GET_MAS:
                    Logger.Log.d(className, "COMMAND_GET_MAS");
                    this.OnGetMas();
                    break;
                case Protocol_VGI.COMMAND_SET_DENSITY_UP:
                    Logger.Log.d(className, "COMMAND_SET_DENSITY_UP");
                    this.OnDensityUp();
                    break;
                case Protocol_VGI.COMMAND_SET_DENSITY_DOWN:
                    Logger.Log.d(className, "COMMAND_SET_DENSITY_DOWN");
                    this.OnDensityDown();
                    break;
                case Protocol_VGI.COMMAND_GET_DENSITY:
                    Logger.Log.d(className, "COMMAND_GET_DENSITY");
                    this.OnGetDensity();
                    break;
                case Protocol_VGI.COMMAND_GET_DOSEMODE:
                    Logger.Log.d(className, "COMMAND_GET_DOSEMODE");
                    this.OnGetDoseMode();
                    break;
                case Protocol_VGI.COMMAND_SET_DOSEMODE:
                    Logger.Log.d(className, "COMMAND_SET_DOSEMODE");
                    setDoseMode(pData, headerStructSize);
                    break;

                case Protocol_VGI.COMMAND_QUERY_FUNCTION:
                    Logger.Log.d(className, "COMMAND_QUERY_FUNCTION");
                    this.OnGetQueryFunction();
                    break;
                case Protocol_VGI.COMMAND_GET_AEC_FIELD:
                    Logger.Log.d(className, "COMMAND_GET_AEC_FIELD");
                    this.OnGetAecField();
                    break;
                case Protocol_VGI.COMMAND_SET_AEC_FIELD:
                    Logger.Log.d(className, "COMMAND_SET_AEC_FIELD");
                    setAecField(pData, headerStructSize);
                    break;
                case Protocol_VGI.COMMAND_GET_AEC_FILM:
                    Logger.Log.d(className, "COMMAND_GET_AEC_FILM");
                    this.OnGetAecFilm();
                    break;
                case Protocol_VGI.COMMAND_SET_AEC_FILM:
                    Logger.Log.d(className, "COMMAND_SET_AEC_FILM");
                    setAecFilm(pData, headerStructSize);
                    break;
                case Protocol_VGI.COMMAND_GET_DAP_STATUS:
                    Logger.Log.d(className, "COMMAND_GET_DAP_STATUS");
                    this.OnGetDapStatus();
                    break;
                case Protocol_VGI.COMMAND_RESET_DAP:
                    Logger.Log.d(className, "COMMAND_RESET_DAP");
                    this.OnResetDap();
                    break;
                case Protocol_VGI.COMMAND_RESET_ERROR:
                    Logger.Log.d(className, "COMMAND_RESET_ERROR");
                    this.OnResetError();
                    break;
                case Protocol_VGI.COMMAND_GET_RECEPTOR:
                    Logger.Log.d(className, "COMMAND_GET_RECEPTOR");
                    this.OnGetReceptor();
                    break;
                case Protocol_VGI.COMMAND_GET_RECEPTOR_LIST:
                    Logger.Log.d(className, "COMMAND_GET_RECEPTOR_LIST");
                    this.OnGetReceptorList();
                    break;
                case Protocol_VGI.COMMAND_GET_DOSE_TABLE:
                    Logger.Log.d(className, "COMMAND_GET_DOSE_TABLE");
                    this.OnGetDoseTable();
                    break;
                case Protocol_VGI.COMMAND_GET_EXPOSURED_DOSE:
                    Logger.Log.d(className, "COMMAND_GET_EXPOSURED_DOSE");
                    this.OnGetExposuredDose();
                    break;
                case Protocol_VGI.COMMAND_SET_DOSE:
                    Logger.Log.d(className, "COMMAND_SET_DOSE");
                    setDose(pData, headerStructSize);
                    break;
                case Protocol_VGI.COMMAND_GET_HU:
                    Logger.Log.d(className, "COMMAND_GET_HU");
                    this.OnGetHu();
                    break;
                case Protocol_VGI.COMMAND_GET_STATUS:
                    Logger.Log.d(className, "COMMAND_GET_STATUS");
                    this.OnGetStatus();
                    break;
                case Protocol_VGI.COMMAND_GET_GUI_INFO:
                    Logger.Log.d(className, "COMMAND_GET_GUI_INFO");
                    this.OnGetGuiInfo();
                    break;

                case Protocol_VGI.COMMAND_SET_EXPOSURE:
                    Logger.Log.d(className, "COMMAND_SET_EXPOSURE");
                    this.OnSetExposure();
                    break;
                case Protocol_VGI.COMMAND_SET_RECEPTOR:
                    Logger.Log.d(className, "COMMAND_SET_RECEPTOR");
                    setReceptor(pData, headerStructSize);   
                    break;                                  
                case Protocol_VGI.COMMAND_SET_REBOOT:
                    Logger.Log.d(className, "COMMAND_SET_REBOOT");
                    this.OnReboot();
                    break;
                case Protocol_VGI.COMMAND_SET_EXIT:
                    Logger.Log.d(className, "COMMAND_SET_EXIT");
                    // An exit command from the other side runs the subclass's OnStop on the
                    // receive path; isInit and the pipe server are not touched here.
                    this.OnStop();
                    break;
                case Protocol_VGI.COMMAND_SET_BODY_SIZE:
                    Logger.Log.d(className, "COMMAND_SET_BODY_SIZE");
                    setBodySize(pData, headerStructSize);
                    break;
                case Protocol_VGI.COMMAND_SET_CM_SIZE:
                    Logger.Log.d(className, "COMMAND_SET_CM_SIZE");
                    setCMSize(pData, headerStructSize);
                    break;
                case Protocol_VGI.COMMAND_GET_BODY_SIZE:
                    Logger.Log.d(className, "COMMAND_GET_BODY_SIZE");
                    this.OnGetBodysize();
                    break;
                case Protocol_VGI.COMMAND_GET_CM_SIZE:
                    Logger.Log.d(className, "COMMAND_GET_CM_SIZE");
                    this.OnGetCMSize();
                    break;
                case Protocol_VGI.COMMAND_SET_APR:
                    Logger.Log.d(className, "COMMAND_SET_APR");
                    setApr(pData, headerStructSize);
                    break;
                case Protocol_VGI.COMMAND_SET_ALARM_ACTIVATE:
                    Logger.Log.d(className, "COMMAND_SET_ALARM_ACTIVATE");
                    setAlarmActivate(pData, headerStructSize);
                    break;
                case Protocol_VGI.COMMAND_SET_EXPOSURE_ENABLE:
                    Logger.Log.d(className, "COMMAND_SET_EXPOSURE_ENABLE");
                    setExposureEnable(pData, headerStructSize);
                    break;
                // Unknown message ids are ignored without logging.
                default:
                    break;

            }
        }

        /// <summary>
        /// Sets the density.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <param name="nHeaderSize">Size of the n header.</param>
        /// <returns></returns>
        protected bool setDensity(byte[] pData, int nHeaderSize)
        {
            // The payload must hold at least one 8-byte double after the header; otherwise the
            // message is dropped with false.
            if (!hasPayload(pData, nHeaderSize, sizeof(double)))
                return false;

            double dPara = BitConverter.ToDouble(pData, nHeaderSize);

            return OnSetDensity(dPara);
        }

        /// <summary>
        /// Sets the focus.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <param name="nHeaderSize">Size of the n header.</param>
        /// <returns></returns>
        protected bool setFocus(byte[] pData, int nHeaderSize)
        {
            // Needs one payload byte, the focus value read at the header offset.
            if (!hasPayload(pData, nHeaderSize, 1))
                return false;

            byte bPara1 = pData[nHeaderSize];

            return OnSetFocus(bPara1);
        }

        /// <summary>
        /// Sets the kVP option.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <param name="nHeaderSize">Size of the n header.</param>
        /// <returns></returns>
        protected bool setDoseMode(byte[] pData, int nHeaderSize)
        {
            // One byte at the header offset carries the new dose mode.
            if (!hasPayload(pData, nHeaderSize, 1))
                return false;

            byte bPara1 = pData[nHeaderSize];

            return OnSetDoseMode(bPara1);
        }

        /// <summary>
        /// Sets the AEC field.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <param name="nHeaderSize">Size of the n header.</param>
        /// <returns></returns>
        protected bool setAecField(byte[] pData, int nHeaderSize)
        {
            // Needs 5 bytes: a type byte at payload offset 0 and an int at offset 1.
            if (!hasPayload(pData, nHeaderSize, 5))
                return false;

            byte  nType     = pData[nHeaderSize];
            // Reinterprets the int as unsigned, so bytes encoding -1 turn into 4294967295.
            uint  nField    = (uint)BitConverter.ToInt32(pData, nHeaderSize + 1);

            return OnSetAecField(nType, nField);
        }

        /// <summary>
        /// Sets the AEC film.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <param name="nHeaderSize">Size of the n header.</param>
        /// <returns></returns>
        protected bool setAecFilm(byte[] pData, int nHeaderSize)
        {
            // Reads a single film byte at the header offset.
            if (!hasPayload(pData, nHeaderSize, 1))
                return false;

            byte bPara1 = pData[nHeaderSize];

            return OnSetAecFilm(bPara1);
        }

        /// <summary>
        /// Checks that the data holds the given number of bytes after the header.
        /// </summary>
        private static bool hasPayload(byte[] pData, int nHeaderSize, int nCount)
        {
            // The sum is done in long, so a very large nHeaderSize plus nCount cannot overflow int
            // and pass the check wrongly; with nCount 0, it only checks that the whole header is
            // present.
            return pData != null && nHeaderSize >= 0 && pData.Length >= (long)nHeaderSize + nCount;
        }

        /// <summary>
        /// Sets the dose.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <param name="nHeaderSize">Size of the n header.</param>
        /// <returns></returns>
        protected bool setDose(byte[] pData, int nHeaderSize)
        {
            byte bDoseMode = 0x00;
            int nKV = 1;
            double dMA = -1;
            double dMAS = -1;
            double dMS = -1;
            byte bFocus = 0;

            // The 30 bytes follow the layout read below: mode at 0, kV at 1 to 4, mA at 5 to 12,
            // mAs at 13 to 20, ms at 21 to 28, focus at 29.
            if (!hasPayload(pData, nHeaderSize, 30))
                return false;

            // Payload offsets are fixed; a sender that reorders fields would shift every value
            // after the first.
            bDoseMode = pData[nHeaderSize];
            nKV = BitConverter.ToInt32(pData, nHeaderSize + 1);
            dMA = BitConverter.ToDouble(pData, nHeaderSize + 5);
            dMAS = BitConverter.ToDouble(pData, nHeaderSize + 13);
            dMS = BitConverter.ToDouble(pData, nHeaderSize + 21);
            bFocus = pData[nHeaderSize + 29];

            return OnSetDose(nKV, dMA, dMAS, dMS, bFocus);
        }

        /// <summary>
        /// Sets the receptor.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <param name="nHeaderSize">Size of the n header.</param>
        /// <returns></returns>
        protected bool setReceptor(byte[] pData, int nHeaderSize)
        {
            // The header is read again here to get nSize; pData is already known to hold a full
            // header, because OnReceiveData checked its length.
            Protocol_VGI.VGI_HEADER vgiHeader = Utils.ByteToStruct<Protocol_VGI.VGI_HEADER>(pData);
            string sReceptor = "";

            // With a count of 0 this only confirms the header fits; an empty receptor payload
            // still goes on to the handler.
            if (!hasPayload(pData, nHeaderSize, 0))
                return false;

            // Uses the smaller of the declared size and the bytes actually present: nSize 20 with
            // only 12 bytes after the header gives 12.
            int nLength = (int)Math.Min((long)vgiHeader.nSize, pData.Length - nHeaderSize);
            sReceptor = Utils.BytesToNullString(pData, nHeaderSize, nLength);
            // The handler's result is ignored and this method always reports true once the length
            // check has passed.
            OnSetReceptor(sReceptor);
            return true;
        }

        /// <summary>
        /// Sets the size of the body.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <param name="nHeaderSize">Size of the n header.</param>
        /// <returns>true : success / false : failed</returns>
        protected bool setBodySize(byte[] pData, int nHeaderSize)
        {
            byte bBodySize = 0;
            return OnBodySize(bBodySize);
        }

        /// <summary>
        /// Sets the CM size.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <param name="nHeaderSize">Size of the n header.</param>
        /// <returns></returns>
        protected bool setCMSize(byte[] pData, int nHeaderSize)
        {
            uint nCmSize = 0;

            return OnSetCMSize(nCmSize);
        }

        /// <summary>
        /// Sets the APR.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <param name="nHeaderSize">Size of the n header.</param>
        /// <returns></returns>
        protected bool setApr(byte[] pData, int nHeaderSize)
        {
            // The header is decoded again because nSize bounds the receptor text at the end of the
            // payload.
            Protocol_VGI.VGI_HEADER vgiHeader = Utils.ByteToStruct<Protocol_VGI.VGI_HEADER>(pData);

            byte bDoseMode = 0x01;
            uint nKv = 0;
            double dMA = 0; //dma
            double dMS = 0;
            double dMas = 0; //dmas
            double dDensity = 0;
            int nFocus = -1;
            uint nAecField = 0;
            byte nFilmSpeed = 0;
            string szReceptor = "";

            // 45 bytes covers every fixed field up to the density: mode 0, kV 1, mA 5, ms 13, mAs
            // 21, focus 29, AEC field 33, density 37 to 44.
            if (!hasPayload(pData, nHeaderSize, 45))
                return false;

            bDoseMode = pData[nHeaderSize];
            nKv = (uint)BitConverter.ToInt32(pData, nHeaderSize + 1);
            dMA = BitConverter.ToDouble(pData, nHeaderSize + 5);
            // Unlike setDose, ms comes before mAs here, at offset 13, with mAs at offset 21.
            dMS = BitConverter.ToDouble(pData, nHeaderSize + 13);
            dMas = BitConverter.ToDouble(pData, nHeaderSize + 21);
            nFocus = BitConverter.ToInt32(pData, nHeaderSize + 29);
            nAecField = (uint)BitConverter.ToInt32(pData, nHeaderSize + 33);
            dDensity = BitConverter.ToDouble(pData, nHeaderSize + 37);
            // The film speed byte at offset 45 is optional: it is read only when the payload holds
            // 46 or more bytes, otherwise it stays 0.
            if ((nHeaderSize + 45) < pData.Length)
                nFilmSpeed = pData[nHeaderSize + 45];

            // The receptor length is the smaller of the declared remainder and the actual
            // remainder. With nSize 52 and 52 payload bytes, both give 6 UTF-8 bytes from offset
            // 46; a 45-byte payload gives -1.
            long nReceptorLength = Math.Min((long)vgiHeader.nSize - 46, (long)pData.Length - ((long)nHeaderSize + 46));
            // A negative length means no receptor bytes exist, and szReceptor stays empty; a
            // length of 0 also produces an empty string.
            if (nReceptorLength >= 0)
                szReceptor = System.Text.Encoding.UTF8.GetString(pData, nHeaderSize + 46, (int)nReceptorLength);
            
            if (szReceptor == "" || szReceptor == null)
                szReceptor = "";

            return OnSetApr(bDoseMode, nKv, dMA, dMS, dMas, nFocus, nAecField, dDensity, nFilmSpeed, szReceptor);
        }

        /// <summary>
        /// Sets the alarm activate.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <param name="nHeaderSize">Size of the n header.</param>
        /// <returns>true : success / false : failed</returns>
        protected bool setAlarmActivate(byte[] pData, int nHeaderSize)
        {
            // Requires 5 payload bytes even though only the int at offset 1 is read; the byte at
            // offset 0 is skipped.
            if (!hasPayload(pData, nHeaderSize, 5))
                return false;

            // The int is reinterpreted as unsigned before it is passed on, so negative values
            // become large ones.
            uint bAlarm = (uint)(BitConverter.ToInt32(pData, nHeaderSize + 1));
            return OnSetAlarmActivate(bAlarm);
        }

        /// <summary>
        /// Sets the exposure enable.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <param name="nHeaderSize">Size of the n header.</param>
        /// <returns></returns>
        protected bool setExposureEnable(byte[] pData, int nHeaderSize)
        {
            // Same shape as the alarm message: 5 bytes, with the value taken as an int at payload
            // offset 1.
            if (!hasPayload(pData, nHeaderSize, 5))
                return false;

            int nExposureEnable = BitConverter.ToInt32(pData, nHeaderSize + 1);
            return OnSetExposureEnable(nExposureEnable);
        }

        //---------------GSManager (gs-m.exe) Interface Function---------------------------------
        public virtual bool OnSetDensity(double dDensity)
        {
            // This and the following handlers with the same body are default hooks: they only log
            // that they were not overridden and report true, so the dispatcher sees success even
            // when nothing happened.
            Logger.Log.i(className, "Called function 'OnSetDensity'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetFocus()
        {
            Logger.Log.i(className, "Called function 'OnGetFocus'. You need override the function to use.");
            return true;
        }

        public virtual bool OnSetFocus(byte bFocus)
        {
            Logger.Log.i(className, "Called function 'OnSetFocus'. You need override the function to use.");
            return true;
        }

        public virtual bool OnKvUp()
        {
            Logger.Log.i(className, "Called function 'OnKvUp'. You need override the function to use.");
            return true;
        }

        public virtual bool OnKvDown()
        {
            Logger.Log.i(className, "Called function 'OnKvDown'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetKv()
        {
            Logger.Log.i(className, "Called function 'OnGetKv'. You need override the function to use.");
            return true;
        }

        public virtual bool OnMaUp()
        {
            Logger.Log.i(className, "Called function 'OnMaUp'. You need override the function to use.");
            return true;
        }

        public virtual bool OnMaDown()
        {
            Logger.Log.i(className, "Called function 'OnMaDown'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetMa()
        {
            Logger.Log.i(className, "Called function 'OnGetMa'. You need override the function to use.");
            return true;
        }

        public virtual bool OnMsUp()
        {
            Logger.Log.i(className, "Called function 'OnMsUp'. You need override the function to use.");
            return true;
        }

        public virtual bool OnMsDown()
        {
            Logger.Log.i(className, "Called function 'OnMsDown'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetMs()
        {
            Logger.Log.i(className, "Called function 'OnGetMs'. You need override the function to use.");
            return true;
        }

        public virtual bool OnMasUp()
        {
            Logger.Log.i(className, "Called function 'OnMasUp'. You need override the function to use.");
            return true;
        }

        public virtual bool OnMasDown()
        {
            Logger.Log.i(className, "Called function 'OnMasDown'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetMas()
        {
            Logger.Log.i(className, "Called function 'OnGetMas'. You need override the function to use.");
            return true;
        }

        public virtual bool OnDensityUp()
        {
            Logger.Log.i(className, "Called function 'OnDensityUp'. You need override the function to use.");
            return true;
        }

        public virtual bool OnDensityDown()
        {
            Logger.Log.i(className, "Called function 'OnDensityDown'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetDensity()
        {
            Logger.Log.i(className, "Called function 'OnGetDensity'. You need override the function to use.");
            return true;
        }

        //-------
        public virtual bool OnGetDoseMode()
        {
            // Answers straight away with the generator's current dose mode when a generator is
            // present; without one, nothing is sent but true is still returned.
            if (VxGenerator != null)
                NotifyDOSEMode(VxGenerator.DoseMode);

            return true;
        }

        public virtual bool OnSetDoseMode(byte bDoseMode)
        {
            Logger.Log.i(className, "Called function 'OnSetDoseMode'. You need override the function to use.");
            return true;
        }
        
        public virtual bool OnGetQueryFunction()
        {
            if (this.VxGenerator != null)
            {
                // Answers a function query with three messages in a fixed order: default dose
                // values first, then the film list, then the function flags.
                NotifyDefaultDOSEValue(this.VxGenerator.DefaultKV, this.VxGenerator.DefaultMA, this.VxGenerator.DefaultMAS, this.VxGenerator.DefaultMS, this.VxGenerator.DefaultDensity, this.VxGenerator.DefaultBackupAEC, (int)this.VxGenerator.DefaultAecField);
                // The film list is skipped when empty, because splitting an empty string would
                // still produce one empty entry; the list string is requested twice, once to test
                // and once to send.
                if (VxGenerator.GetAecFilmSpeedListString() != "")
                    NotifyAECFilmList(VxGenerator.GetAecFilmSpeedListString());
                // The query function value goes out last, after the defaults it may describe.
                NotifyQueryFunction(VxGenerator.QueryFunction);
            }

            return true;
        }

        public virtual bool OnGetAecField()
        {
            Logger.Log.i(className, "Called function 'OnGetAecField'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetAecFilm()
        {
            Logger.Log.i(className, "Called function 'OnGetAecFilm'. You need override the function to use.");
            return true;
        }

        public virtual bool OnSetAecField(byte bAecType, uint nAecField)
        {
            Logger.Log.i(className, "Called function 'OnSetAecField'. You need override the function to use.");
            return true;
        }

        public virtual bool OnSetAecFilm(byte bAECValue)
        {
            Logger.Log.i(className, "Called function 'OnSetAecFilm'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetDapStatus()
        {
            Logger.Log.i(className, "Called function 'OnGetDapStatus'. You need override the function to use.");
            return true;
        }

        public virtual bool OnResetDap()
        {
            Logger.Log.i(className, "Called function 'OnResetDap'. You need override the function to use.");
            return true;
        }

        public virtual bool OnResetError()
        {
            // Clears both errors and warnings; interlocks remain set, because NotifyClearInterLock
            // is not sent here.
            NotifyClearError();
            NotifyClearWarning();

            return true;
        }

        public virtual bool OnGetReceptor()
        {
            Logger.Log.i(className, "Called function 'OnGetReceptor'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetExposuredDose()
        {
            Logger.Log.i(className, "Called function 'OnGetExposuredDose'. You need override the function to use.");
            return true;
        }

        public virtual bool OnSetReceptor(String sReceptor)
        {
            Logger.Log.i(className, "Called function 'OnSetReceptor'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetReceptorList()
        {
            if (this.VxGenerator != null)
            {
                // Seeds default names before the list is read, so the reply never carries an empty
                // list built by this method.
                InitReceptorList();

                NotifyReceptorList(this.VxGenerator.GetReceptorListString());
            }

            return true;
        }

        /// <summary>
        /// Fills the receptor list with the buckies while it is empty.
        /// </summary>
        protected void InitReceptorList()
        {
            // Adds the three default entries only when the list is empty; a list that already has
            // entries is left untouched, so repeated requests do not add duplicates.
            if (VxGenerator.GetReceptorList().Count == 0)
            {
                VxGenerator.AddReceptor("NO-BUCKY");
                VxGenerator.AddReceptor("BUCKY1");
                VxGenerator.AddReceptor("BUCKY2");
            }
        }

        public virtual bool OnGetDoseTable()
        {
            // Uses the first and last kV entries as the minimum and maximum, so KvList must hold
            // at least one entry and be in ascending order for those fields to mean minimum and
            // maximum.
            if (this.VxGenerator != null)
                this.NotifyDoseTable((uint)(this.VxGenerator.KvList[0]), (uint)(this.VxGenerator.KvList[this.VxGenerator.KvList.Count - 1]), this.VxGenerator.MaList, this.VxGenerator.MasList, this.VxGenerator.MsList, this.VxGenerator.DensityList);

            return true;
        }

        public virtual bool OnSetDose(int nKV, double dMA, double dMAS, double dMS, byte bFocus)
        {
            Logger.Log.i(className, "Called function 'OnSetDose'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetHu()
        {
            Logger.Log.i(className, "Called function 'OnGetHu'. You need override the function to use.");
            return true;
        }
        public virtual bool OnGetStatus()
        {
            Logger.Log.i(className, "Called function 'OnGetStatus'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetGuiInfo()
        {
            if (this.VxGenerator != null)
            {
                // Reports the current state as three messages: dose values, then the receptor name
                // for the current index, then the focus.
                NotifyDOSEValue(VxGenerator.KV, VxGenerator.MA, VxGenerator.MAS, VxGenerator.MS);
                // The stored receptor is an index that GetIndexToValue_Receptor turns into the
                // name sent; NotifyReceptor throws if that lookup returns null.
                NotifyReceptor(this.VxGenerator.GetIndexToValue_Receptor(VxGenerator.Receptor));
                NotifyFocus(VxGenerator.Focus);
            }

            return true;
        }

        public virtual bool OnSetPreparation()
        {
            Logger.Log.i(className, "Called function 'OnSetPreparation'. You need override the function to use.");
            return true;
        }

        public virtual bool OnSetExposure()
        {
            Logger.Log.i(className, "Called function 'OnSetExposure'. You need override the function to use.");
            return true;
        }

        public virtual bool OnReboot()
        {
            Logger.Log.i(className, "Called function 'OnReboot'. You need override the function to use.");
            return true;
        }

        public virtual bool OnBodySize(byte bBodySize)
        {
            Logger.Log.i(className, "Called function 'OnBodySize'. You need override the function to use.");
            return true;
        }
        
        public virtual bool OnSetCMSize(uint nCmSize)
        {
            Logger.Log.i(className, "Called function 'OnSetCMSize'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetBodysize()
        {
            Logger.Log.i(className, "Called function 'OnGetBodysize'. You need override the function to use.");
            return true;
        }

        public virtual bool OnGetCMSize()
        {
            Logger.Log.i(className, "Called function 'OnGetCMSize'. You need override the function to use.");
            return true;
        }

        public virtual bool OnSetApr(byte bDoseMode, uint nKV, double dMA, double dMS, double dMAS, int nFocus, uint nAecField, double dDensity, byte bfilmSpeed, string sReceptor)
        {
            Logger.Log.i(className, "Called function 'OnSetApr'. You need override the function to use.");
            return true;
        }

        public virtual bool OnSetAlarmActivate(uint nAlarm)
        {
            Logger.Log.i(className, "Called function 'OnSetAlarmActivate'. You need override the function to use.");
            return true;
        }

        /// <summary>
        /// Called when [set exposure enable]. 0x0064
        /// </summary>
        /// <param name="nExposureEnable"></param>
        /// <returns></returns>
        public virtual bool OnSetExposureEnable(int nExposureEnable)
        {
            Logger.Log.i(className, "Called function 'OnSetExposureEnable'. You need override the function to use.");
            return true;
        }
        #endregion
    }
}
