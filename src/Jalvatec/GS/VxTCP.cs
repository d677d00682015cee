/*
 * Implements IGeneratorIO for TCP with every member only logging a message: Read returns null, and
 * Write, Connect and DisConnect return false, so callers can never open a link or move data
 * through this class.
 */
using System.Net.Sockets;
using System.Windows;


namespace Jalvatec.GS
{
    public class VxTCP : IGeneratorIO
    {
        private const string className = "VxTCP";

        public VxTCP()
        {
            Logger.Log.d(className, "It's not supported, yet.");
        }

        public byte[] Read()
        {
            Logger.Log.d(className, "It's not supported, yet.");
            return null;
        }

        public bool Write(byte[] msg)
        {
            Logger.Log.d(className, "It's not supported, yet.");
            return false;
        }

        public bool Connect()
        {
            Logger.Log.d(className, "It's not supported, yet.");
            return false;
        }

        public bool DisConnect()
        {
            Logger.Log.d(className, "It's not supported, yet.");
            return false;
        }  
    }
}
