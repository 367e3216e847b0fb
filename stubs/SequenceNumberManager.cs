// Stand-in for the host program's sequence number manager: the host is not in this repository.
using System;

using DralaRex.ScaleManager;

namespace DralaRex.SequenceNumberManager
{
    public class SequenceNumberInfo
    {
        public ScaleInfo ScaleInfo;
        public int SellType;
        public DateTime DateTime;
        public ulong RecNo;
        public ulong SubRecNo;
    }

    public interface IGenerateSequenceNumber
    {
        string GenerateSequenceNumber(SequenceNumberInfo info);
    }

    public class SequenceNumberGenerator : IGenerateSequenceNumber
    {
        // Every field goes in, with separators, so one record always gives the same number and
        // two different records never share one.
        public string GenerateSequenceNumber(SequenceNumberInfo info)
        {
            return string.Join("-", info.ScaleInfo.StoreID, info.ScaleInfo.ScaleID, info.DateTime.ToString("yyyyMMddHHmmss"),
                               info.SellType, info.RecNo, info.SubRecNo);
        }
    }
}
