/*
 * xUnit tests for CardInterface that open the card, configure it and check the packets it
 * produces. Each test starts the card itself or through OpenWithGates, and Dispose stops it
 * afterwards. The Read helper fails the test unless GetHardwareData2 returns 1. Header counters
 * come back in network byte order, so tests convert them with IPAddress.NetworkToHostOrder before
 * comparing. Expected sample heights follow the setup: 40 db on the reflector gives 100.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using Xunit;

namespace AnyCardX.Tests
{
    /// <summary>
    /// 通过替身驱动测试CardInterface的各项功能（一张卡，测试按顺序执行）
    /// </summary>
    public class CardInterfaceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a fresh instance per test and disposes it afterwards, so every test ends
        /// with the card stopped.
        /// </summary>
        public void Dispose()
        {
            CardInterface.AnyCardX_Stop();
        }

        /// <summary>
        /// 读取一个数据包，返回包头
        /// </summary>
        private static CardInterface.Data_Head_Info Read(out byte[] data)
        {
            // The empty array is replaced by the read; after success it holds the 1000 sample
            // bytes.
            data = new byte[0];
            CardInterface.Data_Head_Info header = new CardInterface.Data_Head_Info();
            Assert.Equal(1, CardInterface.GetHardwareData2(ref data, ref header));
            return header;
        }

        /// <summary>
        /// 打开卡：通道0采样5~15us、增益40db（反射体波高100），给定闸门设在8~12us，开始采集
        /// </summary>
        private static void OpenWithGates(params int[] gates)
        {
            CardInterface.AnyCardX_Start();
            CardInterface.AnyCardX_SetTimeStart(0, 5);
            CardInterface.AnyCardX_SetTimeRange(0, 10);
            CardInterface.AnyCardX_SetGain(0, 40);
            // Every listed gate index gets the same window: start 8 plus range 4 gives 8 to 12 us.
            foreach (int gate in gates)
            {
                CardInterface.AnyCardX_SetGateStart(0, gate, 8);
                CardInterface.AnyCardX_SetGateRange(0, gate, 4);
            }
            CardInterface.AnyCardX_SetIsAcq(true);
        }

        [Fact]
        public void CardAndCollecting()
        {
            byte[] data = new byte[3];
            CardInterface.Data_Head_Info header = new CardInterface.Data_Head_Info();
            // Before AnyCardX_Start the call returns -1 and touches neither the array nor the
            // header.
            Assert.Equal(-1, CardInterface.GetHardwareData2(ref data, ref header));
            Assert.Equal(3, data.Length);
            Assert.Null(header.SysTimer);

            CardInterface.AnyCardX_Start();
            CardInterface.AnyCardX_setDataSwitch(0);
            // With the card open but acquisition still off, the result is 2 and data keeps its old
            // length of 3.
            Assert.Equal(2, CardInterface.GetHardwareData2(ref data, ref header));
            Assert.Equal(3, data.Length);

            CardInterface.AnyCardX_SetIsAcq(true);
            header = Read(out data);
            Assert.Equal(1000, data.Length);
            Assert.Equal(0xAA, header.StartMark);
            // The second read reports frame 2, so frames count from 1.
            Assert.Equal(2, IPAddress.NetworkToHostOrder((int)Read(out data).FrameIndex));

            // After the FIFO reset the count restarts, so the next packet is frame 1 again.
            CardInterface.AnyCardX_ResetFifo();
            Assert.Equal(1, IPAddress.NetworkToHostOrder((int)Read(out data).FrameIndex));
        }

        [Fact]
        public void ChannelSetup()
        {
            CardInterface.AnyCardX_Start();
            CardInterface.AnyCardX_PRF(1000);
            CardInterface.AnyCardX_SetTriggerMode(0, 0);
            CardInterface.AnyCardX_SetWaveDetectMode(0, 1);
            CardInterface.AnyCardX_SetPulseReciveMode(0, 0);
            CardInterface.AnyCardX_SetFilterIndex(0, 1);
            CardInterface.AnyCardX_SetAverageIndex(0, 0);
            CardInterface.AnyCardX_SetEnvelope(0, 1);
            CardInterface.AnyCardX_SetDampIndex(1);
            CardInterface.AnyCardX_SetPluseWidth(0, 100);
            CardInterface.AnyCardX_SetVoltage(0);
            CardInterface.AnyCardX_SetTxPulseSwitch(2, 1);
            Assert.Equal(1, CardInterface.AnyCardX_SetTimeStart(0, 2));
            Assert.Equal(1, CardInterface.AnyCardX_SetTimeRange(0, 32));
            CardInterface.AnyCardX_SetGain(0, 20);
            // A range of 0 is rejected with 0, while channel 6 gives -1, which is a separate code
            // from the bad-value case.
            Assert.Equal(0, CardInterface.AnyCardX_SetTimeRange(0, 0));
            Assert.Equal(-1, CardInterface.AnyCardX_SetTimeRange(6, 10));
            CardInterface.AnyCardX_SetIsAcq(true);

            byte[] data;
            // Packets alternate between channel 0 and channel 2. At 20 db the reflector reads 10,
            // a tenth of the 100 seen at 40 db.
            Assert.Equal(0, IPAddress.NetworkToHostOrder((short)Read(out data).ChannelIndex));
            Assert.Equal(10, data[250]);
            Assert.Equal(2, IPAddress.NetworkToHostOrder((short)Read(out data).ChannelIndex));
            Assert.Equal(1, data[500]);
            Assert.Equal(0, IPAddress.NetworkToHostOrder((short)Read(out data).ChannelIndex));
        }

        [Fact]
        public void GatesWithAcqData()
        {
            OpenWithGates(0);
            // Gate 1 is placed at 12 to 16 us, past the reflector, so it should find nothing.
            CardInterface.AnyCardX_SetGateMode(0, 0, 1);
            CardInterface.AnyCardX_SetGateValue(0, 0, 50);
            CardInterface.AnyCardX_SetGateSync(0, 0, 0);
            CardInterface.AnyCardX_SetGateStart(0, 1, 12);
            CardInterface.AnyCardX_SetGateRange(0, 1, 4);

            byte[] data = new byte[0];
            short[] gateData = new short[4];
            float[] gateLoction = new float[4];
            CardInterface.Data_Head_Info header = new CardInterface.Data_Head_Info();
            Assert.Equal(1, CardInterface.GetAcqData(ref data, ref gateData, ref gateLoction, ref header));
            Assert.Equal(100, data[500]);
            // Gate A catches the full reflector height of 100.
            Assert.Equal(100, gateData[0]);
            Assert.Equal(20f, gateLoction[0], 3);
            // An empty gate reports both height and location as 0.
            Assert.Equal(0, gateData[1]);
            Assert.Equal(0f, gateLoction[1]);
        }

        [Fact]
        public void Encoders()
        {
            CardInterface.AnyCardX_Start();
            CardInterface.AnyCardX_setGroupMax(1000);
            CardInterface.AnyCardX_SetEncodeMode(0, 1);
            CardInterface.AnyCardX_SetEncodeReset(0, 0);
            CardInterface.AnyCardX_SetEncodeStep(0, 2);
            CardInterface.AnyCardX_SetIsAcq(true);

            byte[] data;
            int first = IPAddress.NetworkToHostOrder((int)Read(out data).encodeX0);
            int second = IPAddress.NetworkToHostOrder((int)Read(out data).encodeX0);
            // With a step of 2, consecutive reads advance the encoder by 2.
            Assert.Equal(2, second - first);
            CardInterface.AnyCardX_SetEncodeReversed(0, 1);
            // After reversing the direction, the next read goes back by 2 from the previous value.
            Assert.Equal(second - 2, IPAddress.NetworkToHostOrder((int)Read(out data).encodeX0));
        }

        [Fact]
        public void Compensation()
        {
            CardInterface.AnyCardX_Start();
            CardInterface.AnyCardX_SetGain(0, 20);
            Assert.Equal(1, CardInterface.AnyCardX_setCompensateStart(0, 5));
            Assert.Equal(1, CardInterface.AnyCardX_setCompensateRange(0, 10));
            Assert.Equal(1, CardInterface.AnyCardX_setCompensateGain(0, 20));
            // A compensation gain of 111 is refused with 0, and the accepted 20 db stays in force.
            Assert.Equal(0, CardInterface.AnyCardX_setCompensateGain(0, 111));
            Assert.Equal(1, CardInterface.AnyCardX_setCreatePoint(0, 1));
            CardInterface.AnyCardX_setSignalSrcMode(0, 0);
            CardInterface.AnyCardX_SetIsAcq(true);

            byte[] data;
            Read(out data);
            // A base gain of 20 plus 20 db of compensation adds up to 40 db, so the reflector
            // still reads 100.
            Assert.Equal(100, data[500]);
        }

        [Fact]
        public void FocalLaws()
        {
            CardInterface.AnyCardX_Start();
            CardInterface.AnyCardX_setBeamMax(1);
            CardInterface.AnyCardX_setGroupBeamMax(0, 4);
            Assert.Equal(1, CardInterface.AnyCardX_setElementMax(0, 16));
            Assert.Equal(1, CardInterface.AnyCardX_setApertureMax(0, 8));

            double[] delays = new double[8];
            Assert.Equal(1, CardInterface.AnyCardX_setFoculawTxDelay(0, 3, 8, 8, delays));
            Assert.Equal(1, CardInterface.AnyCardX_setFoculawRxDelay(0, 3, 8, 8, delays));
            // Raising the third argument from 8 to 9 turns both delay calls from success (1) to
            // rejection (0).
            Assert.Equal(0, CardInterface.AnyCardX_setFoculawTxDelay(0, 3, 9, 8, delays));
            Assert.Equal(0, CardInterface.AnyCardX_setFoculawRxDelay(0, 3, 9, 8, delays));
        }

        [Fact]
        public void QueryAndCopyPaths()
        {
            CardInterface.AnyCardX_Start();
            CardInterface.AnyCardX_SetIsAcq(true);
            byte[] data = new byte[0];
            CardInterface.Data_Head_Info header = new CardInterface.Data_Head_Info();
            Assert.Equal(1, CardInterface.GetHardwareData(ref data, ref header));
            Assert.Equal(0xAA, header.StartMark);
            Assert.Equal(1000, data.Length);

            // The copy goes into caller-owned unmanaged memory. The finally block frees it even
            // when an assert fails.
            IntPtr buffer = Marshal.AllocHGlobal(1128);
            try
            {
                IntPtr copy = buffer;
                Assert.Equal(1, CardInterface.ReadCopyData(ref copy));
                // The pointer passed by ref must come back unchanged, still pointing at the
                // caller's buffer.
                Assert.Equal(buffer, copy);
                CardInterface.NetAcqData packet = Marshal.PtrToStructure<CardInterface.NetAcqData>(buffer);
                // This is frame 2 because the GetHardwareData call above already consumed frame 1.
                Assert.Equal(2, IPAddress.NetworkToHostOrder((int)packet.m_HeadInfo.FrameIndex));
                Assert.Equal(1, packet.m_AcqData[500]);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            CardInterface.AnyCardX_SetIsAcq(false);
            byte[] before = new byte[3];
            data = before;
            header = new CardInterface.Data_Head_Info();
            // With acquisition off the result is 2; the same array instance is kept and the header
            // stays default.
            Assert.Equal(2, CardInterface.GetHardwareData(ref data, ref header));
            Assert.Same(before, data);
            Assert.Null(header.SysTimer);
        }

        [Fact]
        public void HeaderText()
        {
            OpenWithGates(0, 3);

            byte[] data;
            string text = CardInterface.UpdateFileHeaderData(Read(out data));
            // Each field is written as "Name: value " and the gate A location ends its line with
            // CRLF, so the trailing characters in these checks matter.
            Assert.Contains("FrameIndex: 1 ", text);
            Assert.Contains("ChannelIndex: 0 ", text);
            Assert.Contains("GateAValue: 100 ", text);
            Assert.Contains("GateALoc: 10\r\n", text);
            Assert.Contains("GateDValue: 100 ", text);
            // A default header, whose fields are null, formats to an empty string.
            Assert.Empty(CardInterface.UpdateFileHeaderData(new CardInterface.Data_Head_Info()));
        }

        [Fact]
        public void Decoders()
        {
            // Both decoders take raw network-order values, so the test inputs are converted with
            // HostToNetworkOrder first.
            Assert.Equal(10f, CardInterface.GetGateLocation((uint)IPAddress.HostToNetworkOrder(0x120003E8)), 3);
            Assert.Equal(100, CardInterface.GetGateData((ushort)IPAddress.HostToNetworkOrder((short)100)));
        }
    }
}
