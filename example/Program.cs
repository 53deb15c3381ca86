/*
 * Parses an optional packet count and gain from the command line, configures channel 0 with a 5 to
 * 15 us window, the given gain and gate 0 at 8 to 12 us, then turns acquisition on. Each packet
 * read through GetAcqData is printed as header text followed by the four gate heights and
 * locations. After the loop, acquisition is turned off and the card is stopped before the exit
 * code is returned.
 */
using System;
using System.Globalization;

namespace AnyCardX.Example
{
    /// <summary>
    /// 示例：打开采集卡，设置通道0的采样范围、增益和闸门A，读取若干数据包并打印包头和闸门数据
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 入口
        /// </summary>
        /// <param name="args">数据包数量（默认3），增益 db（默认40）</param>
        public static int Main(string[] args)
        {
            // Invariant culture makes "40.5" parse the same on every locale; malformed input
            // throws here, before the card is opened.
            int packetCount = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 3;
            double gain = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 40;

            CardInterface.AnyCardX_Start();
            CardInterface.AnyCardX_SetTimeStart(0, 5);
            CardInterface.AnyCardX_SetTimeRange(0, 10);
            CardInterface.AnyCardX_SetGain(0, gain);
            CardInterface.AnyCardX_SetGateStart(0, 0, 8);
            CardInterface.AnyCardX_SetGateRange(0, 0, 4);
            CardInterface.AnyCardX_SetIsAcq(true);

            byte[] data = new byte[1000];
            short[] gateData = new short[4];
            float[] gateLocation = new float[4];
            CardInterface.Data_Head_Info header = new CardInterface.Data_Head_Info();
            // Starting at 1 means a packet count of 0 skips the loop and still exits with 0.
            int value = 1;
            for (int i = 0; i < packetCount; i++)
            {
                // Any result other than 1 is printed and ends the loop early, but the shutdown
                // calls below still run.
                value = CardInterface.GetAcqData(ref data, ref gateData, ref gateLocation, ref header);
                if (value != 1)
                {
                    Console.WriteLine("ReadData: {0}", value);
                    break;
                }
                Console.Write(CardInterface.UpdateFileHeaderData(header));
                Console.WriteLine("Gate A-D heights: {0}  locations: {1}\r\n",
                    string.Join(", ", gateData), string.Join(", ", gateLocation));
            }

            CardInterface.AnyCardX_SetIsAcq(false);
            CardInterface.AnyCardX_Stop();
            return value == 1 ? 0 : 1;
        }
    }
}
