using System;
using System.Net;
using System.Net.Sockets;

namespace Imps.Client.Core.P2P.ICE
{
    /// <summary>
    /// STUN 消息类型 (RFC 3489)
    /// </summary>
    public enum StunMessageType
    {
        BindingRequest = 0x0001,
        BindingResponse = 0x0101,
        BindingErrorResponse = 0x0111
    }

    /// <summary>
    /// STUN 检测得到的 NAT 类型
    /// </summary>
    public enum StunNetType
    {
        /// <summary>
        /// UDP 不通
        /// </summary>
        UdpBlocked,
        /// <summary>
        /// 公网IP，无NAT无防火墙
        /// </summary>
        OpenInternet,
        /// <summary>
        /// 公网IP，但有对称UDP防火墙
        /// </summary>
        SymmetricUdpFirewall,
        FullCone,
        RestrictedCone,
        PortRestrictedCone,
        Symmetric
    }

    /// <summary>
    /// CHANGE-REQUEST 属性: 要求服务器从另一IP和/或另一端口应答
    /// </summary>
    public class StunChangeRequestParams
    {
        private readonly bool changeIP;
        private readonly bool changePort;

        public StunChangeRequestParams(bool changeIP, bool changePort)
        {
            this.changeIP = changeIP;
            this.changePort = changePort;
        }

        public bool ChangeIP
        {
            get { return changeIP; }
        }

        public bool ChangePort
        {
            get { return changePort; }
        }
    }

    /// <summary>
    /// STUN 消息 (RFC 3489): 20字节头 (类型, 长度, 16字节事务ID) 加属性 (类型, 长度, 值)。
    /// 只处理绑定请求所写的 CHANGE-REQUEST 和绑定响应中的 MAPPED-ADDRESS、CHANGED-ADDRESS。
    /// </summary>
    public class StunMessage
    {
        private const int HeaderSize = 20;
        private const int TransactionIdSize = 16;

        private const ushort AttrMappedAddress = 0x0001;
        private const ushort AttrChangeRequest = 0x0003;
        private const ushort AttrChangedAddress = 0x0005;

        private const byte FamilyIPv4 = 0x01;
        private const byte ChangeIPFlag = 0x04;
        private const byte ChangePortFlag = 0x02;

        private StunMessageType type = StunMessageType.BindingRequest;
        private Guid transactionID = Guid.NewGuid();
        private StunChangeRequestParams changeRequest;
        private IPEndPoint mappedAddress;
        private IPEndPoint changedAddress;

        public StunMessageType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// 16字节事务ID，每个新消息随机生成；响应带回请求的事务ID。
        /// </summary>
        public Guid TransactionID
        {
            get { return transactionID; }
        }

        public StunChangeRequestParams ChangeRequest
        {
            get { return changeRequest; }
            set { changeRequest = value; }
        }

        /// <summary>
        /// 服务器看到的请求来源地址 (NAT 映射后的公网端点)
        /// </summary>
        public IPEndPoint MappedAddress
        {
            get { return mappedAddress; }
        }

        /// <summary>
        /// 服务器的另一IP和端口，用于 CHANGE-REQUEST 测试
        /// </summary>
        public IPEndPoint ChangedAddress
        {
            get { return changedAddress; }
        }

        public byte[] ToByteData()
        {
            int attrLength = changeRequest == null ? 0 : 8;
            byte[] data = new byte[HeaderSize + attrLength];
            WriteUInt16(data, 0, (ushort)type);
            WriteUInt16(data, 2, (ushort)attrLength);
            Buffer.BlockCopy(transactionID.ToByteArray(), 0, data, 4, TransactionIdSize);
            if (changeRequest != null)
            {
                WriteUInt16(data, HeaderSize, AttrChangeRequest);
                WriteUInt16(data, HeaderSize + 2, 4);
                byte flags = 0;
                if (changeRequest.ChangeIP)
                    flags |= ChangeIPFlag;
                if (changeRequest.ChangePort)
                    flags |= ChangePortFlag;
                data[HeaderSize + 7] = flags;
            }
            return data;
        }

        /// <summary>
        /// 解析收到的数据。data 可以比消息长 (接收缓冲区)，以头中的长度为准。
        /// </summary>
        public void Parse(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (data.Length < HeaderSize)
                throw new ArgumentException("STUN message is shorter than its header.");
            type = (StunMessageType)ReadUInt16(data, 0);
            int end = HeaderSize + ReadUInt16(data, 2);
            if (end > data.Length)
                throw new ArgumentException("STUN message is shorter than its length field says.");
            byte[] id = new byte[TransactionIdSize];
            Buffer.BlockCopy(data, 4, id, 0, TransactionIdSize);
            transactionID = new Guid(id);
            changeRequest = null;
            mappedAddress = null;
            changedAddress = null;

            int offset = HeaderSize;
            while (offset + 4 <= end)
            {
                ushort attrType = ReadUInt16(data, offset);
                int attrLength = ReadUInt16(data, offset + 2);
                int value = offset + 4;
                if (value + attrLength > end)
                    break;
                switch (attrType)
                {
                    case AttrMappedAddress:
                        mappedAddress = ReadAddress(data, value, attrLength);
                        break;
                    case AttrChangedAddress:
                        changedAddress = ReadAddress(data, value, attrLength);
                        break;
                    case AttrChangeRequest:
                        if (attrLength >= 4)
                        {
                            byte flags = data[value + 3];
                            changeRequest = new StunChangeRequestParams((flags & ChangeIPFlag) != 0, (flags & ChangePortFlag) != 0);
                        }
                        break;
                }
                // 属性值按4字节对齐
                offset = value + ((attrLength + 3) & ~3);
            }
        }

        private static IPEndPoint ReadAddress(byte[] data, int offset, int length)
        {
            // 0x00, 地址族, 端口(2), IPv4 地址(4)
            if (length < 8 || data[offset + 1] != FamilyIPv4)
                return null;
            int port = ReadUInt16(data, offset + 2);
            byte[] address = new byte[4];
            Buffer.BlockCopy(data, offset + 4, address, 0, 4);
            return new IPEndPoint(new IPAddress(address), port);
        }

        private static ushort ReadUInt16(byte[] data, int offset)
        {
            return (ushort)((data[offset] << 8) | data[offset + 1]);
        }

        private static void WriteUInt16(byte[] data, int offset, ushort value)
        {
            data[offset] = (byte)(value >> 8);
            data[offset + 1] = (byte)value;
        }
    }
}
