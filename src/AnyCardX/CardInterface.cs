/*
 * Wraps a native acquisition library: P/Invoke entry points configure the card's channels, gates,
 * encoders and focal laws and start or stop acquisition, and managed helpers pull packets back out
 * of it. Each packet is read through ReadData as a pointer, marshaled into NetAcqData (a 128-byte
 * Data_Head_Info header followed by 1000 data bytes), and returned by replacing the caller's
 * references. Multi-byte header fields are kept exactly as received and converted with
 * IPAddress.NetworkToHostOrder only when read. Gate positions are decoded as 24-bit counts scaled
 * by 0.01. GetHardwareData reads through one static buffer, so every call to it shares that
 * memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Net;

namespace AnyCardX
{
    /// <summary>
    /// Holds only two pieces of mutable state, PIPENUM and m_TempData. Everything else is either a
    /// native entry point or a static helper that works on the value passed in.
    /// </summary>
    public static class CardInterface
    {
        // 卡接口相关全局变量

        /// <summary>
        /// 采集通道数量
        /// </summary>
        public static int PIPENUM = 1;

        /// <summary>
        /// Sized to exactly one NetAcqData: the 128-byte header plus the 1000-byte m_AcqData array
        /// gives 1128. Only GetHardwareData uses it, as the starting address handed to ReadData.
        /// </summary>
        private static byte[] m_TempData = new byte[1128];

        /// <summary>
        /// 底层数据包头定义
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
        public struct Data_Head_Info
        {
            /// <summary>
            /// Field order and widths must match the native header byte for byte. With Pack = 4,
            /// every field already falls on its natural boundary, so no padding is inserted.
            /// Examples: FrameIndex at offset 4, packetCnt at 24, GateALoc at 32, encodeX0 at 52,
            /// magicId2 at 127, for a total of 128 bytes. Inserting, removing or resizing any field
            /// shifts everything after it and breaks the marshaling in the Get* methods.
            /// </summary>
            public byte StartMark;     // AA
                                       // U8;	
            public byte CardID;        // 01
                                       // U8;
            public byte CardNumber;    // 01
                                       // U8;
            public byte CardType;      // 00
                                       // U8;
            public uint FrameIndex;       // 0x30313233 = 0123
                                          // U32;
            public ushort ChannelIndex;
                                           //U16;
            public ushort BeamIndex;
                                        //U16;
            public ushort PartIndex;
                                        //U16;
            public ushort ProtocolVer;    // 0x0100
                                          //U16;
            public UInt32 ChipVer;    // 0X10011008 // 051E0005
                                      //U32;
            public byte NetSpeed;
                                     //U8;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] SysTimer;
            /// <summary>
            /// Offset 24. Like the other multi-byte fields, it holds the received byte order and is
            /// swapped only when UpdateFileHeaderData reads it.
            /// </summary>
            public uint packetCnt;
                                  //U32;
            public byte resBytes1;



            // 闸门ＡＢＣ调试信息
            public byte GateAState;  //无定义
                                     //00
            public ushort GateAData;   //无定义
            /// <summary>
            /// Offset 32. GetGateLocation uses only the low three bytes after the byte swap and
            /// discards the top byte.
            /// </summary>
            public uint GateALoc;    //无定义
            /// <summary>
            /// Reserved byte at offset 36. It places GateBState at 37, so the B group repeats the A
            /// layout: one byte, a ushort on an even offset, then a uint on a 4-byte boundary.
            /// </summary>
            public byte resBytes3;
                                      //U8;

            public byte GateBState;  //无定义
            /// <summary>
            /// Offset 38, big-endian. GetGateData and UpdateFileHeaderData swap it before use.
            /// </summary>
            public ushort GateBData;
            /// <summary>
            /// Offset 40, decoded by GetGateLocation the same way as GateALoc.
            /// </summary>
            public uint GateBSite;
            /// <summary>
            /// Reserved byte at offset 44, lining up the C group the same way as the B group.
            /// </summary>
            public byte resBytes5;
                                      //U8;

            public byte GateCState;  //无定义
            /// <summary>
            /// Offset 46, read as the third entry of gateData in GetAcqData.
            /// </summary>
            public ushort GateCData;
            /// <summary>
            /// Offset 48, read as the third entry of gateLoction in GetAcqData.
            /// </summary>
            public uint GateCSite;
            /// <summary>
            /// Offset 52. UpdateFileHeaderData swaps it into a signed int, so negative counts print
            /// with their sign.
            /// </summary>
            public uint encodeX0;
                                     //U32;
            public uint encodeY0;
                                     //U32;

            public byte fsmWarn;
            /// <summary>
            /// Offset 61; a single byte, printed raw with no conversion.
            /// </summary>
            public byte captureWarn;
            /// <summary>
            /// Reserved byte at offset 62, followed by magicId1 at 63 and resBytes8 at 64.
            /// </summary>
            public byte resBytes7;
                                      //U8;
            public byte magicId1;    //0xBB
                                     //U8;
            public byte resBytes8;
                                      //U8;

            public byte GateDState;
            /// <summary>
            /// Offset 66. GetAcqData uses gate D as the fourth and last entry of gateData.
            /// </summary>
            public ushort GateDData;
            /// <summary>
            /// Offset 68; the fourth entry of gateLoction in GetAcqData.
            /// </summary>
            public uint GateDSite;
            /// <summary>
            /// Reserved byte at offset 72, which aligns the E group like the earlier gate groups.
            /// </summary>
            public byte resBytes9;
                                      //U8;
            public byte GateEState;
            /// <summary>
            /// Offset 74. Gate E is read only by the text dump, not by GetAcqData.
            /// </summary>
            public ushort GateEData;
            /// <summary>
            /// Offset 76.
            /// </summary>
            public uint GateESite;
            /// <summary>
            /// Reserved byte at offset 80, which aligns the F group.
            /// </summary>
            public byte resBytes11;
                                       //U8;
            public byte GateFState;
            /// <summary>
            /// Offset 82. Like gate E, it is used only by UpdateFileHeaderData.
            /// </summary>
            public ushort GateFData;
            /// <summary>
            /// Offset 84.
            /// </summary>
            public uint GateFSite;
            /// <summary>
            /// Offset 88. It is followed by seven uint fields and a ushort that none of the helpers
            /// here read.
            /// </summary>
            public uint encodez0;
                                     //U32;
            public uint encodet0;
                                     //U32;
            public uint regGlobal;
                                      //U32;
            public uint regCroup;
                                     //U32;
            public uint regSweep;
                                     //U32;
            public uint regConfig;
                                      //U32;
            public uint regTGC;
                                   //U32;
            public uint paramAddrData;
                                          //U32;
            public uint flashAddrData;
                                          //U32;
            public ushort chipRdData;
                                         //U16;
            public byte resBytes16;
                                       //U8;
            public byte magicId2;    //0xEE
                                     //U8;
        };

        /// <summary>
        /// 采集数据信息
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
        public struct NetAcqData
        {
            /// <summary>
            /// 底层数据包头
            /// </summary>
            public Data_Head_Info m_HeadInfo;
            /// <summary>
            /// 底层数据包内的数据
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
            public byte[] m_AcqData;
        };

        /// <summary>
        ///  开始采集
        /// </summary>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_Start")]
        public static extern void AnyCardX_Start();

        /// <summary>
        /// 结束采集
        /// </summary>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_Stop")]
        public static extern void AnyCardX_Stop();

        /// <summary>
        /// PRF
        /// </summary>
        /// <param name="value">PRF(Hz)</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_PRF")]
        public static extern void AnyCardX_PRF(int value);
        /// <summary>
        /// 设置触发模式，通道独立
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">0:Independent，1:Master，2:slave 1，3:slave 2，4:external  xx</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetTriggerMode")]
        public static extern void AnyCardX_SetTriggerMode(int ChannelIndex, int value);
        /// <summary>
        /// 设置波形抑制，通道独立
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">0:half wave，1：full wave</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetWaveDetectMode")]
        public static extern void AnyCardX_SetWaveDetectMode(int ChannelIndex, int value);
        /// <summary>
        /// 设置脉冲接收模式
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">0：pulse receive 1：through transmit 2：dual</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetPulseReciveMode")]
        public static extern void AnyCardX_SetPulseReciveMode(int ChannelIndex, int value);
        /// <summary>
        /// 设置采样开始时间（返回-1和0都是参数超范围）
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">单位 us（正值）</param>
        /// <returns>1：成功 0：参数超范围 -1：函数参数错误</returns>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetTimeStart")]
        public static extern int AnyCardX_SetTimeStart(int ChannelIndex, double value);
        /// <summary>
        /// 设置采样范围（返回-1和0都是参数超范围）
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">单位 us（正值）</param>
        /// <returns>1：成功 0：参数超范围 -1：函数参数错误</returns>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetTimeRange")]
        public static extern int AnyCardX_SetTimeRange(int ChannelIndex, double value);
        /// <summary>
        /// 设置通道滤波器
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">0：OFF  1：5M  2：2.5M 3.1M 4：500k</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetFilterIndex")]
        public static extern void AnyCardX_SetFilterIndex(int ChannelIndex, int value);
        /// <summary>
        /// 设置增益
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">0 to 110 db</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetGain")]
        public static extern void AnyCardX_SetGain(int ChannelIndex, double value);
        /// <summary>
        /// 设置数据平均
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">0/off,1/4,2/16,3/64,4/128,5/256</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetAverageIndex")]
        public static extern void AnyCardX_SetAverageIndex(int ChannelIndex, int value);
        /// <summary>
        /// 设置检波模式
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">0/RF,1/Full,2/Half+,3/Half-</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetEnvelope")]
        public static extern void AnyCardX_SetEnvelope(int ChannelIndex, int value);
        /// <summary>
        /// 设置发射阻尼
        /// </summary>
        /// <param name="value">0:off  1:40V, 2:80V, 3:120V, 4:160V, 5:200V</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetDampIndex")]
        public static extern void AnyCardX_SetDampIndex(int value);
        /// <summary>
        /// 设置脉宽
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">0-1000（us）</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetPluseWidth")]
        public static extern void AnyCardX_SetPluseWidth(int ChannelIndex, double value);
        /// <summary>
        /// 设置电压
        /// </summary>
        /// <param name="value">bit0-bit5 代表通道：Ch0~Ch5 值为2时代表该通道设置为400V，值为1时代表该通道设置为高压（200V），值为0代表该通道为低压(120V)</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetVoltage")]
        public static extern void AnyCardX_SetVoltage(int value);
        /// <summary>
        /// 设置发射脉冲开关
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">1打开 0关闭</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetTxPulseSwitch")]
        public static extern void AnyCardX_SetTxPulseSwitch(int ChannelIndex, int value);
        /// <summary>
        /// The gate setters take both a channel index and a gate index and return nothing. An
        /// out-of-range value therefore produces no result code for the caller to check.
        /// </summary>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetGateMode")]
        public static extern void AnyCardX_SetGateMode(int ChannelIndex, int gateIndex, int value);
        /// <summary>
        /// Takes an int value, while the start and range setters below take a double.
        /// </summary>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetGateValue")]
        public static extern void AnyCardX_SetGateValue(int ChannelIndex, int gateIndex, int value);
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetGateSync")]
        public static extern void AnyCardX_SetGateSync(int ChannelIndex, int gateIndex, int value);
        /// <summary>
        /// Start and range are passed as doubles, unlike the integer mode, value and sync arguments
        /// above.
        /// </summary>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetGateStart")]
        public static extern void AnyCardX_SetGateStart(int ChannelIndex, int gateIndex, double value);
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetGateRange")]
        public static extern void AnyCardX_SetGateRange(int ChannelIndex, int gateIndex, double value);

        /// <summary>
        /// 为编码器设置默认最大脉冲计数
        /// </summary>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setGroupMax")]
        public static extern void AnyCardX_setGroupMax(int value);
        /// <summary>
        /// 为编码器设置默认计数模式
        /// </summary>
        /// <param name="encoderIndex">编码器编号</param>
        /// <param name="value">计数模式 ：编码器1 0/OFF 1/单脉冲 2/AB相 3/AB相4倍频</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setEncodeMode")]
        public static extern void AnyCardX_SetEncodeMode(int encoderIndex, int value);
        /// <summary>
        /// 为编码器设置默认重置模式
        /// </summary>
        /// <param name="encoderIndex">编码器编号</param>
        /// <param name="value">重置模式 ：编码器1 0/OFF 1/--ON 2/++ON</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetEncodeReset")]
        public static extern void AnyCardX_SetEncodeReset(int encoderIndex, int value);
        /// <summary>
        /// 为编码器设置默认有效步长
        /// </summary>
        /// <param name="encoderIndex">编码器编号</param>
        /// <param name="value">步长限制，一般情况下设置为1</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetEncodeStep")]
        public static extern void AnyCardX_SetEncodeStep(int encoderIndex, int value);
        /// <summary>
        /// 为编码器设置默认笛卡尔坐标系反向功能
        /// </summary>
        /// <param name="encoderIndex">编码器编号</param>
        /// <param name="value">编码笛卡尔坐标系反向功能 ： 编码器1 0/OFF 1/Reverse</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setEncodeReversed")]
        public static extern void AnyCardX_SetEncodeReversed(int encoderIndex, int value);

        /// <summary>
        /// 读取批次数据
        /// </summary>
        /// <param name="myData">批次数据指针</param>
        /// <returns>-1 1 2</returns>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ReadData")]
        public static extern int ReadData(ref IntPtr myData);
        /// <summary>
        /// 读取克隆批次数据到local内存
        /// </summary>
        /// <param name="myData">批次数据指针</param>
        /// <returns>-1 1 2</returns>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ReadCopyData")]
        public static extern int ReadCopyData(ref IntPtr myData);
        /// <summary>
        /// 设置超声补偿开始距离
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">单位 us（正值）</param>
        /// <returns>0 1</returns>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setCompensateStart")]
        public static extern int AnyCardX_setCompensateStart(int ChannelIndex, double value);
        /// <summary>
        /// 设置超声补偿范围
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">单位 us（正值）</param>
        /// <returns>0 1</returns>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setCompensateRange")]
        public static extern int AnyCardX_setCompensateRange(int ChannelIndex, double value);
        /// <summary>
        /// 设置超声补偿增益
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">0 to 110 db</param>
        /// <returns>0 1</returns>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setCompensateGain")]
        public static extern int AnyCardX_setCompensateGain(int ChannelIndex, double value);
        /// <summary>
        /// 设置超声波形选点模式
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">0：悬空  1：通道点（以当前通道为基础）</param>
        /// <returns>0 1</returns>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setCreatePoint")]
        public static extern int AnyCardX_setCreatePoint(int ChannelIndex, int value);
        /// <summary>
        /// 设置输入数据模式
        /// </summary>
        /// <param name="ChannelIndex">通道号 0~5</param>
        /// <param name="value">0：选波选点产生的数据  1：未选波未选点的原始数据</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setSignalSrcMode")]
        public static extern void AnyCardX_setSignalSrcMode(int ChannelIndex, int value);


        /// <summary>
        /// 输入数据开关设置 总开关
        /// </summary>
        /// <param name="value">取值 0(all) or 1(BScan) or 2(HScan) or 4(Scope) or 8(Envelope)</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setDataSwitch")]
        public static extern void AnyCardX_setDataSwitch(int value);

        /// <summary>
        /// 为采集开关，对startCollect有用，startCollect打开isAcq，stopCollect关闭isAcq
        /// </summary>
        /// <param name="isAcq">取值 True or False</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_SetIsAcq")]
        public static extern void AnyCardX_SetIsAcq(bool isAcq);

        /// <summary>
        /// 一级FIFO复位功能
        /// </summary>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_ResetFifo")]
        public static extern void AnyCardX_ResetFifo();

        /// <summary>
        /// 设置最大波位和默认焦柱配置
        /// </summary>
        /// <param name="value">波位最大序号+1，应等于groupMax默认为1</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setBeamMax")]
        public static extern void AnyCardX_setBeamMax(int value);
        /// <summary>
        ///设置波位数量：平面成像模式
        /// </summary>
        /// <param name="groupID">激励序列号</param>
        /// <param name="value">该激励序列的总波位数量。范围1-128</param>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setGroupBeamMax")]
        public static extern void AnyCardX_setGroupBeamMax(int groupID, int value);
        /// <summary>
        /// 设置探头总阵元数量：只能在平面成像模式调用
        /// </summary>
        /// <returns>0：设置参数值异常，1：设置参数有效</returns>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setElementMax")]
        public static extern int AnyCardX_setElementMax(int groupID, int value);
        /// <summary>
        /// 设置激励通道数（老化/运动时使用）：平面成像相控阵
        /// </summary>
        /// <returns>0：设置参数值异常，1：设置参数有效</returns>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setApertureMax")]
        public static extern int AnyCardX_setApertureMax(int groupID, int value);
        /// <summary>
        /// 设置接收焦柱参数
        /// </summary>
        /// <param name="groupID">激励序列号</param>
        /// <param name="beamID">波位号序号</param>
        /// <param name="startElementID">激励起始绝对阵元号</param>
        /// <param name="apertureNum">激励孔径元素数量</param>
        /// <param name="valueRxDelay">激励孔径各通道的接收焦柱延时值</param>
        /// <returns>0 1</returns>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setFoculawRxDelay")]
        public static extern int AnyCardX_setFoculawRxDelay(int groupID, int beamID, int startElementID, int apertureNum, double[] valueRxDelay);
        /// <summary>
        /// 设置发射焦柱参数
        /// </summary>
        /// <param name="groupID">激励序列号</param>
        /// <param name="beamID">波位号序号</param>
        /// <param name="startElementID">激励起始绝对阵元号</param>
        /// <param name="apertureNum">激励孔径元素数量</param>
        /// <param name="valueTxDelay">激励孔径数量的发射延时数组</param>
        /// <returns>0 1</returns>
        [DllImport("AnyCardXDll.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "AnyCardX_setFoculawTxDelay")]
        public static extern int AnyCardX_setFoculawTxDelay(int groupID, int beamID, int startElementID, int apertureNum, double[] valueTxDelay);


        /// <summary>
        /// 生成包头信息文本
        /// </summary>
        /// <param name="myHeadInfo"></param>
        public static String UpdateFileHeaderData(Data_Head_Info myHeadInfo)
        {
            //超声通道
            if (myHeadInfo.SysTimer == null)
                return string.Empty;
            // A default Data_Head_Info has a null SysTimer, while one produced by
            // Marshal.PtrToStructure always has a 3-byte array there. The check above therefore
            // returns an empty string for a header that was never filled from a packet.
            StringBuilder strbul = new StringBuilder();

            // Single-byte fields have no byte order, so they are formatted directly.
            strbul.Append(string.Format("StartMark:{0}  ", myHeadInfo.StartMark));
            strbul.Append(string.Format("CardID: {0}  ", myHeadInfo.CardID));
            strbul.Append(string.Format("CardNumber: {0}  ", myHeadInfo.CardNumber));
            // Each group ends with CRLF, so the dump is one line per group.
            strbul.Append(string.Format("CardType: {0}\r\n", myHeadInfo.CardType));
            // The field holds wire order. If the bytes 00 00 01 02 arrive, a little-endian host
            // reads them as 0x02010000, and the swap yields 258. Casting to int makes values above
            // int.MaxValue print as negative.
            int frameIndex = IPAddress.NetworkToHostOrder((int)myHeadInfo.FrameIndex);
            strbul.Append(string.Format("FrameIndex: {0}  ", frameIndex));
            // The ushort is cast to short before swapping because NetworkToHostOrder has no
            // unsigned overload. Indices of 0x8000 or more therefore print as negative.
            short channelIndex = IPAddress.NetworkToHostOrder((short)myHeadInfo.ChannelIndex);
            strbul.Append(string.Format("ChannelIndex: {0}  ", channelIndex));

            // Decoded the same way as ChannelIndex.
            short beam_id = IPAddress.NetworkToHostOrder((short)myHeadInfo.BeamIndex);
            strbul.Append(string.Format("beam_id: {0}  ", beam_id));

            // PartIndex is printed under the label segmentId.
            short segmentId = IPAddress.NetworkToHostOrder((short)myHeadInfo.PartIndex);
            strbul.Append(string.Format("segmentId: {0}\r\n", segmentId));

            // Swapped as an int, then cast back to uint, so the full 32-bit counter prints without
            // a sign.
            uint packetCnt = (uint)IPAddress.NetworkToHostOrder((int)myHeadInfo.packetCnt);
            strbul.Append(string.Format("packetCnt: {0}\r\n", packetCnt));

            strbul.Append(string.Format("GateAState: {0}  ", myHeadInfo.GateAState));
            // Swapped as a short, then cast back to ushort, so amplitudes print as 0..65535.
            // GetGateData returns the same value as a signed short.
            ushort GateAData = (ushort)IPAddress.NetworkToHostOrder((short)myHeadInfo.GateAData);
            strbul.Append(string.Format("GateAValue: {0}  ", GateAData));
            // This prints the scaled position itself. GetAcqData doubles the same value before
            // returning it.
            float gateLoc = GetGateLocation(myHeadInfo.GateALoc);
            strbul.Append(string.Format("GateALoc: {0}\r\n", gateLoc));

            // Gates B and C follow the same three steps as gate A: state byte, swapped amplitude,
            // decoded location.
            strbul.Append(string.Format("GateBState: {0}  ", myHeadInfo.GateBState));
            ushort GateBData = (ushort)IPAddress.NetworkToHostOrder((short)myHeadInfo.GateBData);
            strbul.Append(string.Format("GateBValue: {0}  ", GateBData));
            gateLoc = GetGateLocation(myHeadInfo.GateBSite);
            strbul.Append(string.Format("GateBLoc: {0}\r\n", gateLoc));

            // Gate C is decoded the same way.
            strbul.Append(string.Format("GateCState: {0}  ", myHeadInfo.GateCState));
            ushort GateCData = (ushort)IPAddress.NetworkToHostOrder((short)myHeadInfo.GateCData);
            strbul.Append(string.Format("GateCValue: {0}  ", GateCData));
            gateLoc = GetGateLocation(myHeadInfo.GateCSite);
            strbul.Append(string.Format("GateCLoc: {0}\r\n", gateLoc));

            // The swap to signed int keeps encoder counts below zero readable as negatives.
            int encodeX = IPAddress.NetworkToHostOrder((int)myHeadInfo.encodeX0);
            strbul.Append(string.Format("EncoderX: {0}  ", encodeX));
            // Decoded the same way as EncoderX.
            int encodeY = IPAddress.NetworkToHostOrder((int)myHeadInfo.encodeY0);
            strbul.Append(string.Format("EncoderY: {0}\r\n", encodeY));

            // The warning bytes and magicId1 are printed raw, each on its own line.
            strbul.Append(string.Format("fsmWarn: {0}\r\n", myHeadInfo.fsmWarn));
            strbul.Append(string.Format("captureWarn: {0}\r\n", myHeadInfo.captureWarn));
            strbul.Append(string.Format("magicId1: {0}\r\n", myHeadInfo.magicId1));

            // Gates D to F repeat the A to C pattern, with the amplitude swap done inline.
            strbul.Append(string.Format("GateDState: {0}  ", myHeadInfo.GateDState));
            strbul.Append(string.Format("GateDValue: {0}  ", (ushort)IPAddress.NetworkToHostOrder((short)myHeadInfo.GateDData)));
            gateLoc = GetGateLocation(myHeadInfo.GateDSite);
            strbul.Append(string.Format("GateDLoc: {0}\r\n", gateLoc));

            // Decoded the same way as gate D.
            strbul.Append(string.Format("GateEState: {0}  ", myHeadInfo.GateEState));
            strbul.Append(string.Format("GateEValue: {0}  ", (ushort)IPAddress.NetworkToHostOrder((short)myHeadInfo.GateEData)));
            gateLoc = GetGateLocation(myHeadInfo.GateESite);
            strbul.Append(string.Format("GateELoc: {0}\r\n", gateLoc));

            // Decoded the same way as gate D.
            strbul.Append(string.Format("GateFState: {0}  ", myHeadInfo.GateFState));
            strbul.Append(string.Format("GateFValue: {0}  ", (ushort)IPAddress.NetworkToHostOrder((short)myHeadInfo.GateFData)));
            gateLoc = GetGateLocation(myHeadInfo.GateFSite);
            strbul.Append(string.Format("GateFLoc: {0}\r\n", gateLoc));

            // These two encoder values are printed as the struct holds them.
            strbul.Append(string.Format("EncoderZ: {0}  ", myHeadInfo.encodez0));
            strbul.Append(string.Format("EncoderT: {0}\r\n", myHeadInfo.encodet0));

            // magicId2 is the last header byte, at offset 127.
            strbul.Append(string.Format("magicId2: {0}\r\n", myHeadInfo.magicId2));

            // The text is built from header fields only; the 1000 data bytes are never included.
            return strbul.ToString();
        }

        /// <summary>
        /// 获取底层采集数据包中闸门波高值数据
        /// </summary>
        /// <param name="strobeData"></param>
        public static short GetGateData(ushort strobeData)
        {
            // Casts to short and swaps the bytes. If the bytes 01 2C arrive, a little-endian host
            // reads 0x2C01, and the swap returns 0x012C = 300. Amplitudes of 0x8000 or more come
            // back negative.
            return IPAddress.NetworkToHostOrder((short)strobeData);
        }
        /// <summary>
        /// 获取底层采集数据包中闸门位置数据
        /// </summary>
        /// <param name="strobeSite"></param>
        public static float GetGateLocation(uint strobeSite)
        {
            // After the swap the int is in host order, and BitConverter.GetBytes lays it out in
            // host byte order. On a little-endian host, index 3 is the most significant byte.
            byte[] siteBytes = BitConverter.GetBytes(IPAddress.NetworkToHostOrder((int)strobeSite));
            // Clearing the top byte keeps a 24-bit count in the range 0..16777215. Whatever the
            // device sends in the high byte is ignored.
            siteBytes[3] = 0;
            // Scaled to hundredths. For example, the wire bytes 00 00 04 D2 give 1234, which
            // becomes 12.34. A wire value of FF 00 04 D2 also gives 12.34, because the high byte
            // is cleared.
            return BitConverter.ToInt32(siteBytes, 0) * 0.01f;
        }

        /// <summary>
        /// 响应函数：获取底层采集数据附带头数据函数
        /// 基本流程：
        ///         1. 调用读取接口函数
        ///         2. 若有数据，对acqData进行二次转换，转换成NetAcqData的结构体
        /// </summary>
        /// <param name="myData"></param>
        /// <param name="udpHeader"></param>
        public static int GetHardwareData2(ref byte[] myData, ref Data_Head_Info udpHeader)
        {
            // Starts at zero so that a call that leaves the pointer unset is detected below as "no
            // packet".
            IntPtr acqData = IntPtr.Zero;
            // The native return code is passed back to the caller unchanged. Packet presence is
            // judged only by the pointer.
            int value = ReadData(ref acqData);

            // When there is no packet, myData and udpHeader are left exactly as the caller passed
            // them.
            if (IntPtr.Zero == acqData)
            {
                // This path can still return any code ReadData produced.
                return value;
            }

            // Copies 1128 bytes from native memory into a new managed struct, allocating fresh
            // SysTimer and m_AcqData arrays.
            NetAcqData acqPacket = (NetAcqData)Marshal.PtrToStructure(acqData, typeof(NetAcqData));

            // Replaces the caller's reference with the newly marshaled 1000-byte array. An array
            // the caller passed in is not filled in place.
            myData = acqPacket.m_AcqData;
            // The header is copied by value, with its multi-byte fields still in wire order.
            udpHeader = acqPacket.m_HeadInfo;
            // Returns the same code as the no-packet path. Callers must check their outputs, not
            // only this value, to know whether new data arrived.
            return value;
        }

        /// <summary>
        /// 仅用于查询硬件状态时，通过query线程调用
        /// </summary>
        /// <param name="myData"></param>
        /// <param name="udpHeader"></param>
        public static int GetHardwareData(ref byte[] myData, ref Data_Head_Info udpHeader)
        {
            // The pointer starts at the static 1128-byte buffer, one NetAcqData in size. It is
            // passed by ref, so after the call acqData is whatever ReadData leaves there.
            IntPtr acqData = Marshal.UnsafeAddrOfPinnedArrayElement(m_TempData, 0);
            // All calls use the same m_TempData, so callers on different threads read through the
            // same memory.
            int value = ReadData(ref acqData);

            // Unlike GetHardwareData2, this method copies only when the return code is 1. Any
            // other code leaves myData and udpHeader untouched.
            if (value == 1)
            {
                // Marshals from the address ReadData left in acqData, which may be m_TempData or a
                // pointer the native side supplied.
                NetAcqData acqPacket = (NetAcqData)Marshal.PtrToStructure(acqData, typeof(NetAcqData));
                // The caller receives a freshly allocated array, not a view of m_TempData. Later
                // reads into the buffer do not change it.
                myData = acqPacket.m_AcqData;
                // As in GetHardwareData2, the header keeps wire byte order; use GetGateData and
                // GetGateLocation to decode its gate fields.
                udpHeader = acqPacket.m_HeadInfo;
            }
            // The raw native code is returned in every case.
            return value;
        }

        /// <summary>
        /// 响应函数：获取底层采集门内数据附带头数据函数
        /// 基本流程：
        ///         1. 调用读取接口函数
        ///         2. 若有数据，对acqData进行二次转换，转换成NetAcqData的结构体
        /// </summary>
        /// <param name="myData"></param>
        /// <param name="gateData"></param>
        /// <param name="gateLoction"></param>
        /// <param name="udpHeader"></param>
        public static int GetAcqData(ref byte[] myData, ref short[] gateData, ref float[] gateLoction, ref Data_Head_Info udpHeader)
        {
            // Same no-packet test as GetHardwareData2: a zero pointer after ReadData means nothing
            // was delivered.
            IntPtr acqData = IntPtr.Zero;
            // The return code is passed back unchanged whether or not a packet arrived.
            int value = ReadData(ref acqData);
            // On this path, gateData and gateLoction also keep their previous contents.
            if (IntPtr.Zero == acqData)
            {
                // Returns the native code even though no outputs changed.
                return value;
            }

            // Marshaling allocates new arrays each call, one per packet read.
            NetAcqData acqPacket = (NetAcqData)Marshal.PtrToStructure(acqData, typeof(NetAcqData));

            // myData and udpHeader are replaced by reference, as in GetHardwareData2.
            myData = acqPacket.m_AcqData;
            // The header is stored first because the gate decoding below reads from it.
            udpHeader = acqPacket.m_HeadInfo;

            // The caller must supply gateData with at least four elements, or this throws
            // IndexOutOfRangeException. Only gates A to D are written; gates E and F are not read
            // here.
            gateData[0] = GetGateData(udpHeader.GateAData);
            gateData[1] = GetGateData(udpHeader.GateBData);
            gateData[2] = GetGateData(udpHeader.GateCData);
            gateData[3] = GetGateData(udpHeader.GateDData);

            // Each location is twice the GetGateLocation result. A raw count of 1234 gives 12.34,
            // returned as 24.68. gateLoction must also hold at least four elements.
            gateLoction[0] = 2 * GetGateLocation(udpHeader.GateALoc);
            gateLoction[1] = 2 * GetGateLocation(udpHeader.GateBSite);
            gateLoction[2] = 2 * GetGateLocation(udpHeader.GateCSite);
            gateLoction[3] = 2 * GetGateLocation(udpHeader.GateDSite);

            // The code comes back alongside freshly filled gate arrays whenever a packet was
            // present.
            return value;
        }
    }
}
