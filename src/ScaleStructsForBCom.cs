using DralaRex.ScaleManager;

namespace DralaRex.BCom
{
    // The 15-byte frame header of a BCom/BPro scale.
    public class ScaleHeaderForBCom : IStruct
    {
        /// <summary>
        /// Listed in wire order, multi-byte fields little-endian: 1+2+2+2+1+2+2+2+1 = 15 bytes.
        /// </summary>
        public byte START;
        public ushort TotalLength;
        public ushort PageNum;
        public ushort Pagelength;
        public byte Cmdrsp;
        public ushort Command;
        public ushort Control;
        public ushort Departno;
        public byte Deviceno;
    }

    // The 144-byte trade record of a BCom/BPro scale.
    public class ScaleDataForBCom : IScaleDataStruct
    {
        /// <summary>
        /// In record order; ArticalName is UTF-16 in bytes 24 to 79, Dummy1 ASCII in bytes 124 to
        /// 143.
        /// </summary>
        public uint FlowNr;
        public uint PluNo;
        public string ArticalNo;
        public string ArticalName;
        public int Price;
        public int SpecialPrice;
        public int Weight;
        public int Amount;
        public int Wflag;
        public byte Day;
        public byte Month;
        public byte Year;
        public byte Hour;
        public byte Minute;
        public byte Second;
        public ushort Seller;
        public ushort ScaleNo;
        public ushort SellType;
        public byte PluType;
        public byte PaperType;
        public string Dummy1;
    }
}
